using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Licensing;

namespace BraviNo.Rest.Core.Licensing
{
    public static partial class LicenseCop
    {
        /// <summary>
        /// The app-data folder that an imported licence is copied to.
        /// </summary>
        internal const string licenseFolder = "SwagBella";

        /// <summary>
        /// No licence file gives the Lite edition; a file that does not validate throws
        /// InvalidLicenseException.
        /// </summary>
        public static IBraviNoLicense verifyLicense()
        {
            var lic = LicenseOps.checkLicense(Utils.appDataPath(licenseFolder));
            if (lic == null)
            {
                return LicenseOps.liteLicense();
            }
            var res = LicenseOps.validateLicense(lic);
            if (res.HasError)
            {
                throw new InvalidLicenseException(res.ValidationError);
            }
            LicenseOps.validateUsage(res.NewLicense);
            return res.NewLicense;
        }
    }
}
