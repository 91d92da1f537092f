// Stand-in for Android (Mono.Android), which cannot be had here: only the Android types the Droid head
// uses, each doing what a device would in the plainest way (sounds and the camera are printed or fixed).
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Integer : Object
    {
        readonly int _value;

        public Integer(int value) => _value = value;

        public override string ToString() => _value.ToString();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Library resource ids need no fixing up: there are no library resources here.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string CameraService = "camera";
        public const string InputMethodService = "input_method";

        /// <summary>
        /// This stub knows only the camera and input-method services and gives null for any other
        /// name, where Android returns the matching system service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            CameraService => new CameraManager(),
            InputMethodService => new InputMethodManager(),
            _ => null,
        };
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }

    public class Application
    {
        public static Context Context { get; } = new Context();
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
    }
}

namespace Android.Views
{
    public enum FocusSearchDirection
    {
        Forward = 2,
    }

    public enum SoftInput
    {
        AdjustPan = 32,
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>There is no soft keyboard to pan or resize for.</summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public class View : Java.Lang.Object
    {
        internal Action<bool> FocusChange;

        public View(Context context) => Context = context;

        public Context Context { get; }

        /// <summary>
        /// Always null here; on Android it is null only while the view is not attached to a window.
        /// </summary>
        public IBinder WindowToken => null;

        public bool IsFocused { get; private set; }

        /// <summary>
        /// Always reports success here, where Android returns false when the view cannot take
        /// focus, for example when it is not focusable.
        /// </summary>
        public bool RequestFocus()
        {
            SetFocus(true);
            return true;
        }

        public void ClearFocus() => SetFocus(false);

        protected virtual void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }

        void SetFocus(bool focused)
        {
            if (IsFocused == focused)
                return;
            IsFocused = focused;
            OnFocusChanged(focused, FocusSearchDirection.Forward, null);
            FocusChange?.Invoke(focused);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>No soft keyboard is ever shown here, so there is none to hide.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Widget
{
    public class EditText : View
    {
        public EditText(Context context) : base(context)
        {
        }

        public bool ShowSoftInputOnFocus { get; set; } = true;
    }
}

namespace Android.Media
{
    /// <summary>Plays a raw resource by printing its name, as found in the head's Resource.Raw class.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string _name;

        MediaPlayer(string name) => _name = name;

        /// <summary>
        /// An unknown id still yields a player that prints the number, whereas Android's Create
        /// returns null when it cannot make a player.
        /// </summary>
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer(
            AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(a.GetName().Name + ".Resource+Raw"))
                .Where(t => t != null)
                .SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && Equals(f.GetRawConstantValue(), resid))?.Name ?? resid.ToString());

        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void Start() => Console.WriteLine($"[sound] {_name}");

        public void Reset()
        {
        }

        public void Release()
        {
        }
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraAccessException : Exception
    {
    }

    /// <summary>One back camera, "0", whose sensor is turned 90 degrees as on most phones.</summary>
    public class CameraManager : Java.Lang.Object
    {
        public string[] GetCameraIdList() => new[] { "0" };

        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics();
    }

    public class CameraCharacteristics : Java.Lang.Object
    {
        public static Key SensorOrientation { get; } = new Key();

        /// <summary>
        /// Only the sensor orientation is answered; any other key gives null, where Android returns
        /// that characteristic's value.
        /// </summary>
        public Java.Lang.Object Get(Key key) => key == SensorOrientation ? new Java.Lang.Integer(90) : null;

        public class Key : Java.Lang.Object
        {
        }
    }
}
