/*
 * Holds one basic auth DAO, built on the configured connection string, and the shared encryptor
 * that BasicAuthCop reads.
 */
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class BasicAuthServices
    {
        internal static readonly BasicAuthDAO BasicAuthDao = new BasicAuthDAO(AppConfig.connectionString);
        internal static readonly IAESEncryptor Encryptor = StringEncryptionOps.encryptor;
    }
}
