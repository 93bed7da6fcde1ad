/*
 * Declares an attached IsOnline flag that dims any FrameworkElement it is set on: when online the
 * element shows at full opacity, and when offline at half.
 */
using System.Windows;

namespace BraviNo.Rest.Behaviors
{
    /// <summary>
    /// OffLineIndicator controls
    /// </summary>
    public class OffLineIndicator
    {
        public static bool GetIsOnline (DependencyObject obj)
        {
            return (bool)obj.GetValue (IsOnlineProperty);
        }

        public static void SetIsOnline (DependencyObject obj, bool value)
        {
            obj.SetValue (IsOnlineProperty, value);
        }

        static OffLineIndicator ()
        {
            // The default is true, and the callback runs only when the value changes, so an
            // element that never gets the flag set keeps its own opacity.
            IsOnlineProperty = DependencyProperty.RegisterAttached ("IsOnline", typeof (bool), typeof (OffLineIndicator), new UIPropertyMetadata (true, OnSetCallback));
        }

        static readonly DependencyProperty IsOnlineProperty;

        private static void OnSetCallback (DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var element = dependencyObject as FrameworkElement;
            bool isOnline = GetIsOnline (dependencyObject);
            // Objects that are not FrameworkElements can still hold the flag, but they get no
            // visual change.
            if (element == null)
            {
                return;
            }

            if (isOnline)
            {
                element.Opacity = 1;
            }
            else
            {
                element.Opacity = 0.5;
            }
        }
    }
}
