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
        /// <summary>
        /// Counter instance names; each is expected to include the process id as "_p&lt;id&gt;_".
        /// </summary>
        internal string[] tresiInstances;
        /// <summary>
        /// Each counter is an option, None when it could not be created on this machine.
        /// </summary>
        internal FSharpOption<PerformanceCounter> abortedPerSecCounter;
        internal FSharpOption<PerformanceCounter> createdPerSecCounter;
        internal FSharpOption<PerformanceCounter> failedPerSecCounter;
        internal FSharpOption<PerformanceCounter> queuedPerSecCounter;
        internal FSharpOption<PerformanceCounter> aveLifetimeCounter;
        internal FSharpOption<PerformanceCounter> aveQueueTimeCounter;

        public FSharpOption<PerformanceCounter> AbortedPerSecCounter { get { return this.abortedPerSecCounter; } }

        public FSharpOption<PerformanceCounter> CreatedPerSecCounter { get { return this.createdPerSecCounter; } }

        public FSharpOption<PerformanceCounter> FailedPerSecCounter { get { return this.failedPerSecCounter; } }

        public FSharpOption<PerformanceCounter> QueuedPerSecCounter { get { return this.queuedPerSecCounter; } }

        public FSharpOption<PerformanceCounter> AveQueueTimeCounter { get { return this.aveQueueTimeCounter; } }

        public FSharpOption<PerformanceCounter> AveLifetimeCounter { get { return this.aveLifetimeCounter; } }

        /// <summary>
        /// Returns the instance whose name holds "_p&lt;procId&gt;_"; for id 1234 it matches
        /// "_p1234_". First throws if none matches.
        /// </summary>
        internal string getInstanceName(int procId)
        {
            // Underscores on both sides stop id 12 from matching an instance for id 123.
            var inst = this.tresiInstances.Where(d => d.Contains("_p" + procId.ToString() + "_")).First();
            return inst;
        }
    }
}
