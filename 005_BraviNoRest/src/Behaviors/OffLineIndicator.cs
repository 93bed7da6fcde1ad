/*
 * Dims an element to half opacity while its attached IsOnline value is false, and restores full
 * opacity when the value turns true again. The property's change callback does all of the work,
 * whether the value comes from SetIsOnline or from a binding.
 */
using System.Windows;

namespace BraviNo.Rest.Behaviors
{
    public class OffLineIndicator
    {
	    /// <summary>
	    /// The default is true, and the callback runs only when the value changes, so an element
	    /// that is never set to false keeps its own opacity.
	    /// </summary>
	    private static readonly DependencyProperty IsOnlineProperty = DependencyProperty.RegisterAttached( "IsOnline", typeof( bool ), typeof( OffLineIndicator ), new UIPropertyMetadata( true, OnSetCallback ) );

	    static OffLineIndicator()
	    {

	    }

	    public static bool GetIsOnline(DependencyObject obj)
	    {
		     return (bool)obj.GetValue(IsOnlineProperty);            
	    }

	    public static void SetIsOnline(DependencyObject obj, bool value)
	    {
		    obj.SetValue(IsOnlineProperty, value);
	    }

		private static void OnSetCallback( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs )
		{
			var fe = (FrameworkElement)dependencyObject;

			var isOnline = GetIsOnline( fe );

			if ( fe == null )
			{
				return;
			}

			if ( isOnline )
			{
				fe.Opacity = 1;
			}
			else
			{
				fe.Opacity = 0.5;
			}
		}

    }
}
