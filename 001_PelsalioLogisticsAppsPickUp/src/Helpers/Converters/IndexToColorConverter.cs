using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Converters
{
    /// <summary>
    /// Gives alternating row colours. The value is the item, the ConverterParameter the items view
    /// that shows it; for a grouped source the index is counted within the item's group.
    /// </summary>
    public class IndexToColorConverter : IValueConverter
    {
        public Color EvenColor { get; set; }
        public Color OddColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = -1;

            if (parameter is ItemsView view && view.ItemsSource is IList items)
            {
                index = items.IndexOf(value);

                for (var i = 0; index < 0 && i < items.Count; i++)
                {
                    if (items[i] is IList group)
                        index = group.IndexOf(value);
                }
            }

            return index % 2 == 1 ? OddColor : EvenColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
