/*
 * Code-behind for a Xamarin.Forms page compiled from XAML; it loads the layout and binds it to a
 * new view model.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentBagsWithoutBarcodePage : ContentPage
    {
        public AssignmentBagsWithoutBarcodePage()
        {
            InitializeComponent();
            // Each page instance creates its own view model, so no state is shared between pages.
            BindingContext = new AssignmentBagsWithoutBarcodeViewModel();
        }
    }
}
