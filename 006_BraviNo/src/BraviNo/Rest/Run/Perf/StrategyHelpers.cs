/*
 * Helpers that drive a timed performance test on a shared SimpleTestStrategy. Each virtual user
 * runs RunUserLoop, which repeats one RestCall, publishes and stores its result and updates the
 * strategy's rates until the strategy's canContinue flag is cleared. Two System.Timers.Timer
 * instances drive the run, one for the test length and one for ramp-up. The remaining classes turn
 * those timers' Elapsed events into F# functions, so handlers can be attached and detached. The
 * test timer's handler ends the run, and the ramp-up timer's handler adds users until vUserCount
 * is reached.
 */
namespace BraviNo.Rest.Run.Perf {
  using System;
  using System.Linq;
  using System.Diagnostics;
  using System.Threading.Tasks;
  using System.Runtime.CompilerServices;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Control;

  internal static partial class StrategyHelpers {

    [Serializable()]
    [SpecialName()]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class LogInfoAction {
      public LogInfoAction() { }
      /// <summary>
      /// Forwards each message unchanged to the perf log, so it can serve as a plain string
      /// handler.
      /// </summary>
      internal void Invoke(string s) {
        BraviNo.Rest.Core.Logic.Log.perfLog.Info(s);
      }
    }

    /// <summary>
    /// Rates are whole units per second, with Convert.ToInt32 rounding to the nearest integer. For
    /// example, 1500 bytes over 2 seconds gives 750. A zero-length span makes the quotient
    /// non-finite, and Convert.ToInt32 then throws OverflowException.
    /// </summary>
    internal static void ComputeRates(BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy, TimeSpan span, Unit unitVar0) {
      strategy.bytesPerSec = Convert.ToInt32(strategy.dao.GetTotalRespLength() / span.TotalSeconds);
      strategy.respPerSec = Convert.ToInt32(Convert.ToDouble(strategy.dao.GetResponseCount()) / span.TotalSeconds);
    }

    internal static void RunUserLoop(BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy, BraviNo.Rest.Run.RestCop.RestCall req, Unit unitVar0) {
      // The body always runs at least once, because canContinue is checked only after a call's
      // result has been fully processed.
      while (true) {
        req.Run();
        strategy.validateResp<Unit>(null);
        // Tags the result with how many user tasks exist at this moment. During ramp-up this count
        // grows from call to call.
        req.userCount = strategy.tasks.Count;
        strategy.respSubject.OnNext(req);
        strategy.storeTestData(req);
        strategy.computeRates(req);
        // TestCompletedHandler clears this flag from a timer thread. A user therefore finishes its
        // current call, including publishing and storing it, before it exits.
        if (!strategy.canContinue) {
          break;
        }
        if (strategy.delayPerCallMsec > 0) {
          // Sleep blocks this user's thread, so the delay lowers the request rate per user rather
          // than freeing the thread.
          System.Threading.Thread.Sleep(strategy.delayPerCallMsec);
        }
      }
    }

    [Serializable()]
    internal sealed class TimerSubscriber : FSharpFunc<System.Timers.ElapsedEventHandler, Unit> {
      public System.Timers.Timer timer;
      [DebuggerNonUserCode()]
      internal TimerSubscriber(System.Timers.Timer timer) {
        this.timer = timer;
      }
      /// <summary>
      /// Paired with TimerUnsubscriber, this gives add and remove functions for the Elapsed event.
      /// </summary>
      public override Unit Invoke(System.Timers.ElapsedEventHandler eventDelegate) {
        timer.Elapsed += eventDelegate; return null;
      }
    }

    [Serializable()]
    internal sealed class TimerUnsubscriber : FSharpFunc<System.Timers.ElapsedEventHandler, Unit> {
      public System.Timers.Timer timer;
      [DebuggerNonUserCode()]
      internal TimerUnsubscriber(System.Timers.Timer timer) {
        this.timer = timer;
      }
      public override Unit Invoke(System.Timers.ElapsedEventHandler eventDelegate) {
        timer.Elapsed -= eventDelegate; return null;
      }
    }

    [Serializable()]
    [SpecialName()]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ElapsedCallbackWrapper {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>> callback;
      public ElapsedCallbackWrapper(FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>> callback) {
        this.callback = callback;
      }
      internal void Invoke(Object sender, System.Timers.ElapsedEventArgs args) {
        // InvokeFast applies the curried sender-then-args function to both arguments in one call.
        // This lets it match the two-argument ElapsedEventHandler signature.
        FSharpFunc<object, System.Timers.ElapsedEventArgs>.InvokeFast<Unit>(callback, sender, args);
      }
    }

