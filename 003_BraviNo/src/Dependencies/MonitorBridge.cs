/*
 * Adapts monitoring and cookie handling to F# function types. Each Enqueuer wraps an incoming
 * request, response or log message in the matching Job and hands it, as Some, to
 * monitor.worker.AddTask; the DataMonitor call only happens when the worker later runs the job's
 * Invoke. CookieUpserter stores one response cookie per call against the base URL of the request.
 * ResponseCookieSequence walks a response's cookies through an explicit state machine. Each job
 * and enqueuer works with the DataMonitor instance it was built with.
 */
using System;
using System.Collections.Generic;
using BraviNo.Rest.Messaging;
using BraviNo.Core.DataAccess;
using BraviNo.Core.Extensions;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using RestSharp;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

namespace Dependencies
{
	internal static class MonitorBridge
	{
		/// <summary>
		/// The log to database.
		/// </summary>
		internal static void SaveLogMessage(LogMessage log, Unit unitVar0)
		{
			// Only the four copied fields reach the stored row.
			LogCop.LogDao.Insert(new LogDTO
			{
				Level = log.Level,
				LogSource = log.LogSource,
				LogStamp = log.LogStamp,
				Message = log.Message
			});
		}

		/// <summary>
		/// Keeps the monitor and message references given at enqueue time for the deferred run;
		/// returning null is how the F# unit value is represented in .NET.
		/// </summary>
		internal sealed class RequestMonitorJob : FSharpFunc<Unit, Unit>
		{
			public DataMonitor monitor;
			public DataMessage<RequestBundle> msg;

			internal RequestMonitorJob(DataMonitor monitor, DataMessage<RequestBundle> msg)
			{
				this.monitor = monitor;
				this.msg = msg;
			}

			public override Unit Invoke(Unit unitVar0)
			{
				monitor.monitorRequests<DataMessage<RequestBundle>>(msg);
				return null;
			}
		}

		internal sealed class RequestMonitorEnqueuer
		{
			public DataMonitor monitor;

			public RequestMonitorEnqueuer(DataMonitor monitor)
			{
				this.monitor = monitor;
			}

			/// <summary>
			/// Monitor request.
			/// </summary>
			internal void Invoke(DataMessage<RequestBundle> msg)
			{
				// Only queues the job and returns; monitorRequests runs later, when the worker
				// executes the job.
				monitor.worker.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(new RequestMonitorJob(monitor, msg)));
			}
		}

		internal sealed class ResponseMonitorJob : FSharpFunc<Unit, Unit>
		{
			public DataMonitor monitor;
			public DataMessage<ResponseInfo> msg;

			internal ResponseMonitorJob(DataMonitor monitor, DataMessage<ResponseInfo> msg)
			{
				this.monitor = monitor;
				this.msg = msg;
			}

			public override Unit Invoke(Unit unitVar0)
			{
				monitor.monitorResponse(msg);
				return null;
			}
		}

		internal sealed class ResponseMonitorEnqueuer
		{
			public DataMonitor monitor;

			public ResponseMonitorEnqueuer(DataMonitor monitor)
			{
				this.monitor = monitor;
			}

