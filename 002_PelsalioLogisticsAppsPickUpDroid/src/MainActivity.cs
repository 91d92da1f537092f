/*
 * Android launcher activity: it initialises Xamarin.Essentials and Xamarin.Forms, loads the shared
 * App, and passes permission results on to Essentials.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;

namespace Pelsalio.Logistics.Apps.PickUp.Droid
{
    /// <summary>
    /// The listed configuration changes, rotation included, are handled by the activity rather than
    /// by Android recreating it.
    /// </summary>
    [Activity(Label = "Pelsalio PickUp", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize )]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Forms must be initialised before LoadApplication builds the App, whose pages rely on
            // Forms services.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials awaits these results to finish its own permission requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
