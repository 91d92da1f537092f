// Stand-in for BarcodeScanner.Mobile.XamarinForms (not served here): the camera view and what it
// hands on when it detects a barcode. There is no camera: whatever stands for one (the text
// screen's "scan CODE", a test) calls Detect.
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace BarcodeScanner.Mobile.XamarinForms
{
    public enum CaptureQuality
    {
        Low,
        Medium,
        High
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }

        public string RawValue { get; set; }
    }

    public class OnDetectedEventArg
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    /// <summary>
    /// ScanInterval (ms), TorchOn, VibrationOnDetected and CaptureQuality are kept for the camera,
    /// which is not there.
    /// </summary>
    public class CameraView : View
    {
        public static readonly BindableProperty OnDetectedCommandProperty = BindableProperty.Create(nameof(OnDetectedCommand), typeof(ICommand), typeof(CameraView));
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(CameraView), true);
        public static readonly BindableProperty ScanIntervalProperty = BindableProperty.Create(nameof(ScanInterval), typeof(int), typeof(CameraView), 500);
        public static readonly BindableProperty TorchOnProperty = BindableProperty.Create(nameof(TorchOn), typeof(bool), typeof(CameraView), false);
        public static readonly BindableProperty VibrationOnDetectedProperty = BindableProperty.Create(nameof(VibrationOnDetected), typeof(bool), typeof(CameraView), true);
        public static readonly BindableProperty CaptureQualityProperty = BindableProperty.Create(nameof(CaptureQuality), typeof(CaptureQuality), typeof(CameraView), CaptureQuality.Medium);

        public ICommand OnDetectedCommand { get => (ICommand)GetValue(OnDetectedCommandProperty); set => SetValue(OnDetectedCommandProperty, value); }

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }

        public int ScanInterval { get => (int)GetValue(ScanIntervalProperty); set => SetValue(ScanIntervalProperty, value); }

        public bool TorchOn { get => (bool)GetValue(TorchOnProperty); set => SetValue(TorchOnProperty, value); }

        public bool VibrationOnDetected { get => (bool)GetValue(VibrationOnDetectedProperty); set => SetValue(VibrationOnDetectedProperty, value); }

        public CaptureQuality CaptureQuality { get => (CaptureQuality)GetValue(CaptureQualityProperty); set => SetValue(CaptureQualityProperty, value); }

        /// <summary>
        /// The camera saw code: while scanning, OnDetectedCommand is executed with an
        /// OnDetectedEventArg holding it. Returns whether it was handed on.
        /// </summary>
        public bool Detect(string code)
        {
            var command = OnDetectedCommand;
            var result = new OnDetectedEventArg { BarcodeResults = new List<BarcodeResult> { new BarcodeResult { DisplayValue = code, RawValue = code } } };
            if (!IsScanning || command == null || !command.CanExecute(result))
                return false;

            command.Execute(result);
            return true;
        }
    }
}
