/*
 * Holds the shared log store and the five source loggers, all created once by the static
 * constructor before any field is first read. Every Log property therefore returns the same
 * instance for its source.
 */
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class ServiceLocator
    {
        internal static readonly LogDAO LogDao;

        internal static readonly Log.ILog SystemLog;

        internal static readonly Log.ILog UiLog;

        internal static readonly Log.ILog LicenseLog;

        internal static readonly Log.ILog TestLog;

        internal static readonly Log.ILog PerfLog;

        static ServiceLocator()
        {
            LogDao = new LogDAO("Version=3,uri=file://log.db3");
            SystemLog = Log.logger("System");
            UiLog = Log.logger("UI");
            LicenseLog = Log.logger("License");
            TestLog = Log.logger("Test");
            PerfLog = Log.logger("Perf");
        }
    }
}
