// Stand-in for the licence checker (BRIVONOR.Lib.License.Checker), outside code that cannot be had
// here. It finds no licence on this system.
namespace BRIVONOR.Lib.License.Checker
{
    public class LicenseLectorPF
    {
        /// <summary>
        /// Reads the licence of this system: the stand-in finds none.
        /// </summary>
        public void GetFromThisSystem()
        {
        }
    }
}
