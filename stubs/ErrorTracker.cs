// Stand-in for the vendor's error-reporting service client, which is not rebuilt. An error it is
// given goes to the program's own log instead of the vendor.
using BraviNo.Rest.Core.Logic;

namespace BraviNo.Lib.ErrorTracking
{
    public static class ErrorTracker
    {
        public static string Company { get; set; }
        public static string Email { get; set; }
        public static string Version { get; set; }

        public static void Start()
        {
        }

        public static void SendError(string error)
        {
            Log.sysLog.Error(string.Format("Error report ({0}, {1}, {2}): {3}", Company, Email, Version, error));
        }
    }
}
