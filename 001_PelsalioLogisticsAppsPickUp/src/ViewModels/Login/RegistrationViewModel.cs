/*
 * Backs a registration form: it loads transporters for a picker, validates every field on submit,
 * registers the user and links the new account to the chosen transporter. Full transporter records
 * stay private while only their names go into the bindable Transporters collection, and
 * SelectedTransporterId maps the picked name back to an id. Submitting runs each forced validation
 * command, passes this view model to the user service for registration, sends a friend request
 * with the returned user id, and opens the registration modal only when both steps succeed.
 * Exceptions are tracked and shown as a generic error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Transporters;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;

using Microsoft.AppCenter.Crashes;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Login
{
    public class RegistrationViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Transporter records from the last load, kept so a selected name can be turned back into
        /// an id.
        /// </summary>
        private IEnumerable<Transporter> _internalTransporters;
        private string _firstName;
        private bool _firstNameValid;
        private string _lastName;
        private bool _lastNameValid;
        private string _phone;
        private bool _phoneValid;
        /// <summary>
        /// Holds the display name picked from Transporters, not an id.
        /// </summary>
        private string _selectedTransporter;
        private bool _selectedTransporterValid;
        private ObservableCollection<string> _transporters;
        private string _emailUsername;
        private bool _emailUsernameValid;
        private bool _emailUsernameNotExists;
        private string _password;
        private bool _passwordValid;
        private string _selectedLanguage;
        private bool _selectedLanguageValid;
        private ObservableCollection<string> _languages;
        #endregion

        #region Services
        private ITransporterService _transporterService => DependencyService.Get<ITransporterService>();
        private IUserService _userService => DependencyService.Get<IUserService>();
        #endregion

        #region Properties
        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        public bool FirstNameValid
        {
            get { return _firstNameValid; }
            set { SetProperty(ref _firstNameValid, value); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }

        public bool LastNameValid
        {
            get { return _lastNameValid; }
            set { SetProperty(ref _lastNameValid, value); }
        }

        public string Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }

        public bool PhoneValid
        {
            get { return _phoneValid; }
            set { SetProperty(ref _phoneValid, value); }
        }

        public string SelectedTransporterId
        {
            // Takes the first loaded transporter whose Name equals the selected name, so two
            // transporters sharing a name resolve to the earlier one; returns null when no name
            // matches.
            get { return _internalTransporters.FirstOrDefault(r => r.Name == _selectedTransporter)?.Id; }
        }

        public string SelectedTransporter
        {
            get { return _selectedTransporter; }
            set { SetProperty(ref _selectedTransporter, value); }
        }

        public bool SelectedTransporterValid
        {
            get { return _selectedTransporterValid; }
            set { SetProperty(ref _selectedTransporterValid, value); }
        }

        public ObservableCollection<string> Transporters
        {
            get { return _transporters; }
            set { SetProperty(ref _transporters, value); }
        }

        public string EmailUsername
        {
            get { return _emailUsername; }
            set { SetProperty(ref _emailUsername, value); }
        }

        public bool EmailUsernameValid
        {
            get { return _emailUsernameValid; }
            set { SetProperty(ref _emailUsernameValid, value); }
        }

        public bool EmailUsernameNotExists
        {
            get { return _emailUsernameNotExists; }
            set { SetProperty(ref _emailUsernameNotExists, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public bool PasswordValid
        {
            get { return _passwordValid; }
            set { SetProperty(ref _passwordValid, value); }
        }

        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { SetProperty(ref _selectedLanguage, value); }
        }

        public bool SelectedLanguageValid
        {
            get { return _selectedLanguageValid; }
            set { SetProperty(ref _selectedLanguageValid, value); }
        }

        public ObservableCollection<string> Languages
        {
            get { return _languages; }
            set { SetProperty(ref _languages, value); }
        }
        #endregion

        #region Commands
        public ICommand RegisterCommand { get; }
        public ICommand LoadTransportersCommand { get; }
        /// <summary>
        /// Each Force command is settable from outside; one left null is skipped during IsValid,
        /// and its Valid flag keeps its previous value.
        /// </summary>
        public ICommand ForceFirstNameValidateCommand { get; set; }
        public ICommand ForceLastNameValidateCommand { get; set; }
        public ICommand ForcePhoneValidateCommand { get; set; }
        public ICommand ForceSelectedTransporterValidateCommand { get; set; }
        public ICommand ForceEmailUsernameValidateCommand { get; set; }
        public ICommand ForcePasswordValidateCommand { get; set; }
        public ICommand ForceSelectedLanguageCommand { get; set; }
        #endregion

        public RegistrationViewModel()
        {
            Transporters = new ObservableCollection<string>();
            RegisterCommand = new AsyncCommand(OnRegisterClicked, allowsMultipleExecutions: false);
            LoadTransportersCommand = new AsyncCommand(OnLoadTransporters, allowsMultipleExecutions: false);
            // Each LanguageMapping entry's Item1 is invoked to produce the language text offered
            // in the picker.
            Languages = new ObservableCollection<string>(LanguageMapping.Select(m => m.Item1()));
            // All flags start true so no validation errors show before the first submit.
            FirstNameValid = LastNameValid = PhoneValid = SelectedTransporterValid = EmailUsernameValid = EmailUsernameNotExists = PasswordValid = SelectedLanguageValid = true;
        }

        private async Task OnLoadTransporters()
        {
            // Returns at once when another operation has already set IsBusy, so no load starts
            // during a registration.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            _internalTransporters = await _transporterService.GetAllAsync();
            // Names are appended to the existing Transporters collection in the order the service
            // returns them.
            foreach (var transporter in _internalTransporters)
            {
                Transporters.Add(transporter.Name);
            }
            IsBusy = false;
        }

        private async Task OnRegisterClicked()
        {
            if (!IsValid())
            {
                return;
            }

            IsBusy = true;
            try
            {
                // The whole view model is handed to the service as the source of the entered
                // fields; a blank returned id counts as failure.
                var userId = await _userService.RegisterAsync(this);
                // The && short-circuits: no friend request is sent for a blank id, and the modal
                // opens only if the request also returns true; otherwise the form stays with no
                // message.
                if(!string.IsNullOrWhiteSpace(userId) && (await _userService.SendFriendRequestAsync(userId, SelectedTransporterId)))
                {
                    // The enum is interpolated by its member name, so the route query carries
                    // ModalType=Registration.
                    await Shell.Current.GoToAsync($"ModalPage?ModalType={ModalTypeEnum.Registration}");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await ErrorNotification.ShowAsync(AppResources.OperationFailedText);
            }
            // Runs after success, a silent failure or a caught exception, so IsBusy is cleared in
            // each case.
            IsBusy = false;
        }

        private bool IsValid()
        {
            // Reset to true at the start of each check; this flag is not part of the returned
            // result.
            EmailUsernameNotExists = true;

            // Every force command runs even when an earlier field fails, so all fields refresh
            // their state in one pass.
            ForceFirstNameValidateCommand?.Execute(null);
            ForceLastNameValidateCommand?.Execute(null);
            ForcePhoneValidateCommand?.Execute(null);
            ForceSelectedTransporterValidateCommand?.Execute(null);
            ForceEmailUsernameValidateCommand?.Execute(null);
            ForcePasswordValidateCommand?.Execute(null);
            ForceSelectedLanguageCommand?.Execute(null);

            // True only when all seven Valid flags are true; a bad phone alone stops registration
            // before any service call.
            return FirstNameValid && LastNameValid && PhoneValid && SelectedTransporterValid && EmailUsernameValid && PasswordValid && SelectedLanguageValid;
        }
    }
}
