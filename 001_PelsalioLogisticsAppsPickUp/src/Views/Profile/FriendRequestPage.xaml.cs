/*
 * A friend request page that creates its own view model as binding context and triggers a load of
 * friend requests each time it appears.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FriendRequestPage : ContentPage
    {
        private readonly FriendRequestViewModel _viewModel;
        
        public FriendRequestPage()
        {
            InitializeComponent();
            // The field keeps the view model so OnAppearing can reach its command.
            BindingContext = _viewModel = new FriendRequestViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page reloads the requests.
            _viewModel.LoadFriendRequestCommand.Execute(null);
        }
    }
}
