/*
 * Polls network performance counters once a second on the dispatcher and adds each reading as a
 * timestamped point to one of two plots: per-second rates (created, aborted, failed) go to
 * RatesPlot, and averages (lifetime, queue time) go to AvePlot. The timer starts in the
 * constructor. Each tick creates the counter reader if it is still missing and then samples it.
 * Start clears both plots and restarts the timer, while Stop and Close only halt the timer and
 * keep the plotted points.
 */
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core;
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows.Threading;
using System.Reactive.Threading.Tasks;

namespace BraviNo.Rest.ViewModels
{
    public class HttpPerfCountersViewModel : ReactiveValidatedObject
    {
        public HttpPerfCountersViewModel()
        {
            RatesPlot = new RatesPlot();
            AvePlot = new AvePlot();
            // A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // the plots are updated on the UI thread without extra marshalling.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        NetworkPerfCounterReader counterReader;
        DispatcherTimer timer;

        void Stop()
        {
            timer.Stop();
        }

        void timer_Tick(Object sender, EventArgs e)
        {
            // Creating the reader can throw, and the failure is swallowed, so counterReader stays
            // null and the next tick tries again; until then Collect adds nothing.
            if (counterReader == null)
            {
                try
                {
                    counterReader = new NetworkPerfCounterReader();
                }
                catch
                {
                }
            }

            Collect();
        }

        public void Start()
        {
            // Both plots are cleared before the timer restarts so that points from an earlier
            // session are not joined to the new series.
            RatesPlot.Reset();
            AvePlot.Reset();

            timer.Start();
        }

        void Collect()
        {
            if (counterReader == null)
            {
                return;
            }

            // Each counter is checked on its own, so a missing counter only leaves its own series
            // empty while the others keep receiving points.
            if (counterReader.CreatedPerSecCounter != null)
            {
                // Calculate the new value
                float fCurValue = counterReader.CreatedPerSecCounter.Value.NextValue();
                // Each point is stamped with the local time at which it was sampled, which becomes
                // its position on the time axis.
                var point = new DatePoint()
                {
                    Timestamp = DateTime.Now,
                    value = fCurValue
                };
                RatesPlot.AddCreatedPerSecPoint(point);
            }
            if (counterReader.AveLifetimeCounter != null)
            {
                // Calculate the new value
                float fCurValue = counterReader.AveLifetimeCounter.Value.NextValue();
                var point = new DatePoint()
                {
                    Timestamp = DateTime.Now,
                    value = fCurValue
                };
                AvePlot.AddAveLifetimePoint(point);
            }

            if (counterReader.AbortedPerSecCounter != null)
            {
                // Calculate the new value
                float fCurValue = counterReader.AbortedPerSecCounter.Value.NextValue();
                var point = new DatePoint()
                {
                    Timestamp = DateTime.Now,
                    value = fCurValue
                };
                RatesPlot.AddAbortedPerSecPoint(point);
            }

            if (counterReader.AveQueueTimeCounter != null)
            {
                // Calculate the new value
                float fCurValue = counterReader.AveQueueTimeCounter.Value.NextValue();
                var point = new DatePoint()
                {
                    Timestamp = DateTime.Now,
                    value = fCurValue
                };
                AvePlot.AddAveQueuetimePoint(point);
            }

            if (counterReader.FailedPerSecCounter != null)
            {
                // Calculate the new value
                float fCurValue = counterReader.FailedPerSecCounter.Value.NextValue();
                var point = new DatePoint()
                {
                    Timestamp = DateTime.Now,
                    value = fCurValue
                };
                RatesPlot.AddFailedPerSecPoint(point);
            }

        }

        public RatesPlot RatesPlot { get; private set; }
        public AvePlot AvePlot { get; private set; }

        /// <summary>
        /// Close has the same effect as Stop; the collected points stay in the plots.
        /// </summary>
        internal void Close()
        {
            timer.Stop();
        }
    }

}
