/*
 * Runs the program's one-time start-up and keeps the shared monitor that `stopDataMon` stops.
 * `exec` lets only its first caller through, then runs in order: log store setup, compaction of
 * the main database, deletion of `.bak` files next to the executable, `preloadSettings`, and the
 * monitor start. Old logs are purged on a background task. That task filters out entries older
 * than 24 hours with `IsOlderThanOneDayFilter`, deletes each one through `LogEntryDeleter`, then
 * compacts the log store. Failures while compacting the main database or deleting a file are
 * swallowed, so start-up carries on.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.Rest.DataAccess;
using Dependencies;

namespace BraviNo.Rest.Core
{
    public static class Initialization
    {
        internal static void preloadSettings()
        {
            new TaskFactory().StartNew<object>(() => null);
        }

        internal static DataMonitor Monitor => DataMonitorHolder.Monitor;

        /// <summary>
        /// Set once under the lock and never reset, so calling `exec` again, even after
        /// `stopDataMon`, does nothing.
        /// </summary>
        static bool started;

        /// <summary>
        /// Start-up: the log store is set up and purged, the main database compacted, left-over
        /// backups removed and the monitor that stores logs and cookies started. Only the first
        /// call does the work.
        /// </summary>
        public static void exec()
        {
            // Only the check-and-set is locked, so two concurrent callers cannot both pass. A
            // second caller returns at once, even while the first is still running the steps
            // below.
            lock (typeof(Initialization))
            {
                if (started)
                {
                    return;
                }
                started = true;
            }
            setupLog();
            compressMainDB();
            cleanupTempFiles();
            preloadSettings();
            Monitor.Start();
        }

        public static void stopDataMon()
        {
            Monitor.Stop();
        }

        internal static void PurgeOldLogs(LogDAO d, Unit unitVar0)
        {
            // Entries are deleted while the filtered sequence is being enumerated. The store is
            // compacted only after all deletions are done.
            SeqModule.Iterate<LogDTO>(new Initialization.LogEntryDeleter(d), 
                SeqModule.Filter<LogDTO>(new Initialization.IsOlderThanOneDayFilter(), d.FetchAll()));
            d.CompressDB();
        }
        public static void setupLog()
        {
            LogDAO d = new LogDAO("Version=3,uri=file://log.db3");
            // The table is created synchronously before the purge task starts, so the purge always
            // reads an existing table.
            d.CreateTable();
            // The purge runs on a pool thread that nothing waits on. `exec` continues without it,
            // and its exceptions are not observed here.
            new TaskFactory().StartNew(new Initialization.LogDbInitializer(d).Invoke);
        }

        public static void compressMainDB()
        {
            try
            {
                SettingsDAO d = new SettingsDAO(Config.AppConfig.connectionString);
                d.CompressDB();
            }
            catch (Exception)
            {
            }
        }

        internal static void DeleteFileQuietly(string f)
        {
            try
            {
                File.Delete(f);
            }
            catch (Exception)
            {
            }
        }
        public static void cleanupTempFiles()
        {
            // Only the executable's own folder is searched, not subfolders. An exception from
            // listing the folder is not caught here.
            string[] files = Directory.GetFiles(FS.BraviNoHost.Common.Utils.exePath, "*.bak", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                Initialization.DeleteFileQuietly(file);
            }
        }
        [Serializable]
        internal sealed class LogEntryDeleter : FSharpFunc<LogDTO, Unit>
        {
            public LogDAO LogDao;

            internal LogEntryDeleter(LogDAO d)
            {
                this.LogDao = d;
            }

            /// <summary>
            /// Returns null, which is how F# represents `Unit`.
            /// </summary>
            public override Unit Invoke(LogDTO l)
            {
                this.LogDao.Delete(l);
                return null;
            }
        }

        [Serializable]
        internal sealed class IsOlderThanOneDayFilter : FSharpFunc<LogDTO, bool>
        {
            internal IsOlderThanOneDayFilter()
            {
            }

            public override bool Invoke(LogDTO l)
            {
                // Uses local time. A stamp 25 hours old gives 25 > 24 and is deleted; one exactly
                // 24 hours old is kept.
                return (DateTime.Now - l.LogStamp).TotalHours > 24.0;
            }
        }

        [Serializable]
        internal sealed class LogDbInitializer
        {
            public LogDAO LogDao;

            public LogDbInitializer(LogDAO d)
            {
                this.LogDao = d;
            }

            internal void Invoke() {
                Initialization.PurgeOldLogs(this.LogDao, null);
            }
        }
    }
}
