/*
 * Reads and writes basic auth credential records through one shared DAO, and encrypts each
 * password with a shared encryptor before storing it. Upserts find a record by username, scope and
 * AppliesTo. Lookup and deletion match only username and AppliesTo, so they span every scope.
 */
using System;
using System.Linq;

using Dependencies;

using BraviNo.Core.DataAccess;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;
using BraviNo.FS.BraviNoHost.Common;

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
        /// Returns the first match in FetchBy's order, or null if there is none. The stored
        /// password is returned without decryption.
        /// </summary>
        public static BasicAuthDTO getUserRaw(string username, string appliesTo)
        {
            return Dao
                .FetchBy(d => string.Equals(d.Username, username) && string.Equals(d.AppliesTo, appliesTo))
                .FirstOrDefault();
        }

        /// <summary>
        /// Stores the account for its scope and AppliesTo, the password encrypted.
        /// </summary>
        public static int upsertAccount(string username, string password, bool useAsDefault, string scope, string appliesTo)
        {
            // An existing record is reused only when all three keys match. Otherwise a new DTO
            // keeps ID 0, which selects Insert below.
            var dto = Dao.FetchBy(d => d.Username == username && d.Scope == scope && d.AppliesTo == appliesTo).FirstOrDefault()
                ?? new BasicAuthDTO { Username = username, Scope = scope, AppliesTo = appliesTo };
            dto.Password = Encryptor.Encrypt(password);
            dto.UseAsDefault = useAsDefault;
            return dto.ID == 0 ? Dao.Insert(dto) : Dao.Update(dto);
        }

        public static BasicAuthDTO[] getAllUsersRaw()
        {
            return Dao.FetchAll().ToArray();
        }

        public static void deleteUser(string username, string appliesTo)
        {
            foreach (var d in Dao.FetchBy(d => d.Username == username && d.AppliesTo == appliesTo))
            {
                Dao.Delete(d);
            }
        }
    }
}
