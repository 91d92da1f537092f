/*
 * Talks to the server's user endpoints: reading the signed-in user, registering a driver,
 * resetting and changing the password, updating details, posting a user-transporter link and
 * deactivating the account. The current user's id comes from SecureStorage under the key UserId.
 * The update methods first reload the user through GetAsync, change some fields and PUT the whole
 * object back. Each method catches its own exceptions, sends them to crash tracking and shows an
 * error notice, then returns null, empty, false or nothing instead of throwing.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Storage;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Utils;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Wrappers;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Login;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Users
{
    public class UserService : Service, IUserService
    {
        public async Task<User> GetAsync()
        {
            try
            {
                // A missing or blank stored id skips the request and yields null without any error
                // notice.
                var userId = await SecureStorage.GetAsync("UserId");

                if (!string.IsNullOrWhiteSpace(userId))
                {
                    var response = await _httpClient.GetStringAsync($"/api/Users/{userId}");

                    var result = JsonConvert.DeserializeObject<User>(response);

                    return result;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            return null;
        }

        public async Task<string> RegisterAsync(RegistrationViewModel registrationViewModel)
        {
            try
            {
                // LanguageMapping pairs a function returning display text with an enum value; the
                // entry whose text equals the selected language supplies the value that is sent.
                var preferredLanguageEnumValue = registrationViewModel.LanguageMapping.Where(lm => lm.Item1() == registrationViewModel.SelectedLanguage).FirstOrDefault().Item2;

                // Anonymous object whose property names become the JSON keys: the email field is
                // sent as Username, and the user type is always Driver.
                var jsonRegistration = new
                {
                    registrationViewModel.FirstName,
                    registrationViewModel.LastName,
                    userType = Helpers.Enums.UserTypeEnum.Driver,
                    Username = registrationViewModel.EmailUsername,
                    registrationViewModel.Password,
                    registrationViewModel.Phone,
                    PreferredLanguage = preferredLanguageEnumValue,
                };

                var stringContent = new StringContent(JsonConvert.SerializeObject(jsonRegistration), Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync("api/Users", stringContent);

                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // Only this exact response text is treated as a taken user name: the view
                    // model flag is cleared and an empty id returned without a notice. Any other
                    // failure status throws into the catch below.
                    if (content == "E-post finnes fra før")
                    {
                        registrationViewModel.EmailUsernameNotExists = false;

                        return string.Empty;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                var result = JsonConvert.DeserializeObject<RegisteredUserViewModel>(await response.Content.ReadAsStringAsync());

                // On success, the server's JSON carries the new user's id.
                return result.UserId;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            // An empty string covers both a taken name and an error; the EmailUsernameNotExists
            // flag tells them apart.
            return string.Empty;
        }

        public async Task<bool> ResetPasswordAsync(ForgotPasswordViewModel forgotPasswordViewModel)
        {
            try
            {
                var response = await _httpClient.GetAsync($"/api/Users/reset-password/{forgotPasswordViewModel.Username}");

                // A failure status returns false quietly; only exceptions show the error notice.
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            return false;
        }

        public async Task<bool> UpdateAsync(PersonalInformationViewModel personalInformationViewModel)
        {
            try
            {
                // Reloads the user from the server so that the PUT sends current values for the
                // fields this form does not edit. Null means there is no stored id or the fetch
                // failed, which GetAsync has already reported.
                var user = await GetAsync();

                if (user == null)
                {
                    return false;
                }

                user.FirstName = personalInformationViewModel.FirstName;
                user.LastName = personalInformationViewModel.LastName;
                user.Phone = personalInformationViewModel.Phone;
                user.Email = personalInformationViewModel.Email;

                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

                var response = await _httpClient.PutAsync($"api/users", content);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            return false;
        }

        public async Task<bool> ChangePasswordAsync(ChangePasswordViewModel changePasswordViewModel)
        {
            try
            {
                // Same reload-and-PUT pattern as UpdateAsync, with only the password replaced.
                var user = await GetAsync();

                if (user == null)
                {
                    return false;
                }

                user.Password = changePasswordViewModel.NewPassword;

                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

                var response = await _httpClient.PutAsync("/api/Users", content);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            return false;
        }

        public async Task<bool> SendFriendRequestAsync(string id, string transporterId)
        {
            try
            {
                // Created is the local time formatted through Util.GetISODateTimeString, and new
                // links start as Unassigned.
                var jsonCalendarAssignment = new
                {
                    UserId = id,
                    TransporterId = transporterId,
                    Created = Util.GetISODateTimeString(DateTime.Now),
                    StatusId = Helpers.Enums.UserTransporterStatusTypeEnum.Unassigned
                };

                var stringContent = new StringContent(JsonConvert.SerializeObject(jsonCalendarAssignment), Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync("/api/UserTransporter", stringContent);

                // A non-success status returns false without a notice.
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }

            return false;
        }

        public async Task DeactivateAsync()
        {
            try
            {
                var userId = await SecureStorage.GetAsync("UserId");

                var response = await _httpClient.GetAsync($"/api/Users/visibility/{userId}/false");

                // Turns a failure status into an exception, so it is tracked and shown like any
                // other error.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                await ErrorNotification.ShowAsync();
            }
        }
    }
}
