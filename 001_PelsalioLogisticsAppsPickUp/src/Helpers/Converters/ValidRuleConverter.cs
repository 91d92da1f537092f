using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Converters
{
    /// <summary>
    /// Gives the icon of one password rule: a check mark when it is met, a cross when not.
    /// The values are: the whole password valid, the rule name, the validation errors, the password.
    /// </summary>
    public class ValidRuleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return IsMet(values) ? "\uf00c" : "\uf00d";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A rule is met when the password is valid, or when there are errors and the rule is not
        /// among them. Before the first validation (no errors yet) no rule counts as met.
        /// </summary>
        internal static bool IsMet(object[] values)
        {
            return values[0] is true
                || (values[2] is IEnumerable errors && !errors.Cast<object>().Contains(values[1]));
        }
    }
}
