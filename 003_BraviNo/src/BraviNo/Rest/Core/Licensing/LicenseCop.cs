/*
 * Verifies the license once, on first use of LicenseCop, and keeps the result.
 */
using BraviNo.Licensing;

namespace BraviNo.Rest.Core.Licensing
{
    public static partial class LicenseCop
    {
        public static IBraviNoLicense instance { get; } = verifyLicense();
    }
}
