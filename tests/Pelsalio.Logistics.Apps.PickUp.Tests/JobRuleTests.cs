/*
 * Checks the barcode and completion rules by calling the app's registered services against the
 * local database and the test server. Product and rule lookups run through Offline. Offline saves
 * the stored products and rules, switches the network off so lookups see only local data, and
 * writes the saved set back afterwards. The base class switches the network on, restarts a changed
 * server and clears jobs and scans at Dispose. The hourly-download test moves BarcodeService's
 * private last-download times by reflection to step over the hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Pelsalio.Logistics.Apps.PickUp.Tests
{
    /// <summary>
    /// The rules the jobs rest on, asked of the app's own services (as registered by App) against
    /// its local data and the server.
    /// </summary>
    [Collection("App")]
    public class JobRuleTests : JobTestBase
    {
        public JobRuleTests(AppFixture app) : base(app)
        {
        }

        /// <summary>
        /// Resolved from DependencyService on each use, so it is the service the running app
        /// registered.
        /// </summary>
        static IBarcodeService Barcodes => DependencyService.Get<IBarcodeService>();

        static Product P(string name, string prefix, int length) => new Product { Id = name, Name = name, BarcodePrefix = prefix, BarcodeLength = length };

        /// <summary>
        /// Sets a private static DateTime of BarcodeService by name; if no field has that name,
        /// GetField returns null and the call throws.
        /// </summary>
        static void LastDownload(string field, DateTime at) => typeof(BarcodeService).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, at);

        /// <summary>Offline, so the service keeps to what is stored; the stored products and rules come back afterwards.</summary>
        async Task Offline(Func<Task> work)
        {
            // The database belongs to the app, so an app is started first when none runs.
            if (Application.Current == null)
                _app.StartApp();
            var products = await PickUp.App.Database.GetAllProductsAsync();
            var rules = await PickUp.App.Database.GetAllBarcodeRulesAsync();
            Screen.Do("net off");
            try
            {
                await work();
            }
            finally
            {
                // Written back in finally, so the products and rules a test adds do not replace
                // the stored set for later tests.
                await PickUp.App.Database.AddProductsAsync(products);
                await PickUp.App.Database.AddBarcodeRulesAsync(rules);
            }
        }

        /// <summary>
        /// "123456" fits both 6-long products, and Long's "123" beats Short's "12". "129999" fits
        /// only Short. "1234567" is 7 long, so it finds Seven. "12345" is 5 long and fits no
        /// product, giving null.
        /// </summary>
        [Theory]
        [InlineData("123456", "Long")]
        [InlineData("129999", "Short")]
        [InlineData("1234567", "Seven")]
        [InlineData("12345", null)]
        public Task TheProductIsTheOneWithTheLongestPrefixOfTheCodesLength(string code, string product) => Offline(async () =>
        {
            await PickUp.App.Database.AddProductsAsync(new[] { P("Short", "12", 6), P("Long", "123", 6), P("Seven", "1234", 7) });
            Assert.Equal(product, (await Barcodes.GetProductFromBarcodeAsync(code))?.Name);
        });

        /// <summary>
        /// Only the first rule is active today, and it covers bags 100 to 499; the second ended
        /// yesterday. Read after the prefix "709000", "7090000000100" is bag 100 and
        /// "7090000000499" is bag 499, so both may be scanned again. Bags 99 and 1000 fall outside
        /// both rules, and 500 and 550 fall only in the expired one.
        /// </summary>
        [Theory]
        [InlineData("7090000000100", true)]
        [InlineData("7090000000499", true)]
        [InlineData("7090000000099", false)]
        [InlineData("7090000000500", false)]
        [InlineData("7090000000550", false)]
        [InlineData("7090000001000", false)]
        public Task AScannedBinMayBeScannedAgainOnlyInsideAnActiveRulesRange(string code, bool again) => Offline(async () =>
        {
            await PickUp.App.Database.AddBarcodeRulesAsync(new[]
            {
                new BarcodeRule { BarcodePrefix = "709000", BarcodeLength = 13, StartBagnumber = 100, EndBagnumber = 499, StartPeriod = DateTime.Now.AddDays(-1), EndPeriod = DateTime.Now.AddDays(1) },
                new BarcodeRule { BarcodePrefix = "709000", BarcodeLength = 13, StartBagnumber = 500, EndBagnumber = 599, StartPeriod = DateTime.Now.AddDays(-2), EndPeriod = DateTime.Now.AddDays(-1) },
            });
            // The code is already saved on job 1003, so BarcodeExistsAsync reports it as existing
            // unless an active rule's range lets it through.
            await PickUp.App.Database.AddBarcodeAsync(new Barcode { LocalId = Guid.NewGuid(), AssignmentId = "1003", BarCode = code });
            Assert.Equal(!again, await Barcodes.BarcodeExistsAsync(code));
        });

        [Fact]
        public async Task ProductsAndRulesAreDownloadedAtMostOnceAnHour()
        {
            _app.LogIn();
            // A download time of now holds off the download, so the locally added "Cage" answers;
            // 61 minutes back forces a download, and the server's products then give "Bin" for the
            // same code.
            LastDownload("_lastProductsDownloadDate", DateTime.Now);
            await PickUp.App.Database.AddProductsAsync(new[] { P("Cage", "709000", 13) });
            Assert.Equal("Cage", (await Barcodes.GetProductFromBarcodeAsync("7090001234567")).Name);
            LastDownload("_lastProductsDownloadDate", DateTime.Now.AddMinutes(-61));
            Assert.Equal("Bin", (await Barcodes.GetProductFromBarcodeAsync("7090001234567")).Name);

            LastDownload("_lastBarcodeRulesDownloadDate", DateTime.Now);
            // The same hour's limit for rules: with none stored and no download, nothing matches;
            // after a forced download the server's one matching rule comes back.
            await PickUp.App.Database.AddBarcodeRulesAsync(new BarcodeRule[0]);
            Assert.Empty(await Barcodes.GetBarcodeRulesAsync("7090000000150"));
            LastDownload("_lastBarcodeRulesDownloadDate", DateTime.Now.AddMinutes(-61));
            Assert.Single(await Barcodes.GetBarcodeRulesAsync("7090000000150"));

            // A server with no rules leaves the stored ones, each still for the codes it matches only.
            ServerChanged = true;
            // The seed's "barcodeRules" array is emptied, so the next forced download brings no
            // rules.
            _app.StartServer(AppFixture.Seed(jobs => jobs.Root["barcodeRules"].AsArray().Clear()));
            _app.LogIn();
            LastDownload("_lastBarcodeRulesDownloadDate", DateTime.Now.AddMinutes(-61));
            Assert.Empty(await Barcodes.GetBarcodeRulesAsync("2100000150"));
            Assert.Single(await Barcodes.GetBarcodeRulesAsync("7090000000150"));
        }

        [Fact]
        public async Task CompletingSendsOnlyUnsentScansAndMergesTheServersWithoutTrimmedDuplicates()
        {
            ServerChanged = true;
            _app.LogIn();
            Barcode B(string code, SentToServerStatus status) => new Barcode { LocalId = Guid.NewGuid(), AssignmentId = "1007", BarCode = code, ScanType = "Bin", SentToServerStatus = status };
            // The server has 7090001000011 and 7090001000028 for job 1007 already.
            var job = new Assignment
            {
                Id = "1007",
                NumberOfBagsWithoutBarcode = 1,
                Barcodes = new List<Barcode> { B("7090001000011 ", SentToServerStatus.SentToServer), B("7090000000151", SentToServerStatus.SentToServer), B("7090000000150", SentToServerStatus.NotSentToServer) },
            };

            // CompleteAssignment reports success with true.
            Assert.True(await DependencyService.Get<IAssignmentService>().CompleteAssignment(job));

            // Only the unsent code 150 reaches the server; 151, marked sent, is not sent again.
            var server = await ServerBarcodes("1007");
            Assert.Contains("7090000000150", server);
            Assert.DoesNotContain("7090000000151", server);
            // The server's 7090001000028 is appended, but its 7090001000011 is not, because the
            // local copy with a trailing space counts as the same code. The one bag without
            // barcode becomes "SUK1007-1" at the end.
            Assert.Equal(new[] { "7090001000011 ", "7090000000151", "7090000000150", "7090001000028", "SUK1007-1" }, job.Barcodes.Select(b => b.BarCode));
            // The generated bag code's local id is absent from the server's JSON.
            Assert.DoesNotContain(job.Barcodes.Last().LocalId.ToString(), server);
            Assert.All(job.Barcodes, b => Assert.Equal(SentToServerStatus.SentToServer, b.SentToServerStatus));
            // All five codes count as scanned bins, and the bag count drops to 0 once the bag has
            // its code.
            Assert.Equal((AssignmentStatus.Complete, 5, 0), (job.Status, job.NumberOfBinsScanned, job.NumberOfBagsWithoutBarcode));
        }
    }
}
