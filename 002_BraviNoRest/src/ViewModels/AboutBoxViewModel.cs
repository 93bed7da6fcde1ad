/*
 * Builds the text for an about box: the assembly version, the license edition and the subscription
 * end date, all read once when the view model is made.
 */
using System;
using BraviNo.Rest.Core.Licensing;
using Microsoft.Win32;

using ReactiveUI;

namespace BraviNo.Rest.ViewModels
{
    class AboutBoxViewModel : ReactiveValidatedObject
    {
        public string Version { get; private set; }
        public string Edition { get; private set; }
        public string Copyright { get; private set; }
        public string ExpiryDate { get; private set; }

        public AboutBoxViewModel()
        {
            Version = "Version " + FS.BraviNoHost.Common.Utils.currentAssemblyVersion;
            // The license is checked only here, and Edition and ExpiryDate both come from this one
            // result, so the box shows a snapshot taken at construction.
            var lic = LicenseCop.verifyLicense();

            Edition = string.Format("{0} Edition", lic.Mode);

            this.Copyright = "Copyright © BraviNo Solutions, 2012";
            this.ExpiryDate = string.Format("Subscription will expire on {0}", lic.EndDate.ToString());
        }
    }
}
