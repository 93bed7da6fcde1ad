using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.FSharp.Core;
using RestSharp;
using Dependencies;

namespace BraviNo.Rest.Core.Utility
{
    public interface IQueuedTasks
    {
        void Start();
        void Shutdown(bool waitForQueued);
        void AddTask(FSharpOption<FSharpFunc<Unit, Unit>> task);
    }

    /// <summary>
    /// Runs its tasks in the order they were added, one at a time, on a thread of its own. A task
    /// that throws does not stop the ones after it.
    /// </summary>
    public class QueuedTasks : IQueuedTasks
    {
        BlockingCollection<FSharpFunc<Unit, Unit>> queue;
        Thread thread;

        public void Start()
        {
            var tasks = new BlockingCollection<FSharpFunc<Unit, Unit>>();
            queue = tasks;
            thread = new Thread(() =>
            {
                foreach (var task in tasks.GetConsumingEnumerable())
                {
                    try
                    {
                        task.Invoke(null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true, Name = "QueuedTasks" };
            thread.Start();
        }

        /// <summary>
        /// Takes no more tasks; with waitForQueued, returns once the queued ones have run.
        /// </summary>
        public void Shutdown(bool waitForQueued)
        {
            queue?.CompleteAdding();
            if (waitForQueued)
            {
                thread?.Join();
            }
        }

        /// <summary>
        /// None, or a task added before Start or after Shutdown, is ignored.
        /// </summary>
        public void AddTask(FSharpOption<FSharpFunc<Unit, Unit>> task)
        {
            if (task != null && queue != null && !queue.IsAddingCompleted)
            {
                queue.TryAdd(task.Value);
            }
        }
    }

    /// <summary>
    /// Response cookies kept by the address they came from, in the cookie store.
    /// </summary>
    public class UrlCookieCol
    {
        public static UrlCookieCol Value { get; } = new UrlCookieCol();

        public void UpsertByUrlKey(string url, string name, string domain, DateTime expires, string path, string value)
        {
            var cookie = new RestResponseCookie { Name = name, Domain = domain, Expires = expires, Path = path, Value = value };
            new MonitorBridge.CookieUpserter(url).Invoke(cookie);
        }
    }
}
