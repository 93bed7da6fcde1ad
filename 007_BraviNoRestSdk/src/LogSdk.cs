/*
 * Forwards script log text or exceptions to RestBus.send as Info, Warning or Error LogMessages,
 * each tagged with ScriptingConstants.scriptSource.
 */
using System;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Sdk
{
    public class LogSdk
    {
        public void Info(string msg)
        {
            RestBus.send(LogMessage.Info(ScriptingConstants.scriptSource, msg));
        }

        public void Warning(string msg)
        {
            RestBus.send(LogMessage.Warning(ScriptingConstants.scriptSource, msg));
        }

        public void Error(string msg)
        {
            RestBus.send(LogMessage.Error(ScriptingConstants.scriptSource, msg));
        }

        /// <summary>
        /// Hands over the exception object itself, not just its message.
        /// </summary>
        public void Error(Exception msg)
        {
            RestBus.send(LogMessage.Error(ScriptingConstants.scriptSource, msg));
        }
    }
}
