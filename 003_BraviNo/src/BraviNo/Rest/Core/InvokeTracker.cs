/*
 * Keeps a per-base-URI call count in a tracker's traces dictionary. IncrementTrace starts an
 * unseen URI at 1 and otherwise adds one, returning the new count; ResetTrace sets a known URI
 * back to 0 and ignores unknown ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using BraviNo.Rest.Core;

namespace Dependencies
{
    internal static class UriTrackerHolder
    {
        internal static int IncrementTrace(UriInvokeTracker x, string baseuri, Unit unitVar0)
        {
            if (x.traces.ContainsKey(baseuri))
            {
                var count = x.traces[baseuri] + 1;
                x.traces[baseuri] = count;
                return count;
            }
            else
            {
                x.traces[baseuri] = 1;
                return 1;
            }
        }
        internal static void ResetTrace(UriInvokeTracker x, string baseuri, Unit unitVar0)
        {
            if (x.traces.ContainsKey(baseuri))
            {
                x.traces[baseuri] = 0;
            }
        }
    }
}
