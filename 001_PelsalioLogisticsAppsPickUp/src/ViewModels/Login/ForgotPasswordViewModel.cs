/*
 * Backs the forgot-password screen by validating a username, asking the user service to reset that
 * account's password and, if the reset succeeds, opening the ForgotPassword modal page. Validation
 * is handed off to ForceUsernameValidateCommand: IsValid runs it and then reads UsernameValid, so
 * the command must update that flag synchronously. SuccessfulReset is set back to true before each
 * attempt, so a failure from an earlier try is cleared until the new result arrives.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Login
{
    /// <summary>
    /// Shell fills Username from the "Username" query parameter, which the login page sends already
    /// URI-escaped.
    /// </summary>
    [QueryProperty(nameof(Username), nameof(Username))]
    public class ForgotPasswordViewModel : BaseViewModel
    {
        private string _username;
        private bool _usernameValid;
        private bool _successfulReset;
        private IUserService _userService => DependencyService.Get<IUserService>();

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public bool UsernameValid
        {
            get => _usernameValid;
            set => SetProperty(ref _usernameValid, value);
        }

        public bool SuccessfulReset
        {
            get => _successfulReset;
            set => SetProperty(ref _successfulReset, value);
        }

        public ICommand SendPasswordCommand { get; }
        /// <summary>
        /// Settable so the view can attach its validator; if it stays null, IsValid returns the
        /// current UsernameValid, which starts true.
        /// </summary>
        public ICommand ForceUsernameValidateCommand { get; set; }

        public ForgotPasswordViewModel()
        {
            SendPasswordCommand = new AsyncCommand(OnSendPasswordClicked);
            UsernameValid = SuccessfulReset = true;
        }

        private async Task OnSendPasswordClicked()
        {
            if (!IsValid())
            {
                return;
            }

            IsBusy = true;

            // The service receives the whole view model rather than just the username.
            SuccessfulReset = await _userService.ResetPasswordAsync(this);

            if (SuccessfulReset)
            {
                await Shell.Current.GoToAsync($"ModalPage?ModalType={ModalTypeEnum.ForgotPassword}");
            }

            IsBusy = false;
        }

        private bool IsValid()
        {
            SuccessfulReset = true;

            ForceUsernameValidateCommand?.Execute(null);

            return UsernameValid;
        }
    }
}
