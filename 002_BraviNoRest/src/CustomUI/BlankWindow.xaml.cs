using System.Windows;
using MahApps.Metro.Controls;

namespace BraviNo.Rest.CustomUI
{
    /// <summary>
    /// A window that shows any control under a title and a subtitle, with optional OK and Cancel
    /// buttons whose choice ShowDialog returns.
    /// </summary>
    public partial class BlankWindow : MetroWindow
    {
        public BlankWindow()
        {
            InitializeComponent();
        }

        public BlankWindow(string title, string subTitle, UIElement content)
            : this(title, subTitle, content, false)
        {
        }

        public BlankWindow(string title, string subTitle, UIElement content, bool showOkCancel)
            : this()
        {
            Title = title;
            WindowTitle.Content = title;
            WindowSubTitle.Content = subTitle;
            ContentGrid.Children.Add(content);
            if (showOkCancel)
            {
                ShowOKCancel();
            }
        }

        public void ShowOKCancel()
        {
            okCancelPanel.Visibility = Visibility.Visible;
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
