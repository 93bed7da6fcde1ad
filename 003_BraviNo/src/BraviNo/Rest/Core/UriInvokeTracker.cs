using System;
using System.Collections.Generic;

namespace BraviNo.Rest.Core
{
    /// <summary>
    /// UriInvokeTracker is a singleton for keeping track of requests for a particular Uri
    /// </summary>
    [Serializable]
    public class UriInvokeTracker
    {
        /// <summary>
        /// Maps a key to its call count; a plain Dictionary, so concurrent updates need outside
        /// locking.
        /// </summary>
        internal Dictionary<string, int> traces = new Dictionary<string, int>();
        /// <summary>
        /// Lazy defaults to thread-safe creation, so only one tracker is built even if first
        /// touched from several threads.
        /// </summary>
        internal static Lazy<UriInvokeTracker> inst = new Lazy<UriInvokeTracker>(() => new UriInvokeTracker());

        public static UriInvokeTracker Value { get { return inst.Value; } }

        /// <summary>
        /// Counts one more call to the base address and gives the new count.
        /// </summary>
        public int Increment(string baseuri)
        {
            return Dependencies.UriTrackerHolder.IncrementTrace(this, baseuri, null);
        }

        public void Clear(string baseuri)
        {
            Dependencies.UriTrackerHolder.ResetTrace(this, baseuri, null);
        }
    }
}
