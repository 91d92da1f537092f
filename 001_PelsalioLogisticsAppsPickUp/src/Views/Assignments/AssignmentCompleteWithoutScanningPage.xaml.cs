/*
 * Code-behind that builds the page's compiled XAML layout and binds it to its view model.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentCompleteWithoutScanningPage : ContentPage
    {
        public AssignmentCompleteWithoutScanningPage()
        {
            InitializeComponent();
            // Each construction creates a separate view model instance for this page.
            BindingContext = new AssignmentCompleteWithoutScanningViewModel();
        }
    }
}
