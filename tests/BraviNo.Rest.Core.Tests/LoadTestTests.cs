/*
 * Drives the load-test strategy against a LocalServer. SimpleTestStrategy runs virtual users that
 * repeat one RestCall, stores each timing in the PerfRun table through its DAO, and keeps live
 * statistics. Each instance's unique tab name is the AppliesTo, so rows and statistics belong to
 * that test only. The order is Init with a call, Execute, then Stop or ForceStop; progress is
 * observed through the Log and CallState streams and the tasks list. Further tests cover DAO
 * buffering and the network counter reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Run;
using BraviNo.Rest.Run.Perf;
using RestSharp;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class LoadTestTests : IDisposable
    {
        readonly LocalServer server = new LocalServer();
        readonly string tab = Wait.Unique("load");

        public LoadTestTests()
        {
            Initialization.exec();
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Every call is a GET to /load with this test's tab as AppliesTo and no headers, body,
        /// files or script.
        /// </summary>
        RestCop.RestCall Call() => new RestCop.RestCall(server.Url("/load"), new Dictionary<string, string>(), "", false, Method.GET,
            new ClientConfig { AppliesTo = tab }, new List<Tuple<string, string>>(), "");

        /// <summary>
        /// Reads one aggregate over the rows this strategy wrote, filtered by its AppliesTo and
        /// current process id as parameters; what goes into the SQL text, so only the fixed
        /// aggregate expressions used below are passed.
        /// </summary>
        long Rows(SimpleTestStrategy s, string what) =>
            Convert.ToInt64(s.dao.Table.Scalar($"SELECT {what} FROM PerfRun WHERE AppliesTo=@0 AND ProcessID=@1", s.AppliesTo, s.curProc));

        [Fact]
        public void TwoUserRunStoresEachCallAndKeepsLiveStats()
        {
            // Each answer waits 20 ms and has a 10-byte body, which SUM(ResponseLength) is checked
            // against.
            server.Respond = r => { Thread.Sleep(20); return (200, "0123456789", new string[0]); };
            var strategy = SimpleTestStrategy.Create(tab, 2, 1000, 50, 0);
            ITestStrategy test = strategy;
            var log = new List<string>();
            var calls = 0;
            // Stays -1 until "Test completed" is logged, then holds how many user tasks had
            // finished by then.
            var endedEarly = -1;
            // A slow log reader holds Execute until each user's first call is back; at completion no user may have ended.
            strategy.Log.Subscribe(m =>
            {
                log.Add(m);
                if (m == "Executing test") { Wait.For(() => calls >= 2); Thread.Sleep(100); }
                if (m == "Test completed") endedEarly = strategy.tasks.Count(t => t.IsCompleted);
            });
            // Fires once per finished call; Interlocked because users run on separate threads.
            strategy.CallState.Subscribe(c => Interlocked.Increment(ref calls));

            test.Init(Call());
            test.Execute();
            Assert.True(Wait.For(() => log.Contains("Test completed")));
            test.Stop();

            Assert.Equal(0, endedEarly);
            Assert.True(calls >= 2);
            // Each call counted by CallState wrote exactly one row.
            Assert.Equal(calls, Rows(strategy, "COUNT(*)"));
            Assert.Equal(calls, strategy.CurrentResponseCount);
            Assert.Equal(Rows(strategy, "MIN(Elapsed)"), strategy.CurrentMinResponse);
            Assert.Equal(Rows(strategy, "MAX(Elapsed)"), strategy.CurrentMaxResponse);
            // The live average must equal SUM over count to 6 decimal places.
            Assert.Equal(Rows(strategy, "SUM(Elapsed)") / (double)calls, strategy.CurrentAveResponse, 6);
            Assert.InRange(strategy.CurrentResponsePerSec, 1, calls);
            // Ten bytes per response.
            Assert.Equal(10 * calls, Rows(strategy, "SUM(ResponseLength)"));
            var elapsed = strategy.dao.FetchBy(r => r.AppliesTo == tab).Select(r => r.Elapsed).OrderBy(e => e).ToList();
            // Middle value for odd counts, mean of the two middle ones for even: elapsed
            // [10,20,30,40] gives (20+30)/2 = 25.
            var median = calls % 2 == 1 ? elapsed[calls / 2] : (elapsed[calls / 2 - 1] + elapsed[calls / 2]) / 2.0;
            Assert.Equal(median, strategy.dao.GetMedianRespTime(strategy.AppliesTo));
            // Log order: init, one creation line per user, then execute.
            Assert.Equal(new[] { "Initializing test strategy", "Creating virtual user", "Creating virtual user", "Executing test" }, log.Take(4));
            Assert.Equal("Test stopped", log.Last());
            // The same message also reaches the stored log under "Perf".
            Assert.True(Wait.For(() => LogCop.search("Executing test", "Perf").Any()));
        }

        [Fact]
        public void RampupAddsOneUserPerTickUntilTheCount()
        {
            server.Respond = r => (200, "ok", new string[0]);
            var strategy = SimpleTestStrategy.Create(tab, 3, 5000, 100, 400);
            ITestStrategy test = strategy;

            // Earlier tests' buffer flushes can hold the few pool threads the ramp-up timer ticks on.
            ThreadPool.SetMinThreads(16, 16);
            test.Init(Call());
            test.Execute();
            // Right after Execute no user exists yet; users are added later, on timer ticks.
            Assert.Empty(strategy.tasks);
            Assert.True(Wait.For(() => strategy.tasks.Count == 1));
            Assert.True(Wait.For(() => strategy.tasks.Count == 3));
            // After a further pause the count is still three, so ramp-up stops at the user count.
            Thread.Sleep(900);
            Assert.Equal(3, strategy.tasks.Count);
            test.Stop();
        }

        [Fact]
        public void StopWaitsForTheUsersAndForceStopDoesNot()
        {
            // Each answer takes 400 ms, so 100 ms after Execute the user is still mid-call.
            server.Respond = r => { Thread.Sleep(400); return (200, "slow", new string[0]); };
            var strategy = SimpleTestStrategy.Create(tab, 1, 5000, 0, 0);
            ITestStrategy test = strategy;

            test.Init(Call());
            test.Execute();
            Thread.Sleep(100);
            // ForceStop returns while the user's call is still open; that task finishes
            // afterwards.
            test.ForceStop();
            Assert.Contains(strategy.tasks, t => !t.IsCompleted);
            Assert.True(Wait.For(() => strategy.tasks.All(t => t.IsCompleted)));

            // The same strategy is run again after a force stop.
            test.Init(Call());
            test.Execute();
            Thread.Sleep(100);
            // Stop returns only after every user task has completed.
            test.Stop();
            Assert.All(strategy.tasks, t => Assert.True(t.IsCompleted));
        }

        [Fact]
        public void BufferedInsertsReachTheTableAfterTheFlush()
        {
            var dao = new PerfRunDAO(AppConfig.connectionString, tab, 1, 2);
            dao.CreateTable();
            dao.SetupBuffering();
            for (int i = 1; i <= 5; i++)
            {
                dao.Insert(new PerfRunDTO { AppliesTo = tab, ProcessID = 1, Elapsed = i });
            }

            // The count reads 5 right after the inserts, while rows may still be buffered; the
            // table is polled until all five arrive.
            Assert.Equal(5, dao.GetResponseCount());
            Assert.True(Wait.For(() => dao.FetchBy(r => r.AppliesTo == tab).Count() == 5));
            // All five values arrive, each exactly once.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, dao.FetchBy(r => r.AppliesTo == tab).Select(r => r.Elapsed).OrderBy(e => e));
        }

        [Fact]
        public void CounterReaderFailsWhileThisProcessHasNoCounterInstance()
        {
            // The counters window retries the reader until it succeeds, so it must not succeed empty.
            Assert.ThrowsAny<Exception>(() => new NetworkPerfCounterReader());
        }
    }
}
