/*
 * Builds a change-password screen in code: a new-password entry checked by several rules, a
 * checklist showing each rule's status, a confirm entry that must equal the new password, and an
 * update button. The constructor builds the view tree first and then sets ChangePasswordViewModel
 * as BindingContext, and every path binding resolves against it. The checklist rows read the
 * Errors collection of MultiValidation, so it must be created before AddRuleRow runs.
 */
using Pelsalio.Logistics.Apps.PickUp.Controls;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Converters;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Profile
{
    /// <summary>
    /// Auto Generated Class.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/Profile/ChangePasswordPage.xaml")]
    public partial class ChangePasswordPage : ContentPage
    {
        private CustomPasswordEntry NewPasswordEntry;
        private MultiValidationBehavior MultiValidation;

        public ChangePasswordPage()
        {
            InitializeComponent();

            BindingContext = new ChangePasswordViewModel();
        }

        private void InitializeComponent()
        {
            SetBinding(TitleProperty, Translate("ChangePasswordText"));
            Shell.SetTabBarIsVisible(this, false);
            Visual = VisualMarker.Material;

            NewPasswordEntry = new CustomPasswordEntry();
            NewPasswordEntry.SetValue(CustomPasswordEntry.ReturnTypeProperty, ReturnType.Next);
            NewPasswordEntry.SetBinding(CustomPasswordEntry.TextProperty, "NewPassword");
            NewPasswordEntry.SetBinding(CustomPasswordEntry.ErrorTextProperty, Translate("InvalidPasswordText"));
            NewPasswordEntry.SetBinding(CustomPasswordEntry.IsValidProperty, "NewPasswordValid");
            NewPasswordEntry.SetValue(CustomPasswordEntry.IsRequiredProperty, true);
            NewPasswordEntry.SetBinding(CustomPasswordEntry.PlaceholderProperty, Translate("NewPasswordText"));

            MultiValidation = new MultiValidationBehavior
            {
                Flags = ValidationFlags.ValidateOnValueChanging
            };
            MultiValidation.SetBinding(MultiValidationBehavior.ValueProperty, "NewPassword");
            MultiValidation.SetBinding(MultiValidationBehavior.IsValidProperty, "NewPasswordValid");
            MultiValidation.SetBinding(MultiValidationBehavior.ForceValidateCommandProperty, "ForceNewPasswordValidateCommand");
            MultiValidation.SetBinding(MultiValidationBehavior.ErrorsProperty, "ErrorsList");

            var minimumLengthRule = new TextValidationBehavior { MinimumLength = 8 };
            MultiValidationBehavior.SetError(minimumLengthRule, "MinimumLength");
            MultiValidation.Children.Add(minimumLengthRule);

            var digitRule = new CharactersValidationBehavior
            {
                CharacterType = CharacterType.Digit,
                MinimumCharacterCount = 1
            };
            MultiValidationBehavior.SetError(digitRule, "Digit");
            MultiValidation.Children.Add(digitRule);

            var lowercaseRule = new CharactersValidationBehavior
            {
                CharacterType = CharacterType.LowercaseLetter,
                MinimumCharacterCount = 1
            };
            MultiValidationBehavior.SetError(lowercaseRule, "LowercaseLetter");
            MultiValidation.Children.Add(lowercaseRule);

            var uppercaseRule = new CharactersValidationBehavior
            {
                CharacterType = CharacterType.UppercaseLetter,
                MinimumCharacterCount = 1
            };
            MultiValidationBehavior.SetError(uppercaseRule, "UppercaseLetter");
            MultiValidation.Children.Add(uppercaseRule);

            MultiValidation.Children.Add(new CharactersValidationBehavior
            {
                CharacterType = CharacterType.Whitespace,
                MaximumCharacterCount = 0
            });

            NewPasswordEntry.Behaviors.Add(MultiValidation);

            var rules = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 20),
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var mustSpan = new Span();
            mustSpan.SetBinding(Span.TextProperty, Translate("PasswordMustText"));
            var header = new Label
            {
                Style = HelperLabelStyle,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        mustSpan,
                        new Span { Text = ": " }
                    }
                }
            };
            Grid.SetRow(header, 0);
            Grid.SetColumnSpan(header, 2);
            rules.Children.Add(header);

            AddRuleRow(rules, 1, "MinimumLength", "BeAMinimumOf6CharactersText");
            AddRuleRow(rules, 2, "LowercaseLetter", "IncludeAtLeastOneLowerLetterText");
            AddRuleRow(rules, 3, "UppercaseLetter", "IncludeAtLeastOneBigLetterText");
            AddRuleRow(rules, 4, "Digit", "IncludeAtLeastOneNumberText");

            var confirmPasswordEntry = new CustomPasswordEntry();
            confirmPasswordEntry.SetBinding(CustomPasswordEntry.TextProperty, "ConfirmPassword");
            confirmPasswordEntry.SetBinding(CustomPasswordEntry.IsValidProperty, "ConfirmPasswordValid");
            confirmPasswordEntry.SetBinding(CustomPasswordEntry.ErrorTextProperty, Translate("InvalidConfirmPasswordText"));
            confirmPasswordEntry.SetValue(CustomPasswordEntry.IsRequiredProperty, true);
            confirmPasswordEntry.SetBinding(CustomPasswordEntry.PlaceholderProperty, Translate("ConfirmPasswordText"));

            var confirmValidation = new RequiredStringValidationBehavior
            {
                Flags = ValidationFlags.ValidateOnValueChanging
            };
            confirmValidation.SetBinding(RequiredStringValidationBehavior.RequiredStringProperty, "NewPassword");
            confirmValidation.SetBinding(RequiredStringValidationBehavior.ValueProperty, "ConfirmPassword");
            confirmValidation.SetBinding(RequiredStringValidationBehavior.IsValidProperty, "ConfirmPasswordValid");
            confirmValidation.SetBinding(RequiredStringValidationBehavior.ForceValidateCommandProperty, "ForceConfirmPasswordValidateCommand");
            confirmPasswordEntry.Behaviors.Add(confirmValidation);

            var form = new StackLayout { Margin = new Thickness(20, 40) };
            Grid.SetRow(form, 0);
            form.Children.Add(NewPasswordEntry);
            form.Children.Add(rules);
            form.Children.Add(confirmPasswordEntry);

            var updateButton = new CustomButton { Margin = new Thickness(20) };
            Grid.SetRow(updateButton, 1);
            updateButton.SetBinding(CustomButton.CommandProperty, "ChangePasswordCommand");
            updateButton.SetBinding(CustomButton.TextProperty, Translate("UpdateText"));
            updateButton.SetBinding(CustomButton.IsBusyProperty, "IsBusy");

            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            layout.Children.Add(form);
            layout.Children.Add(updateButton);

            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };
        }

        /// <summary>
        /// Puts an icon in column 0 and translated text in column 1 of the given row. Both colours,
        /// and the icon's glyph, come from converters that are given the rule key.
        /// </summary>
        private void AddRuleRow(Grid grid, int row, string rule, string textKey)
        {
            var icon = new Label
            {
                Padding = new Thickness(10, 0, 0, 0),
                FontFamily = "FASolid",
                FontSize = 8,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(icon, row);
            Grid.SetColumn(icon, 0);
            icon.SetBinding(Label.TextProperty, CreateRuleBinding(new ValidRuleConverter(), rule));
            icon.SetBinding(Label.TextColorProperty, CreateRuleBinding(new ValidRuleColorConverter(), rule));
            grid.Children.Add(icon);

            var text = new Label { Style = HelperLabelStyle };
            Grid.SetRow(text, row);
            Grid.SetColumn(text, 1);
            text.SetBinding(Label.TextProperty, Translate(textKey));
            text.SetBinding(Label.TextColorProperty, CreateRuleBinding(new ValidRuleColorConverter(), rule));
            grid.Children.Add(text);
        }

        /// <summary>
        /// Combines four inputs: the validity flag, the constant rule key, the behavior's Errors,
        /// and the current password. The converter runs again whenever any of them changes,
        /// including each edit of NewPassword.
        /// </summary>
        private MultiBinding CreateRuleBinding(IMultiValueConverter converter, string rule)
        {
            return new MultiBinding
            {
                Converter = converter,
                Bindings =
                {
                    new Binding("NewPasswordValid"),
                    new Binding(".", source: rule),
                    new Binding("Errors", source: MultiValidation),
                    new Binding("NewPassword")
                }
            };
        }

        /// <summary>
        /// Looks up the shared "HelperLabel" resource on every access. The dictionary indexer
        /// throws if the key is missing.
        /// </summary>
        private static Style HelperLabelStyle => (Style)Application.Current.Resources["HelperLabel"];

        /// <summary>
        /// Turns a resource key into a binding that SetBinding accepts, with no service provider.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Pelsalio.Logistics.Apps.PickUp.Views.Profile.ChangePasswordPage));
            this.NewPasswordEntry = this.FindByName<global::Pelsalio.Logistics.Apps.PickUp.Controls.CustomPasswordEntry>("NewPasswordEntry");
            this.MultiValidation = this.FindByName<global::Xamarin.CommunityToolkit.Behaviors.MultiValidationBehavior>("MultiValidation");
        }
    }
}
