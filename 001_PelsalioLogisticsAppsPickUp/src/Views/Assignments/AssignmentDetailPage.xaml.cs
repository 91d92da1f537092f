using System;
using System.Threading.Tasks;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentDetailPage : ContentPage
    {
        public AssignmentDetailPage()
        {
            InitializeComponent();

            BindingContext = new AssignmentDetailViewModel();
        }

        /// <summary>
        /// Runs on every appearance, so access refused on Android is asked for again on each visit.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaited in turn so the camera prompt is answered before the flashlight prompt can
            // appear.
            await CheckAndRequestCameraPermission();
            await CheckAndRequestFlashlightPermission();
        }

        public async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            PermissionStatus cameraStatus =
                await Permissions.CheckStatusAsync<Permissions.Camera>();
            if(cameraStatus == PermissionStatus.Granted)
                return cameraStatus;

            // iOS shows the system prompt only once, and after a refusal a request returns Denied
            // without asking, so the stored status is returned.
            if (cameraStatus == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return cameraStatus;

            if (Permissions.ShouldShowRationale<Permissions.Camera>())
            {

            }
            
            cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

            return cameraStatus;
        }

        public async Task<PermissionStatus> CheckAndRequestFlashlightPermission()
        {
            PermissionStatus flashlightStatus =
                await Permissions.CheckStatusAsync<Permissions.Flashlight>();
            if (flashlightStatus == PermissionStatus.Granted)
                return flashlightStatus;

            // Same iOS rule as for the camera.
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
