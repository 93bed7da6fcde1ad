/*
 * Saves the current script text under a user-given name as a script snippet and exposes a
 * Visibility that becomes visible once a save completes. Script is a plain property without change
 * notification, so it is read only when the command runs. The command is created without an
 * enabling condition, so it runs with whatever ScriptName holds.
 */
using System;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Reactive.Linq;
using System.Windows;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels
{
	public class SnippetsViewModel : ReactiveValidatedObject
	{
        public string ScriptNameWatermark { get; set; }

        private Visibility _DoneVisibility;
        public ReactiveCommand SaveScriptCommand { get; private set; }
        public Visibility DoneVisibility
        {
            get { return _DoneVisibility; }
            set { this.RaiseAndSetIfChanged(x => x.DoneVisibility, ref _DoneVisibility, value); }
        }

        private string _ScriptName;
        public string ScriptName
        {
            get { return _ScriptName; }
            set { this.RaiseAndSetIfChanged(x => x.ScriptName, ref _ScriptName, value); }
        }

        public string Script { get; set; }

		public SnippetsViewModel()
		{
			// Starting hidden means the marker appears only after a save finishes.
			DoneVisibility = Visibility.Hidden;

            SaveScriptCommand = new ReactiveCommand();
            SaveScriptCommand.Subscribe(s =>
                {
                    // The marker is hidden first, so if the save throws it stays hidden and the
                    // exception reaches ThrownExceptions.
                    DoneVisibility = Visibility.Hidden;
                    // A name already saved as a script gets the new script; any other name is added.
                    SnippetCop.upsert(SnippetCop.scriptType, new SnippetDTO
                            {
                                Name = ScriptName, 
                                SnippetType = SnippetCop.scriptType, 
                                Snippet = this.Script
                            });
                    DoneVisibility = Visibility.Visible;
                }
            );
		    // Save failures caught by the command are published on RestBus.
		    SaveScriptCommand.ThrownExceptions.Subscribe(e => RestBus.send(e));
		}
	}
}
