/*
 * Backs the profile screen with navigation to sub-pages, a persisted barcode-reader switch,
 * account deletion and logout. Account deletion asks for confirmation in a popup, deactivates the
 * account through the user service and then runs the same logout path. Logout removes the
 * username, password and access token that the login screen's auto-login reads, then navigates to
 * the login page by absolute route.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Xamarin.Forms;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Storage;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using AppResource = Pelsalio.Logistics.Apps.PickUp.Resources.Languages.AppResources;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Mirrors Settings.BarcodeReader: it is loaded in the constructor and written back only
        /// when BarcodeReaderToggled runs.
        /// </summary>
        private bool _barcodeReader;
        private IUserService _userService => DependencyService.Get<IUserService>();

        public ICommand DeleteAccountTapped { get; }
        public ICommand LogoutCommand { get; }
        public ICommand PersonalInformationTapped { get; }
        public ICommand ChangePasswordTapped { get; }
        public ICommand FriendRequestTapped { get; }
        public ICommand QATapped { get; }
        public Command BarcodeReaderToggled { get; }

        public bool BarcodeReader
        {
            get => _barcodeReader;
            set => SetProperty(ref _barcodeReader, value);
        }

        public ProfileViewModel()
        {
            DeleteAccountTapped = new AsyncCommand(OnDeleteAccountTapped);
            LogoutCommand = new AsyncCommand(OnLogoutClicked);
            PersonalInformationTapped = new AsyncCommand(OnPersonalInformationTapped);
            ChangePasswordTapped = new AsyncCommand(OnChangePasswordTapped);
            FriendRequestTapped = new AsyncCommand(OnFriendRequestTapped);
            QATapped = new AsyncCommand(OnQATapped);

            // A plain synchronous Command, since toggling only writes a setting.
            BarcodeReaderToggled = new Command(() => OnBarcodeReaderToggled());

            BarcodeReader = Settings.BarcodeReader;
        }

        private async Task OnDeleteAccountTapped()
        {
            try
            {
                // ShowPopupAsync returns an object, so "is true" treats null or any value other
                // than boolean true, such as cancel, as no. The labels are resolved in the current
                // culture through LocalizedString.Localized.
                if (await Application.Current.MainPage.Navigation.ShowPopupAsync(new ConfirmPopup(
                new LocalizedString(() => AppResource.DeleteAccountText).Localized,
                new LocalizedString(() => AppResource.AreYouSureYouWantToDeleteYourAccountText).Localized,
                "",
                new LocalizedString(() => AppResource.CancelText).Localized,
                new LocalizedString(() => AppResource.ConfirmText).Localized)) is true)
                {
                    await _userService.DeactivateAsync();
                    // Logging out after deactivation clears the stored credentials, so auto-login
                    // will not try the deactivated account again.
                    await OnLogoutClicked();
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task OnFriendRequestTapped()
        {
            await Shell.Current.GoToAsync("FriendRequestPage");
        }

        private async Task OnQATapped()
        {
            await Shell.Current.GoToAsync("QAPage");
        }

        private async Task OnChangePasswordTapped()
        {
            await Shell.Current.GoToAsync("ChangePasswordPage");
        }

        private async Task OnPersonalInformationTapped()
        {
            await Shell.Current.GoToAsync("PersonalInformationPage");
        }

        private void OnBarcodeReaderToggled()
        {
            // Copies the bound switch value into persistent settings.
            Settings.BarcodeReader = BarcodeReader;
        }

        private async Task OnLogoutClicked()
        {
            SecureStorage.RemoveAsync("Username");
            SecureStorage.RemoveAsync("Password");
            SecureStorage.RemoveAsync("AccessToken");

            // The leading "//" makes the route absolute, replacing the current navigation stack
            // with the login page.
            await Shell.Current.GoToAsync("//LoginPage");
        }
    }
}
