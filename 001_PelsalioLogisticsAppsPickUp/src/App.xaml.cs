/*
 * Sets up the pick-up app when it is created: it tracks versions, applies the saved language to
 * the resource strings, registers the services with DependencyService and shows the shell. Pages
 * under AppShell can only resolve those services because registration happens before MainPage is
 * set. App.Database lazily holds one shared local database instance for static callers.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Services.Login;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Pelsalio.Logistics.Apps.PickUp.Services.Users;
using Pelsalio.Logistics.Apps.PickUp.Views;
using Pelsalio.Logistics.Apps.PickUp.Views.Assignments;
using Pelsalio.Logistics.Apps.PickUp.Services.Transporters;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;

using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
using System.Globalization;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Qa;

namespace Pelsalio.Logistics.Apps.PickUp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {

        static LocalDatabaseService database;
        /// <summary>
        /// Built on first read; later reads return the same object.
        /// </summary>
        public static LocalDatabaseService Database
        {
            get
            {
                if (database == null)
                {
                    database = new LocalDatabaseService();
                }
                return database;
            }
        }

        public App()
        {
            InitializeComponent();

            VersionTracking.Track();

            // Subscribed before Init and before the culture is set, so the assignment below also
            // updates AppResources.Culture and resource lookups follow the chosen language.
            LocalizationResourceManager.Current.PropertyChanged += (_, __) => AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;
            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);

            // Settings.Language supplies the culture name stored from an earlier session.
            LocalizationResourceManager.Current.CurrentCulture = new CultureInfo(Settings.Language);

            DependencyService.Register<UserService>();
            DependencyService.Register<TransporterService>();
            DependencyService.Register<LoginService>();
            DependencyService.Register<AssignmentService>();
            DependencyService.Register<BarcodeService>();
            DependencyService.Register<LocalDatabaseService>();
            DependencyService.Register<QaService>();
            // Unlike the registrations above, this pins the given Service instance for every
            // IService request.
            DependencyService.RegisterSingleton<IService>(new Service());

            // Stops the device screen from dimming or locking while the app runs.
            DeviceDisplay.KeepScreenOn = true;

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            // Starts App Center with the Crashes service once the app starts.
            AppCenter.Start("ios={Your iOS App secret here};" +
          "uwp={Your UWP App secret here};" +
          "android={Your Android App secret here};",
          typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
