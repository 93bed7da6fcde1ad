/*
 * Lets the user pick a stored script snippet or the default script file, loads its text into
 * Script, and checks that text with a Python engine on command. Choosing an ID reads the text
 * through OpenSelectedScriptSnippet. If the text is non-blank, it is published on RestBus as a
 * LoadScriptMessage tagged with AppliesTo, and the text is then assigned to Script. The compile
 * command passes Script to PythonCore.CheckScript. Problems the engine reports come back through
 * core__ScriptErrorHandler, which logs them and may request a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Core.PythonScripting;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.FS.BraviNoHost.Common;

namespace BraviNo.Rest.ViewModels
{
    public class ScriptingViewModel : ReactiveValidatedObject
    {
        private string _Script;
        private string _SelectedSnipID;

        public string AppliesTo { get; set; }
        public string Script
        {
            get { return _Script; }
            set { this.RaiseAndSetIfChanged(x => x.Script, ref _Script, value); }
        }

        public string SelectedSnipID
        {
            get
            {
                return _SelectedSnipID;
            }
            set { this.RaiseAndSetIfChanged(x => x.SelectedSnipID, ref _SelectedSnipID, value); }
        }

        public ReactiveCommand CompileScriptCommand { get; private set; }
        public ReactiveCollection<string> ScriptSnippetIDs { get; private set; }
        /// <summary>
        /// Sender name attached to each log and message box message this class sends.
        /// </summary>
        private string source = ScriptingConstants.scriptSource;

        public ScriptingViewModel()
        {
            SetupSnipIds();

            Dictionary<string, object> _varNames = new Dictionary<string, object>();    //Contains variable names for the scripting classes
            _varNames.Add(ScriptingConstants.httpReq, null);
            _varNames.Add(ScriptingConstants.scriptLog, null);

            // core is captured by the command's closure, so it lives as long as the command does.
            PythonCore core = new PythonCore(_varNames, "");
              core._ScriptErrorHandler += new PythonCore.ScriptError(core__ScriptErrorHandler);

              // A null or empty Script disables compiling, but whitespace-only text still enables
              // it.
              CompileScriptCommand = new ReactiveCommand(this.WhenAny(x => x.Script, x => !string.IsNullOrEmpty(x.Value)));
              CompileScriptCommand.Subscribe(_ =>
              {
                  RestBus.send<LogMessage>(LogMessage.Info(source, "Compiling script..."));
                  core.CheckScript(Script);
              });
        }

        private void SetupSnipIds()
        {
            // The list is filled once, at construction.
            ScriptSnippetIDs = new ReactiveCollection<string>(SnippetCop.getAll(SnippetCop.scriptType).Select(s => s.Name));

            // WhenAny also emits the current value on subscription, so at construction a null
            // selection already runs the pipeline and sets Script to "".
            this.WhenAny(x => x.SelectedSnipID, x => x.Value)
            .Select(x => OpenSelectedScriptSnippet())
            .Subscribe(l2 =>
            {
                if (!string.IsNullOrWhiteSpace(l2))
                {
                    var msg = new LoadScriptMessage<string>(typeof(ScriptingViewModel).FullName)
                    {
                        DataID = AppliesTo,
                        Level = Level.Info,
                        Payload = l2
                    };
                    RestBus.send(msg);
                }
                // Assigned even when the text is blank, so a cleared selection or a missing
                // default file empties Script.
                Script = l2;
            });
        }

        /// <summary>
        /// The ID "Default" is read from DefaultScript.py beside the executable and yields "" when
        /// that file is absent. Any other non-blank ID is fetched from the snippet store, and a
        /// null or blank ID yields "".
        /// </summary>
        public string OpenSelectedScriptSnippet()
        {
            if (!string.IsNullOrWhiteSpace(SelectedSnipID))
            {
                if (SelectedSnipID == "Default")
                {
                    var defaultScriptFile = Path.Combine(Utils.exePath, "DefaultScript.py");

                    if (File.Exists(defaultScriptFile))
                        return File.ReadAllText(defaultScriptFile);
                }
                else
                {
                    return SnippetCop.getOne(SnippetCop.scriptType, SelectedSnipID).Snippet;
                }
            }
            return "";
        }

        private void core__ScriptErrorHandler(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
        {
            if (span.IsValid)
            {
                message = string.Format("Error in line {0}: {1}", span.Start.Line, message);
            }
            if (severity == Severity.Error || severity == Severity.FatalError)
            {
                RestBus.send<LogMessage>(LogMessage.Error(this.source, message));
                RestBus.send<MessageBoxMessage>(new MessageBoxMessage(this.source) { Level = Level.Error, Message = message, Title = "Script Error" });
            }
            else if (severity == Severity.Ignore)
            {
                RestBus.send<LogMessage>(LogMessage.Info(this.source, message));
            }
            else
            {
                RestBus.send<LogMessage>(LogMessage.Warning(this.source, message));
                RestBus.send<MessageBoxMessage>(new MessageBoxMessage(this.source) { Level = Level.Warning, Message = message, Title = "Script Warning" });
            }
        }
    }
}
