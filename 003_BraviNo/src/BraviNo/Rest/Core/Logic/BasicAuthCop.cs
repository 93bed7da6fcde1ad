using System;
using System.Linq;

using Dependencies;

using BraviNo.Core.DataAccess;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;
using BraviNo.FS.BraviNoHost.Common;

using AESUtils = BraviNo.FS.BraviNoHost.Common.StringEncryptionOps;

namespace BraviNo.Rest.Core.Logic
{
    /// <summary>
    /// Provides functions for searching, creating, updating, and deleting the user basic auth credentials.
    /// </summary>
    public static class BasicAuthCop
    {
        internal static BasicAuthDAO Dao => BasicAuthServices.BasicAuthDao;
        internal static IAESEncryptor Encryptor => BasicAuthServices.Encryptor;

        /// <summary>
        /// Returns null when no record matches both the user name and the scope; the password is
        /// returned as stored, without decryption.
        /// </summary>
        public static BasicAuthDTO getUserRaw(string username, string appliesTo)
        {
            // Both comparisons are ordinal and case-sensitive, so a user name differing only in
            // case is not found.
            return Dao
                .FetchBy(d => string.Equals(d.Username, username) && string.Equals(d.AppliesTo, appliesTo))
                .FirstOrDefault();
        }
    }
}
