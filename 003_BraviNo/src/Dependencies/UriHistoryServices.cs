/*
 * Holds one URI history DAO, built once on the configured connection string, for UriHistoryCop.
 */
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class UriHistoryServices
    {
        internal static readonly UriHistoryDAO UriHistoryDao = new UriHistoryDAO(AppConfig.connectionString);
    }
}
