using System;
using System.Linq;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core.Config;

namespace BraviNo.Rest.Core.Logic
{
    /// <summary>
    /// Reads Windows sign-in entries; matching is exact on user name, domain and scope.
    /// </summary>
    public static class WindowsAuthCop
    {
        internal static BraviNo.FS.BraviNoHost.Common.IAESEncryptor enc = BraviNo.FS.BraviNoHost.Common.StringEncryptionOps.encryptor;
        internal static BraviNo.Rest.DataAccess.WindowsAuthDAO dao = new BraviNo.Rest.DataAccess.WindowsAuthDAO(AppConfig.connectionString);

        public static WindowsAuthDTO getUserRaw(string username, string domain, string appliesTo)
        {
            // Returns the raw stored row, or null when none matches.
            return dao.FetchBy(d => String.Equals(d.Username, username)
                                        && String.Equals(d.Domain, domain)
                                        && String.Equals(d.AppliesTo, appliesTo)).FirstOrDefault();
        }
    }
}
