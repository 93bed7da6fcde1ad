using BraviNo.Lib.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using BraviNo.Rest.PerfServer;
using BraviNo.Rest.Core;

namespace BraviNo.PerfService
{
	/// <summary>
	/// Process-wide singleton that lets code outside the WCF service raise start or stop for all
	/// agents. CentralPerfService subscribes to both events in its constructor.
	/// </summary>
	public class Signal 
	{
		private static Signal _sig;

		private static object key = new Object();

		public static Signal Instance 
		{
			get
			{
				// The lock makes sure only one instance is created, even when several threads read
				// Instance at once.
				lock(key)
				{
					if (_sig == null)
					{
						_sig = new Signal();
					}
				}

				return _sig;
			}
		}

		public delegate void StartAll(object sender, EventArgs args );
		public event StartAll _StartAll;

		public delegate void StopAll(object sender, EventArgs args );
		public event StopAll _StopAll;

		public void InvokeStopAll( object sender, EventArgs args )
		{
			// With no subscriber the call does nothing.
			if( _StopAll != null )
			{
				_StopAll( sender, args );
			}
		}

		public void InvokeStartAll( object sender, EventArgs args )
		{
			if( _StartAll != null )
			{
				_StartAll( sender, args );
			}
		}

		private Signal() {}
	}


	/// <summary>
	/// One service object serves every agent, and calls may run in parallel. Every use of _clients
	/// locks on this.
	/// </summary>
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.Single, ConcurrencyMode=ConcurrencyMode.Multiple)]
	public class CentralPerfService : ICentralPerfService
	{
		/// <summary>
		/// Each entry pairs an agent's description with its duplex callback channel, which StartAll
		/// and StopAll use to drive it.
		/// </summary>
		private List<Tuple<PerfClient, IClientOps>> _clients = new List<Tuple<PerfClient, IClientOps>>();

		/// <summary>
		/// Routes Signal.InvokeStartAll and InvokeStopAll to this instance's StartAll and StopAll.
		/// </summary>
		public CentralPerfService()
		{
			// Setup signals
			//
			Signal.Instance._StartAll += new Signal.StartAll( ( _, __ ) =>
															  {
																  this.StartAll();
															  } );

			Signal.Instance._StopAll += new Signal.StopAll( ( _, __ ) =>
															{
																this.StopAll();
															} );
		}

		public void CheckIn( PerfClient client )
		{
			string sessionId = OperationContext.Current.SessionId;
			// OperationContext.Current is only available inside the incoming call, so the callback
			// channel is captured here.
			var callback = OperationContext.Current.GetCallbackChannel<IClientOps>();

			lock (this)
			{
				// A repeated check-in with a known ID sends no "Ready" status and adds no second
				// entry. Its new callback channel replaces the old one.
				if( _clients.FirstOrDefault( c => c.Item1.ID == client.ID ) == null )
				{
					RestBus.send( new PerfDataViewModel { 
						PerfClient = new PerfClientViewModel { 
							ID = client.ID, 
							MachineName = client.MachineName,
							ProcessID = client.ProcessID.ToString(), 
							Status = "Ready"
						}
					} );
				}

				// Registers a new client, or a known client again with its new callback channel
				//
				_clients.RemoveAll( c => c.Item1.ID == client.ID );
				_clients.Add( Tuple.Create( client, callback ) );
			}
		}

		public List<PerfClient> GetClients()
		{
			lock (this)
			{
				return _clients.Select( i => i.Item1 ).ToList();
			}
		}

		public void SendPerfData( PerfData data )
		{
			var client = data.Client; 
			var vm = new PerfDataViewModel { 

				PerfClient = new PerfClientViewModel { 
					ID = client.ID, 
					MachineName = client.MachineName,
					ProcessID = client.ProcessID.ToString(),
					Color = "Blue",
					Status = "Ready"
				},

				AgentCount = data.AgentCount,
				Average = data.Average,
				Median = data.Median,
				RespPerUnitTime = data.RespPerUnitTime,
				BytesPerUnitTime = data.BytesPerUnitTime,
				ResponseCount = data.ResponseCount,
				StdDeviation = data.StdDeviation,
				ExecutionTime = data.ExecutionTime,
				MaxRespTime = data.MaxRespTime,
				MinRespTime = data.MinRespTime,
				TotalSeconds = data.TotalSeconds,
				ValidationFailures = data.ValidationFailures 

			};

			// Each response code is copied into its own view model so the dashboard can bind to
			// it.
			foreach( var item in data.ResponseCodes )
			{
				vm.ResponseCodes.Add( new ResponseCodesViewModel { HttpCode = item.HttpCode, Count = item.Count } );
			}

			RestBus.send( vm );
		}

		public void StopAll()
		{
			// A failing Stop does not end the loop. That agent is reported as Disconnected and the
			// rest are still stopped. The loop runs over a copy taken under the lock, as agents
			// may check in meanwhile.
			List<Tuple<PerfClient, IClientOps>> clients;
			lock (this) clients = _clients.ToList();
			foreach( var t in clients )
			{
				try
				{
					t.Item2.Stop();
				}
				catch
				{
					Disconnect( t.Item1 );
				}
			}
		}

		public void StartAll()
		{
			// A failing Start does not end the loop. That agent is reported as Disconnected and the
			// rest are still started, over a copy taken under the lock.
			List<Tuple<PerfClient, IClientOps>> clients;
			lock (this) clients = _clients.ToList();
			foreach( var t in clients )
			{
				try
				{
					t.Item2.Start();
				}
				catch
				{
					Disconnect( t.Item1 );
				}
			}
		}

		public void Disconnect(PerfClient client)
		{
			lock (this)
			{
				// Matches on both machine name and ID. Only a registered agent produces a
				// "Disconnected" message, and its entry stays in _clients.
				var info = _clients.FirstOrDefault(c => c.Item1.MachineName == client.MachineName && c.Item1.ID == client.ID);
				if (info != null)
				{
					RestBus.send( new PerfDataViewModel { 
						PerfClient = new PerfClientViewModel { 
							ID = client.ID, 
							MachineName = client.MachineName,
							ProcessID = client.ProcessID.ToString(), 
							Color = "Blue",
							Status = "Disconnected"
						}
					} );
				}
			}
		}

		public void SendPerfStrategy( PerfClient client, TestStrategy strat )
		{
			RestBus.send( new PerfDataViewModel { 
				PerfClient = new PerfClientViewModel { 
					ID = client.ID, 
					MachineName = client.MachineName,
					ProcessID = client.ProcessID.ToString(), 
					Color = "Blue",
					Status = "Ready"
				},
				TestStrategy = strat
			} );
		}
	}
}
