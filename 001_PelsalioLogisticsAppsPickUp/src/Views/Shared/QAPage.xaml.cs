/*
 * Xamarin.Forms page that creates its own QAViewModel as binding context and runs its load-items
 * command each time the page appears.
 */
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QAPage : ContentPage
    {
        private readonly QAViewModel _viewModel;
        public QAPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new QAViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including returns from other pages, so items reload each
            // time.
            _viewModel.LoadItemsCommad.Execute(null);
        }
    }
}
