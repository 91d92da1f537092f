/*
 * Backs the detail page for one pickup assignment. Shell navigation assigns Id and Name from query
 * parameters, and setting Id starts GetAssignmentDetails, which loads the assignment from
 * IAssignmentService. That load first checks whether an online assignment still exists. If it does
 * not, the assignment is deleted or passed to the move prompt, and otherwise its fields are copied
 * into bindable properties. The commands open the scanning, barcode, bag and completion pages with
 * the Id in the query string, or hand the address, phone or contact email to maps, the dialer or
 * email. OnPickupClicked reads the Gln and Comment filled by the load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// Because Shell assigns Id through its setter, arriving on this page by route is what triggers
    /// loading the assignment.
    /// </summary>
    [QueryProperty(nameof(Id), "Id")]
    [QueryProperty(nameof(Name), "Name")]
    public class AssignmentDetailViewModel : BaseViewModel
    {
        string _id;
        string _name;
        string _gln;
        string _statusMessage;
        int _numberOfBins;
        int _numberOfBinsScanned;
        int _numberOfBagsWithoutBarcode;
        string _comment;
        string _orderInfo;
        string _address;
        string _postalNo;
        string _postalAddress;
        string _contact;
        string _phone;
        string _email;
        int _status;
        bool _showAlert;
        bool _barcodeReader;
        string _scannerButtonText;

        /// <summary>
        /// The service is looked up through DependencyService on every access, not stored in a
        /// field.
        /// </summary>
        IAssignmentService _assignmentService => DependencyService.Get<IAssignmentService>();

        public ICommand ScanCommand { get; }
        public ICommand ScannerCommand { get; }
        public ICommand PickupCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AddBagsWithoutBarcodeCommand { get; }
        public ICommand ShowBarcodesCommand { get; }
        public ICommand NavigationCommand { get; }
        public ICommand DialerCommand { get; }
        public ICommand MailCommand { get; }
        public ICommand QaCommand { get; }

        public string Id
        {
            get => _id;
            // The setter raises no property change for Id. It starts GetAssignmentDetails without
            // awaiting it, so it returns before any data is loaded.
            set
            {
                _id = value;
                GetAssignmentDetails(value);
            }
        }

        /// <summary>
        /// Setting Name also makes it the page title.
        /// </summary>
        public string Name { get => _name; set { Title = value; SetProperty(ref _name, value); } }
        public string Gln { get => _gln; set { SetProperty(ref _gln, value); } }
        public string StatusMessage { get => _statusMessage; set { SetProperty(ref _statusMessage, value); } }
        public int NumberOfBins { get => _numberOfBins; set { SetProperty(ref _numberOfBins, value); } }
        public int NumberOfBinsScanned { get => _numberOfBinsScanned; set { SetProperty(ref _numberOfBinsScanned, value); } }
        public int NumberOfBagsWithoutBarcode { get => _numberOfBagsWithoutBarcode; set { SetProperty(ref _numberOfBagsWithoutBarcode, value); } }
        public string Comment { get => _comment; set { SetProperty(ref _comment, value); } }
        public string OrderInfo { get => _orderInfo; set { SetProperty(ref _orderInfo, value); } }
        public string Address { get => _address; set { SetProperty(ref _address, value); } }
        public string PostalNo { get => _postalNo; set { SetProperty(ref _postalNo, value); } }
        public string PostalAddress { get => _postalAddress; set { SetProperty(ref _postalAddress, value); } }
        public string Contact { get => _contact; set { SetProperty(ref _contact, value); } }
        public string Phone { get => _phone; set { SetProperty(ref _phone, value); } }
        public string Email { get => _email; set { SetProperty(ref _email, value); } }
        public int Status { get => _status; set { SetProperty(ref _status, value); } }
        /// <summary>
        /// Computed on each read from the current time, as a short date in the app's localization
        /// culture. No change notification is raised for it.
        /// </summary>
        public string Date { get => DateTime.Now.ToString("d", LocalizationResourceManager.Current.CurrentCulture); }
        public bool ShowAlert { get => _showAlert; set { SetProperty(ref _showAlert, value); } }
        public bool BarcodeReader { get => _barcodeReader; set { SetProperty(ref _barcodeReader, value); } }
        public string ScannerButtonText { get => _scannerButtonText; set { SetProperty(ref _scannerButtonText, value); } }

        public AssignmentDetailViewModel()
        {
            ScanCommand = new AsyncCommand(OnScanCommand);
            ScannerCommand = new AsyncCommand(OnScannerCommand);
            PickupCommand = new AsyncCommand(OnPickupClicked);
            CancelCommand = new AsyncCommand(OnCancelClicked);
            AddBagsWithoutBarcodeCommand = new AsyncCommand(OnAddBagsWithoutBarcodeCommand);
            ShowBarcodesCommand = new AsyncCommand(OnShowBarcodesTapped);
            NavigationCommand = new AsyncCommand(OnNavigationCommand);
            DialerCommand = new AsyncCommand(OnDialerCommand);
            MailCommand = new AsyncCommand(OnMailCommand);
            QaCommand = new AsyncCommand(OnQaCommand);

            BarcodeReader = Settings.BarcodeReader;
            // The button text is chosen once, at construction. When the barcode reader setting is
            // on, it shows the camera text, otherwise the scan text.
            ScannerButtonText = BarcodeReader ? new LocalizedString(() => AppResources.CameraText).Localized : new LocalizedString(() => AppResources.ScanText).Localized;
        }

        private async Task OnQaCommand()
        {
            await Shell.Current.GoToAsync($"{nameof(Views.Shared.QAPage)}");
        }

        private async Task OnMailCommand()
        {
            // The mail goes to the configured contact address, not to the assignment's Email
            // property. Any exception is only reported to App Center.
            try
            {
                var message = new Xamarin.Essentials.EmailMessage
                {
                    Subject = Settings.EmailSubject,
                    To = new List<string> { Settings.ContactEmail },
                };
                await Xamarin.Essentials.Email.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private Task OnDialerCommand()
        {
            try
            {
                // PhoneDialer.Open is synchronous, so this method returns a completed task after
                // it. Exceptions are reported to App Center and not shown to the user.
                Xamarin.Essentials.PhoneDialer.Open(Phone);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return Task.CompletedTask;
        }

        async Task OnNavigationCommand()
        {
            // The destination joins Address, PostalNo and PostalAddress with single spaces.
            // Platforms other than iOS and Android get no maps launch.
            if (Device.RuntimePlatform == "iOS")
            {
                await Xamarin.Essentials.Launcher.OpenAsync("http://maps.apple.com/?daddr=" + Address + " " + PostalNo + " " + PostalAddress);
            }
            else if (Device.RuntimePlatform == "Android")
            {
                await Xamarin.Essentials.Launcher.OpenAsync("http://maps.google.com/?daddr=" + Address + " " + PostalNo + " " + PostalAddress);
            }
        }

        async Task OnShowBarcodesTapped()
        {
            // With zero bins scanned, tapping does nothing.
            if (NumberOfBinsScanned > 0)
                await Shell.Current.GoToAsync($"{nameof(AssignmentBarcodesPage)}?AssignmentId={Id}");
        }

        async Task OnScanCommand()
        {
            // Passes the Id, the store name and both bin counts, using AssignmentScanViewModel's
            // property names as keys. Uri.EscapeDataString throws on null, so Name must be set
            // before this runs.
            await Shell.Current.GoToAsync($"{nameof(AssignmentScanPage)}?{nameof(AssignmentScanViewModel.Id)}={Id}&{nameof(AssignmentScanViewModel.StoreName)}={Uri.EscapeDataString(Name)}&{nameof(NumberOfBinsScanned)}={NumberOfBinsScanned}&{nameof(NumberOfBins)}={NumberOfBins}");
        }

        async Task OnScannerCommand()
        {
            // Builds the same query as ScanCommand, but for the barcode scanner page.
            await Shell.Current.GoToAsync($"{nameof(AssignmentBarcodeScannerPage)}?{nameof(AssignmentScanViewModel.Id)}={Id}&{nameof(AssignmentScanViewModel.StoreName)}={Uri.EscapeDataString(Name)}&{nameof(NumberOfBinsScanned)}={NumberOfBinsScanned}&{nameof(NumberOfBins)}={NumberOfBins}");
        }

        async Task OnAddBagsWithoutBarcodeCommand()
        {
            await Shell.Current.GoToAsync($"{nameof(AssignmentBagsWithoutBarcodePage)}?AssignmentId={Id}");
        }

        Task OnCancelClicked()
        {
            // Cancel only hides the alert and changes no data.
            ShowAlert = false;
            return Task.CompletedTask;
        }

        async Task OnPickupClicked()
        {
            IsBusy = true;

            try
            {
                // Passes the Gln and Comment that GetAssignmentDetails filled in. A true result
                // ends the command here, and the completion page is not opened.
                if (await _assignmentService.PromptForMoveAsync(Id, Gln, Comment, "..", true))
                    return;

                await Shell.Current.GoToAsync($"{nameof(AssignmentCompleteWithoutScanningPage)}?AssignmentId={Id}");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // Unlike a failed load, this shows the raw exception message to the user.
                await ErrorNotification.ShowAsync(ex.Message);
            }

            IsBusy = false;
        }

        /// <summary>
        /// As an async void method, callers cannot await it or observe its exceptions. Every
        /// exception inside is caught below and reported.
        /// </summary>
        async void GetAssignmentDetails(string id)
        {
            IsBusy = true;

            try
            {
                var assignment = await _assignmentService.GetAssignmentAsync(id, false);

                // The existence check is last, so the && short-circuit calls the service only when
                // the app is online, nothing is recorded and Status is not 2. When all of these
                // hold, the user is told, the assignment is deleted and the page navigates back.
                if (HasInternet && assignment.NumberOfBinsScanned == 0 && assignment.NumberOfBagsWithoutBarcode == 0 && assignment.Status != 2 && !(await _assignmentService.AssignmentExistsAsync(Id, false)))
                {
                    // Awaiting the popup means the deletion and back navigation happen only after
                    // the user closes it.
                    await Application.Current.MainPage.Navigation.ShowPopupAsync(
                        new ConfirmPopup(
                            new LocalizedString(() => AppResources.AssignmentHasBeenDeletedText).Localized, 
                            new LocalizedString(() => AppResources.ThisAssignmentHasBeenDeletedText).Localized, 
                            new LocalizedString(() => AppResources.OKText).Localized,
                            "",
                            ""));
                    await _assignmentService.DeleteAssignmentAsync(Id);
                    await Shell.Current.GoToAsync("..");
                    return;
                }

                // This has the same conditions as above, but with scanned bins or bagless bags
                // recorded. Instead of being deleted, the assignment goes to the move prompt.
                if (HasInternet && (assignment.NumberOfBinsScanned > 0 || assignment.NumberOfBagsWithoutBarcode > 0) && assignment.Status != 2 && !(await _assignmentService.AssignmentExistsAsync(Id, false)))
                {
					// The store and comment come from the loaded assignment, since Gln and Comment
					// are only filled below.
					if (await _assignmentService.PromptForMoveAsync(Id, assignment.StoreNo, assignment.Comment, "..", false))
						return;
                }

                // The properties are filled only when neither check above ended the load. If an
                // exception is thrown earlier, they keep their previous values.
                Gln = assignment.StoreNo;
                NumberOfBins = assignment.NumberOfBins;
                NumberOfBinsScanned = assignment.NumberOfBinsScanned;
                NumberOfBagsWithoutBarcode = assignment.NumberOfBagsWithoutBarcode;
                // A status of 2 shows the completed text, and any other value shows ready for
                // pickup.
                StatusMessage = assignment.Status == 2 ? new LocalizedString(() => AppResources.AssignmentCompletedText).Localized : new LocalizedString(() => AppResources.ReadyForPickUpText).Localized;
                Comment = assignment.Comment;
                OrderInfo = assignment.OrderInfo;
                Address = assignment.Address;
                PostalNo = assignment.PostalNo;
                PostalAddress = assignment.PostalAddress;
                Contact = assignment.Contact;
                Phone = assignment.Phone;
                Email = assignment.Email;
                Status = assignment.Status;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // The user sees a fixed localized failure text, not the exception message.
                await ErrorNotification.ShowAsync(new LocalizedString(() => AppResources.FailedToCompleteAssignmentText).Localized);
            }

            IsBusy = false;
        }
    }
}
