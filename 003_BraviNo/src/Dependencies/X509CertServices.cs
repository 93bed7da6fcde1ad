/*
 * Holds one certificate criteria DAO, built once on the configured connection string, for
 * X509CertCop.
 */
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class X509CertServices
    {
        internal static readonly X509CertDAO X509CertDao = new X509CertDAO(AppConfig.connectionString);
    }
}
