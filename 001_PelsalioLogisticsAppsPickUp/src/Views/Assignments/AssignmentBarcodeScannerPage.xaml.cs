/*
 * Shows a barcode entry bound to a new AssignmentBarcodeScannerViewModel, reloads its items each
 * time the page appears, and keeps focus on the entry.
 */
using System;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentBarcodeScannerPage : ContentPage
    {
        private readonly AssignmentBarcodeScannerViewModel _viewModel;

        public AssignmentBarcodeScannerPage()
        {
            InitializeComponent();

            // Kept in _viewModel so OnAppearing can run commands without casting BindingContext.
            BindingContext = _viewModel = new AssignmentBarcodeScannerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so items reload whenever the page is shown again.
            _viewModel.LoadItemsCommand.Execute(null);
        }

        void LifecycleEffect_Loaded(object sender, EventArgs e) { BarcodeEntry.Focus(); }

        void BarcodeEntry_Unfocused(object sender, FocusEventArgs e) { BarcodeEntry.Focus(); }

        private void BarcodeEntry_Focused(object sender, FocusEventArgs e)
        {
        }

        void BarcodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unfocusing raises Unfocused, which BarcodeEntry_Unfocused answers by focusing the
            // entry again.
            BarcodeEntry.Unfocus();
        }
    }
}
