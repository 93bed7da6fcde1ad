/*
 * Shows a modal message window with a coloured state strip, an OK button and an optional cancel
 * button. The static Show overloads give it the main window as owner, block in ShowDialog and
 * return OkButtonClicked. Only OkButton_Click sets that flag to true. The mouse handlers drag the
 * header, toggle maximise on double-click, and pull a maximised window back out under the cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;


namespace BraviNo.Rest.CustomUI
{
    public partial class PrettyBox : MetroWindow
    {
        public enum MsgState { Info, Error, Warning };
        /// <summary>
        /// Set after a double-click toggle so that the mouse move which follows does not start a
        /// restore-and-drag.
        /// </summary>
        private bool ignoreNextMouseMove = false;
        private MsgState msgState;
        internal bool OkButtonClicked;

        public PrettyBox()
        {
            this.InitializeComponent();
            msgState = MsgState.Info;
            OkButtonClicked = false;
        }

        private void QuitButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close ();
        }

        /// <summary>
        /// These read and write the layout's text blocks, not the window caption.
        /// </summary>
        public string Title { get { return MessageTitle.Text; } set { MessageTitle.Text = value; } }
        public string Message { get { return MessageTextBlock.Text; } set { MessageTextBlock.Text = value; } }

        /// <summary>
        /// Chains to the three-argument constructor, which collapses the cancel button first, so
        /// the visibility given here is applied last and wins.
        /// </summary>
        public PrettyBox (string title, string msg, MsgState state, Visibility visibility) : this (title, msg, state)
        {
            cancelButton.Visibility = visibility;
        }

        public PrettyBox (string title, string msg, MsgState state) : this ()
        {
            Message = msg;
            Title = title;
            cancelButton.Visibility = Visibility.Collapsed;
            SetColorFromState (state);
        }

        /// <summary>
        /// Info paints the strip steel blue, Error red and Warning orange.
        /// </summary>
        private void SetColorFromState(MsgState state)
        {
            msgState = state;

            if (state == MsgState.Info)
            {
                StateColorIndicator.Background = new SolidColorBrush(Colors.SteelBlue);
            }
            else if (state == MsgState.Error)
            {
                StateColorIndicator.Background = new SolidColorBrush(Colors.Red);
            }

            if (state == MsgState.Warning)
            {
                StateColorIndicator.Background = new SolidColorBrush(Colors.Orange);
            }
        }

        public static bool Show(string title, string message, PrettyBox.MsgState state, bool showCancelButton)
        {
            var pb = new PrettyBox(title, message, state, showCancelButton ? Visibility.Visible : Visibility.Collapsed);
            pb.Owner = Application.Current.MainWindow;
            pb.ShowDialog ();
            return pb.OkButtonClicked;
        }

        public static bool Show(string title, string message, PrettyBox.MsgState state)
        {
            var pb = new PrettyBox(title, message, state);
            pb.Owner = Application.Current.MainWindow;
            pb.ShowDialog();
            return pb.OkButtonClicked;
        }

        private void OkButton_Click (object sender, RoutedEventArgs e)
        {
            OkButtonClicked = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            OkButtonClicked = false;
            Close();
        }
        private void Window_KeyDown (object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                OkButtonClicked = false;
                Close (); // quit
            }
        }
        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {

            if (e.MiddleButton == MouseButtonState.Pressed)
                return;
            if (e.RightButton == MouseButtonState.Pressed)
                return;
            // DragMove throws unless the left button is down, so only a plain left press gets past
            // these checks.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // A maximised window ignores single clicks here; MouseMoveWindow drags it out instead.
            if (WindowState == WindowState.Maximized && e.ClickCount != 2)
                return;

            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                ignoreNextMouseMove = true;
                return;
            }

            this.DragMove();
        }

        /// <summary>
        /// Restores a maximised window while its header is dragged, placing the restored width
        /// centred on the cursor and clamped to the virtual screen. For example, with the cursor at
        /// 1800, width 400 and a 1920 screen, left is 1600; its right edge of 2000 overflows, so
        /// left becomes 1520. With the cursor at 100, left is -100, which is clamped to 0.
        /// </summary>
        private void MouseMoveWindow(object sender, MouseEventArgs e)
        {
            if (ignoreNextMouseMove)
            {
                ignoreNextMouseMove = false;
                return;
            }

            if (WindowState != WindowState.Maximized) return;
            if (e.MiddleButton == MouseButtonState.Pressed)
                return;
            if (e.RightButton == MouseButtonState.Pressed)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (!header.IsMouseOver) return;

            var cursorPosition = PointToScreen(Mouse.GetPosition(this)).X;

            var restoreWidth = RestoreBounds.Width;
            var newLeft = cursorPosition - restoreWidth / 2;
            if (newLeft < 0)
                newLeft = 0;

            var maxLeft = SystemParameters.VirtualScreenWidth;
            if (newLeft + restoreWidth > maxLeft)
            {
                newLeft = maxLeft - restoreWidth;
            }

            // Position is set before leaving maximised so the window reappears at the top under
            // the cursor, and then DragMove carries on the drag.
            Top = 0;
            Left = newLeft;
            WindowState = WindowState.Normal;

            this.DragMove();

        }

        private void ShellViewMouseDoubleClick (object sender, MouseButtonEventArgs e)
        {
            // Marks the double-click handled so it goes no further along its route.
            e.Handled = true;
        }
    }
}
