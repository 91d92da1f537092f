// Stand-in for Android starting the app: finds the Android head's launcher activity, creates it and calls its
// OnCreate on the main thread, as Android does, then shows the text screen and reads actions from standard input.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    public static class Program
    {
        /// <summary>Starts the app (again, if it was started before) and waits until it is idle.</summary>
        public static void Start()
        {
            var activity = Assembly.Load("Pelsalio.Logistics.Apps.PickUp.Droid").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Screen.Start(() => activity.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Activator.CreateInstance(activity), new object[] { null }));
        }

        static void Main()
        {
            Start();
            Screen.Run(Console.In, Console.Out);
        }
    }
}
