using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    /// <summary>
    /// Detail page for an assignment.
    /// </summary>
    public partial class AssignmentDetailPage : ContentPage
    {
    }
}
