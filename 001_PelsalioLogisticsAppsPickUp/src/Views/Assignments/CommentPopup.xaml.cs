/*
 * Code-behind for a popup that yields a bool result; its constructor only loads the layout defined
 * in XAML.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Popups;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    public partial class CommentPopup : Popup<bool>
    {
        public CommentPopup() => InitializeComponent();
    }
}