			/// <summary>
			/// Monitor response.
			/// </summary>
			internal void Invoke(DataMessage<ResponseInfo> msg)
			{
				monitor.worker.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(new ResponseMonitorJob(monitor, msg)));
			}
		}

		internal sealed class LogMonitorJob : FSharpFunc<Unit, Unit>
		{
			public DataMonitor monitor;
			public LogMessage msg;

			internal LogMonitorJob(DataMonitor monitor, LogMessage msg)
			{
				this.monitor = monitor;
				this.msg = msg;
			}

			public override Unit Invoke(Unit unitVar0)
			{
				monitor.monitorLogMsg(msg);
				return null;
			}
		}

		internal sealed class LogMonitorEnqueuer
		{
			public DataMonitor monitor;

			public LogMonitorEnqueuer(DataMonitor monitor)
			{
				this.monitor = monitor;
			}

			/// <summary>
			/// Monitor logs.
			/// </summary>
			internal void Invoke(LogMessage msg)
			{
				monitor.worker.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(new LogMonitorJob(monitor, msg)));
			}
		}

		internal sealed class CookieUpserter : FSharpFunc<RestResponseCookie, Unit>
		{
			public string RequestUrl;

			internal CookieUpserter(string requestUrl)
			{
				RequestUrl = requestUrl;
			}

			public override Unit Invoke(RestResponseCookie cookie)
			{
				string cookieValue = CookieParser.print(cookie);
				// A cookie counts as inactive (None) when its expiry time has passed or it is
				// flagged expired; a session cookie (no expiry time) and any other is Some(true).
				FSharpOption<bool> isActive = ((cookie.Expires != DateTime.MinValue && DateTime.Now > cookie.Expires) || cookie.Expired) ? null : FSharpOption<bool>.Some(true);
				// The base URL is derived anew from RequestUrl for each cookie, so a relative or
				// malformed RequestUrl makes new Uri throw before anything is stored.
				CookieMonster.upsertCookie(UriExtensions.GetBaseUrl(new Uri(RequestUrl)), cookie.Name, cookie.Path, cookieValue, isActive);
				return null;
			}
		}

		/// <summary>
		/// States: 0 not started, 1 enumerator just obtained, 2 a cookie was yielded, 3 finished.
		/// GetFreshEnumerator returns a new instance at state 0, so each enumeration reads Cookies
		/// from the response again.
		/// </summary>
		internal sealed class ResponseCookieSequence : GeneratedSequenceBase<RestResponseCookie>
		{
			public DataMessage<ResponseInfo> resp;
			public RestResponseCookie cookie;
			public IEnumerator<RestResponseCookie> enumerator;
			public int State;
			public RestResponseCookie current;

			public ResponseCookieSequence(DataMessage<ResponseInfo> resp, RestResponseCookie cookie, IEnumerator<RestResponseCookie> enumerator, int state, RestResponseCookie current)
			{
				this.resp = resp;
				this.cookie = cookie;
				this.enumerator = enumerator;
				State = state;
				this.current = current;
			}

			/// <summary>
			/// Returns 1 with current set when a cookie is produced, and 0 at the end. With two
			/// cookies the calls go from state 0 to 2 (first cookie), then 2 to 2 (second); on the
			/// next call MoveNext fails, the enumerator is disposed and the state becomes 3, after
			/// which every call returns 0.
			/// </summary>
			public override int GenerateNext(ref IEnumerable<RestResponseCookie> next)
			{
				if (State == 3)
				{
					current = null;
					return 0;
				}
				if (State != 1)
				{
					if (State == 2)
					{
						cookie = null;
					}
					else
					{
						enumerator = resp.Payload.restResponse.Cookies.GetEnumerator();
						State = 1;
					}
					if (enumerator.MoveNext())
					{
						cookie = enumerator.Current;
						State = 2;
						current = cookie;
						return 1;
					}
				}
				State = 3;
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
				enumerator = null;
				current = null;
				return 0;
			}

			public override void Close()
			{
				Exception error = null;
				// Loops until finished, disposing the cookie enumerator if enumeration had
				// started; an exception from Dispose is kept and rethrown once the state has
				// reached 3.
				while (State != 3)
				{
					try
					{
						if (State != 0)
						{
							State = 3;
							if (enumerator != null)
							{
								enumerator.Dispose();
							}
						}
						State = 3;
						current = null;
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}
				if (error != null)
				{
					throw error;
				}
			}

			public override bool CheckClose
			{
				// True only mid-enumeration (states 1 or 2), when an enumerator may still need
				// disposing.
				get { return State != 0 && State != 3; }
			}

			public override RestResponseCookie LastGenerated
			{
				get { return current; }
			}

			public override IEnumerator<RestResponseCookie> GetFreshEnumerator()
			{
				return new ResponseCookieSequence(resp, null, null, 0, null);
			}
		}
	}
}
