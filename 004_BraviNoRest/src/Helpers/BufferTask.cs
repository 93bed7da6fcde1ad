/*
 * Helpers behind PerfRunDAO's statistics and buffered writes. StatsUpdater folds one row into a
 * DAO's running totals. Two selector classes act as predicates that pick the entry flagged as
 * default among basic-auth and certificate records. BufferFlushing drains a BufferedModel's queue
 * in batches bounded by model.batch, maps each item to an insert command through
 * InsertCommandFactory, and executes the batch on the wrapped model, retrying when SQLite reports
 * busy. BufferFlushTask is an F# function object that runs its owner's task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Helpers
{
    internal static class StatsUpdater
    {
        /// <summary>
        /// Takes no lock of its own; PerfRunDAO.Insert calls it inside its lock on the DAO. The
        /// unit argument is ignored.
        /// </summary>
        internal static void Accumulate(PerfRunDAO x, PerfRunDTO entity, Microsoft.FSharp.Core.Unit unitVar0)
        {
            x.sum = x.sum + entity.elapsed;
            // For example, max 40 and elapsed 55 gives 55; elapsed 30 leaves it at 40.
            x.max = entity.elapsed > x.max ? entity.elapsed : x.max;
            // Zero or negative elapsed times never lower the minimum, yet they are still added to
            // the sum.
            x.min = entity.elapsed > 0 && entity.elapsed < x.min ? entity.elapsed : x.min;
            // Non-positive lengths add nothing; the total is a long, so it can grow past the int
            // range of a single length.
            x.sumRespLength = x.sumRespLength + (entity.respLength <= 0 ? 0L : Convert.ToInt64(entity.respLength));
        }
    }
    
    internal static class BasicAuthSelectors
    {
        
        [Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class DefaultBasicAuthSelector
        {
            public DefaultBasicAuthSelector()
            {
            }
            
            internal bool Invoke(BasicAuthDTO d)
            {
                // Selects the basic-auth entry marked as the default.
                return d.useAsDefault;
            }
        }
    }
    
    internal static class X509CertSelectors
    {
        
        [Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class DefaultX509CertSelector
        {
            public DefaultX509CertSelector()
            {
            }
            
            internal bool Invoke(X509CertDTO d)
            {
                // Selects the certificate entry marked as the default.
                return d.useAsDefault;
            }
        }
    }
    
    internal static class BufferFlushing
    {
        
        /// <summary>
        /// Appends dequeued items to items. It returns when a dequeue fails or when count reaches
        /// model.batch; count is set to items.Count only at the end of each pass.
        /// </summary>
        internal static System.Collections.Generic.List<object> DequeueBatch(BufferedModel model, System.Collections.Generic.List<object> items, int count)
        {
            while (true)
            {
                object item = null;
                bool dequeued = model.buffer.TryDequeue(out item);
                if (dequeued)
                {
                    items.Add(item);
                }
                
                if (!dequeued)
                {
                    return items;
                }
                
                if (count >= model.batch)
                {
                    return items;
                }
                
                count = items.Count;
            }
        }
        
        /// <summary>
        /// Writes the queue in batches, recursing after each success until the queue is empty. An
        /// empty dequeue counts as a failure and loops, so a drained queue takes 10 passes to exit.
        /// Each busy error waits 50 ms and adds a failure. After 10 failures it stops, and rows
        /// already dequeued in a failed batch are dropped; any other error is logged.
        /// </summary>
        internal static void RetryFlush(BufferedModel model, int failedCount)
        {
            while (true)
            {
                if (failedCount >= 10)
                {
                    return;
                }
                
                var batch = DequeueBatch(model, new System.Collections.Generic.List<object>(), 0);
                if (batch.Count > 0)
                {
                    // Seq.map is lazy, so insert commands are created only as Execute enumerates
                    // the sequence.
                    var commands = Microsoft.FSharp.Collections.SeqModule.Map<object, System.Data.Common.DbCommand>(new InsertCommandFactory(model), batch);
                    try
                    {
                        model.model.Execute(commands);
                        // After a successful batch, the flush recurses with the same failure
                        // count, so each batch written adds a stack frame until the queue drains.
                        RetryFlush(model, failedCount);
                    }
                    catch (System.Exception ex)
                    {
                        // Only an SQLite busy error is retried. Any other error is logged, drops the
                        // batch and ends the flush.
                        if (ex.GetType().FullName.Contains("SqliteBusyException"))
                        {
                            System.Threading.Thread.Sleep(50);
                            RetryFlush(model, failedCount + 1);
                        }
                        else
                        {
                            BraviNo.Rest.Core.Logic.Log.sysLog.Error(ex);
                        }
                    }
                    
                    // Reached once the nested flush returns, so this level does not start another
                    // pass of its own.
                    return;
                }
                
                // An empty dequeue counts as a failure and the loop retries.
                failedCount = failedCount + 1;
            }
        }
        
        [Serializable]
        internal sealed class BufferFlushTask : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            public BufferedModel owner;
            [DebuggerNonUserCode]
            internal BufferFlushTask(BufferedModel owner)
            {
                this.owner = owner;
            }
            
            /// <summary>
            /// Lets an F# caller run the flush as a unit -&gt; unit function; null is how F#
            /// represents the unit result.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                owner.task();
                return null;
            }
        }
        
        [Serializable]
        internal sealed class InsertCommandFactory : Microsoft.FSharp.Core.FSharpFunc<object, System.Data.Common.DbCommand>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public BufferedModel owner;
            public InsertCommandFactory(BufferedModel owner)
            {
                this.owner = owner;
            }
            
            public override System.Data.Common.DbCommand Invoke(object item)
            {
                // Each queued item becomes an insert command built by the wrapped model, so that
                // model decides the SQL for the item.
                return this.owner.model.CreateInsertCommand(item);
            }
        }
    }
}
