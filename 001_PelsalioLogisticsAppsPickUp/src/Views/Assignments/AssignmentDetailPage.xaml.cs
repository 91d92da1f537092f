/*
 * Builds the assignment detail screen in code rather than in XAML. CreateDetailView creates labels
 * and buttons whose text, visibility and commands are bound by property name to
 * AssignmentDetailViewModel. The constructor then assigns a new view model as the page's
 * BindingContext, and every child binding resolves against it. Optional fields hide themselves
 * when their bound text is null or empty, and taps on the address, phone and email call view model
 * commands. Each time the page appears, it checks camera permission and asks for it if needed,
 * then does the same for the flashlight.
 */
using System;
using System.Threading.Tasks;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    /// <summary>
    /// Detail page for an assignment.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentDetailPage : ContentPage
    {
        public AssignmentDetailPage()
        {
            InitializeComponent();
            // Replaces the content set by InitializeComponent with the view built in code. These
            // bindings are declared before any BindingContext exists, so they only get values once
            // the view model is assigned below.
            Content = CreateDetailView();

            // BindingContext flows down to every child of Content, so each SetBinding path in
            // CreateDetailView resolves against this instance. The page creates its own view model
            // and does not take one from a caller.
            BindingContext = new AssignmentDetailViewModel();
        }

        private View CreateDetailView()
        {
            // One converter instance is shared by all the text-based visibility bindings. It
            // yields true only for a value that is neither null nor an empty string, so a Comment
            // of "" hides its label just as null does.
            var hasText = new IsNotNullOrEmptyConverter();

            var name = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Name));

            var gln = new Label();
            gln.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Gln));

            var statusMessage = new Label();
            statusMessage.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.StatusMessage));

            var numberOfBins = new Label();
            numberOfBins.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.NumberOfBins));

            var showBarcodes = new Button { Text = "Show barcodes" };
            showBarcodes.SetBinding(Button.CommandProperty, nameof(AssignmentDetailViewModel.ShowBarcodesCommand));

            var comment = new Label();
            comment.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.Comment), converter: hasText);
            comment.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Comment));

            var orderInfo = new Label();
            orderInfo.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.OrderInfo), converter: hasText);
            orderInfo.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.OrderInfo));

            var address = new Label();
            address.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Address));

            var postalNo = new Label();
            postalNo.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.PostalNo));

            var postalAddress = new Label();
            postalAddress.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.PostalAddress));

            var addressBlock = new StackLayout
            {
                Children =
                {
                    address,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { postalNo, postalAddress } }
                }
            };
            // The whole address block, including postal number and postal address, is the tap
            // target. The command is invoked without a parameter, so the view model has to use its
            // own address state.
            var navigate = new TapGestureRecognizer();
            navigate.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AssignmentDetailViewModel.NavigationCommand));
            addressBlock.GestureRecognizers.Add(navigate);

            // The header and the contact label both bind visibility to Contact, so the header
            // disappears along with an empty contact name. Phone and email are checked separately
            // and can still be shown under a hidden header.
            var contactHeader = new Label { Text = "Contact", FontAttributes = FontAttributes.Bold };
            contactHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.Contact), converter: hasText);

            var contact = new Label();
            contact.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.Contact), converter: hasText);
            contact.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Contact));

            var phone = new Label { TextDecorations = TextDecorations.Underline };
            phone.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.Phone), converter: hasText);
            phone.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Phone));
            var dial = new TapGestureRecognizer();
            // The tapped number is passed as the command parameter, so DialerCommand receives the
            // same Phone string the label displays. The email tap below works the same way with
            // MailCommand.
            dial.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(AssignmentDetailViewModel.Phone));
            dial.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AssignmentDetailViewModel.DialerCommand));
            phone.GestureRecognizers.Add(dial);

            var email = new Label { TextDecorations = TextDecorations.Underline };
            email.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.Email), converter: hasText);
            email.SetBinding(Label.TextProperty, nameof(AssignmentDetailViewModel.Email));
            var mail = new TapGestureRecognizer();
            mail.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(AssignmentDetailViewModel.Email));
            mail.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AssignmentDetailViewModel.MailCommand));
            email.GestureRecognizers.Add(mail);

            var qa = new Button { Text = "Quality check" };
            qa.SetBinding(Button.CommandProperty, nameof(AssignmentDetailViewModel.QaCommand));

            var scanner = new Button { Text = "Scanner" };
            scanner.SetBinding(Button.CommandProperty, nameof(AssignmentDetailViewModel.ScannerCommand));

            var scan = new Button();
            scan.SetBinding(Button.CommandProperty, nameof(AssignmentDetailViewModel.ScanCommand));
            scan.SetBinding(Button.TextProperty, nameof(AssignmentDetailViewModel.ScannerButtonText));

            // Wrapping the scanner button in a layout lets BarcodeReader hide or show it. Because
            // this binding has no converter, BarcodeReader has to supply a bool.
            var barcodeReader = new StackLayout { Children = { scanner } };
            barcodeReader.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.BarcodeReader));

            var addBags = new Button { Text = "Add bags without barcode" };
            // The toolkit IntToBoolConverter maps 0 to false and any other integer to true, so
            // this button shows only while Status is non-zero.
            addBags.SetBinding(VisualElement.IsVisibleProperty, nameof(AssignmentDetailViewModel.Status), converter: new IntToBoolConverter());
            addBags.SetBinding(Button.CommandProperty, nameof(AssignmentDetailViewModel.AddBagsWithoutBarcodeCommand));

            // Completes the job without scanning, on AssignmentCompleteWithoutScanningPage.
            var pickup = new Button { Text = AppResources.CompleteAssignmentText };
            pickup.SetBinding(Button.CommandProperty, nameof(AssignmentDetailViewModel.PickupCommand));

            // Children are stacked top to bottom in the order listed. The ScrollView lets the
            // column scroll when it is taller than the screen.
            return new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children =
                    {
                        name,
                        gln,
                        statusMessage,
                        numberOfBins,
                        showBarcodes,
                        comment,
                        orderInfo,
                        addressBlock,
                        contactHeader,
                        contact,
                        phone,
                        email,
                        qa,
                        scan,
                        barcodeReader,
                        addBags,
                        pickup
                    }
                }
            };
        }

        /// <summary>
        /// Runs on every appearance, not just the first. Because the method is async void, the
        /// awaited checks finish after OnAppearing has returned. The camera check completes before
        /// the flashlight check starts, and the returned statuses are not used here.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await CheckAndRequestCameraPermission();
            await CheckAndRequestFlashlightPermission();
        }

        /// <summary>
        /// Returns Granted at once without prompting. A Denied status on iOS is returned as it is,
        /// because iOS shows its system prompt only once and a later request cannot reopen it. In
        /// any other case, such as Unknown or Denied on Android, the user is asked and the result
        /// of that request is returned.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            PermissionStatus cameraStatus =
                await Permissions.CheckStatusAsync<Permissions.Camera>();
            if(cameraStatus == PermissionStatus.Granted)
                return cameraStatus;

            if (cameraStatus == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return cameraStatus;

            if (Permissions.ShouldShowRationale<Permissions.Camera>())
            {

            }
            
            cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

            return cameraStatus;
        }

        /// <summary>
        /// Follows the same steps as the camera check, but for the flashlight permission: Granted
        /// or iOS Denied is returned unchanged, and anything else triggers a request.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestFlashlightPermission()
        {
            PermissionStatus flashlightStatus =
                await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (flashlightStatus == PermissionStatus.Granted)
                return flashlightStatus;

            if (flashlightStatus == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return flashlightStatus;

            if (Permissions.ShouldShowRationale<Permissions.Flashlight>())
            {

            }

            flashlightStatus = await Permissions.RequestAsync<Permissions.Flashlight>();

            return flashlightStatus;
        }
    }
}
