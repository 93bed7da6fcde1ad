using System;
using System.Diagnostics;
using System.IO;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;

namespace BraviNo.Rest.Entities.Reporting
{
    partial class AllTestsReportGenerator
    {
        /// <summary>
        /// Builds names like "AllTests_4821.pdf", with the number in 0..9999. It creates the
        /// reports directory and retries with a new number while the file already exists.
        /// </summary>
        public static string GetRandomReportFileName(string preFix, string extension)
        {
            var rnd = new Random();
            var name = preFix + "_" + rnd.Next(10000).ToString() + extension;

            var dir = Path.Combine(Utils.exePath, AppConstants.reportsSubPath);
            Utils.createDir(dir);
            var path = Path.Combine(dir, name);

            if (File.Exists(path))
            {
                return GetRandomReportFileName(preFix, extension);
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Opens the saved report in the default viewer. A machine without one keeps the report,
        /// and the path is returned either way.
        /// </summary>
        internal static string OpenReport(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
            return path;
        }
    }
}
