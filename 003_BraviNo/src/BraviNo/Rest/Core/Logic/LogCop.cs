using System.Collections.Generic;
using System.Linq;
using Dependencies;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Core.Logic
{
    public static class LogCop
    {
        internal static LogDAO LogDao => ServiceLocator.LogDao;

        /// <summary>
        /// With no term, a blank source returns every entry; otherwise entries are filtered by
        /// exact source.
        /// </summary>
        public static IEnumerable<LogDTO> search(string term, string logSource)
        {
            if (string.IsNullOrWhiteSpace(term))
            {
                if (string.IsNullOrWhiteSpace(logSource))
                {
                    return LogDao.FetchAll();
                }
                return LogDao.FetchAll().Where(l => l.LogSource == logSource);
            }
            // With a term, the source must match exactly, so a blank source here matches only
            // entries with that same blank source.
            return LogDao.FetchBy(f => f.Message.Contains(term) && f.LogSource == logSource);
        }

        public static void clear(string logSource)
        {
            // Entries are deleted one at a time for an exact source match.
            foreach (LogDTO entry in LogDao.FetchAll().Where(l => l.LogSource == logSource))
            {
                LogDao.Delete(entry);
            }
        }
    }
}
