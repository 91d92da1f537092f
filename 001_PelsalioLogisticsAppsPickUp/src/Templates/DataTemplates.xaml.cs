using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataTemplates
    {
        /// <summary>
        /// Merged into the app-wide resource dictionary declared in App.xaml.
        /// </summary>
        public DataTemplates()
        {
            InitializeComponent();
        }
    }
}