    [Serializable()]
    internal sealed class ElapsedHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>>, System.Timers.ElapsedEventHandler> {
      [DebuggerNonUserCode()]
      internal ElapsedHandlerFactory() { }
      /// <summary>
      /// Each call wraps the callback in a new delegate. Removing a handler therefore needs that
      /// same delegate instance, not a second one built from the same callback.
      /// </summary>
      public override System.Timers.ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>> callback) {
        return new System.Timers.ElapsedEventHandler(new ElapsedCallbackWrapper(callback).Invoke);
      }
    }

    [Serializable()]
    internal sealed class TestCompletedHandler : FSharpFunc<System.Timers.ElapsedEventArgs, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy;
      public System.Timers.Timer timer;
      public override Unit Invoke(System.Timers.ElapsedEventArgs args) {
        // Stopping the timer first keeps it from firing again. The log message is sent before
        // users are told to stop.
        timer.Stop(); strategy.logSubject.OnNext("Test completed"); strategy.canContinue = false; return null;
      }
    }

    [Serializable()]
    internal sealed class TaskWaiter : FSharpFunc<Task, Unit> {
      [DebuggerNonUserCode()]
      internal TaskWaiter() { }
      public override Unit Invoke(Task t) {
        // Blocks the caller until the task ends. A fault in the task surfaces here as an
        // AggregateException from Wait.
        t.Wait(); return null;
      }
    }

    [Serializable()]
    [SpecialName()]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class VirtualUserRunner {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy;
      public BraviNo.Rest.Run.RestCop.RestCall req;
      /// <summary>
      /// Runs one virtual user's whole request loop on the caller's thread. It returns only once
      /// canContinue is false.
      /// </summary>
      internal void Invoke() {
        StrategyHelpers.RunUserLoop(strategy, req, null);
      }
    }

    [Serializable()]
    internal sealed class RampupTimerSubscriber : FSharpFunc<System.Timers.ElapsedEventHandler, Unit> {
      public System.Timers.Timer timer;
      [DebuggerNonUserCode()]
      internal RampupTimerSubscriber(System.Timers.Timer timer) {
        this.timer = timer;
      }
      public override Unit Invoke(System.Timers.ElapsedEventHandler eventDelegate) {
        timer.Elapsed += eventDelegate; return null;
      }
    }

    [Serializable()]
    internal sealed class RampupTimerUnsubscriber : FSharpFunc<System.Timers.ElapsedEventHandler, Unit> {
      public System.Timers.Timer timer;
      [DebuggerNonUserCode()]
      internal RampupTimerUnsubscriber(System.Timers.Timer timer) {
        this.timer = timer;
      }
      public override Unit Invoke(System.Timers.ElapsedEventHandler eventDelegate) {
        timer.Elapsed -= eventDelegate; return null;
      }
    }

    [Serializable()]
    [SpecialName()]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class RampupCallbackWrapper {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>> callback;
      public RampupCallbackWrapper(FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>> callback) {
        this.callback = callback;
      }
      internal void Invoke(Object sender, System.Timers.ElapsedEventArgs args) {
        FSharpFunc<object, System.Timers.ElapsedEventArgs>.InvokeFast<Unit>(callback, sender, args);
      }
    }

    [Serializable()]
    internal sealed class RampupHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>>, System.Timers.ElapsedEventHandler> {
      [DebuggerNonUserCode()]
      internal RampupHandlerFactory() { }
      /// <summary>
      /// Same adaptation as ElapsedHandlerFactory, used for the ramp-up timer's handlers.
      /// </summary>
      public override System.Timers.ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Timers.ElapsedEventArgs, Unit>> callback) {
        return new System.Timers.ElapsedEventHandler(new RampupCallbackWrapper(callback).Invoke);
      }
    }

    [Serializable()]
    internal sealed partial class RampupTickHandler : FSharpFunc<System.Timers.ElapsedEventArgs, Unit> {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy;
      public BraviNo.Rest.Run.RestCop.RestCall req;
      public System.Timers.Timer timer;
      public override Unit Invoke(System.Timers.ElapsedEventArgs args) {
        // Each tick adds one user, then keeps the timer enabled only while fewer tasks exist than
        // vUserCount. For example, with vUserCount 3, the tick that brings tasks.Count to 3 sets
        // Enabled to false, and ramp-up stops.
        strategy.createUser(req); timer.Enabled = strategy.tasks.Count < strategy.vUserCount; return null;
      }
    }
  }
}
