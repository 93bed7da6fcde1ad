namespace BraviNo.Rest.Run.Perf {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Reactive.Subjects;
  using System.Threading.Tasks;
  using Microsoft.FSharp.Core;
  using BraviNo.Rest.Core.Config;
  using BraviNo.Rest.DataAccess;

  public partial class SimpleTestStrategy {
    /// <summary>
    /// The batch size of the DAO's buffered inserts. The strategy stores each call at once, so the
    /// median sees every call.
    /// </summary>
    internal const int bufferSize = 100;

    /// <summary>
    /// The test's rows are kept in the PerfRun table under appliesTo and this process's id; its
    /// log goes to the perf log.
    /// </summary>
    internal SimpleTestStrategy(string appliesTo, int vUserCount, int durationMsec, int delayPerCallMsec, int rampup) {
      this.appliesTo = appliesTo;
      this.appliesTo2 = appliesTo;
      this.vUserCount = vUserCount;
      this.durationMsec = durationMsec;
      this.delayPerCallMsec = delayPerCallMsec;
      this.rampup = rampup;
      this.curProc = Process.GetCurrentProcess().Id;
      this.dao = new PerfRunDAO(AppConfig.connectionString, appliesTo, curProc, bufferSize);
      this.dao.CreateTable();
      this.tasks = new List<Task>();
      this.respSubject = new Subject<RestCop.RestCall>();
      this.logSubject = new Subject<string>();
      this.logSubject.Subscribe(new StrategyHelpers.LogInfoAction().Invoke);
      this.testTimer = new System.Timers.Timer(Convert.ToDouble(durationMsec)) { AutoReset = false };
      var elapsed = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.Timers.ElapsedEventHandler, System.Timers.ElapsedEventArgs>(
          new StrategyHelpers.TimerSubscriber(testTimer),
          new StrategyHelpers.TimerUnsubscriber(testTimer),
          new StrategyHelpers.ElapsedHandlerFactory());
      Microsoft.FSharp.Control.CommonExtensions.AddToObservable<System.Timers.ElapsedEventArgs>(elapsed,
          new StrategyHelpers.TestCompletedHandler { strategy = this, timer = testTimer });
      this.rampupTimer = new System.Timers.Timer();
    }

    /// <summary>
    /// Rates over the time since the test started.
    /// </summary>
    internal void computeRates(RestCop.RestCall req) {
      StrategyHelpers.ComputeRates(this, DateTime.UtcNow - req.startTime, null);
    }
  }
}
