/*
 * Reusable content view that receives an AssignmentsViewModel through a bindable property and
 * points its XAML content's bindings at itself.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentListView : ContentView
    {
        /// <summary>
        /// One-way, defaulting to null, so the list reads Assignments only after a parent binds or
        /// sets it.
        /// </summary>
        public static readonly BindableProperty AssignmentsProperty =
            BindableProperty.Create(nameof(Assignments), typeof(AssignmentsViewModel), typeof(AssignmentListView), null, BindingMode.OneWay);

        public AssignmentsViewModel Assignments
        {
            get { return (AssignmentsViewModel)GetValue(AssignmentsProperty); }
            set { SetValue(AssignmentsProperty, value); }
        }

        public AssignmentListView()
        {

            // This builds Content from the XAML and must run before the cast below; giving that
            // inner content this view as its BindingContext lets it bind to Assignments, while the
            // view's own context stays free for the parent's binding.
            InitializeComponent();

            //set the BindingContext
            ((ContentView)Content).BindingContext = this;

        }

    }
}
