/*
 * Xamarin.Forms page that makes a new assignments view model its binding context and has it load
 * items each time the page is shown.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentsForStorePage : ContentPage
    {
        public AssignmentsForStorePage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new AssignmentsForStoreViewModel();
        }

        AssignmentsForStoreViewModel _viewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so returning to this page reloads the
            // list.
            _viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
