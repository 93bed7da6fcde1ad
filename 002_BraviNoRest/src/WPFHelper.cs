/*
 * Walks up the visual tree from an element, starting at its parent, and returns the nearest
 * ancestor of type T, or null once the root is passed without a match.
 */
using System.Windows;
using System.Windows.Media;
using BraviNo.Rest.ViewModels.ProjectExplorerViewModels;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest
{
    class WPFHelper
    {
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            current = VisualTreeHelper.GetParent(current);

            while (current != null)
            {
                if (current is T)
                    return (T)current;

                current = VisualTreeHelper.GetParent(current);
            };
            return null;
        }
    }
}
