using Pelsalio.Logistics.Apps.PickUp.ViewModels.Login;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        private readonly RegistrationViewModel _viewModel;

        public RegistrationPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new RegistrationViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loaded once: each load appends to the list, so a second one would repeat the names.
            if (_viewModel.Transporters.Count == 0)
            {
                _viewModel.LoadTransportersCommand.Execute(null);
            }
        }
    }
}
