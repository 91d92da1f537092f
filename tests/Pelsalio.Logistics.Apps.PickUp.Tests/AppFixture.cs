using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Pelsalio.Logistics.Apps.PickUp.Tests
{
    /// <summary>
    /// The app on the Android stand-in, started through MainActivity, against stubs/PickUpServer on a loopback
    /// port of its own. The app's state is static, so every test is in one collection and runs alone.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public const string Driver = "driver1@pickup.test", DriverPassword = "Passord1!";

        static readonly string Root = FindRoot();
        Process _server;

        public string Url { get; }

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("PICKUP_DATA", Directory.CreateTempSubdirectory("pickup-tests").FullName);
            Url = FreeUrl();
            Xamarin.Essentials.Preferences.Set("ApiUrl", Url);
            StartServer();
        }

        /// <summary>(Re)starts the server from its seed, or from another seed file.</summary>
        public void StartServer(string seed = null)
        {
            StopServer();
            var dll = Path.Combine(Root, "stubs", "PickUpServer", "bin", Configuration, "net10.0", "PickUpServer.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { dll, "--urls", Url })
                info.ArgumentList.Add(arg);
            if (seed != null)
            {
                info.ArgumentList.Add("--seed");
                info.ArgumentList.Add(seed);
            }
            _server = Process.Start(info);
            _server.OutputDataReceived += (_, _) => { };
            _server.ErrorDataReceived += (_, _) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            using var client = new HttpClient();
            for (var i = 0; i < 150; i++)
            {
                try
                {
                    client.GetAsync(Url + "/api/Transporters").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (Exception) when (!_server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("PickUpServer did not start");
        }

        /// <summary>An http address on a loopback port that nothing listens on.</summary>
        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            return url;
        }

        /// <summary>A seed file: the shipped seed with its jobs changed by <paramref name="changeJobs"/> (their Root is the whole seed).</summary>
        public static string Seed(Action<JsonArray> changeJobs)
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "PickUpServer", "seed.json")));
            changeJobs(seed["assignments"].AsArray());
            var path = Path.GetTempFileName();
            File.WriteAllText(path, seed.ToJsonString());
            return path;
        }

        /// <summary>Starts the app as Android does, with nothing stored from an earlier start unless <paramref name="keepSignIn"/>.</summary>
        public string StartApp(bool keepSignIn = false)
        {
            if (!keepSignIn)
                foreach (var key in new[] { "AccessToken", "Username", "Password" })
                    Xamarin.Essentials.SecureStorage.Remove(key);
            Screen.Do("net on");
            Launcher.Program.Start();
            return Screen.Render();
        }

        /// <summary>Starts the app and logs in through the login page.</summary>
        public string LogIn(string user = Driver, string password = DriverPassword)
        {
            StartApp();
            Screen.Do($"type {Screen.Find("Email")} {user}");
            Screen.Do($"type {Screen.Find("Password")} {password}");
            return Tap("Log in");
        }

        /// <summary>Taps the first element whose text contains <paramref name="text"/>.</summary>
        public static string Tap(string text)
        {
            var n = Screen.Find(text);
            Assert.True(n > 0, $"nothing to tap with '{text}' on:\n{Screen.Render()}");
            return Screen.Do($"tap {n}");
        }

        void StopServer()
        {
            if (_server is { HasExited: false })
            {
                _server.Kill();
                _server.WaitForExit();
            }
        }

        public void Dispose() => StopServer();

        static string Configuration => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Pelsalio.PickUp.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
