/*
 * Holds one shared instance each of the data monitor, the project DAO and the snippet DAO. Each is
 * created in a static constructor the first time its holder is accessed, then reused. The DAOs
 * read `AppConfig.connectionString` at that moment.
 */
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class DataMonitorHolder
    {
        internal static readonly DataMonitor Monitor;

        static DataMonitorHolder()
        {
            // The monitor starts with a new task queue and an empty list of disposables.
            Monitor = new DataMonitor(new BraviNo.Rest.Core.Utility.QueuedTasks(), new System.Collections.Generic.List<System.IDisposable>());
        }
    }

    internal static class ProjectDaoHolder
    {
        internal static readonly ProjectDAO ProjectDao;

        static ProjectDaoHolder()
        {
            ProjectDao = new ProjectDAO(AppConfig.connectionString);
        }
    }

    internal static class SnippetDaoHolder
    {
        internal static readonly SnippetDAO SnippetDao;

        static SnippetDaoHolder()
        {
            SnippetDao = new SnippetDAO(AppConfig.connectionString);
        }
    }
}
