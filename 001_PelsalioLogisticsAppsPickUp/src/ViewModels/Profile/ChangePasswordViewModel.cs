/*
 * Drives a change-password form in which two password fields each carry a validity flag. An async
 * command checks both flags, passes the whole view model to the user service and, on success,
 * opens the shared modal page with the change-password type. The validity flags are set from
 * outside through the force-validate commands, which this class only invokes.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from DependencyService on every access rather than stored, so each use asks the
        /// container again.
        /// </summary>
        private IUserService _userService => DependencyService.Get<IUserService>();

        private string _newPassword;

        private bool _newPasswordValid;

        private string _confirmPassword;

        private bool _confirmPasswordValid;

        public ICommand ChangePasswordCommand { get; }

        // Validate on force command
        public ICommand ForceNewPasswordValidateCommand { get; set; }

        // Validate on force command
        public ICommand ForceConfirmPasswordValidateCommand { get; set; }

        public string NewPassword
        {
            get => _newPassword;
            set => SetProperty(ref _newPassword, value);
        }

        public bool NewPasswordValid
        {
            get => _newPasswordValid;
            set => SetProperty(ref _newPasswordValid, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        public bool ConfirmPasswordValid
        {
            get => _confirmPasswordValid;
            set => SetProperty(ref _confirmPasswordValid, value);
        }

        public ObservableCollection<string> ErrorsList { get; }

        public ChangePasswordViewModel()
        {
            ChangePasswordCommand = new AsyncCommand(OnChangePasswordClicked);
            ErrorsList = new ObservableCollection<String>();

            // Set valid default values
            NewPasswordValid = ConfirmPasswordValid = true;
        }

        /// <summary>
        /// Returns before touching IsBusy when validation fails; when the service returns false the
        /// page stays where it is and only IsBusy is cleared.
        /// </summary>
        private async Task OnChangePasswordClicked()
        {
            if (!IsValid())
            {
                return;
            }

            IsBusy = true;

            var isUserChanged = await _userService.ChangePasswordAsync(this);

            if (isUserChanged)
            {
                await Shell.Current.GoToAsync($"ModalPage?ModalType={ModalTypeEnum.ChangePassword}");
            }
            
            IsBusy = false;
        }

        /// <summary>
        /// Both commands run before either flag is read, so each field updates its flag even when
        /// the first one fails; a null command is skipped and its flag keeps its last value, which
        /// is true by default.
        /// </summary>
        private bool IsValid()
        {
            ForceNewPasswordValidateCommand?.Execute(null);
            ForceConfirmPasswordValidateCommand?.Execute(null);

            return NewPasswordValid && ConfirmPasswordValid;
        }
    }
}
