// Stand-in for Xamarin.CommunityToolkit (not served here): EventToCommandBehavior and the
// validation behaviors (Text, Characters, Numeric, RequiredString, MultiValidation).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// A behavior whose bindings use the binding context of the view it is attached to.
    /// </summary>
    public abstract class BaseBehavior : Behavior<VisualElement>
    {
        protected VisualElement View { get; private set; }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            View = bindable;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            BindingContext = bindable.BindingContext;
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            View = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = View.BindingContext;
    }

    /// <summary>
    /// Executes Command when the view raises the event named EventName, with CommandParameter or,
    /// when that is null, the event's arguments.
    /// </summary>
    public class EventToCommandBehavior : BaseBehavior
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        EventInfo eventInfo;
        Delegate handler;

        public string EventName { get; set; }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this,
                typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            base.OnDetachingFrom(bindable);
        }

        void OnEvent(object sender, object eventArgs)
        {
            var parameter = CommandParameter ?? eventArgs;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }

    [Flags]
    public enum ValidationFlags
    {
        None = 0,
        ValidateOnAttaching = 1,
        ValidateOnUnfocusing = 2,
        ValidateOnValueChanging = 4,
        ForceMakeValidWhenFocused = 8
    }

    [Flags]
    public enum TextDecorationFlags
    {
        None = 0,
        Trim = 1
    }

    [Flags]
    public enum CharacterType
    {
        LowercaseLetter = 1,
        UppercaseLetter = 2,
        Digit = 4,
        Whitespace = 8,
        NonAlphanumericSymbol = 16,
        Any = 31
    }

    /// <summary>
    /// Checks Value when it is bound or set, otherwise the Text of the view it is attached to, and
    /// sets IsValid (two-way, so the view model gets it). It checks when the value changes, on
    /// attaching or on unfocusing, as Flags say, and whenever ForceValidateCommand runs: the
    /// behavior creates that command and hands it to its binding (one way to source).
    /// </summary>
    public abstract class ValidationBehavior : BaseBehavior
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(ValidationBehavior),
            propertyChanged: (b, o, n) => ((ValidationBehavior)b).OnValueChanged());

        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidationBehavior), true, BindingMode.TwoWay);

        public static readonly BindableProperty ForceValidateCommandProperty = BindableProperty.Create(nameof(ForceValidateCommand), typeof(ICommand), typeof(ValidationBehavior),
            null, BindingMode.OneWayToSource);

        // The view's Text, checked when no Value is given.
        static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(object), typeof(ValidationBehavior),
            propertyChanged: (b, o, n) => { if (!b.IsSet(ValueProperty)) ((ValidationBehavior)b).OnValueChanged(); });

        protected ValidationBehavior() => ForceValidateCommand = new Command(Validate);

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public bool IsValid { get => (bool)GetValue(IsValidProperty); set => SetValue(IsValidProperty, value); }

        public ICommand ForceValidateCommand { get => (ICommand)GetValue(ForceValidateCommandProperty); set => SetValue(ForceValidateCommandProperty, value); }

        public ValidationFlags Flags { get; set; } = ValidationFlags.ValidateOnUnfocusing | ValidationFlags.ForceMakeValidWhenFocused;

        /// <summary>
        /// Whether the value passes this behavior's rule.
        /// </summary>
        protected internal abstract bool Validate(object value);

        void Validate() => IsValid = Validate(IsSet(ValueProperty) ? Value : GetValue(TextProperty));

        void OnValueChanged()
        {
            if (View != null && Flags.HasFlag(ValidationFlags.ValidateOnValueChanging))
                Validate();
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            SetBinding(TextProperty, new Binding("Text", source: bindable));
            bindable.Focused += OnFocused;
            bindable.Unfocused += OnUnfocused;
            if (Flags.HasFlag(ValidationFlags.ValidateOnAttaching))
                Validate();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.Focused -= OnFocused;
            bindable.Unfocused -= OnUnfocused;
            RemoveBinding(TextProperty);
            base.OnDetachingFrom(bindable);
        }

        void OnFocused(object sender, FocusEventArgs e)
        {
            if (Flags.HasFlag(ValidationFlags.ForceMakeValidWhenFocused))
                IsValid = true;
        }

        void OnUnfocused(object sender, FocusEventArgs e)
        {
            if (Flags.HasFlag(ValidationFlags.ValidateOnUnfocusing))
                Validate();
        }
    }

    /// <summary>
    /// The value as text (null as empty, trimmed with DecorationFlags Trim) must have a length in
    /// MinimumLength..MaximumLength and match RegexPattern when one is given.
    /// </summary>
    public class TextValidationBehavior : ValidationBehavior
    {
        public int MinimumLength { get; set; }

        public int MaximumLength { get; set; } = int.MaxValue;

        public string RegexPattern { get; set; }

        public RegexOptions RegexOptions { get; set; }

        public TextDecorationFlags DecorationFlags { get; set; }

        protected internal override bool Validate(object value)
        {
            var text = value?.ToString() ?? string.Empty;
            if (DecorationFlags.HasFlag(TextDecorationFlags.Trim))
                text = text.Trim();
            return Validate(text);
        }

        protected virtual bool Validate(string text) =>
            text.Length >= MinimumLength && text.Length <= MaximumLength
            && (RegexPattern == null || Regex.IsMatch(text, RegexPattern, RegexOptions));
    }

    /// <summary>
    /// Also counts the characters of CharacterType: the count must be in
    /// MinimumCharacterCount..MaximumCharacterCount.
    /// </summary>
    public class CharactersValidationBehavior : TextValidationBehavior
    {
        public CharacterType CharacterType { get; set; } = CharacterType.Any;

        public int MinimumCharacterCount { get; set; }

        public int MaximumCharacterCount { get; set; } = int.MaxValue;

        protected override bool Validate(string text)
        {
            var count = text.Count(IsOfType);
            return base.Validate(text) && count >= MinimumCharacterCount && count <= MaximumCharacterCount;
        }

        bool IsOfType(char c) =>
            (CharacterType.HasFlag(CharacterType.LowercaseLetter) && char.IsLower(c))
            || (CharacterType.HasFlag(CharacterType.UppercaseLetter) && char.IsUpper(c))
            || (CharacterType.HasFlag(CharacterType.Digit) && char.IsDigit(c))
            || (CharacterType.HasFlag(CharacterType.Whitespace) && char.IsWhiteSpace(c))
            || (CharacterType.HasFlag(CharacterType.NonAlphanumericSymbol) && !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c));
    }

    /// <summary>
    /// The value must be a number (current culture) in MinimumValue..MaximumValue.
    /// </summary>
    public class NumericValidationBehavior : ValidationBehavior
    {
        public double MinimumValue { get; set; } = double.NegativeInfinity;

        public double MaximumValue { get; set; } = double.PositiveInfinity;

        protected internal override bool Validate(object value) =>
            double.TryParse(value?.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture, out var number)
            && number >= MinimumValue && number <= MaximumValue;
    }

    /// <summary>
    /// The value as text must equal RequiredString.
    /// </summary>
    public class RequiredStringValidationBehavior : ValidationBehavior
    {
        public static readonly BindableProperty RequiredStringProperty = BindableProperty.Create(nameof(RequiredString), typeof(string), typeof(RequiredStringValidationBehavior));

        public string RequiredString { get => (string)GetValue(RequiredStringProperty); set => SetValue(RequiredStringProperty, value); }

        protected internal override bool Validate(object value) => value?.ToString() == RequiredString;
    }

    /// <summary>
    /// Valid when every child is valid for the value. Errors lists the attached Error of each
    /// invalid child (a new list on every check) and goes one way to its binding's source.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class MultiValidationBehavior : ValidationBehavior
    {
        public static readonly BindableProperty ErrorsProperty = BindableProperty.Create(nameof(Errors), typeof(List<object>), typeof(MultiValidationBehavior),
            null, BindingMode.OneWayToSource);

        public static readonly BindableProperty ErrorProperty = BindableProperty.CreateAttached("Error", typeof(object), typeof(MultiValidationBehavior), null);

        public static object GetError(BindableObject b) => b.GetValue(ErrorProperty);

        public static void SetError(BindableObject b, object value) => b.SetValue(ErrorProperty, value);

        public IList<ValidationBehavior> Children { get; } = new List<ValidationBehavior>();

        public List<object> Errors { get => (List<object>)GetValue(ErrorsProperty); set => SetValue(ErrorsProperty, value); }

        protected internal override bool Validate(object value)
        {
            var errors = new List<object>();
            foreach (var child in Children)
            {
                child.IsValid = child.Validate(value);
                if (!child.IsValid)
                    errors.Add(GetError(child));
            }

            Errors = errors;
            return errors.Count == 0;
        }
    }
}
