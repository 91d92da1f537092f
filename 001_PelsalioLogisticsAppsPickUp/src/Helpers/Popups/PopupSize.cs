/*
 * Gives the width and height, 300 by 250, of a small popup.
 */
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Popups
{
    public static class PopupSize
    {
        public static Size Small => new Size(300, 250);
    }
}
