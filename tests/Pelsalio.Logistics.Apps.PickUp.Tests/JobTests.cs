/*
 * Runs whole pick-up jobs on the rendered screen: the detail page, scanning by camera or barcode
 * reader, bags without barcode, completing, and scans left on a job the server dropped.
 * JobTestBase empties the local jobs, scans and queued API calls and turns the reader setting off.
 * It does this at construction once an app is running, and again at Dispose. Dispose also puts
 * console output back, turns the network on and, when ServerChanged is set, restarts the default
 * server. Tests set ServerChanged before they change the server's data, and call Capture before
 * actions whose console output they check.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BarcodeScanner.Mobile.XamarinForms;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Pelsalio.Logistics.Apps.PickUp.Tests.AppFixture;

namespace Pelsalio.Logistics.Apps.PickUp.Tests
{
    /// <summary>
    /// Working a pick-up job. Each test leaves no jobs, scans or barcode-reader setting behind in
    /// the app's local data, and restarts the server when it changed it.
    /// </summary>
    public abstract class JobTestBase : IDisposable
    {
        protected readonly AppFixture _app;
        /// <summary>
        /// Set by a test before it changes the server's data, so Dispose restarts the server with
        /// the shipped seed.
        /// </summary>
        protected bool ServerChanged;
        TextWriter _out;
        StringWriter _printed;

        protected JobTestBase(AppFixture app)
        {
            _app = app;
            // Clean runs here only once an app has started; Dispose runs it every time.
            if (Application.Current != null)
                Clean();
        }

        /// <summary>What the stand-ins printed (sounds, what a device would open) since Capture.</summary>
        protected string Printed => _printed.ToString();

        protected void Capture()
        {
            _out = Console.Out;
            // TextWriter.Synchronized serializes writes, so output from several threads lands
            // whole in the captured text.
            Console.SetOut(TextWriter.Synchronized(_printed = new StringWriter()));
        }

        protected static Task<Assignment> Local(string id) => PickUp.App.Database.GetAssignmentAsync(id);

        /// <summary>A seed file: the shipped seed without the jobs given.</summary>
        protected static string Seed(params string[] without) => AppFixture.Seed(jobs =>
        {
            // ToList takes the matches first, so jobs is not changed while it is being enumerated.
            foreach (var job in jobs.Where(j => without.Contains((string)j["id"])).ToList())
                jobs.Remove(job);
        });

        /// <summary>Scans a bin on Kiwi Sagene's job 1003, then restarts the server without the jobs given and the app signed in.</summary>
        protected void ScanKiwiThenRestartWithout(params string[] removed)
        {
            ServerChanged = true;
            _app.LogIn();
            Tap("Kiwi Sagene");
            Tap("Scan");
            Screen.Do("scan 7090001234567");
            Tap("CloseCommand");

            // The scan on 1003 stays stored locally while the restarted server no longer has the
            // removed jobs; the app restarts signed in, so its next fetch meets that gap.
            _app.StartServer(Seed(removed));
            _app.StartApp(keepSignIn: true);
        }

        /// <summary>The job's barcodes as the server has them (JSON), asked with the app's token.</summary>
        protected async Task<string> ServerBarcodes(string id)
        {
            using var client = new HttpClient();
            // Uses the access token the app stored at sign-in, so the server answers as it does to
            // the app.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await SecureStorage.GetAsync("AccessToken"));
            return await client.GetStringAsync($"{_app.Url}/api/assignments/barcodes/{id}");
        }

        static void Clean()
        {
            var db = PickUp.App.Database;
            db.DeleteAllAsync<Assignment>().Wait();
            db.DeleteAllAsync<Barcode>().Wait();
            db.DeleteAllAsync<ApiExecution>().Wait();
            Preferences.Set("BarcodeReader", false);
        }

        public void Dispose()
        {
            // _out is null when Capture was not called, and the console is then left as it is.
            if (_out != null)
                Console.SetOut(_out);
            // Turned on again so a test that went offline does not leave the next one offline.
            Screen.Do("net on");
            if (ServerChanged)
                _app.StartServer();
            Clean();
        }
    }

    [Collection("App")]
    public class JobTests : JobTestBase
    {
        public JobTests(AppFixture app) : base(app)
        {
        }

        [Fact]
        public async Task TheDetailShowsTheJobOpensItsLinksAndClosesAJobTheServerNoLongerHas()
        {
            Capture();
            _app.LogIn();
            var screen = Tap("Kiwi Sagene");
            // The detail page shows the job's code, status, notes, address and contact fields.
            foreach (var field in new[] { "7080001000028", "Ready for pickup", "Bins are behind the fence", "Sandakerveien 12", "Anne Berg", "22445566", "sagene@butikk.test" })
                Assert.Contains(field, screen);
            Tap("Sandakerveien 12");
            Tap("22445566");
            Tap("sagene@butikk.test");
            // Each tap prints its device action. The map link is built from street, postal number
            // without its leading zero ("475") and city.
            Assert.Contains("[open] http://maps.google.com/?daddr=Sandakerveien 12 475 Oslo", Printed);
            Assert.Contains("[dial] 22445566", Printed);
            Assert.Contains("[email] to=", Printed);
            Assert.Contains("What do I do if a barcode cannot be read?", Tap("Quality check"));

            ServerChanged = true;
            // The server loses job 1003, and the restarted app finds it gone when the job is
            // opened.
            _app.StartServer(Seed("1003"));
            _app.StartApp(keepSignIn: true);
            Assert.Contains("This assignment has been deleted.", Tap("Kiwi Sagene"));
            screen = Tap("OK");
            // OK returns to the day plan, and the job is removed from both the list and local
            // data.
            Assert.StartsWith("== //DayplanPage ·", screen);
            Assert.DoesNotContain("Kiwi Sagene", screen);
            Assert.Null(await Local("1003"));
        }

        [Fact]
        public void TheBarcodeReaderSavesAKnownBinOnceUnlessARuleAllowsItAndASwipeDeletesIt()
        {
            _app.LogIn();
            // The Scanner button is shown only while the BarcodeReader preference is on.
            Assert.DoesNotContain("Scanner", Tap("Kiwi Sagene"));
            Screen.Do("back");
            Preferences.Set("BarcodeReader", true);
            Tap("Kiwi Sagene");
            Assert.Contains("(no keyboard)", Tap("Scanner"));
            // The first scan is saved; the same code again is refused and the count stays at "1 /
            // 4".
            Assert.Contains("Scanned successfully", Screen.Do("type 1 7090001234567"));
            var screen = Screen.Do("type 1 7090001234567");
            Assert.Contains("Barcode has already been scanned", screen);
            Assert.Contains("1 / 4", screen);
            Assert.Contains("Invalid barcode", Screen.Do("type 1 1234"));

            // The reader reports a code again before the first report is handled, as the entry's behavior
            // does (CanExecute, then Execute): it is saved and counted once.
            var model = Screen.Invoke(() => (AssignmentBarcodeScannerViewModel)Shell.Current.CurrentPage.BindingContext);
            // Invoke needs a result, hence the return 0.
            Screen.Invoke(() =>
            {
                model.Barcode = "7090001234574";
                for (var i = 0; i < 2; i++)
                    if (model.DetectCommand.CanExecute(null))
                        model.DetectCommand.Execute(null);
                return 0;
            });
            // WaitIdle lets the queued detection finish before rendering, so "2 / 4" shows that
            // the doubled report counted once.
            Screen.WaitIdle();
            Assert.Contains("2 / 4", Screen.Render());
            Assert.Contains("Scanned successfully", Screen.Do("type 1 7090000000150"));

            // On another job: bag 150 lies in the seeded rule's range 100-499, bag 567 does not.
            Screen.Do("back");
            Screen.Do("back");
            Tap("Rema 1000");
            Tap("Scanner");
            // A bin saved on Kiwi's job is refused on Rema's job too, so the once-only check spans
            // jobs.
            Assert.Contains("Barcode has already been scanned", Screen.Do("type 1 7090001234567"));
            screen = Screen.Do("type 1 7090000000150");
            Assert.Contains("Scanned successfully", screen);
            Assert.Contains("Scanned/ordered: 1 /", screen);
            // Delete removes the unsent scan, the count falls back to 0, and no swipe action
            // remains.
            screen = Tap("Delete");
            Assert.Contains("Scanned/ordered: 0 /", screen);
            Assert.DoesNotContain("swipe", screen);
        }

        [Fact]
        public void TheCameraScansWithSoundsSwitchesTheTorchAndCloses()
        {
            Capture();
            _app.LogIn();
            Tap("Kiwi Sagene");
            Tap("Scan");
            var page = Screen.Invoke(() => Application.Current.MainPage.Navigation.ModalStack.Last());
            var camera = page.FindByName<CameraView>("CameraView2");
            var model = (AssignmentScanViewModel)page.BindingContext;
            Assert.Equal(0, camera.Rotation);

            Assert.Contains("Scanned successfully", Screen.Do("scan 7090001234567"));
            Assert.Contains("Barcode has already been scanned", Screen.Do("scan 7090001234567"));
            Assert.Contains("Invalid barcode", Screen.Do("scan 1234"));
            // Success, duplicate and invalid each play their own sound, in that order.
            Assert.Equal("[sound] scan,[sound] duplicate,[sound] error", string.Join(",", Printed.Split('\n').Where(l => l.StartsWith("[sound]")).Select(l => l.Trim())));

            // The torch toggles with the command, and its icon turns yellow when on and white when
            // off.
            Tap("FlashlightCommand");
            Assert.True(camera.TorchOn);
            Assert.Equal(Application.Current.Resources["YellowColor"], model.TorchIconColor);
            Tap("FlashlightCommand");
            Assert.False(camera.TorchOn);
            Assert.Equal(Color.White, model.TorchIconColor);
            Assert.StartsWith("== //DayplanPage/AssignmentDetailPage ·", Tap("CloseCommand"));
        }

        [Fact]
        public void ScannedBarcodesShowNewestFirstAndOnlyUnsentOnesCanBeDeleted()
        {
            _app.LogIn();
            Tap("Done");
            Tap("Kiwi Sagene");
            var screen = Tap("Show barcodes");
            // Kiwi's completed job lists 7090001000028 before 7090001000011, newest first; every
            // code there is sent, so none offers a swipe.
            Assert.True(screen.IndexOf("7090001000028") < screen.IndexOf("7090001000011"), screen);
            Assert.DoesNotContain("swipe", screen);

            Screen.Do("back");
            Screen.Do("back");
            Tap("Day plan");
            Tap("Kiwi Sagene");
            Tap("Scan");
            Screen.Do("scan 7090001234567");
            Tap("CloseCommand");
            // A fresh unsent scan on the open job offers the swipe "Delete".
            Assert.Contains("swipe \"Delete\"", Tap("Show barcodes"));
            Assert.DoesNotContain("7090001234567", Tap("Delete"));
        }

        [Fact]
        public async Task BagsWithoutBarcodeTakeOneTo99WithACommentAfterConfirmation()
        {
            _app.LogIn();
            Tap("Kiwi Sagene");
            Tap("Add bags without barcode");
            // Find gives the numbers of the two fields, and gives 0 for text not on screen, as the
            // Confirm checks rely on.
            int count = Screen.Find("Number of bags"), comment = Screen.Find("Comment");
            Screen.Do($"type {comment} Door locked");
            // 0 and 100 fall outside 1 to 99 and "ab" is not a number; each is refused before any
            // confirmation opens.
            foreach (var refused in new[] { "0", "100", "ab" })
            {
                Screen.Do($"type {count} {refused}");
                Assert.Contains("Enter a number from 1 to 99", Tap("Add"));
                Assert.Equal(0, Screen.Find("Confirm"));
            }
            Screen.Do($"type {count} 99");
            Screen.Do($"type {comment}");
            // An empty comment is refused even with a valid count.
            Assert.Contains("This field is required", Tap("Add"));
            Assert.Equal(0, Screen.Find("Confirm"));
            Screen.Do($"type {comment} Door locked");
            // The confirmation repeats the count; Cancel keeps the form, and the count is changed
            // to 1 before confirming.
            Assert.Contains("You have entered 99", Tap("Add"));
            Tap("Cancel");
            Screen.Do($"type {count} 1");
            Tap("Add");
            Assert.Contains("Door locked", Tap("Confirm"));
            var job = await Local("1003");
            Assert.Equal((1, "Door locked"), (job.NumberOfBagsWithoutBarcode, job.Comment));
        }

        [Fact]
        public async Task CompletingSendsTheScansAndMovesTheJobToDone()
        {
            ServerChanged = true;
            _app.LogIn();
            Tap("Kiwi Sagene");
            Tap("Complete assignment");
            // Completing with nothing scanned asks first; Cancel and back return to the detail
            // page.
            Assert.Contains("Do you want to complete the assignment without any bags?", Tap("Complete"));
            Tap("Cancel");
            Screen.Do("back");
            Tap("Scan");
            Screen.Do("scan 7090001234567");
            Tap("CloseCommand");
            Tap("Add bags without barcode");
            Screen.Do($"type {Screen.Find("Number of bags")} 1");
            Screen.Do($"type {Screen.Find("Comment")} Torn bag");
            Tap("Add");
            Tap("Confirm");
            Tap("Complete assignment");
            var screen = Tap("Complete");
            Assert.StartsWith("== //DayplanPage ·", screen);
            Assert.DoesNotContain("Kiwi Sagene", screen);

            Assert.Contains("7090001234567", await ServerBarcodes("1003"));
            // Done now lists Kiwi Sagene twice: the job completed earlier and this one.
            Assert.Equal(2, Tap("Done").Split("Kiwi Sagene").Length - 1);
            var barcodes = await PickUp.App.Database.GetBarcodesByAssignmentIdAsync("1003");
            // Locally the job holds the scan and "SUK1003-1" for its one bag; sorting makes the
            // check independent of order.
            Assert.Equal(new[] { "7090001234567", "SUK1003-1" }, barcodes.Select(b => b.BarCode).OrderBy(b => b));
            Assert.All(barcodes, b => Assert.Equal(SentToServerStatus.SentToServer, b.SentToServerStatus));
            Assert.Equal(AssignmentStatus.Complete, (await Local("1003")).Status);
        }

        [Fact]
        public async Task ScansOfAJobTheServerNoLongerHasMoveToAnotherJobOfTheStore()
        {
            // Job 1003 has a local scan, but the server no longer has the job.
            ScanKiwiThenRestartWithout("1003");
            Tap("Kiwi Sagene");
            Tap("Choose assignment");
            Tap("Kiwi Sagene");
            // Choosing Kiwi's other job (1004) and confirming sends the scan there, completes
            // 1004, removes 1003 locally and lands on the Open page.
            Assert.StartsWith("== //OpenAssignmentsPage", Tap("Confirm"));
            Assert.Contains("7090001234567", await ServerBarcodes("1004"));
            Assert.Equal(AssignmentStatus.Complete, (await Local("1004")).Status);
            Assert.Null(await Local("1003"));
        }

        /// <summary>
        /// With only 1003 gone, Cancel returns to the day plan. With 1003 and 1004 both gone,
        /// choosing a job finds no other one for the store, and OK closes the message. Either way
        /// job 1003 and its scans leave local data.
        /// </summary>
        [Theory]
        [InlineData("1003", "== //DayplanPage ·", "Cancel")]
        [InlineData("1003 1004", "There are no other assignments for this pickup location.", "Choose assignment", "OK")]
        public async Task CancellingTheMoveOrAStoreWithNoOtherJobsRemovesTheJob(string removed, string shown, params string[] answers)
        {
            ScanKiwiThenRestartWithout(removed.Split(' '));
            Assert.Contains("Do you want to move the scanned barcodes", Tap("Kiwi Sagene"));
            // The answers are tapped in order and each resulting screen is kept for the checks.
            var screens = answers.Select(Tap).ToList();
            Assert.Contains(shown, string.Join("\n", screens));
            Assert.DoesNotContain("Kiwi Sagene", screens.Last());
            Assert.Null(await Local("1003"));
            Assert.Empty(await PickUp.App.Database.GetBarcodesByAssignmentIdAsync("1003"));
        }
    }
}
