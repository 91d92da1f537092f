/*
 * Edits the current user's profile and app language. Construction fills the language list from
 * LanguageMapping and preselects the current language. Loading copies name, phone and email from
 * the user service and picks the language whose mapping key equals the stored setting. Updating
 * validates, passes the whole view model to UpdateAsync and, only after it reports success,
 * applies the language and opens the shared modal page. Each field pairs a value with a validity
 * flag that outside force-validate commands set.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile
{
    public class PersonalInformationViewModel : BaseViewModel
    {
        private IUserService _userService => DependencyService.Get<IUserService>();

        private string _firstName;

        private bool _firstNameValid;

        private string _lastName;

        private bool _lastNameValid;

        private string _phone;

        private bool _phoneValid;

        private string _transporter;

        private bool _transporterValid;

        private string _email;

        private bool _emailValid;

        private string _selectedLanguage;

        private bool _selectedLanguageValid;

        public ICommand UpdateCommand { get; }

        public ICommand LoadUserCommand { get; }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public bool FirstNameValid
        {
            get => _firstNameValid;
            set => SetProperty(ref _firstNameValid, value);
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public bool LastNameValid
        {
            get => _lastNameValid;
            set => SetProperty(ref _lastNameValid, value);
        }

        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public bool PhoneValid
        {
            get => _phoneValid;
            set => SetProperty(ref _phoneValid, value);
        }

        public string Transporter
        {
            get => _transporter;
            set => SetProperty(ref _transporter, value);
        }

        public bool TransporterValid
        {
            get => _transporterValid;
            set => SetProperty(ref _transporterValid, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        
        public bool EmailValid
        {
            get => _emailValid;
            set => SetProperty(ref _emailValid, value);
        }

        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set => SetProperty(ref _selectedLanguage, value);
        }

        public bool SelectedLanguageValid 
        {
            get => _selectedLanguageValid;
            set => SetProperty(ref _selectedLanguageValid, value);
        }

        public ObservableCollection<string> Languages { get; set; }

        // Validate on force command
        public ICommand ForceFirstNameValidateCommand { get; set; }

        // Validate on force command
        public ICommand ForceLastNameValidateCommand { get; set; }

        // Validate on force command
        public ICommand ForcePhoneValidateCommand { get; set; }

        // Validate on force command
        public ICommand ForceTransporterValidateCommand { get; set; }

        // Validate on force command
        public ICommand ForceEmailValidateCommand { get; set; }

        // Validate on force command
        public ICommand ForceSelectedLanguageValidateCommand { get; set; }

        public PersonalInformationViewModel()
        {
            UpdateCommand = new AsyncCommand(OnUpdateClicked);
            LoadUserCommand = new AsyncCommand(OnLoadUser);
            Languages = new ObservableCollection<string>();

            // Each mapping's Item1 is invoked to get its display text, so the list follows the
            // mapping's order.
            foreach(var language in LanguageMapping.Select(m => m.Item1()))
            {
                Languages.Add(language);
            }

            // Shown until OnLoadUser replaces it with the name mapped from the saved setting.
            SelectedLanguage = CurrentLanguage.Localized;
           
            // Starting every flag at true keeps fields from showing as invalid before any
            // validation runs.
            FirstNameValid = LastNameValid = PhoneValid = TransporterValid = EmailValid = SelectedLanguageValid = true;
        }

        /// <summary>
        /// Returns at once if another operation holds IsBusy; when GetAsync yields null, every
        /// field keeps its current value.
        /// </summary>
        private async Task OnLoadUser()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            var user = await _userService.GetAsync();

            if (user != null)
            {
                FirstName = user.FirstName;
                LastName = user.LastName;
                Phone = user.Phone;
                Email = user.Email;
                // Matches each entry's Item2 against Settings.Language and calls the matching
                // entry's Item1, so the picker shows the display name for the saved setting.
                SelectedLanguage = LanguageMapping.FirstOrDefault(lm => lm.Item2 == Settings.Language).Item1();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Validation runs before the IsBusy check, so a tap during a running update still
        /// refreshes the validity flags before returning.
        /// </summary>
        private async Task OnUpdateClicked()
        {
            if (!IsValid() || IsBusy)
            {
                return;
            }

            IsBusy = true;

            var isUserUpdated = await _userService.UpdateAsync(this);

            if (isUserUpdated)
            {
                // The language changes only after the service confirms the update, so a failed
                // save leaves the app language as it was.
                ChangeLanguage(SelectedLanguage);
                await Shell.Current.GoToAsync($"ModalPage?ModalType={ModalTypeEnum.UpdateUserInformation}");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Each field's command runs before any flag is read, so every field updates its own flag
        /// even when an earlier one fails; a null command leaves that flag as it was.
        /// </summary>
        private bool IsValid()
        {
            ForceFirstNameValidateCommand?.Execute(null);
            ForceLastNameValidateCommand?.Execute(null);
            ForcePhoneValidateCommand?.Execute(null);
            ForceEmailValidateCommand?.Execute(null);
            ForceSelectedLanguageValidateCommand?.Execute(null);

            return FirstNameValid && LastNameValid && PhoneValid && EmailValid && SelectedLanguageValid;
        }
    }
}
