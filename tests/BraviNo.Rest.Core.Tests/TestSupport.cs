using System;
using System.Threading;
using Xunit;

// The tests share one database, one message bus and one running monitor, as the program does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraviNo.Rest.Core.Tests
{
    static class Wait
    {
        /// <summary>
        /// Polls until the condition holds or five seconds pass.
        /// </summary>
        public static bool For(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
