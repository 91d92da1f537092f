using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Behaviours
{
    /// <summary>
    /// Runs Command once the text of the entry has not changed for StoppedTypingThreshold
    /// milliseconds, so a scanner's burst of keystrokes gives one call.
    /// </summary>
    public class SearchAsYouTypeBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty StoppedTypingThresholdProperty =
            BindableProperty.Create(nameof(StoppedTypingThreshold), typeof(int), typeof(SearchAsYouTypeBehavior), 500);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SearchAsYouTypeBehavior));

        private Entry _entry;
        private int _changes;

        /// <summary>
        /// Milliseconds without a text change before Command runs.
        /// </summary>
        public int StoppedTypingThreshold
        {
            get => (int)GetValue(StoppedTypingThresholdProperty);
            set => SetValue(StoppedTypingThresholdProperty, value);
        }

        /// <summary>
        /// Gets the entry's text as parameter.
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            _entry = bindable;
            // Behaviors do not inherit the binding context; take the entry's so Command can bind.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnEntryBindingContextChanged;
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            bindable.BindingContextChanged -= OnEntryBindingContextChanged;
            _entry = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _entry.BindingContext;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change restarts the wait: a timer only fires the command if no later change came.
            var change = ++_changes;

            Device.StartTimer(TimeSpan.FromMilliseconds(StoppedTypingThreshold), () =>
            {
                var text = _entry?.Text;
                if (change == _changes && Command?.CanExecute(text) == true)
                    Command.Execute(text);

                return false;
            });
        }
    }
}
