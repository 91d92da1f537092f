using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Controls
{
    /// <summary>
    /// The entry a hardware scanner types into; on Android BarcodeEntryRenderer keeps its soft
    /// keyboard closed.
    /// </summary>
    public class BarcodeEntry : Entry
    {
    }
}
