/*
 * Picks the template for tab headers: SelectTemplate ignores both the item and its container and
 * always returns DefaultTemplate, which stays null until a caller assigns it.
 */
using System.Windows;
using System.Windows.Controls;
using BraviNo.Lib.Services;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.Views;

namespace BraviNo.Rest
{
    /// <summary>
    /// This selector always returns the default header template.
    /// </summary>
    public class TabHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate FunctionalTestTemplate { get; set; }
        public DataTemplate PerfTestTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return this.DefaultTemplate;
        }
    }
}
