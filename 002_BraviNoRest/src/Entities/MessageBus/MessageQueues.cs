using System;

namespace BraviNo.Rest.Entities.MessageBus
{
    class StopDistributedTestMessage
    {
        /// <summary>
        /// The time the message was created.
        /// </summary>
        public DateTime EndTime { get; } = DateTime.Now;
    }

    public class StartDistributedTestMessage
    {
        public DateTime StartTime { get; } = DateTime.Now;
    }

}
