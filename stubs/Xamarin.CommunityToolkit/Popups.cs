// Stand-in for Xamarin.CommunityToolkit (not served here): Popup<T>, ShowPopupAsync and
// DisplaySnackBarAsync. As on a device, a popup lies over the page without navigating; the text screen
// shows it (MessagingCenter "Popup": true when shown, false when dismissed).
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// A page shown by ShowPopupAsync and closed by Dismiss, which hands its result to the
    /// caller. Back dismisses it with the default result only when IsLightDismissEnabled.
    /// </summary>
    public class Popup<T> : ContentPage
    {
        internal TaskCompletionSource<T> Result;

        public Size Size { get; set; }

        public bool IsLightDismissEnabled { get; set; } = true;

        public void Dismiss(T result)
        {
            // A second Dismiss (a double tap) is ignored.
            var pending = Result;
            if (pending == null)
                return;
            Result = null;

            MessagingCenter.Send<Page, bool>(this, "Popup", false);
            pending.SetResult(result);
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsLightDismissEnabled)
                Dismiss(default);
            return true;
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Shows the popup over the current page and waits for the result given to Dismiss.
        /// </summary>
        public static async Task<T> ShowPopupAsync<T>(this INavigation navigation, Popup<T> popup)
        {
            var result = popup.Result = new TaskCompletionSource<T>();
            popup.Parent = Application.Current.MainPage;
            MessagingCenter.Send<Page, bool>(popup, "Popup", true);
            return await result.Task;
        }
    }

    public static class SnackBarExtensions
    {
        /// <summary>
        /// Hands the message and action text to the screen (signal "SnackBar"), which shows it below
        /// the page without blocking it, and runs the action when it is tapped. The bar stays until
        /// then, whatever the duration.
        /// </summary>
        public static async Task<bool> DisplaySnackBarAsync(this Page page, string message, string actionButtonText, Func<Task> action, TimeSpan? duration = null)
        {
            var bar = new Xamarin.Forms.Internals.AlertArguments(null, message, actionButtonText, null);
            MessagingCenter.Send(page, "SnackBar", bar);
            await bar.Result.Task;
            await action();
            return true;
        }
    }
}
