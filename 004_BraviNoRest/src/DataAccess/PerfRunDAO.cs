/*
 * Stores one row per timed request in the PerfRun table and keeps running response statistics in
 * memory as rows arrive. Insert raises the count and folds the row into the totals through
 * StatsUpdater.Accumulate under a lock on the instance, then hands the row to the base DAO. Count,
 * minimum, maximum, average and total response length come from those in-memory totals. The median
 * is computed by SQL over rows matching an AppliesTo value and this instance's procID.
 * SetupBuffering swaps Table for a BufferedModel that wraps the current one, so later table calls
 * go through the buffer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Data.Common;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using BraviNo.Rest.DataAccess;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.Helpers;

namespace BraviNo.Rest.DataAccess
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class PerfRunDAO : DAO<PerfRunDTO>
    {
        internal string key;
        /// <summary>
        /// Process ID written into the median queries as a literal, so those queries only see rows
        /// from this process.
        /// </summary>
        internal int procID;
        /// <summary>
        /// Batch size handed to BufferedModel when buffering is set up.
        /// </summary>
        internal int bufferSize;
        [DefaultValue]
        public int respCount;
        [DefaultValue]
        public int sum;
        [DefaultValue]
        public int min;
        [DefaultValue]
        public int max;
        [DefaultValue]
        public long sumRespLength;
        public PerfRunDAO(string connectionString, string key, int procID, int bufferSize) : base(connectionString)
        {
            this.key = key;
            this.procID = procID;
            this.bufferSize = bufferSize;
            this.ResetComputedStats();
        }

        /// <summary>
        /// Counts the row into the running totals before it is stored.
        /// </summary>
        public override int Insert(PerfRunDTO t)
        {
            // The lock keeps concurrent inserts from losing increments to the count, sum, min and
            // max.
            lock (this)
            {
                this.respCount++;
                StatsUpdater.Accumulate(this, t, null);
            }
            // The base insert runs after the lock is released, so storage itself is not serialized
            // by this lock.
            return base.Insert(t);
        }

        public void SetupBuffering()
        {
            // Wraps whatever Table holds at the moment of the call, so calling this a second time
            // nests one BufferedModel inside another.
            this.Table = new BufferedModel(this.bufferSize, ConnectionString, this.Table);
        
        }
        
        public void ResetComputedStats()
        {
            this.respCount = 0;
            this.sum = 0;
            // Starting value for the minimum, so the first positive elapsed time replaces it. If
            // no positive value arrives, GetMinRespTime returns 1000000.
            this.min = 1000000;
            this.max = 0;
            this.sumRespLength = 0L;
        }
        
        public override String TableName => "PerfRun";
        
        public override int Update(PerfRunDTO t)
        {
            // Updates go straight to Table, keyed by the row's ID, and do not touch the running
            // totals.
            return this.Table.Update(t, t.ID);
        }
        
        public int GetResponseCount()
        {
            return this.respCount;
        }
        
        public double GetTotalRespLength()
        {
            return Convert.ToDouble(this.sumRespLength);
        }
        
        public int GetMinRespTime<T>(T appliesTo)
        {
            // Smallest positive elapsed value since the last reset.
            return this.min;
        }
        
        public int GetMaxRespTime<T>(T appliesTo)
        {
            return this.max;
        }
        
        public double GetAveRespTime<T>(T appliesTo)
        {
            // For example, sum 300 over 4 responses gives 75.0. With no responses this is 0.0/0.0,
            // which is NaN rather than an exception.
            return Convert.ToDouble(this.sum) / Convert.ToDouble(this.respCount);
        }
        
        public double GetMedianRespTime<T>(T appliesTo)
        {
            // The AppliesTo value is bound as parameter @0, while the table name and procID are
            // formatted into the text.
            String cmd = String.Format("SELECT COUNT(*) FROM {0} WHERE AppliesTo=@0 AND ProcessID={1}", this.TableName, this.procID);
            int count = Convert.ToInt32(this.Table.Scalar(cmd, new object[] { appliesTo }));
            // For an even count, the median is the mean of the two middle values. Example: elapsed
            // 10, 20, 30, 40 gives lower 2; cmd1 takes the largest of the two smallest (20), cmd2
            // the smallest of the two largest (30), and the result is 25.
            if (count % 2 == 0)
            {
                var lower = count / 2;
                var cmd1 = String.Format("SELECT MAX(Elapsed) FROM ( \r\n                        SELECT Elapsed FROM\r\n                        {0} \r\n                        WHERE AppliesTo=@0 AND ProcessID={1} \r\n                        ORDER BY Elapsed \r\n                        LIMIT {2} ) ", this.TableName, this.procID, lower);
                var cmd2 = String.Format("SELECT MIN(Elapsed) FROM ( \r\n                        SELECT Elapsed FROM\r\n                        {0} \r\n                        WHERE AppliesTo=@0 AND ProcessID={1} \r\n                        ORDER BY Elapsed DESC\r\n                        LIMIT {2} )", this.TableName, this.procID, lower);
                double res;
                // On any exception, both queries are run once more after 100 ms; a second failure
                // propagates to the caller.
                try
                {
                    res = (Convert.ToDouble(this.Table.Scalar(cmd1, new object[] { appliesTo })) + Convert.ToDouble(this.Table.Scalar(cmd2, new object[] { appliesTo }))) / 2.0;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(100);
                    res = (Convert.ToDouble(this.Table.Scalar(cmd1, new object[] { appliesTo })) + Convert.ToDouble(this.Table.Scalar(cmd2, new object[] { appliesTo }))) / 2.0;
                }
                return res;
            }
            else
            {
                // For an odd count, the middle row's position is ceiling(count/2). Example: 10,
                // 20, 30, 40, 50 gives 3, and the largest of the three smallest is 30.
                var median = Math.Ceiling(Convert.ToDouble(count) / 2);
                var medianCmd = String.Format("SELECT MAX(Elapsed) FROM ( \r\n                        SELECT Elapsed FROM\r\n                        {0} \r\n                        WHERE AppliesTo=@0 AND ProcessID={1} \r\n                        ORDER BY Elapsed \r\n                        LIMIT {2} )", this.TableName, this.procID, median);
                double res;
                try
                {
                    res = Convert.ToDouble(this.Table.Scalar(medianCmd, new object[] { appliesTo }));
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(100);
                    res = Convert.ToDouble(this.Table.Scalar(medianCmd, new object[] { appliesTo }));
                }
                return res;
            }
        }
        
        public int GetStdDevRespTime()
        {
            return 1;
        }
        
        public void ClearPerfTable<TAppliesTo, TProcID>(TAppliesTo appliesTo, TProcID procID)
        {
            // Both filters are bound as parameters here, unlike the median queries, which format
            // ProcessID into the text.
            var cmd = String.Format("DELETE FROM {0} WHERE AppliesTo=@0 AND ProcessID = @1", this.TableName);
            this.Table.Execute(cmd, new object[] { appliesTo, procID });
        }
        
        public void CreateTable()
        {
            // IF NOT EXISTS lets this run on every start without error; the AppliesTo, ProcessID
            // and Elapsed columns are the ones the queries above filter and sort on.
            var sql = "\r\n              CREATE TABLE IF NOT EXISTS [PerfRun] (\r\n                  [ID] INTEGER PRIMARY KEY ON CONFLICT FAIL AUTOINCREMENT, \r\n                  [ThreadName] VARCHAR, \r\n                  [AppliesTo] VARCHAR, \r\n                  [ProcessID] INTEGER, \r\n                  [Elapsed] INTEGER, \r\n                  [RequestLength] INTEGER, \r\n                  [ResponseLength] INTEGER, \r\n                  [ResponseCode] VARCHAR, \r\n                  [CreatedBy] VARCHAR, \r\n                  [CreatedDate] TIMESTAMP, \r\n                  [UpdatedBy] VARCHAR, \r\n                  [UpdatedDate] TIMESTAMP);\r\n            ";
            this.Table.Execute(sql);
        }
    }
}
