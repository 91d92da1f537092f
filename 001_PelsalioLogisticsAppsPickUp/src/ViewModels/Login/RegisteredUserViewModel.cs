/*
 * Plain holder for a user id, with no change notification.
 */
namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Login
{
    public class RegisteredUserViewModel
    {
        public string UserId { get; set; }

        public RegisteredUserViewModel()
        {
        }
    }
}
