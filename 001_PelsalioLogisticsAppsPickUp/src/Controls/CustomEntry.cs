/*
 * Exposes an Entry's text, placeholder, return key, keyboard and enabled state as bindable
 * properties of a ValidatedControl, then hands the entry to Wrap for the framed layout with its
 * required mark and error label. Each property reaches the inner Entry through a binding whose
 * source is this control, so values set on CustomEntry or bound from a view model show in the
 * entry.
 */
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// A form field around an Entry; its Text flows both ways between the inner Entry and Text.
    /// </summary>
    public class CustomEntry : ValidatedControl
    {
        /// <summary>
        /// TwoWay by default, so a binding to Text that names no mode still writes typed text back
        /// to its source.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomEntry));

        public static readonly BindableProperty ReturnTypeProperty =
            BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(CustomEntry), ReturnType.Default);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(CustomEntry), Keyboard.Default);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        /// <summary>
        /// The inner entry.
        /// </summary>
        protected Entry Entry { get; } = new Entry();

        /// <summary>
        /// Text is the only binding set TwoWay, so typing in the inner entry flows back to Text and
        /// on to its binding; the other four only flow inward. Subclasses such as
        /// CustomPasswordEntry change Entry after this constructor has run.
        /// </summary>
        public CustomEntry()
        {
            Bind(Entry, Entry.TextProperty, nameof(Text), BindingMode.TwoWay);
            Bind(Entry, Entry.PlaceholderProperty, nameof(Placeholder));
            Bind(Entry, Entry.ReturnTypeProperty, nameof(ReturnType));
            Bind(Entry, InputView.KeyboardProperty, nameof(Keyboard));
            Bind(Entry, IsEnabledProperty, nameof(IsEnabled));
            Wrap(Entry);
        }
    }
}
