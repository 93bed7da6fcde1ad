/*
 * Holds the accent color entries offered by the main view model. The constructor fills it with one
 * AccentColorMenuData for each allowed default accent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using BraviNo.Lib.ErrorTracking;
using BraviNo.Licensing;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using MahApps.Metro;

namespace BraviNo.Rest.ViewModels
{
    internal partial class MainViewModel : ReactiveObject
    {
        public List<AccentColorMenuData> AccentColors { get; set; }

    }
}
