/*
 * A modal content page whose bindings resolve against a fresh ModalViewModel created in its
 * constructor.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalPage : ContentPage
    {
        public ModalPage()
        {
            // On iOS, OverFullScreen keeps the presenting page visible beneath this modal.
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.OverFullScreen);

            InitializeComponent();

            this.BindingContext = new ModalViewModel();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the back button to its default handling rather than
            // cancelling it.
            return false;
        }
    }
}
