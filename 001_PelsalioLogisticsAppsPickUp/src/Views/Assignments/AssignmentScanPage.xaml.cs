/*
 * Shows the assignment scan page, binding it to its own view model. Each time the page appears, it
 * triggers item loading and, on Android only, turns the camera view to match the rotation reported
 * by a platform service.
 */
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pelsalio.Logistics.Apps.PickUp.Views.Assignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignmentScanPage : ContentPage
    {
        private readonly AssignmentScanViewModel _viewModel;

        public AssignmentScanPage()
        {
            InitializeComponent();
            // The field and BindingContext hold the same instance, so the command run in
            // OnAppearing acts on the view model the XAML binds to.
            BindingContext = _viewModel = new AssignmentScanViewModel();
        }

        protected override void OnAppearing()
        {
            _viewModel.LoadItemsCommand.Execute(null);

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var cameraService = DependencyService.Get<ICameraRotationService>();
                var cameraRotation = cameraService.GetRotation();

                // Each reported rotation maps to a fixed view angle: 0 to 90, 90 to 0, 180 to 270,
                // 270 to 180. Any other value leaves the view as it is.
                switch (cameraRotation)
                {
                    case 0:
                        CameraView2.RotateTo(90);
                        break;

                    case 90:
                        CameraView2.RotateTo(0);
                        break;

                    case 180:
                        CameraView2.RotateTo(270);
                        break;

                    case 270:
                        CameraView2.RotateTo(180);
                        break;
                }
            }
        }
    }
}
