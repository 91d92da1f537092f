using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using BarcodeScanner.Mobile.XamarinForms;

using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    /// <summary>
    /// The camera scanner. The query properties, the loading and the detection rules are those of
    /// AssignmentBarcodeScannerViewModel; this adds the camera's state, the torch and the sounds.
    /// </summary>
    public class AssignmentScanViewModel : AssignmentBarcodeScannerViewModel
    {
        #region Properties and Backing Fields

        /// <summary>
        /// Hides the base command: the camera passes its detection argument instead of setting
        /// Barcode.
        /// </summary>
        public new ICommand DetectCommand { get; }
        public ICommand FlashlightCommand { get; }
        public ICommand CloseCommand { get; }

        private bool _isScanning = true;
        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        private int _scanInterval = 1000;
        /// <summary>
        /// Milliseconds between two reads of the camera.
        /// </summary>
        public int ScanInterval
        {
            get => _scanInterval;
            set => SetProperty(ref _scanInterval, value);
        }

        private bool _torchOn;
        public bool TorchOn
        {
            get => _torchOn;
            set => SetProperty(ref _torchOn, value);
        }

        private bool _vibrationOnDetected = true;
        public bool VibrationOnDetected
        {
            get => _vibrationOnDetected;
            set => SetProperty(ref _vibrationOnDetected, value);
        }

        private Color _torchIconColor = Color.White;
        public Color TorchIconColor
        {
            get => _torchIconColor;
            set => SetProperty(ref _torchIconColor, value);
        }

        #endregion

        #region Construtors

        public AssignmentScanViewModel()
        {
            DetectCommand = new AsyncCommand<OnDetectedEventArg>(OnDetectedCommand);
            FlashlightCommand = new Command(OnFlashlightCommand);
            CloseCommand = new AsyncCommand(() => Shell.Current.GoToAsync(".."));
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Scanning pauses while the first detected code runs through the base detection, so the
        /// camera does not report it again meanwhile.
        /// </summary>
        async Task OnDetectedCommand(OnDetectedEventArg arg)
        {
            var code = arg?.BarcodeResults?.FirstOrDefault()?.DisplayValue;

            if (string.IsNullOrWhiteSpace(code) || !IsScanning)
            {
                return;
            }

            IsScanning = false;

            try
            {
                var scanned = NumberOfBinsScanned;

                Barcode = code;
                await ((IAsyncCommand)base.DetectCommand).ExecuteAsync();

                // A new bin raises the count; the base names a known code seen before by its
                // status message; anything else is unknown or invalid and gets the default sound.
                var sound = NumberOfBinsScanned > scanned ? "scan"
                    : StatusMessage == AppResources.BarcodeHasAlreadyBeenScannedText ? "duplicate"
                    : "error";

                DependencyService.Get<ISoundService>()?.PlaySound(sound);
            }
            finally
            {
                IsScanning = true;
            }
        }

        void OnFlashlightCommand()
        {
            TorchOn = !TorchOn;
            TorchIconColor = TorchOn ? (Color)Application.Current.Resources["YellowColor"] : Color.White;
        }

        #endregion
    }
}
