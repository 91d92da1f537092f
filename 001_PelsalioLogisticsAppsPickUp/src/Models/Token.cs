/*
 * Holds an access token, its lifetime as text, and its user's id.
 */
namespace Pelsalio.Logistics.Apps.PickUp.Models
{
    public class Token
    {
        public string AccessToken { get; set; }
        public string ExpiresIn { get; set; }
        public string UserId { get; set; }
    }
}
