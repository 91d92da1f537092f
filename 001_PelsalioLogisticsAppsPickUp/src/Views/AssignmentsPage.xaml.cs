using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views
{
    /// <summary>
    /// The layout the four job tabs share: a filter, the sort order and the job list. Each tab is
    /// a subclass below naming its status and its title key.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentsPage : ContentPage
    {
        private readonly AssignmentsViewModel _viewModel;
        private readonly TabAssignmentStatusEnum _status;

        protected AssignmentsPage(TabAssignmentStatusEnum status, string titleKey)
        {
            InitializeComponent();

            _status = status;
            SetBinding(TitleProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = titleKey }).ProvideValue(null));
            BindingContext = _viewModel = new AssignmentsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so switching back to the tab reloads its jobs.
            _viewModel.LoadItemsCommand.Execute(_status);
        }
    }

    public class DayplanPage : AssignmentsPage
    {
        public DayplanPage() : base(TabAssignmentStatusEnum.Assigned, "DayplanText") { }
    }

    public class OpenAssignmentsPage : AssignmentsPage
    {
        public OpenAssignmentsPage() : base(TabAssignmentStatusEnum.Open, "OpenedText") { }
    }

    public class FutureAssignmentsPage : AssignmentsPage
    {
        public FutureAssignmentsPage() : base(TabAssignmentStatusEnum.Future, "FutureText") { }
    }

    public class CompletedAssignmentsPage : AssignmentsPage
    {
        public CompletedAssignmentsPage() : base(TabAssignmentStatusEnum.Collected, "DoneText") { }
    }
}
