/*
 * Contract for the user's account: reading it, registering, password reset and change, profile
 * updates, friend requests and deactivation. GetAsync and DeactivateAsync take no id, so the user
 * they act on is left to the implementation, and four of the calls take view models as their
 * input.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Login;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile;

using System.Threading.Tasks;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Users
{
    public interface IUserService
    {
        Task<User> GetAsync();
        Task<string> RegisterAsync(RegistrationViewModel registrationViewModel);
        Task<bool> ResetPasswordAsync(ForgotPasswordViewModel forgotPasswordViewModel);
        Task<bool> UpdateAsync(PersonalInformationViewModel personalInformationViewModel);
        Task<bool> ChangePasswordAsync(ChangePasswordViewModel changePasswordViewModel);
        Task<bool> SendFriendRequestAsync(string id, string transporterId);
        Task DeactivateAsync();
    }
}
