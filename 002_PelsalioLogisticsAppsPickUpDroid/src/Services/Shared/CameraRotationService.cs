/*
 * Reports the sensor orientation, in degrees, of the first camera the system lists, for shared
 * code that asks through the dependency service. If the camera service cannot be accessed, 90 is
 * returned instead.
 */
using Android.Content;
using Android.Hardware.Camera2;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Pelsalio.Logistics.Apps.PickUp.Droid.Services.Shared.CameraRotationService))]

namespace Pelsalio.Logistics.Apps.PickUp.Droid.Services.Shared
{
    public class CameraRotationService : ICameraRotationService
    {
        public int GetRotation()
        {
            try
            {
                var context = Platform.CurrentActivity;
                CameraManager manager = (CameraManager)context.GetSystemService(Context.CameraService);
                var CameraList = manager.GetCameraIdList();
                // Index 0 is whichever camera the system lists first; no choice of facing is made.
                CameraCharacteristics characteristics = manager.GetCameraCharacteristics(CameraList[0]);
                Java.Lang.Object oriObj = characteristics.Get(CameraCharacteristics.SensorOrientation);
                return int.Parse(oriObj.ToString());
            }
            catch (CameraAccessException)
            {
                return 90;
            }
        }
    }
}
