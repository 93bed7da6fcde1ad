using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels
{
    /// <summary>
    /// Provides a model for displaying log messages for a specific log file (or all if none specified)
    /// </summary>
    public class LogViewModel : ReactiveValidatedObject
    {
        public ReactiveCollection<LogDisplay> Logs
        {
            get; private set;
        }

        public string _SearchTerm;
        public string SearchTerm
        {
            get
            {
                return _SearchTerm;
            }
            set
            {
                this.RaiseAndSetIfChanged(x => x.SearchTerm, ref _SearchTerm, value);
            }
        }

        public string LogSource
        {
            get; private set;
        }

        public ReactiveCommand ClearLogCommand { get; private set; }
        public ReactiveAsyncCommand SearchLogCommand { get; private set; }

        /// <summary>
        /// Read once per type and used by the static ToLogDTO; the constructor's local procId is
        /// separate.
        /// </summary>
        private static readonly int procId = Utils.getProcessId();

        /// <summary>
        /// Initializes a new instance of LogViewModel
        /// </summary>
        /// <param name="logSource">Log Source</param>
        public LogViewModel(string logSource)
        {
            this.LogSource = logSource;

            var procId = Utils.getProcessId();

            //Create the command for clearing logs
            this.ClearLogCommand = new ReactiveCommand();
            this.ClearLogCommand.Subscribe(l =>
            {
                LogCop.clear(LogSource);
                // Clears the stored log for this source first, then the displayed list; with an
                // empty source this reaches LogCop with that same value.
                this.Logs.Clear();
            });

            //Create command that will run when we search
            this.SearchLogCommand = new ReactiveAsyncCommand();
            // Search runs off the UI thread; results replace the whole list, so an empty result
            // leaves the view empty.
            this.SearchLogCommand
                .RegisterAsyncFunction<IEnumerable<LogDTO>>(s => LogCop.search(this.SearchTerm, LogSource ))
                .Subscribe((logs) =>
                {
                    this.Logs.Clear();
                    foreach(var d in logs)
                        this.Logs.Add(new LogDisplay(d));
                });



            //Load the db on initialization
            this.Logs = new ReactiveCollection<LogDisplay>();
            // An empty search term loads every stored entry for this source at startup.
            foreach (LogDTO d in LogCop.search("", LogSource))
                this.Logs.Add(new LogDisplay(d));

            //Subscribe for new log entries... if we pick em up then add to the log
            RestBus.listen<LogMessage>().Subscribe((msg) =>
            {
                // A blank or null source means this view shows live messages from every source;
                // otherwise only exact matches are added.
                if (string.IsNullOrWhiteSpace(LogSource))
                {
                    var dto = ToLogDTO(msg);
                    this.Logs.Add(dto);
                }
                else if(msg.LogSource == LogSource)
                {
                    var dto = ToLogDTO(msg);
                    this.Logs.Add(dto);
                }
            });
        }

        static LogDisplay ToLogDTO(LogMessage msg)
        {
            // Live messages carry no process id, so the cached id of this process is stamped on
            // them.
            return new LogDisplay(new LogDTO { Level = msg.Level, LogStamp = msg.LogStamp, Message = msg.Message, ProcessID = procId, LogSource = msg.LogSource });
        }
    }
}
