using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace BraviNo.Licensing
{
    public enum LicenseMode
    {
        None,
        Trial,
        Standard,
        Professional,
        Enterprise
    }

    /// <summary>
    /// Lite is the restricted edition every gate checks for; Full needs a verified licence.
    /// </summary>
    public enum ProductOperationMode
    {
        Lite,
        Full
    }

    public interface IBraviNoLicense
    {
        ProductOperationMode OperationMode { get; }
        LicenseMode Mode { get; }
        bool MustRegister { get; }
        bool IsAboutToExpire { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
        XmlDocument RawLicense { get; }
    }

    public interface IValidateLicenseOutput
    {
        bool HasError { get; }
        string ValidationError { get; }
        IBraviNoLicense NewLicense { get; }
    }

    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message) { }
    }

    /// <summary>
    /// A licence as its XML file states it: &lt;License&gt; with Mode, Company, Email, StartDate,
    /// EndDate, MustRegister and a Signature. It runs Full only once its signature was verified.
    /// </summary>
    internal sealed class License : IBraviNoLicense
    {
        internal bool verified;

        internal License(XmlDocument raw)
        {
            RawLicense = raw;
            Mode = (LicenseMode)Enum.Parse(typeof(LicenseMode), text("Mode", "None"), true);
            StartDate = DateTime.Parse(text("StartDate", DateTime.MinValue.ToString("s")));
            EndDate = DateTime.Parse(text("EndDate", DateTime.MaxValue.ToString("s")));
            MustRegister = bool.Parse(text("MustRegister", "false"));
        }

        string text(string node, string missing)
        {
            var n = RawLicense.SelectSingleNode("/License/" + node);
            return n == null || string.IsNullOrWhiteSpace(n.InnerText) ? missing : n.InnerText.Trim();
        }

        public ProductOperationMode OperationMode => verified ? ProductOperationMode.Full : ProductOperationMode.Lite;
        public LicenseMode Mode { get; }
        public bool MustRegister { get; }
        public bool IsAboutToExpire => (EndDate - DateTime.Today).TotalDays <= LicenseOps.expiryNoticeDays;
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        public XmlDocument RawLicense { get; }
    }

    internal sealed class ValidateLicenseOutput : IValidateLicenseOutput
    {
        public bool HasError { get; set; }
        public string ValidationError { get; set; }
        public IBraviNoLicense NewLicense { get; set; }
    }

    public static class LicenseOps
    {
        /// <summary>
        /// The name an imported licence is kept under; checkLicense reads any "*rest.lic" file.
        /// </summary>
        public static readonly string licenseFileName = "rest.lic";

        internal static readonly int expiryNoticeDays = 15;

        /// <summary>
        /// The edition that runs without a licence file.
        /// </summary>
        public static IBraviNoLicense liteLicense()
        {
            var raw = new XmlDocument();
            raw.LoadXml("<License><Mode>None</Mode><Company /><Email /></License>");
            return new License(raw);
        }

        /// <summary>
        /// Reads the first licence file in dir, or gives null when there is none. A file that is not
        /// a licence throws InvalidLicenseException.
        /// </summary>
        public static IBraviNoLicense checkLicense(string dir)
        {
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*" + licenseFileName).OrderBy(f => f).FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            try
            {
                var raw = new XmlDocument { XmlResolver = null };
                raw.Load(file);
                return new License(raw);
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is ArgumentException)
            {
                throw new InvalidLicenseException("The license file cannot be read: " + ex.Message);
            }
        }

        /// <summary>
        /// A licence counts only when its signature verifies against the vendor's key. This build
        /// carries no key, so no signature can be verified and every licence is refused.
        /// </summary>
        public static IValidateLicenseOutput validateLicense(IBraviNoLicense lic)
        {
            if (lic == null || lic.RawLicense.SelectSingleNode("/License/Signature") == null)
            {
                return new ValidateLicenseOutput { HasError = true, ValidationError = "The license is not signed." };
            }
            return new ValidateLicenseOutput { HasError = true, ValidationError = "The license signature cannot be verified: no license key is installed." };
        }

        /// <summary>
        /// Throws when today is outside the licence's dates.
        /// </summary>
        public static void validateUsage(IBraviNoLicense lic)
        {
            if (DateTime.Today < lic.StartDate.Date)
            {
                throw new InvalidLicenseException("The license is not valid before " + lic.StartDate.ToShortDateString());
            }
            if (DateTime.Today > lic.EndDate.Date)
            {
                throw new InvalidLicenseException("The license expired on " + lic.EndDate.ToShortDateString());
            }
        }
    }
}
