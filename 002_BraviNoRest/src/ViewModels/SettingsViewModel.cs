/*
 * Loads the current settings into a collection for editing. The save command, run on a background
 * thread, writes each entry back under one scope, and save exceptions are published on RestBus.
 */
using System;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.ViewModels
{
    public class SettingsViewModel : ReactiveValidatedObject
    {
        public ReactiveAsyncCommand SaveSettingsCommand { get; private set; }
        public ReactiveCollection<SettingsDTO> AllSettings { get; private set; }
        private string _AppliesTo;

        public SettingsViewModel()
            : base()
        {
            _AppliesTo = AppConstants.AppliesToGlobal;

            AllSettings = new ReactiveCollection<SettingsDTO>(SettingsCop.getCurrentSettings());

            SaveSettingsCommand = new ReactiveAsyncCommand();
            SaveSettingsCommand.RegisterAsyncAction(_ =>
                {
                    foreach(var set in AllSettings)
                    {
                        // Every entry is upserted, changed or not, under the scope held when the
                        // save runs.
                        SettingsCop.upsertReqSetting(set.ItemKey, set.ItemValue, _AppliesTo);
                    }
                }, null);
            SaveSettingsCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
        }

        /// <summary>
        /// The parameterless constructor runs first, so appliesTo replaces the global scope before
        /// any save can read it.
        /// </summary>
        public SettingsViewModel(string appliesTo) : this()
        {
            _AppliesTo = appliesTo;
        }
    }
}
