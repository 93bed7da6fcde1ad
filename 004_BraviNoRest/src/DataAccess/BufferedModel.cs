using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.Helpers;

namespace BraviNo.Rest.DataAccess
{
    /// <summary>
    /// A table model whose inserts wait in a queue and reach the inner model in batches, through
    /// BufferFlushing.RetryFlush; every other call goes straight to the table.
    /// </summary>
    [Serializable]
    public class BufferedModel : TableModel
    {
        internal ConcurrentQueue<object> buffer = new ConcurrentQueue<object>();
        internal int batch;
        internal TableModel model;

        public BufferedModel(int batch, string connectionString, TableModel model)
            : base(connectionString, model.tableName, model.rowType)
        {
            this.batch = batch;
            this.model = model;
        }

        /// <summary>
        /// Queues the row and schedules a flush; the row has no ID yet, so 0 is returned.
        /// </summary>
        public override int Insert(object o)
        {
            buffer.Enqueue(o);
            Task.Factory.StartNew(() => new BufferFlushing.BufferFlushTask(this).Invoke(null));
            return 0;
        }

        internal void task()
        {
            BufferFlushing.RetryFlush(this, 0);
        }
    }
}
