/*
 * Exposes loggers whose messages become LogMessage posts on the RestBus, each tagged with its
 * source name. The static properties return the shared instances that ServiceLocator holds, while
 * logger builds a fresh SourceLogger for a given source on every call.
 */
using System;
using Dependencies;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Core.Logic
{
    public static partial class Log
    {
        internal static ILog logger(string source)
        {
            return new SourceLogger(source);
        }

        public static ILog sysLog => ServiceLocator.SystemLog;

        public static ILog uiLog => ServiceLocator.UiLog;

        public static ILog licLog => ServiceLocator.LicenseLog;

        public static ILog testLog => ServiceLocator.TestLog;

        public static ILog perfLog => ServiceLocator.PerfLog;

        internal sealed partial class SourceLogger : ILog
        {
            public string source;

            /// <summary>
            /// The ILog members are implemented explicitly, so they can be called only through an
            /// ILog reference, which is the type the Log properties and logger return.
            /// </summary>
            void ILog.Info(string msg)
            {
                RestBus.send<LogMessage>(LogMessage.Info(source, msg));
            }

            void ILog.Warning(string msg)
            {
                RestBus.send<LogMessage>(LogMessage.Warning(source, msg));
            }

            void ILog.Error(string msg)
            {
                RestBus.send<LogMessage>(LogMessage.Error(source, msg));
            }

            void ILog.Error(Exception exc)
            {
                RestBus.send<LogMessage>(LogMessage.Error(source, exc));
            }
        }

        public interface ILog
        {
            void Info(string msg);
            void Warning(string msg);
            void Error(string msg);
            void Error(Exception exc);
        }
    }
}
