/*
 * Shows a confirmation popup that returns a bool to whoever awaits it: the XAML bindings get their
 * texts from a view model built in the constructor, and each button handler closes the popup with
 * its result.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPopup : Popup<bool>
    {
        public ConfirmPopup(String title, String message, String confirmButtonText, String cancelButtonText, String deleteButtonText = "")
        {
            InitializeComponent();
            BindingContext = new ConfirmPopupViewModel(title, message, confirmButtonText, cancelButtonText, deleteButtonText);
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancelling returns false.
            Dismiss(false);
        }

        void Okay_Clicked(object sender, EventArgs e)
        {
            // Confirming returns true.
            Dismiss(true);
        }
    }
}
