/*
 * Groups per-device info arrays with three tag streams for one system.
 */
namespace BRIVONOR.Smt.Client
{
    public class SystemInfo
    {
        public string[] IcmName;
        public string[] GrabberSerialNumber;
        public bool[] PixelClockPresent;
        public bool[] LineValidPresent;
        public int[] IcmState;
        public TagStream SettingTags;
        public TagStream StateTags;
        public TagStream EnvTags;

        /// <summary>
        /// Only four arrays get count slots; IcmState and the three tag streams stay null until
        /// assigned.
        /// </summary>
        public SystemInfo(int count)
        {
            IcmName = new string[count];
            GrabberSerialNumber = new string[count];
            PixelClockPresent = new bool[count];
            LineValidPresent = new bool[count];
        }
    }
}
