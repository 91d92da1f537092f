using System;
using System.Globalization;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Converters
{
    /// <summary>
    /// Gives the colour of one password rule: the app's GreenColor when it is met, ErrorRed when
    /// not. Takes the same values as <see cref="ValidRuleConverter"/>.
    /// </summary>
    public class ValidRuleColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var key = ValidRuleConverter.IsMet(values) ? "GreenColor" : "ErrorRed";

            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var color) ? color : Color.Default;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
