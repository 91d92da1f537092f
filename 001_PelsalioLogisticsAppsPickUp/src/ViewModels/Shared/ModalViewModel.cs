/*
 * Configures the shared confirmation modal from a single query value. Shell writes the ModalType
 * query parameter into ModalType, whose setter derives the message, button text and target route.
 * The button command then navigates to that route.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared
{
    [QueryProperty(nameof(ModalType), nameof(ModalType))]
    public class ModalViewModel : BaseViewModel
    {
        private string _modalType;

        private string _message;

        private string _buttonText;

        private string _navigateTo;

        /// <summary>
        /// Assigns the field directly and recomputes the three display properties on every set,
        /// including repeats of the same value.
        /// </summary>
        public string ModalType
        {
            get => _modalType;
            set
            {
                _modalType = value;

                SetProperties();
            }
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        public string NavigateTo
        {
            get => _navigateTo;
            set => SetProperty(ref _navigateTo, value);
        }

        public ICommand NavigateToCommand { get; }

        public ModalViewModel()
        {
            NavigateToCommand = new AsyncCommand(OnNavigateToClicked);
        }

        private async Task OnNavigateToClicked()
        {
            // Uses whatever route SetProperties last chose; the routes it sets start with //,
            // which Shell treats as absolute.
            await Shell.Current.GoToAsync(NavigateTo);
        }

        /// <summary>
        /// Compares ModalType against the ModalTypeEnum members in turn; an unmatched type changes
        /// nothing, leaving the values from an earlier set, or null. For example, ChangePassword,
        /// sent after a password change, yields the password-changed message, a Profile button and
        /// the route //ProfilePage.
        /// </summary>
        private void SetProperties()
        {
            if (ModalType == ModalTypeEnum.ForgotPassword)
            {
                Message = AppResources.ForgotPasswordSuccessText;
                ButtonText = AppResources.LoginText;
                NavigateTo = "//LoginPage";
            }
            else if (ModalType == ModalTypeEnum.Registration)
            {
                Message = AppResources.RegisterAccountSuccessText;
                ButtonText = AppResources.LoginText;
                NavigateTo = "//LoginPage";
            }
            else if (ModalType == ModalTypeEnum.FriendRequest)
            {
                Message = AppResources.FriendRequestIsSentText;
                ButtonText = AppResources.ShowMyDayplanText;
                NavigateTo = "//DayplanPage";
            }
            else if (ModalType == ModalTypeEnum.ChangePassword)
            {
                Message = AppResources.PasswordHasBeenChangedText;
                ButtonText = AppResources.ProfileText;
                NavigateTo = "//ProfilePage";
            }
            else if (ModalType == ModalTypeEnum.UpdateUserInformation)
            {
                Message = AppResources.UserInformationHasBeenUpdatedText;
                ButtonText = AppResources.ProfileText;
                NavigateTo = "//ProfilePage";
            }
        }
    }
}
