/*
 * Defines the message types passed on the bus and the enums they carry. Every message derives from
 * BusMessage, whose sender is fixed at construction, while every other member is a settable
 * property the sender fills in. DataMessage adds a generic Payload and a DataID, and three message
 * types reuse it for typed payloads. LogMessage alone has factory methods, which stamp the time
 * and use the log source as sender.
 */
using System;

namespace BraviNo.Rest.Messaging
{
    // Messages sent through RestBus. Each is built with the name of its sender.

    [Serializable]
    public enum Level
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The kinds of test tab: a Quick Test, a load test, a saved functional test and a saved load
    /// test.
    /// </summary>
    public enum TabType
    {
        HttpTest,
        PerfTest,
        FunctionalTestCase,
        HttpTestCase
    }

    /// <summary>
    /// The moments of one HTTP call, as senders and listeners name them.
    /// </summary>
    public enum HttpCallStatus
    {
        Started,
        Finished,
        Received,
        Success,
        Completed
    }

    /// <summary>
    /// The names a pre-request script and the script log go by.
    /// </summary>
    public static class ScriptingConstants
    {
        /// <summary>
        /// Static readonly rather than const, so other assemblies read these names at run time
        /// instead of compiling the values in.
        /// </summary>
        public static readonly string scriptSource = "Script";
        public static readonly string httpReq = "httpReq";
        public static readonly string scriptLog = "scriptLog";
    }

    /// <summary>
    /// Binary serialization needs every base type marked too, so the Serializable subclasses depend
    /// on this attribute.
    /// </summary>
    [Serializable]
    public abstract class BusMessage
    {
        /// <summary>
        /// Protected, so only subclasses build messages, and each must hand over its sender.
        /// </summary>
        protected BusMessage(string sender)
        {
            Sender = sender;
        }

        public string Sender { get; }
    }

    [Serializable]
    public class DataMessage<T> : BusMessage
    {
        public DataMessage(string sender) : base(sender) { }
        /// <summary>
        /// Payload and DataID stay default(T) and null until the sender sets them.
        /// </summary>
        public T Payload { get; set; }
        public string DataID { get; set; }
    }

    [Serializable]
    public class LogMessage : BusMessage
    {
        public LogMessage(string sender) : base(sender) { }
        public Level Level { get; set; }
        public string LogSource { get; set; }
        public DateTime LogStamp { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The log source doubles as the sender; LogStamp is local time from DateTime.Now, not UTC.
        /// </summary>
        static LogMessage create(Level level, string source, string msg)
        {
            return new LogMessage(source) { Level = level, LogSource = source, LogStamp = DateTime.Now, Message = msg };
        }

        public static LogMessage Info(string source, string msg) => create(Level.Info, source, msg);
        public static LogMessage Warning(string source, string msg) => create(Level.Warning, source, msg);
        public static LogMessage Error(string source, string msg) => create(Level.Error, source, msg);
        /// <summary>
        /// Keeps the whole exception text from ToString, type, message and stack trace; a null exc
        /// throws NullReferenceException.
        /// </summary>
        public static LogMessage Error(string source, Exception exc) => create(Level.Error, source, exc.ToString());
    }

    [Serializable]
    public class MessageBoxMessage : BusMessage
    {
        public MessageBoxMessage(string sender) : base(sender) { }
        public string Title { get; set; }
        public string Message { get; set; }
        public Level Level { get; set; }
    }

    /// <summary>
    /// Unlike the types above, this one and the messages after it are not marked Serializable; the
    /// attribute is not inherited from BusMessage.
    /// </summary>
    public class NewTabMessage : BusMessage
    {
        public NewTabMessage(string sender) : base(sender) { }
        public TabType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Tag is untyped; the receiver has to cast it to whatever the sender stored for this tab
        /// type.
        /// </summary>
        public object Tag { get; set; }
    }

    public class OpenGlobalSettingsMessage : BusMessage
    {
        public OpenGlobalSettingsMessage(string sender) : base(sender) { }
        public string AppliesTo { get; set; }
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// These five carry nothing beyond the sender; the message type alone is the signal.
    /// </summary>
    public class OpenAboutBoxMessage : BusMessage { public OpenAboutBoxMessage(string sender) : base(sender) { } }
    public class OpenLicensingMessage : BusMessage { public OpenLicensingMessage(string sender) : base(sender) { } }
    public class OpenCheckUpdatesMessage : BusMessage { public OpenCheckUpdatesMessage(string sender) : base(sender) { } }
    public class NewProjectMessage : BusMessage { public NewProjectMessage(string sender) : base(sender) { } }
    public class ProjectTreeModifiedMessage : BusMessage { public ProjectTreeModifiedMessage(string sender) : base(sender) { } }

    /// <summary>
    /// The result travels in the inherited Payload, with T chosen by the sender.
    /// </summary>
    public class LicenseCheckedMessage<T> : DataMessage<T> { public LicenseCheckedMessage(string sender) : base(sender) { } }

    public class ProjectItemDeletedMessage : BusMessage
    {
        public ProjectItemDeletedMessage(string sender) : base(sender) { }
        public bool IsFile { get; set; }
        public object Model { get; set; }
    }

    public class ShowProjectMessage : BusMessage
    {
        public ShowProjectMessage(string sender) : base(sender) { }
        public string Path { get; set; }
        public string ProjectName { get; set; }
    }

    public class LoadProjectMessage : BusMessage
    {
        public LoadProjectMessage(string sender) : base(sender) { }
        public string ProjectFileFullPath { get; set; }
    }

    public class UserAccountSelectedMessage : BusMessage
    {
        public UserAccountSelectedMessage(string sender) : base(sender) { }
        /// <summary>
        /// The AppliesTo of the settings panel the account was picked in.
        /// </summary>
        public string Source { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool IsUsingBasicAuthentication { get; set; }
    }

    public class LoadScriptMessage<T> : DataMessage<T>
    {
        public LoadScriptMessage(string sender) : base(sender) { }
        public Level Level { get; set; }
    }

    public class OpenTestRequestMessage<T> : DataMessage<T> { public OpenTestRequestMessage(string sender) : base(sender) { } }

    public class ExportRequestMessage : BusMessage
    {
        public ExportRequestMessage(string sender) : base(sender) { }
        public string AppliesTo { get; set; }
    }

    public class HttpCallMessage : BusMessage
    {
        public HttpCallMessage(string sender) : base(sender) { }
        /// <summary>
        /// Each message reports a single moment of the call, so a listener tells the moments apart
        /// by this value.
        /// </summary>
        public HttpCallStatus CallStatus { get; set; }
        public string AppliesTo { get; set; }
        public Level Level { get; set; }
    }

    /// <summary>
    /// One data point, an integer X and a double Y, tagged with the Uri and Source it belongs to.
    /// </summary>
    public class AddDataPointMessage : BusMessage
    {
        public AddDataPointMessage(string sender) : base(sender) { }
        public Uri Uri { get; set; }
        public int X { get; set; }
        public double Y { get; set; }
        public string Source { get; set; }
    }

    public class NewUriDetectedMessage : BusMessage
    {
        public NewUriDetectedMessage(string sender) : base(sender) { }
        public Uri Uri { get; set; }
    }
}
