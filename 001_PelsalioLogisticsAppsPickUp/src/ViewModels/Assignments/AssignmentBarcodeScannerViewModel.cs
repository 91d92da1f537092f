using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Windows.Input;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Utils;
using Microsoft.AppCenter.Crashes;
using System.Collections.Specialized;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// Shell query parameters set Id, StoreName and both bin counts after construction, so they are
    /// unset in the constructor and only usable once navigation has applied them.
    /// </summary>
    [QueryProperty(nameof(Id), nameof(Id))]
    [QueryProperty(nameof(StoreName), nameof(StoreName))]
    [QueryProperty(nameof(NumberOfBinsScanned), nameof(NumberOfBinsScanned))]
    [QueryProperty(nameof(NumberOfBins), nameof(NumberOfBins))]
    public class AssignmentBarcodeScannerViewModel : BaseViewModel
    {
        #region Properties and Backing Fields

        /// <summary>
        /// Resolved on every access as the shared global instance, so all view models talk to the
        /// same barcode service.
        /// </summary>
        private IBarcodeService _barcodeService => DependencyService.Get<IBarcodeService>(DependencyFetchTarget.GlobalInstance);

        public ICommand DetectCommand { get; }
        public ICommand LoadItemsCommand { get; }
        public ICommand DeleteBarcodeCommand { get; }

        private string _barcode;
        /// <summary>
        /// Gets or sets the barcode that was detected by the barcode detector.
        /// </summary>
        public string Barcode
        {
            get => _barcode;
            set => SetProperty(ref _barcode, value);
        }

        private string _id;
        /// <summary>
        /// Gets or sets the id of the assignment that the barcode was assigned to.
        /// </summary>
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _storeName;
        /// <summary>
        /// Gets or sets the store name for the assignment the detected barcode was assigned to.
        /// </summary>
        public string StoreName
        {
            get => _storeName;
            set => SetProperty(ref _storeName, value);
        }

        private int _numberOfBinsScanned;
        /// <summary>
        /// Gets or sets the number of items in the assignment that have been scanned.
        /// </summary>
        public int NumberOfBinsScanned
        {
            get => _numberOfBinsScanned;
            set => SetProperty(ref _numberOfBinsScanned, value);
        }

        private int _numberOfBins;
        /// <summary>
        /// Gets or sets the number of items in the assignment.
        /// </summary>
        public int NumberOfBins
        {
            get => _numberOfBins;
            set => SetProperty(ref _numberOfBins, value);
        }

        private string _lastScannedBarcode;
        /// <summary>
        /// Gets or sets the last barcode that was detected by the barcode detector..
        /// </summary>
        public string LastScannedBarcode
        {
            get => _lastScannedBarcode;
            set => SetProperty(ref _lastScannedBarcode, value);
        }

        private string _statusMessage;
        /// <summary>
        /// Gets or sets the status message that should be displayed to the user regarding the barcode that was detected.
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public ObservableRangeCollection<Barcode> Barcodes { get; set; }

        #endregion

        #region Construtors

        public AssignmentBarcodeScannerViewModel()
        {
            // Multiple executions are off, so a code reported again while its detection still
            // runs is not saved and counted twice.
            DetectCommand = new AsyncCommand(OnDetectedCommand, allowsMultipleExecutions: false);
            LoadItemsCommand = new AsyncCommand(OnLoadItemsCommand);
            DeleteBarcodeCommand = new AsyncCommand<string>(OnDeleteBarcodeCommand);

            LastScannedBarcode = string.Empty;

            Barcodes = new ObservableRangeCollection<Barcode>();
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Deletes from storage first, then from the list, and lowers the scanned count by one
        /// whether or not a matching item was found in the list.
        /// </summary>
        async Task OnDeleteBarcodeCommand(string arg)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await _barcodeService.DeleteBarcodeAsync(Id, arg);

                var item = Barcodes.FirstOrDefault(item => item.BarCode == arg);

                // If no item matches, FirstOrDefault gives null and Remove just returns false, yet
                // the count below still drops.
                Barcodes.Remove(item);

                NumberOfBinsScanned -= 1;
            });
        }

        async Task OnLoadItemsCommand()
        {            
            // Called with an empty barcode and null rules only for the side effect of priming the
            // service before the assignment's barcodes are read; the results are discarded.
            await _barcodeService.GetProductFromBarcodeAsync("");
            await _barcodeService.GetBarcodeRulesAsync(null);

            var barcodes = await _barcodeService.GetBarcodesByAssignmentIdAsync(Id);

            Device.BeginInvokeOnMainThread(() =>
            {
                // Appends to whatever is already in the list, so running this command twice shows
                // each barcode twice.
                Barcodes.AddRange(barcodes, NotifyCollectionChangedAction.Add);
            });
        }

        /// <summary>
        /// A scan is saved and counted only when the code maps to a known product and has not been
        /// seen in storage or in this screen's list.
        /// </summary>
        async Task OnDetectedCommand()
        {
            if (string.IsNullOrWhiteSpace(Barcode))
            {
                return;
            }

            // Checks both the stored barcodes and the in-memory list, so a duplicate is caught
            // even if storage has not yet reflected an earlier scan.
            var barcodeExists = await _barcodeService.BarcodeExistsAsync(Barcode) || Barcodes.Any(b => b.BarCode == Barcode);

            var product = await _barcodeService.GetProductFromBarcodeAsync(Barcode);

            // With an existing barcode and a known product the scan is reported as already
            // scanned; an unknown product is reported as invalid whether or not it exists.
            if (product != null && !barcodeExists)
            {
                var barcodeObj = new Barcode()
                {
                    LocalId = Guid.NewGuid(),
                    AssignmentId = Id,
                    StoreName = StoreName,
                    BarCode = Barcode,
                    ScanType = product.Name,
                    TimeStampScanned = Util.GetISODateTimeString(DateTime.Now, false),
                    SentToServerStatus = SentToServerStatus.NotSentToServer,
                };

                await _barcodeService.AddBarcodeAsync(barcodeObj);

                // Inserted at index zero so the newest scan shows at the top.
                Barcodes.Insert(0, barcodeObj);

                NumberOfBinsScanned += 1;

                StatusMessage = new LocalizedString(() => AppResources.SuccessfulScanningText).Localized;
            }
            else if(product != null)
            {
                StatusMessage = new LocalizedString(() => AppResources.BarcodeHasAlreadyBeenScannedText).Localized;
            }
            else
            {
                StatusMessage = new LocalizedString(() => AppResources.InvalidBarcodeText).Localized;
            }

            // Kept for display after the input is cleared below; set for every non-blank scan,
            // valid or not.
            LastScannedBarcode = Barcode;

            // Cleared so the next detection starts empty and a repeated read of the same code is
            // still handled.
            Barcode = string.Empty;
        }
        #endregion
    }
}
