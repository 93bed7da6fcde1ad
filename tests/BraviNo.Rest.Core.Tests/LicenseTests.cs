/*
 * Checks license handling in two ways. LicenseCop.verifyLicense runs with XDG_CONFIG_HOME pointed
 * at a fresh temporary directory, so the app-data lookup starts empty. LicenseOps functions run
 * directly against a folder holding a hand-written license file. No license file means Lite mode.
 * An unsigned or unverifiable file is either refused with InvalidLicenseException or reported
 * through a validation result.
 */
using System;
using System.IO;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Licensing;
using BraviNo.Rest.Core.Licensing;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void NoLicenseFileRunsLiteAndAnyLicenseFileIsRefused()
        {
            var home = Path.Combine(Path.GetTempPath(), Wait.Unique("appdata"));
            // The old value is kept so the finally block can restore it for later tests in the
            // same process.
            var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                // With no license file, the product runs Lite with no license mode.
                var lite = LicenseCop.verifyLicense();
                Assert.Equal(ProductOperationMode.Lite, lite.OperationMode);
                Assert.Equal(LicenseMode.None, lite.Mode);

                // Writes a license whose signature cannot verify into the folder verifyLicense
                // reads; WriteAllText does not create folders, so this relies on appDataPath
                // returning an existing directory.
                File.WriteAllText(Path.Combine(Utils.appDataPath("SwagBella"), LicenseOps.licenseFileName),
                    "<License><Mode>Professional</Mode><Company>c</Company><Email>e</Email>" +
                    "<StartDate>2020-01-01</StartDate><EndDate>2099-01-01</EndDate><Signature>AAAA</Signature></License>");
                // A present but unverifiable file throws instead of falling back to Lite.
                var ex = Assert.Throws<InvalidLicenseException>(() => LicenseCop.verifyLicense());
                Assert.Contains("cannot be verified", ex.Message);
            }
            finally
            {
                // Runs even when an assert fails; the recursive delete also removes the license
                // file.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void ValidationReportsWhyALicenseIsRefused()
        {
            var dir = Path.Combine(Path.GetTempPath(), Wait.Unique("lic"));
            Directory.CreateDirectory(dir);
            // Trial license with no signature and an end date already past.
            File.WriteAllText(Path.Combine(dir, "team-rest.lic"), "<License><Mode>Trial</Mode><EndDate>2000-01-01</EndDate></License>");

            // checkLicense loads the folder's .lic file; validateLicense reports problems in a
            // result object instead of throwing.
            var lic = LicenseOps.checkLicense(dir);
            var res = LicenseOps.validateLicense(lic);
            Assert.True(res.HasError);
            // The reason given is the missing signature.
            Assert.Equal("The license is not signed.", res.ValidationError);
            Assert.Null(res.NewLicense);
            // The loaded license says Lite, not the Trial mode written in the file.
            Assert.Equal(ProductOperationMode.Lite, lic.OperationMode);
            Assert.Throws<InvalidLicenseException>(() => LicenseOps.validateUsage(lic));

            // Text that is not XML makes checkLicense itself throw.
            File.WriteAllText(Path.Combine(dir, "team-rest.lic"), "not xml");
            Assert.Throws<InvalidLicenseException>(() => LicenseOps.checkLicense(dir));
            Directory.Delete(dir, true);
        }
    }
}
