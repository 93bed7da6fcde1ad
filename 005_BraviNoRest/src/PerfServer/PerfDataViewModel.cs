/*
 * Carries one agent's latest performance summary for display: the agent's client view model,
 * counts and timing statistics, the strategy under test, and the HTTP response codes with their
 * counts. Each settable statistic raises a change notification only when its value differs.
 * ResponseCodes is one collection, created with the object, so callers fill it with Add instead of
 * replacing it. ViewHttpCodesCommand stays null until SetupViewHttpCodesCommand is called. After
 * that, each execution posts a message on the bus that carries this object's client and its code
 * collection.
 */
using System;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Lib.Services;
using BraviNo.Rest.Core;

namespace BraviNo.Rest.PerfServer
{
	public class PerfDataViewModel : ReactiveObject
	{
		public PerfClientViewModel PerfClient
		{
			get
			{
				return _PerfClient;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.PerfClient, ref _PerfClient, value );
			}
		}
		private PerfClientViewModel _PerfClient;


		/// <summary>
		/// There is no setter, so every reader and binding sees the single instance created below.
		/// Its contents change only through Add.
		/// </summary>
		public ReactiveCollection<ResponseCodesViewModel> ResponseCodes
		{
			get
			{
				return _ResponseCodes;
			}
		}

		ReactiveCollection<ResponseCodesViewModel> _ResponseCodes = new ReactiveCollection<ResponseCodesViewModel>();



		public int TotalSeconds
		{
			get
			{
				return _TotalSeconds;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.TotalSeconds, ref _TotalSeconds, value );
			}
		}
		private int _TotalSeconds;

		public int MaxRespTime
		{
			get
			{
				return _MaxRespTime;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.MaxRespTime, ref _MaxRespTime, value );
			}
		}
		private int _MaxRespTime;

		public int MinRespTime
		{
			get
			{
				return _MinRespTime;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.MinRespTime, ref _MinRespTime, value );
			}
		}
		private int _MinRespTime;

		public int ValidationFailures
		{
			get
			{
				return _ValidationFailures;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.ValidationFailures, ref _ValidationFailures, value );
			}
		}
		private int _ValidationFailures;

		public double Average
		{
			get
			{
				return _Average;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.Average, ref _Average, value );
			}
		}
		private double _Average;

		public double RespPerUnitTime
		{
			get
			{
				return _RespPerUnitTime;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.RespPerUnitTime, ref _RespPerUnitTime, value );
			}
		}
		private double _RespPerUnitTime;

		public double BytesPerUnitTime
		{
			get
			{
				return _BytesPerUnitTime;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.BytesPerUnitTime, ref _BytesPerUnitTime, value );
			}
		}
		private double _BytesPerUnitTime;

		public double StdDeviation
		{
			get
			{
				return _StdDeviation;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.StdDeviation, ref _StdDeviation, value );
			}
		}
		private double _StdDeviation;

		public double Median
		{
			get
			{
				return _Median;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.Median, ref _Median, value );
			}
		}
		private double _Median;

		public string ExecutionTime
		{
			get
			{
				return _ExecutionTime;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.ExecutionTime, ref _ExecutionTime, value );
			}
		}
		private string _ExecutionTime;

		public int AgentCount
		{
			get
			{
				return _AgentCount;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.AgentCount, ref _AgentCount, value );
			}
		}
		private int _AgentCount;

		public int ResponseCount
		{
			get
			{
				return _ResponseCount;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.ResponseCount, ref _ResponseCount, value );
			}
		}
		private int _ResponseCount;



		/// <summary>
		/// This property raises no change notification, so a binding that read it as null before
		/// SetupViewHttpCodesCommand ran does not pick up the new command.
		/// </summary>
		public ReactiveCommand ViewHttpCodesCommand { get; set; }

		/// <summary>
		/// Each call creates a new command. When the command runs, the subscription reads
		/// PerfClient and the live ResponseCodes collection at that moment, not at setup time.
		/// </summary>
		internal void SetupViewHttpCodesCommand()
		{
			ViewHttpCodesCommand = new ReactiveCommand();
			ViewHttpCodesCommand.Subscribe( _ => 
			{ 
				RestBus.send( new ShowHttpCodesMessage { Client = this.PerfClient, ResponseCodes = this.ResponseCodes } );
			} );
		}

		/// <summary>
		/// This is a plain auto-property, so assigning it raises no change notification, unlike the
		/// statistics above.
		/// </summary>
		public BraviNo.Lib.Services.TestStrategy TestStrategy { get; set; }
	}

	/// <summary>
	/// One HTTP status code, kept as a string, and the number of responses that carried it.
	/// </summary>
	public class ResponseCodesViewModel : ReactiveObject
	{
		public string HttpCode
		{
			get
			{
				return _HttpCode;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.HttpCode, ref _HttpCode, value );
			}
		}
		private string _HttpCode;

		public int Count
		{
			get
			{
				return _Count;
			}
			set
			{
				this.RaiseAndSetIfChanged( x => x.Count, ref _Count, value );
			}
		}
		private int _Count;
	}
}
