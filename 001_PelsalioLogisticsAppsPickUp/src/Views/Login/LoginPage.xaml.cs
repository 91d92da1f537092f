using Pelsalio.Logistics.Apps.PickUp.ViewModels.Login;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private readonly LoginViewModel _viewModel;

        public LoginPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new LoginViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning here after logging out tries again with
            // whatever is still stored.
            _viewModel.TryAutoLoginCommand.Execute(null);
        }
    }
}
