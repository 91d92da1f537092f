using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;

using System.Threading.Tasks;

using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications
{
    public static class ErrorNotification
    {
        /// <summary>
        /// Shows the message in an alert, or a general error text when it is empty.
        /// </summary>
        public static async Task ShowAsync(string message = "")
        {
            await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(AppResources.ErrorText,
                string.IsNullOrWhiteSpace(message) ? AppResources.SomethingWentWrongText : message, AppResources.OKText));
        }
    }
}
