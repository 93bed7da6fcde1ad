namespace BraviNo.Rest.Run.Perf {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Reactive.Subjects;
  using System.Threading;
  using System.Threading.Tasks;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using RestSharp;
  using BraviNo.Rest.Core.Logic;
  using BraviNo.Rest.DataAccess;

  [Serializable()]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class SimpleTestStrategy : ITestStrategy {
    /// <summary>
    /// appliesTo2 backs AppliesTo; the rows of the test are stored and cleared under it, while
    /// appliesTo keeps the name the strategy was created with.
    /// </summary>
    internal string appliesTo;
    internal PerfRunDAO dao;
    internal List<Task> tasks;
    internal Subject<BraviNo.Rest.Run.RestCop.RestCall> respSubject;
    internal Subject<string> logSubject;
    /// <summary>
    /// Read by every virtual user loop after each call; a user finishes the call in progress before
    /// it sees false, so a stop never cuts a request short.
    /// </summary>
    internal bool canContinue;
    internal int vUserCount;
    internal string appliesTo2;
    internal int delayPerCallMsec;
    internal int durationMsec;
    internal int rampup;
    /// <summary>
    /// Fires once after the test duration; its interval is set from durationMsec in init, so
    /// Duration must be set before Init to take effect.
    /// </summary>
    internal System.Timers.Timer testTimer;
    internal int bytesPerSec;
    internal int respPerSec;
    internal int curProc;
    internal object key;
    /// <summary>
    /// Replaced on every init when rampup is non-zero; Stop and ForceStop dispose it, so it must
    /// exist before either is called.
    /// </summary>
    internal System.Timers.Timer rampupTimer;

    public static BraviNo.Rest.Run.Perf.SimpleTestStrategy Create(string appliesTo, int vUserCount, int durationMsec, int delayPerCallMsec, int rampup) {
      return new SimpleTestStrategy(appliesTo, vUserCount, durationMsec, delayPerCallMsec, rampup);
    }
    public double CurrentAveResponse {
      get { return dao.GetAveRespTime<Unit>(null); }
    }
    public int CurrentMinResponse {
      get { return dao.min; }
    }
    public int CurrentMaxResponse {
      get { return dao.max; }
    }
    public int CurrentResponseCount {
      get { return dao.GetResponseCount(); }
    }
    public int CurrentResponsePerSec {
      get { return respPerSec; }
    }
    public int CurrentBytesPerSec {
      get { return bytesPerSec; }
    }
    public int Rampup {
      get { return rampup; }
      set { rampup = value; }
    }
    public Subject<string> Log {
      get { return logSubject; }
    }
    public Subject<BraviNo.Rest.Run.RestCop.RestCall> CallState {
      get { return respSubject; }
    }
    public int VirtualUsersCount {
      get { return vUserCount; }
      set { vUserCount = value; }
    }
    public string AppliesTo {
      get { return appliesTo2; }
      set { appliesTo2 = value; }
    }
    public int Duration {
      get { return durationMsec; }
      set { durationMsec = value; }
    }
    public int DelayPerCall {
      get { return delayPerCallMsec; }
      set { delayPerCallMsec = value; }
    }

    string ITestStrategy.Name {
      get { return "Basic"; }
    }

    /// <summary>
    /// Order matters: canContinue is set before init starts users or ramp-up, so a user whose first
    /// call is back early keeps calling; the rates and computed stats are reset afterwards.
    /// </summary>
    void ITestStrategy.Init(BraviNo.Rest.Run.RestCop.RestCall req) {
      logSubject.OnNext("Initializing test strategy");
      canContinue = true;
      init(req);
      respPerSec = 0;
      dao.ResetComputedStats();
    }

    /// <summary>
    /// Users created in Init are already calling, with canContinue already set; this starts the
    /// test's duration.
    /// </summary>
    void ITestStrategy.Execute() {
      logSubject.OnNext("Executing test");
      testTimer.Start();
      canContinue = true;
    }

    /// <summary>
    /// Blocks until every user task ends, which takes up to one call plus one DelayPerCall after
    /// canContinue goes false.
    /// </summary>
    void ITestStrategy.Stop() {
      canContinue = false;
      testTimer.Stop();
      rampupTimer.Stop();
      rampupTimer.Dispose();
      logSubject.OnNext("Test stopped");
      SeqModule.Iterate<Task>(new StrategyHelpers.TaskWaiter(), tasks);
    }

    /// <summary>
    /// Same as Stop but returns without waiting for user tasks, so users may still record a last
    /// result afterwards.
    /// </summary>
    void ITestStrategy.ForceStop() {
      canContinue = false;
      logSubject.OnNext("Test stopped");
      testTimer.Stop();
      rampupTimer.Stop();
      rampupTimer.Dispose();
    }

    ValidationState ITestStrategy.ValidateResponse(IRestResponse resp) {
      return validateResp<IRestResponse>(resp);
    }

    IRestRequest ITestStrategy.ModifyRequest(IRestRequest req) {
      return req;
    }

    /// <summary>
    /// Every response passes; the argument is never read, which is why the user loop can pass null.
    /// </summary>
    internal ValidationState validateResp<T>(T resp) {
      ValidationState state = new ValidationState(false);
      state.IsPass = true;
      return state;
    }

    internal void storeTestData(BraviNo.Rest.Run.RestCop.RestCall req) {
      PerfRunDTO dto = new PerfRunDTO();
      dto.ProcessID = curProc;
      dto.AppliesTo = appliesTo2;
      dto.Elapsed = Convert.ToInt32(req.elapsed.TotalMilliseconds);
      // Fixed at 1 for every row; the real request size is not recorded.
      dto.RequestLength = 1;
      dto.ResponseCode = Enum.GetName(typeof(System.Net.HttpStatusCode), req.resp.StatusCode);
      // ContentLength may be -1 when the server sends no length, and that value is stored as is.
      dto.ResponseLength = Convert.ToInt32(req.resp.ContentLength);
      dto.ThreadName = Thread.CurrentThread.Name;
      dao.Insert(dto);
    }

    internal void createUser(BraviNo.Rest.Run.RestCop.RestCall req) {
      // Each user is a blocking loop, so it gets its own thread rather than waiting for the pool.
      Task task = Task.Factory.StartNew(new Action(new StrategyHelpers.VirtualUserRunner(this, req).Invoke), TaskCreationOptions.LongRunning);
      logSubject.OnNext("Creating virtual user");
      tasks.Add(task);
    }

    internal System.Timers.Timer setupRampupTimer(BraviNo.Rest.Run.RestCop.RestCall req) {
      // The rampup value is the gap in milliseconds between adding users, e.g. 500 with 10 users
      // adds one every half second.
      System.Timers.Timer timer = new System.Timers.Timer(Convert.ToDouble(rampup));
      timer.Enabled = false;
      Microsoft.FSharp.Control.IEvent<System.Timers.ElapsedEventHandler, System.Timers.ElapsedEventArgs> elapsed =
        Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.Timers.ElapsedEventHandler, System.Timers.ElapsedEventArgs>(
          new StrategyHelpers.RampupTimerSubscriber(timer),
          new StrategyHelpers.RampupTimerUnsubscriber(timer),
          new StrategyHelpers.RampupHandlerFactory());
      FSharpFunc<System.Timers.ElapsedEventArgs, Unit> handler = new StrategyHelpers.RampupTickHandler(this, req, timer);
      Microsoft.FSharp.Control.CommonExtensions.AddToObservable<System.Timers.ElapsedEventArgs>(elapsed, handler);
      return timer;
    }

    /// <summary>
    /// Clears rows for this process id and AppliesTo before the run, so stats only cover the new
    /// test.
    /// </summary>
    internal void init(BraviNo.Rest.Run.RestCop.RestCall req) {
      req.startTime = DateTime.UtcNow;
      tasks.Clear();
      testTimer.Stop();
      testTimer.Interval = Convert.ToDouble(durationMsec);
      dao.ClearPerfTable<string, int>(appliesTo2, curProc);
      rampupTimer.Dispose();
      // Zero rampup starts all vUserCount users at once, each sharing the same req object.
      if (rampup == 0) {
        for (int i = 1; i <= vUserCount; i++) {
          createUser(req);
        }
        return;
      }
      rampupTimer = setupRampupTimer(req);
      rampupTimer.Start();
    }
  }

}
