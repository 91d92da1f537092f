using Pelsalio.Logistics.Apps.PickUp.Helpers.Converters;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// Base of the form controls: shows the inner control in a ControlWrapper frame, marks it with
    /// a RequiredLabel when IsRequired, and shows ErrorText in an ErrorLabel while IsValid is false.
    /// Validation behaviors attached to the control itself bind their own Value.
    /// </summary>
    public abstract class ValidatedControl : ContentView
    {
        public static readonly BindableProperty IsRequiredProperty =
            BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(ValidatedControl), false);

        /// <summary>
        /// Defaults to true, so a field without validation shows no error.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidatedControl), true);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(ValidatedControl));

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        /// <summary>
        /// Binds a property of an inner element to a property of this control.
        /// </summary>
        protected void Bind(BindableObject target, BindableProperty property, string path, BindingMode mode = BindingMode.OneWay)
        {
            target.SetBinding(property, new Binding(path, mode, source: this));
        }

        /// <summary>
        /// Makes the wrapped layout around the inner control this view's content.
        /// </summary>
        protected void Wrap(View control)
        {
            var required = new Label { Text = "*", InputTransparent = true };
            required.SetDynamicResource(StyleProperty, "RequiredLabel");
            Bind(required, IsVisibleProperty, nameof(IsRequired));

            var frame = new Frame { Content = new Grid { Children = { control, required } } };
            frame.SetDynamicResource(StyleProperty, "ControlWrapper");

            var error = new Label();
            error.SetDynamicResource(StyleProperty, "ErrorLabel");
            Bind(error, Label.TextProperty, nameof(ErrorText));
            error.SetBinding(IsVisibleProperty, new Binding(nameof(IsValid), converter: new InvertBooleanConverter(), source: this));

            Content = new StackLayout { Spacing = 0, Children = { frame, error } };
        }
    }
}
