/*
 * Opens read-only Windows performance counters for the current process's HttpWebRequest activity.
 * The constructor lists the instance names of the networking counter category, finds the one for
 * the current process id and opens six counters under it, each wrapped as an F# option.
 * getInstanceName is the single place that matches an instance to a process, used both as an early
 * check and by every counter.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Linq;

namespace BraviNo.Rest.Core
{
    /// <summary>
    /// NetworkPerfCounterReader reads HttpWebRequest performance counters.
    /// </summary>
    [Serializable]
    public class NetworkPerfCounterReader
    {
        internal string[] instanceNames;
        internal FSharpOption<PerformanceCounter> abortedPerSecCounter;
        internal FSharpOption<PerformanceCounter> createdPerSecCounter;
        internal FSharpOption<PerformanceCounter> failedPerSecCounter;
        internal FSharpOption<PerformanceCounter> queuedPerSecCounter;
        internal FSharpOption<PerformanceCounter> aveLifetimeCounter;
        internal FSharpOption<PerformanceCounter> aveQueueTimeCounter;

        const string category = ".NET CLR Networking 4.0.0.0";

        /// <summary>
        /// The HttpWebRequest counters of this process. Throws while this process has no counter
        /// instance yet (before its first request, or with no Windows counters at all), so the
        /// caller can try again later; a single counter that cannot be made stays None.
        /// </summary>
        public NetworkPerfCounterReader()
        {
            try
            {
                // A missing category or a failure to read it leaves an empty list, which makes the
                // check below throw.
                this.instanceNames = new PerformanceCounterCategory(category).GetInstanceNames();
            }
            catch (Exception)
            {
                this.instanceNames = new string[0];
            }
            // The result is dropped; the call is there so First throws when no instance matches
            // this process, which ends construction before any counter is opened.
            getInstanceName(Process.GetCurrentProcess().Id);
            this.abortedPerSecCounter = counter("HttpWebRequests Aborted/Sec");
            this.createdPerSecCounter = counter("HttpWebRequests Created/Sec");
            this.failedPerSecCounter = counter("HttpWebRequests Failed/Sec");
            this.queuedPerSecCounter = counter("HttpWebRequests Queued/Sec");
            this.aveLifetimeCounter = counter("HttpWebRequests Average Lifetime");
            this.aveQueueTimeCounter = counter("HttpWebRequests Average Queue Time");
        }

        FSharpOption<PerformanceCounter> counter(string name)
        {
            try
            {
                // Opened read-only (the last argument is true); the instance name is looked up
                // again for each counter.
                return FSharpOption<PerformanceCounter>.Some(new PerformanceCounter(category, name, getInstanceName(Process.GetCurrentProcess().Id), true));
            }
            catch (Exception)
            {
                return FSharpOption<PerformanceCounter>.None;
            }
        }

        public FSharpOption<PerformanceCounter> AbortedPerSecCounter { get { return this.abortedPerSecCounter; } }

        public FSharpOption<PerformanceCounter> CreatedPerSecCounter { get { return this.createdPerSecCounter; } }

        public FSharpOption<PerformanceCounter> FailedPerSecCounter { get { return this.failedPerSecCounter; } }

        public FSharpOption<PerformanceCounter> QueuedPerSecCounter { get { return this.queuedPerSecCounter; } }

        public FSharpOption<PerformanceCounter> AveQueueTimeCounter { get { return this.aveQueueTimeCounter; } }

        public FSharpOption<PerformanceCounter> AveLifetimeCounter { get { return this.aveLifetimeCounter; } }

        internal string getInstanceName(int procId)
        {
            // Matches names that contain "_p" plus the id plus "_": id 412 matches "..._p412_..."
            // but not "..._p4120_...". First throws when nothing matches, and when several names
            // match, the first is used.
            return this.instanceNames.Where(d => d.Contains("_p" + procId.ToString() + "_")).First();
        }
    }
}
