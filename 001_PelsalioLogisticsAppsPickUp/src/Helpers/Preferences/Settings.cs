using System.IO;

using Xamarin.Essentials;

namespace Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences
{
    /// <summary>
    /// The app's settings, kept in the device preferences.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// A language code of BaseLanguageViewModel.LanguageMapping.
        /// </summary>
        public static string Language
        {
            get => Xamarin.Essentials.Preferences.Get(nameof(Language), "en");
            set => Xamarin.Essentials.Preferences.Set(nameof(Language), value);
        }

        public static string LocalDatabase => Path.Combine(FileSystem.AppDataDirectory, "PickUp.db3");

        /// <summary>
        /// True when the driver scans with a barcode reader instead of the camera.
        /// </summary>
        public static bool BarcodeReader
        {
            get => Xamarin.Essentials.Preferences.Get(nameof(BarcodeReader), false);
            set => Xamarin.Essentials.Preferences.Set(nameof(BarcodeReader), value);
        }

        public static int MaxAssignments => Xamarin.Essentials.Preferences.Get(nameof(MaxAssignments), 200);

        public static string EmailSubject => Xamarin.Essentials.Preferences.Get(nameof(EmailSubject), "PickUp");

        public static string ContactEmail => Xamarin.Essentials.Preferences.Get(nameof(ContactEmail), "support@example.com");

        /// <summary>
        /// The base address of the PickUp web API.
        /// </summary>
        public static string ApiUrl
        {
            get => Xamarin.Essentials.Preferences.Get(nameof(ApiUrl), "http://localhost:5080");
            set => Xamarin.Essentials.Preferences.Set(nameof(ApiUrl), value);
        }
    }
}
