#pragma warning disable CS1591

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments {
    /// <summary>
    ///     AssignmentBarcodesPage
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AssignmentBarcodesPage : global::Xamarin.Forms.ContentPage {
        
        public AssignmentBarcodesPage() {
            this.InitializeComponent();
            BindingContext = new ViewModels.Assignments.AssignmentBarcodesViewModel();
        }
    }
}
