/*
 * Constructors that capture the strategy and call. createUser builds one VirtualUserRunner per
 * user, and setupRampupTimer builds one RampupTickHandler.
 */
namespace BraviNo.Rest.Run.Perf {
  internal static partial class StrategyHelpers {
    internal sealed partial class VirtualUserRunner {
      internal VirtualUserRunner(BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy, BraviNo.Rest.Run.RestCop.RestCall req) {
        this.strategy = strategy;
        this.req = req;
      }
    }

    internal sealed partial class RampupTickHandler {
      /// <summary>
      /// The timer passed in is the one setupRampupTimer has just created, before init stores it as
      /// rampupTimer.
      /// </summary>
      internal RampupTickHandler(BraviNo.Rest.Run.Perf.SimpleTestStrategy strategy, BraviNo.Rest.Run.RestCop.RestCall req, System.Timers.Timer timer) {
        this.strategy = strategy;
        this.req = req;
        this.timer = timer;
      }
    }
  }
}
