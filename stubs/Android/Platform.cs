// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android), which needs Android:
// a headless platform with one main thread, Forms.Init, FormsAppCompatActivity.LoadApplication and
// EntryRenderer. What it shows is drawn by the text screen (Screen.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        internal static Context Context { get; private set; }

        /// <summary>Installs the headless platform and registers the renderers exported by the app's assemblies.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Screen.SubscribeDialogs();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Attaches the platform to the app and starts it; the screen then shows its pages.</summary>
        protected void LoadApplication(Application application) => Screen.Attach(application);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>An Entry's native view: an EditText whose focus is the element's focus.</summary>
    public class EntryRenderer : global::Android.Views.View
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        public EditText Control { get; private set; }
        public Entry Element { get; private set; }

        public void SetElement(Entry element)
        {
            var old = Element;
            if (old != null)
                old.FocusChangeRequested -= OnFocusChangeRequested;
            Element = element;
            element.FocusChangeRequested += OnFocusChangeRequested;
            OnElementChanged(new ElementChangedEventArgs<Entry>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (Control != null)
                return;
            Control = new EditText(Context);
            Control.FocusChange = focused => ((IVisualElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
                e.Result = Control.RequestFocus();
            else
                Control.ClearFocus();
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        public string RuntimePlatform => Device.Android;
        public bool IsInvokeRequired => Thread.CurrentThread != MainLoop.Thread;
        /// <summary>
        /// Always Light here, where the Android platform reports the device's current light or dark
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Any URI gives an empty stream here instead of the downloaded content.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        /// <summary>
        /// Throws here, where the Android platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Only prints the address, where Android would open it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");
        /// <summary>
        /// Every view measures as 100 by 20 here, whatever its content or the constraints, where
        /// Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public void QuitApplication() => Environment.Exit(0);

        /// <summary>Until it first fires, a timer counts as queued work, so a wait for idle waits for it.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var first = true;
            Timer timer = null;
            MainLoop.Hold(1);
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (first)
                    MainLoop.Hold(-1);
                first = false;
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    /// <summary>Animation clock: a tick every 16 ms on the main thread while animations run.</summary>
    sealed class HeadlessTicker : Ticker
    {
        Timer _timer;

        /// <summary>
        /// Ticks come from a plain 16 ms timer here, where Android ties them to the display's frame
        /// callbacks.
        /// </summary>
        protected override void EnableTimer() => _timer = new Timer(_ => MainLoop.Post(() => SendSignals(), tick: true), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// Fixed screen dimensions and scale here, where Android reads them from the device's display.
    /// </summary>
    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept for the life of the process.</summary>
    sealed class Deserializer : IDeserializer
    {
        static IDictionary<string, object> _properties = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(_properties);

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            _properties = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    /// <summary>The main (UI) thread: runs posted work one item at a time, and tells when it has been quiet.</summary>
    sealed class MainLoop : SynchronizationContext
    {
        static readonly BlockingCollection<(Action work, bool tick)> Queue = new();
        static readonly ActivityListener Http = new()
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStarted = _ => Interlocked.Increment(ref _httpCalls),
            ActivityStopped = _ => { Touch(); Interlocked.Decrement(ref _httpCalls); },
        };
        static int _httpCalls, _queued, _operations;
        static long _lastWork;

        public static Thread Thread { get; private set; }

        public static void Ensure()
        {
            lock (Queue)
            {
                if (Thread != null)
                    return;
                ActivitySource.AddActivityListener(Http);
                Thread = new Thread(Run) { IsBackground = true, Name = "main" };
                Thread.Start();
            }
        }

        public static void Post(Action work, bool tick = false)
        {
            if (!tick)
                Interlocked.Increment(ref _queued);
            Queue.Add((work, tick));
        }

        /// <summary>Runs work on the main thread and waits for it; a tick is not counted as the app's work.</summary>
        public static T Invoke<T>(Func<T> work, bool tick = false)
        {
            if (Thread.CurrentThread == Thread)
                return work();
            var done = new TaskCompletionSource<T>();
            Post(() => { try { done.SetResult(work()); } catch (Exception e) { done.SetException(e); } }, tick);
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Hold(int count) => Interlocked.Add(ref _queued, count);

        public static void Touch() => Interlocked.Exchange(ref _lastWork, Environment.TickCount64);

        /// <summary>True when nothing is queued or running, no HTTP call is open, no async void work of the app is
        /// under way unless it waits for the user (<paramref name="waiting"/>), and no work ran for <paramref name="quiet"/>.</summary>
        public static bool IsQuiet(TimeSpan quiet, bool waiting) =>
            Volatile.Read(ref _queued) == 0 && Volatile.Read(ref _httpCalls) == 0 && (waiting || Volatile.Read(ref _operations) <= 0)
            && Environment.TickCount64 - Interlocked.Read(ref _lastWork) >= quiet.TotalMilliseconds;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <summary>Forgets the async void work of an app that was started before.</summary>
        public static void ForgetOperations() => Interlocked.Exchange(ref _operations, 0);

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        static void Run()
        {
            SetSynchronizationContext(new MainLoop());
            foreach (var (work, tick) in Queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[error] {e}");
                }
                if (tick)
                    continue;
                Touch();
                Interlocked.Decrement(ref _queued);
            }
        }
    }
}
