using System;

namespace BraviNo.Rest.Entities.MessageBus
{
    class StopDistributedTestMessage
    {
        /// <summary>
        /// Returns the time of each read, not the time the message was created.
        /// </summary>
        public DateTime EndTime { get { return DateTime.Now; } }    
    }

    public class StartDistributedTestMessage
    {
        public DateTime StartTime { get { return DateTime.Now; } }
    }

}
