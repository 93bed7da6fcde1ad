/*
 * Holds one Windows auth DAO on the configured connection string, plus the shared string
 * encryptor. Each is created once per process.
 */
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class WindowsAuthServices
    {
        internal static readonly IAESEncryptor Encryptor = StringEncryptionOps.encryptor;
        internal static readonly WindowsAuthDAO WindowsAuthDao = new WindowsAuthDAO(AppConfig.connectionString);
    }
}
