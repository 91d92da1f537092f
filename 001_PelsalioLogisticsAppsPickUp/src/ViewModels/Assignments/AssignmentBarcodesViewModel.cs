/*
 * Shows the scanned barcodes of one assignment and lets the user delete them. Setting
 * AssignmentId, usually from the navigation query, starts a background load that replaces the
 * contents of Barcodes. The delete command removes the barcode through the barcode service first
 * and then drops the matching entry from the displayed list.
 */
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// Shell navigation copies the AssignmentId query parameter into the property, and that
    /// assignment starts the load.
    /// </summary>
    [QueryProperty(nameof(AssignmentId), nameof(AssignmentId))]
    public class AssignmentBarcodesViewModel : BaseViewModel
    {
        #region Properties and Backing Fields

        private IBarcodeService _barcodeService => DependencyService.Get<IBarcodeService>(DependencyFetchTarget.GlobalInstance);

        public ObservableCollection<Barcode> Barcodes { get; }

        public ICommand DeleteBarcodeCommand { get; }

        private string _assignmentId;
        /// <summary>
        /// Gets or sets the id of the assignment whose scanned barcodes should be displayed.
        /// </summary>
        public string AssignmentId
        {
            get => _assignmentId;
            set
            {
                _assignmentId = value;
                // GetBarcodesByAssignmentId is async void, so the setter returns before the
                // barcodes arrive and any error is handled inside that method.
                GetBarcodesByAssignmentId(value);
            }
        }

        #endregion

        #region Constructors

        public AssignmentBarcodesViewModel()
        {
            Barcodes = new ObservableCollection<Barcode>();

            DeleteBarcodeCommand = new AsyncCommand<string>(OnDeleteBarcodeCommand);
        }

        #endregion

        #region Helper Methods

        private async Task OnDeleteBarcodeCommand(string arg)
        {
            // The service delete is awaited before the list is touched, so if it throws, the entry
            // stays visible.
            await Device.InvokeOnMainThreadAsync(async() => 
            {
                await _barcodeService.DeleteBarcodeAsync(AssignmentId, arg);

                // If no entry matches, item is null and Remove returns false without changing the
                // list.
                var item = Barcodes.FirstOrDefault(item => item.BarCode == arg);

                Barcodes.Remove(item);
            });
        }

        private async void GetBarcodesByAssignmentId(string assignmentId)
        {
            try
            {
                var barcodes = await _barcodeService.GetBarcodesByAssignmentIdAsync(assignmentId);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing first makes a second AssignmentId value replace the list instead of
                    // adding to it.
                    Barcodes.Clear();
                    foreach (Barcode barcode in barcodes)
                    {
                        Barcodes.Add(barcode);
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures are logged and an error notification with an empty message is shown;
                // the list keeps its previous contents.
                Crashes.TrackError(ex);
                await ErrorNotification.ShowAsync("");
            }
        }
        #endregion
    }
}
