namespace Pelsalio.Logistics.Apps.PickUp.Views.Profile
{
    using Xamarin.Forms;
        /// <summary>
        /// Auto Generated Class.
        /// </summary>
        
        [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/Profile/ChangePasswordPage.xaml")]
        public partial class ChangePasswordPage : global::Xamarin.Forms.ContentPage
        {
            [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
            private global::Pelsalio.Logistics.Apps.PickUp.Controls.CustomPasswordEntry NewPasswordEntry;

            [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
            private global::Xamarin.CommunityToolkit.Behaviors.MultiValidationBehavior MultiValidation;

            private void __InitComponentRuntime()
            {
                // Load the XAML first, because the named elements only enter this page's name
                // scope once it is loaded. Run before it, both lookups below would leave the
                // fields null.
                global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Pelsalio.Logistics.Apps.PickUp.Views.Profile.ChangePasswordPage));
                // The string must match the x:Name in ChangePasswordPage.xaml, or the field stays
                // null.
                this.NewPasswordEntry = this.FindByName<global::Pelsalio.Logistics.Apps.PickUp.Controls.CustomPasswordEntry>("NewPasswordEntry");
                this.MultiValidation = this.FindByName<global::Xamarin.CommunityToolkit.Behaviors.MultiValidationBehavior>("MultiValidation");
            }
        }
}
