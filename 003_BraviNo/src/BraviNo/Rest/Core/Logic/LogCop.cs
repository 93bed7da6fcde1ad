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
        /// A blank source means every source; otherwise entries are filtered by exact source.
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
            return LogDao.FetchBy(f => f.Message.Contains(term) && (string.IsNullOrWhiteSpace(logSource) || f.LogSource == logSource));
        }

        public static void clear(string logSource)
        {
            // Entries are deleted one at a time: every entry for a blank source, else those of
            // that exact source.
            foreach (LogDTO entry in LogDao.FetchAll().Where(l => string.IsNullOrWhiteSpace(logSource) || l.LogSource == logSource))
            {
                LogDao.Delete(entry);
            }
        }
    }
}
