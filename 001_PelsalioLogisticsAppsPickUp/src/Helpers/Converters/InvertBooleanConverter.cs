/*
 * Negates a boolean for bindings in both directions, and hands itself back as a markup extension
 * so XAML can create it inline.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Converters
{
    /// <summary>
    /// Turns true into false and back. Usable as a resource or inline as
    /// <c>{converters:InvertBooleanConverter}</c>.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool true, null included, gives true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so the back conversion reuses Convert.
            return Convert(value, targetType, parameter, culture);
        }

        public IValueConverter ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
