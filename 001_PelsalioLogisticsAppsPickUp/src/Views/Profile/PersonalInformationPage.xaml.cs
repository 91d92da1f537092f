/*
 * Code-behind for a Xamarin.Forms page that builds its view model, binds the page to it, and loads
 * the user whenever the page appears.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalInformationPage : ContentPage
    {
        private readonly PersonalInformationViewModel _viewModel;

        public PersonalInformationPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new PersonalInformationViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not only the first, so returning to the page reloads the
            // data.
            _viewModel.LoadUserCommand.Execute(null);
        }
    }
}
