/*
 * Code-behind for the profile screen: it loads the XAML layout and binds it to a fresh
 * ProfileViewModel for each page instance.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Profile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();

            BindingContext = new ProfileViewModel();
        }
    }
}
