// Stand-in for Xamarin.CommunityToolkit (not served here): the value converters the app uses,
// each also usable as a markup extension ({xct:IsNotNullOrEmptyConverter}).
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// A one-way converter that is its own markup extension.
    /// </summary>
    public abstract class ValueConverterExtension : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>
    /// True for null and for the empty string.
    /// </summary>
    public class IsNullOrEmptyConverter : ValueConverterExtension
    {
        internal static bool IsNullOrEmpty(object value) => value == null || value as string == string.Empty;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IsNullOrEmpty(value);
    }

    public class IsNotNullOrEmptyConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !IsNullOrEmptyConverter.IsNullOrEmpty(value);
    }

    /// <summary>
    /// True when the value does not equal the converter parameter.
    /// </summary>
    public class NotEqualConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !Equals(value, parameter);
    }

    /// <summary>
    /// False for 0, true for any other int.
    /// </summary>
    public class IntToBoolConverter : ValueConverterExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int number && number != 0;
    }
}
