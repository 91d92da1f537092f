using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// A grey placeholder block shown while a list loads; styled with BackgroundColor and
    /// CornerRadius.
    /// </summary>
    public class SkeletonView : BoxView
    {
    }
}
