/*
 * Holds one process-wide print-flow license that is read from this system when the class is first
 * used. UpdateLicense re-reads the license into the same object, and the private constructor
 * prevents instances.
 */
using BRIVONOR.Lib.License.Checker;

namespace BRIVONOR.Product.Lector.Business
{
    public class License
    {
        static License()
        {
            sLicensePF = new LicenseLectorPF();
            UpdateLicense();
        }

        private License()
        {
        }

        public static LicenseLectorPF PrintFlow
        {
            get
            {
                return sLicensePF;
            }
        }

        private static LicenseLectorPF sLicensePF;

        public static void UpdateLicense()
        {
        sLicensePF.GetFromThisSystem();
        }
    }
}
