/*
 * Drives the login screen: manual login after forced field validation, links to registration and
 * forgot-password, and an auto-login attempt. Both login paths go through LoginAsync, which calls
 * the login service and, on a non-null token, writes the token fields plus the entered username
 * and password to SecureStorage. Auto-login reads those same keys back. SuccessfulLogin holds the
 * outcome of the last LoginAsync call.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Storage;
using Pelsalio.Logistics.Apps.PickUp.Services.Login;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Pelsalio.Logistics.Apps.PickUp.Models;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Login
{
    public class LoginViewModel : BaseViewModel
    {
        private string _username;
        private bool _usernameValid;
        private string _password;
        private bool _passwordValid;
        private bool _successfulLogin;
        private ILoginService _loginService => DependencyService.Get<ILoginService>();

        public Command LoginCommand { get; }
        public Command RegisterCommand { get; }
        public Command ForgotPasswordCommand { get; }
        /// <summary>
        /// The only AsyncCommand here; the other three commands wrap async void handlers.
        /// </summary>
        public ICommand TryAutoLoginCommand { get; }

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

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool PasswordValid
        {
            get => _passwordValid;
            set => SetProperty(ref _passwordValid, value);
        }

        public bool SuccessfulLogin
        {
            get => _successfulLogin;
            set => SetProperty(ref _successfulLogin, value);
        }

        /// <summary>
        /// Hooks set from the view; IsValid runs both and then reads UsernameValid and
        /// PasswordValid, so each must update its flag before returning.
        /// </summary>
        public ICommand ForceUsernameValidateCommand { get; set; }
        public ICommand ForcePasswordValidateCommand { get; set; }

        public LoginViewModel()
        {
            // Empty strings rather than null, because Uri.EscapeDataString in
            // OnForgotPasswordClicked throws on null.
            Username = Password = "";

            LoginCommand = new Command(OnLoginClicked);
            RegisterCommand = new Command(OnRegisterClicked);
            ForgotPasswordCommand = new Command(OnForgotPasswordClicked);

            TryAutoLoginCommand = new AsyncCommand(OnTryAutoLogin);

            // All three flags start true; only a failed validation or login sets one false.
            UsernameValid = PasswordValid = SuccessfulLogin = true;
        }

        private async Task OnTryAutoLogin()
        {
            IsBusy = true;

            // Clears the fields first so they stay empty when no stored credentials are found.
            Username = Password = "";

            var token = await SecureStorage.GetAsync("AccessToken");
            var username = await SecureStorage.GetAsync("Username");
            var password = await SecureStorage.GetAsync("Password");

            // Offline with a stored token goes straight to the day plan without calling the
            // service. In every other case, stored credentials are replayed, so being offline with
            // no token but with saved credentials still attempts a login.
            if (!HasInternet && !string.IsNullOrWhiteSpace(token))
            {
                await Shell.Current.GoToAsync("//DayplanPage");
            }
            else if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                Username = username;
                Password = password;

                // On failure the stored values remain in the fields and the page stays open.
                if (await LoginAsync(username, password))
                {
                    await Shell.Current.GoToAsync("//DayplanPage");
                }
            }

            IsBusy = false;
        }

        private async void OnLoginClicked(object obj)
        {
            if (!IsValid())
            {
                return;
            }

            IsBusy = true;

            if (await LoginAsync(Username, Password))
            {
                await Shell.Current.GoToAsync("//DayplanPage");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Returns true only when the service yields a non-null token; SuccessfulLogin is set to
        /// the same value.
        /// </summary>
        private async Task<bool> LoginAsync(string username, string password)
        {
            var token = await _loginService.LoginAsync(username, password);

            if (token != null)
            {
                await SecureStorage.SetAsync("AccessToken", token.AccessToken);
                await SecureStorage.SetAsync("ExpiresIn", token.ExpiresIn);
                await SecureStorage.SetAsync("UserId", token.UserId);
                await SecureStorage.SetAsync("Username", username);
                // The plain password is kept so OnTryAutoLogin can replay it.
                await SecureStorage.SetAsync("Password", password);

                return SuccessfulLogin = true;
            }

            return SuccessfulLogin = false;
        }

        private async void OnRegisterClicked(object obj)
        {
            await Shell.Current.GoToAsync("RegistrationPage");
        }

        private async void OnForgotPasswordClicked(object obj)
        {
            // Escaping keeps characters such as '&' or '?' in the username from breaking the query
            // string read by ForgotPasswordViewModel.
            await Shell.Current.GoToAsync($"ForgotPasswordPage?Username={System.Uri.EscapeDataString(Username)}");
        }

        private bool IsValid()
        {
            // Both validators run as separate statements, so both fields are checked even when the
            // first one fails.
            ForceUsernameValidateCommand?.Execute(null);
            ForcePasswordValidateCommand?.Execute(null);

            return UsernameValid && PasswordValid;
        }
    }
}
