using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// A form field around a Picker. SelectedItem is kept here and shown again in the inner picker
    /// whenever its items change, since a picker drops its selection when its items are reset.
    /// </summary>
    public class CustomPicker : ValidatedControl
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(IList), typeof(CustomPicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomPicker)bindable).OnItemSourceChanged(oldValue, (IList)newValue));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CustomPicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomPicker)bindable).ShowSelection());

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomPicker));

        private readonly Picker _picker = new Picker();
        private bool _showing;

        public IList ItemSource
        {
            get => (IList)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public CustomPicker()
        {
            Bind(_picker, Picker.TitleProperty, nameof(Title));
            Bind(_picker, IsEnabledProperty, nameof(IsEnabled));
            // Only a choice made in the picker goes back to SelectedItem.
            _picker.SelectedIndexChanged += (sender, e) =>
            {
                if (!_showing && _picker.SelectedIndex >= 0)
                    SelectedItem = _picker.SelectedItem;
            };
            Wrap(_picker);
        }

        private void OnItemSourceChanged(object oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= OnItemsChanged;

            // Set before subscribing, so the picker has taken in a change before it is shown.
            _picker.ItemsSource = newValue;

            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += OnItemsChanged;

            ShowSelection();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowSelection();
        }

        private void ShowSelection()
        {
            _showing = true;
            _picker.SelectedIndex = ItemSource?.IndexOf(SelectedItem) ?? -1;
            _showing = false;
        }
    }
}
