/*
 * Stores and reads one authentication mode per scope and appliesTo pair, through a single
 * ClientAuthModeDAO. AuthModeDaoHolder builds that DAO on first use from
 * AppConfig.connectionString. Modes are saved as the AuthMode enum's name and turned back into the
 * enum by string comparison.
 */
using System.Linq;
using Dependencies;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Core.Logic
{
    public static class ClientAuthModeCop
    {
        internal static ClientAuthModeDAO Dao
        {
            get
            {
                return AuthModeDaoHolder.Dao;
            }
        }
        public static int upsertAuthMode(AuthMode mode, string scope, string appliesTo)
        {
            // If several rows match the pair, only the first is updated and the others are left as
            // they are.
            var exist = ClientAuthModeCop.Dao.FetchBy(d => (d.Scope == scope) && (d.AppliesTo == appliesTo));
            if (exist.Count() == 0)
            {
                var insert = new ClientAuthModeDTO();
                insert.AuthMode = mode.ToString();
                insert.Scope = scope;
                insert.AppliesTo = appliesTo;
                // Returns whatever int the DAO's Insert, or Update below, yields.
                return ClientAuthModeCop.Dao.Insert(insert);
            }
            var update = exist.First();
            update.Scope = scope;
            update.AuthMode = mode.ToString();
            return ClientAuthModeCop.Dao.Update(update);
        }
        public static ClientAuthModeDTO getAuthMode(string scope, string appliesTo)
        {
            return ClientAuthModeCop.Dao.FetchBy(d => (d.Scope == scope) && (d.AppliesTo == appliesTo))
                .FirstOrDefault();
        }
        public static AuthMode getAuthModeEnum(string scope, string appliesTo)
        {
            // A missing row, or a stored string that is not exactly "Basic" or "Windows", falls
            // back to Anonymous; string.Equals is ordinal and case-sensitive, so "basic" gives
            // Anonymous.
            var row = ClientAuthModeCop.getAuthMode(scope, appliesTo);
            if (row == null)
            {
                return AuthMode.Anonymous;
            }
            if (string.Equals(row.AuthMode, AuthMode.Basic.ToString()))
            {
                return AuthMode.Basic;
            }
            if (string.Equals(row.AuthMode, AuthMode.Windows.ToString()))
            {
                return AuthMode.Windows;
            }
            return AuthMode.Anonymous;
        }
        public static void deleteAll()
        {
            // Deletes row by row over the set fetched at the start of the loop.
            foreach (var dto in ClientAuthModeCop.Dao.FetchAll())
            {
                ClientAuthModeCop.Dao.Delete(dto);
            }
        }
    }
}

namespace Dependencies
{
    internal static class AuthModeDaoHolder
    {
        internal static readonly ClientAuthModeDAO Dao;

        static AuthModeDaoHolder()
        {
            Dao = new ClientAuthModeDAO(AppConfig.connectionString);
        }
    }
}
