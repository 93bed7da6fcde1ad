/*
 * Stores Windows account rows with encrypted passwords through one shared DAO and encryptor.
 * Lookups and deletes match on user name, domain and AppliesTo, while upsertAccount also matches
 * on Scope. As a result, getUserRaw returns the first row across scopes and deleteUser removes the
 * account from every scope.
 */
using System;
using System.Linq;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core.Config;

namespace BraviNo.Rest.Core.Logic
{
    public static class WindowsAuthCop
    {
        internal static BraviNo.FS.BraviNoHost.Common.IAESEncryptor enc = BraviNo.FS.BraviNoHost.Common.StringEncryptionOps.encryptor;
        internal static BraviNo.Rest.DataAccess.WindowsAuthDAO dao = new BraviNo.Rest.DataAccess.WindowsAuthDAO(AppConfig.connectionString);

        public static WindowsAuthDTO getUserRaw(string username, string domain, string appliesTo)
        {
            return dao.FetchBy(d => String.Equals(d.Username, username)
                                        && String.Equals(d.Domain, domain)
                                        && String.Equals(d.AppliesTo, appliesTo)).FirstOrDefault();
        }

        /// <summary>
        /// Stores the account for its scope and AppliesTo, the password encrypted.
        /// </summary>
        public static int upsertAccount(string domain, string username, string password, bool useDefaultCredentials, bool useAsDefault, string scope, string appliesTo)
        {
            // When no row is found, a new one is built here with its ID left unset, and the ID
            // test below uses that to choose Insert over Update.
            var dto = dao.FetchBy(d => d.Username == username && d.Domain == domain && d.Scope == scope && d.AppliesTo == appliesTo).FirstOrDefault()
                ?? new WindowsAuthDTO { Username = username, Domain = domain, Scope = scope, AppliesTo = appliesTo };
            // The password is encrypted on every call, including updates, so the raw getters
            // return the stored encrypted form.
            dto.Password = enc.Encrypt(password);
            dto.UseDefaultCredentials = useDefaultCredentials;
            dto.UseAsDefault = useAsDefault;
            return dto.ID == 0 ? dao.Insert(dto) : dao.Update(dto);
        }

        public static WindowsAuthDTO[] getAllUsersRaw()
        {
            return dao.FetchAll().ToArray();
        }

        public static void deleteUser(string username, string domain, string appliesTo)
        {
            foreach (var d in dao.FetchBy(d => d.Username == username && d.Domain == domain && d.AppliesTo == appliesTo))
            {
                dao.Delete(d);
            }
        }
    }
}
