using Pelsalio.Logistics.Apps.PickUp.ViewModels.Login;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();

            // Shell sets Username from the route's query on this instance.
            BindingContext = new ForgotPasswordViewModel();
        }
    }
}
