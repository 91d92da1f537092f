/*
 * Wraps a Button and an ActivityIndicator in one Grid cell so the indicator is drawn over the
 * button. Command, Text and IsBusy live on this view and reach the inner controls only through
 * bindings whose source is the view itself, so callers bind to CustomButton as they would to a
 * Button.
 */
using System.Windows.Input;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Converters;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// A button that is disabled and shows an activity indicator while IsBusy.
    /// </summary>
    public class CustomButton : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomButton));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomButton));

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(CustomButton), false);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public CustomButton()
        {
            var button = new Button();
            button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            button.SetBinding(Button.TextProperty, new Binding(nameof(Text), source: this));
            // IsEnabledProperty here is the inherited VisualElement property, set on the inner
            // button: IsBusy true gives false, so the button takes no taps while the work runs.
            button.SetBinding(IsEnabledProperty, new Binding(nameof(IsBusy), converter: new InvertBooleanConverter(), source: this));

            // InputTransparent lets taps on the indicator's area reach the button underneath; both
            // children share the Grid's single cell.
            var busy = new ActivityIndicator { InputTransparent = true };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
            busy.SetBinding(IsVisibleProperty, new Binding(nameof(IsBusy), source: this));

            Content = new Grid { Children = { button, busy } };
        }
    }
}
