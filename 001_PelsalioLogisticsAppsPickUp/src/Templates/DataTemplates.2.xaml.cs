using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.Templates
{
    public partial class DataTemplates : ResourceDictionary
    {
        public DataTemplates()
        {
            // Loads the XAML resources; without it this dictionary stays empty.
            InitializeComponent();
        }
    }
}
