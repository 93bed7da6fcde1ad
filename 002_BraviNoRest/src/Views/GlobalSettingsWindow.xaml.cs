/*
 * Shows the settings pages for one scope, either the global defaults or a single request's
 * overrides, in a borderless window. The constructor stores the scope and URI, builds every page
 * once through SetupControls, and a selection in the list swaps the matching page into the content
 * panel, so each page keeps its state between switches. The title-bar handlers handle dragging,
 * double-click maximize and drag-to-restore, and they share the ignoreNextMouseMove flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Entities;
using BraviNo.Rest.ViewModels;
using MahApps.Metro.Controls;

namespace BraviNo.Rest.Views
{
    /// <summary>
    /// Interaction logic for GlobalSettingsWindow.xaml
    /// </summary>
    public partial class GlobalSettingsWindow : MetroWindow
    {
        private ProxySetupControl _prxSetup;
        private DefaultRequestParamsControl _defaultReqs;
        private BasicAuthControl _basicAuth;
        private X509CertificateControl _x509Control;
        private SettingsControl _settingsControl;
        private WindowsAuthControl _winAuthControl;

        public string AppliesTo { get; set; }

        private Uri Uri { get; set; }

        public GlobalSettingsWindow()
            : this(AppConstants.AppliesToGlobal, new Uri("http://localhost"))
        {
            // Chains to the main constructor with the global scope and a localhost URI; these
            // lines assign the same values again.
            AppliesTo = AppConstants.AppliesToGlobal;
            CfgItemsList.SelectedIndex = 0;
        }

        public GlobalSettingsWindow(string appliesTo, Uri uri)
        {
            InitializeComponent();

            Uri = uri;
            AppliesTo = appliesTo;
            // Must follow the assignments of Uri and AppliesTo, since every page is built with
            // them.
            SetupControls();

            // The global scope edits the defaults; any other scope overrides them.
            var isGlobal = AppliesTo == AppConstants.AppliesToGlobal;
            WindowTitle.Content = isGlobal ? "Global Settings" : "Request Settings";
            WindowSubTitle.Content = isGlobal ? "The default settings of every request" : "Overrides the default settings";

            // Start off with Default Req
            CfgItemsList.SelectedIndex = 0;
        }

        public void SetupControls()
        {
            // Each call builds new page instances, and later selections show the new ones.
            _prxSetup = new ProxySetupControl();
            _defaultReqs = new DefaultRequestParamsControl(AppliesTo);
            _basicAuth = new BasicAuthControl(AppliesTo, Uri);
            _x509Control = new X509CertificateControl(AppliesTo);
            _settingsControl = new SettingsControl(AppliesTo);
            _winAuthControl = new WindowsAuthControl(AppliesTo, Uri);
        }

        private void CfgItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the selection event arriving before the panel field is assigned while
            // the XAML loads.
            if (CurrentConfigPanel != null)
            {
                CurrentConfigPanel.Children.Clear();
                // List index maps to page: 0 default request parameters, 1 proxy, 2 basic auth, 3
                // Windows auth, 4 X509 certificate, 5 other settings; any other index, such as -1
                // with nothing selected, leaves the panel empty.
                if (CfgItemsList.SelectedIndex == 0)
                {
                    CurrentConfigPanel.Children.Add(_defaultReqs);
                }
                if (CfgItemsList.SelectedIndex == 1)
                {
                    CurrentConfigPanel.Children.Add(_prxSetup);
                }
                if (CfgItemsList.SelectedIndex == 2)
                {
                    CurrentConfigPanel.Children.Add(_basicAuth);
                }
                if (CfgItemsList.SelectedIndex == 3)
                {
                    CurrentConfigPanel.Children.Add(_winAuthControl);
                }
                if (CfgItemsList.SelectedIndex == 4)
                {
                    CurrentConfigPanel.Children.Add(_x509Control);
                }
                if (CfgItemsList.SelectedIndex == 5)
                {
                    CurrentConfigPanel.Children.Add(_settingsControl);
                }
            }
        }

        #region View Logic

        #region Events

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CfgItemsList.SelectedIndex = 0;
        }

        #region Window Move / Resize

        /// <summary>
        /// Set after a double-click toggle so that the next mouse move is not taken as the start of
        /// a drag-to-restore.
        /// </summary>
        private bool ignoreNextMouseMove;

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                return;
            }

            if (e.RightButton == MouseButtonState.Pressed)
            {
                return;
            }

            // DragMove needs the left button held down, so every other button state returns early.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // A single click does not drag a maximized window; MouseMoveWindow restores it
            // instead.
            if (WindowState == WindowState.Maximized && e.ClickCount != 2)
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                ignoreNextMouseMove = true;
                return;
            }
            DragMove();
        }

        private void MouseMoveWindow(object sender, MouseEventArgs e)
        {
            if (ignoreNextMouseMove)
            {
                ignoreNextMouseMove = false;
                return;
            }
            // Only a maximized window dragged by its header is restored here; every other case
            // leaves the move to DragMoveWindow.
            if (WindowState != WindowState.Maximized)
            {
                return;
            }
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                return;
            }
            if (e.RightButton == MouseButtonState.Pressed)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (!header.IsMouseOver)
            {
                return;
            }

            // calculate the cursor position on screen
            var hPos = PointToScreen(Mouse.GetPosition(this)).X;
            var hRestore = RestoreBounds.Width;
            // Centres the restored width under the cursor, clamped to the virtual screen. With the
            // cursor at 1000 and a restore width of 600, Left is 700. At 100 the result would be
            // -200 and becomes 0. At 1800 on a 1920-wide screen, 1500 + 600 exceeds 1920, so Left
            // becomes 1320.
            var moveToHPos = hPos - hRestore / 2;
            if (moveToHPos < 0)
            {
                moveToHPos = 0;
            }
            var actualWidth = SystemParameters.VirtualScreenWidth;
            if (moveToHPos + hRestore > actualWidth)
            {
                moveToHPos = actualWidth - hRestore;
            }
            Top = 0;
            Left = moveToHPos;
            // The position is set before the window leaves the maximized state, so the restored
            // window opens under the cursor, and DragMove then continues the drag.
            WindowState = WindowState.Normal;
            DragMove();
        }

        private void ShellViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (header.IsMouseOver)
            {
                ToggleMaximized();
            }
            // Marked handled whether or not the header was hit, so the double-click goes no
            // further up the element tree.
            e.Handled = true;
        }

        private void ToggleMaximized()
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }
        #endregion

        #endregion

        #endregion
    }
}
