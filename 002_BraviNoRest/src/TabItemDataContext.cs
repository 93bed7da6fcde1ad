using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ReactiveUI.Xaml;
using BraviNo.Rest.Views;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Entities;
using BraviNo.Rest.Messaging;
using BraviNo.Rest.ViewModels;
using System.Reactive.Subjects;
using BraviNo.Lib.Services;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;

namespace BraviNo.Rest
{
    /// <summary>
    /// This is the ViewModel for the Tabbed Window Item Template.
    /// </summary>
    class TabItemDataContext : ReactiveObject
    {
        /// <summary>
        /// This is to Toggle the visibility of the Close Button. It will be invisible for the quick test and plus tabs but visible for Other Tabs.
        /// </summary>
        private Visibility _CanClose;
        public Visibility CanClose
        {
            get
            {
                return _CanClose;
            }
            set { this.RaiseAndSetIfChanged(x => x.CanClose, ref _CanClose, value); }
        }

        /// <summary>
        /// Close the Tab command. Preferebly it should close the usercontrol within the Tab "the content". This is to avoid the leak.
        /// </summary>
        public ReactiveAsyncCommand CloseTabCommand { get; set; }

        /// <summary>
        /// Creates the data context for the given tab.
        /// </summary>
        public TabItemDataContext(TabItem thisItem)
        {
            // Set Tab Refernce
            tab = thisItem;

            // Init Close Command
            CloseTabCommand = new ReactiveAsyncCommand();
            // The async function only yields the tab's parent; cleanup runs in the subscriber and
            // drops this tab's FunctionalTestViewModel from the open-tests list when the control
            // inside the tab's TabItemControl wrapper is bound to one.
            CloseTabCommand.RegisterAsyncFunction(_ => (tab.Parent as TabControl)).Subscribe(t =>
            {
                var ctrl = (tab.Content as TabItemControl)?.TabItemContent.Children[0] as UserControl;
                if (ctrl != null)
                {
                    var fncVm = ctrl.DataContext as FunctionalTestViewModel;
                    if (fncVm != null)
                    {
                        // Cleanup
                        ActiveViewModels.Instance.OpenFunctionalTests.Remove(fncVm);
                    }
                }
            });
        }

        private TabItem tab;
        private String _header;
        public String TabHeader
        {
            get
            {
                // A TestFileViewModel in Tag takes priority, so the header follows its Name and a
                // value set through the setter is not shown.
                if(tab.Tag != null && tab.Tag is TestFileViewModel)
                {
                    return (tab.Tag as TestFileViewModel).Name;
                }
                return _header;
            }
            set
            {
                _header = value;
                this.raisePropertyChanged("TabHeader");
            }
        }

        public void ResetCloseButton()
        {
            // Collapsed for the "QuickTestTab" tab and for a Tag reading "PlusTab". Every other
            // tab must have a non-null Tag, or ToString throws.
            this.CanClose = tab.Name != "QuickTestTab" && tab.Tag.ToString() != "PlusTab" ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
