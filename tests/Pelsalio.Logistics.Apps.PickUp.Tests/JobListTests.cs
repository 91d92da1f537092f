/*
 * Drives the app's job lists through the shared AppFixture and the text that Screen renders. Each
 * rendered card sits under a group header and shows store, street, postcode and city, then
 * "scanned av ordered skannet". UI tests log in fresh, tap tabs or answer sheets, and match that
 * text. Tests that call classes directly first make sure the app runs in English. These classes
 * are the local database queries, the view model's grouping and its card mapping. Tests that swap
 * the server seed restart the default server in finally, so later tests in the "App" collection
 * meet the shipped seed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Pelsalio.Logistics.Apps.PickUp.Tests
{
    /// <summary>The four job lists: day plan, Open, Future and Done, with sorting, filtering, refreshing and the local copy.</summary>
    [Collection("App")]
    public class JobListTests
    {
        /// <summary>
        /// The card text of the two seeded stores: store name, street, and postcode with city,
        /// joined by " | " as the cards render them.
        /// </summary>
        const string Rema = "Rema 1000 Grünerløkka | Thorvald Meyers gate 50 | 0552 Oslo", Kiwi = "Kiwi Sagene | Sandakerveien 12 | 0475 Oslo";
        readonly AppFixture _app;

        public JobListTests(AppFixture app) => _app = app;

        /// <summary>
        /// Formats a day relative to today the way group headers show it: Day(-1) gives yesterday
        /// as dd.MM.yyyy.
        /// </summary>
        static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("dd.MM.yyyy");

        /// <summary>Logs in, in English, as on a phone where no one signed in before, so the lists start empty.</summary>
        string FirstLogIn()
        {
            SecureStorage.Remove("UserId");
            Preferences.Set("Language", "en");
            // LogIn returns the rendered screen after sign-in, which is the day plan; the list
            // tests match against it.
            return _app.LogIn();
        }

        /// <summary>The shipped seed without jobs 1002 (today) and 1005 (in a week), with a new job 1009 today.</summary>
        static string ChangedSeed() => AppFixture.Seed(jobs =>
        {
            jobs.Remove(jobs.First(j => (string)j["id"] == "1005"));
            // Job 1002 is taken out and re-added as 1009 with a new store name, 6 bins and an
            // 11:00 time, so it keeps 1002's street, postcode and planned day; on screen it reads
            // "Meny Torshov | Thorvald Meyers gate 50 | 0552 Oslo | 0 av 6 skannet".
            var job = jobs.First(j => (string)j["id"] == "1002");
            jobs.Remove(job);
            (job["id"], job["storeName"], job["numberOfBins"], job["plannedPickupDate"]["time"]) = ("1009", "Meny Torshov", 6, "11:00");
            jobs.Add(job);
        });

        /// <summary>The app started once, in English, for the tests that call its classes.</summary>
        void StartedInEnglish()
        {
            // An app already running in English is reused; otherwise the language preference is
            // set before StartApp, so an app running in another language is restarted.
            if (Application.Current != null && LocalizationResourceManager.Current.CurrentCulture.Name == "en")
                return;
            Preferences.Set("Language", "en");
            _app.StartApp();
        }

        [Fact]
        public void DayPlanShowsTheJobsPlannedUpToTodayGroupedByPlannedDate()
        {
            var screen = FirstLogIn();

            // Today's group comes before yesterday's, and "tabs:" right after the Kiwi job shows
            // that the future jobs (tomorrow, in a week) are absent from the day plan.
            Assert.Contains($"Pickup date: {Day(0)}\n  - [3] tap: {Rema} | 0 av 2 skannet\n  - [4] tap: {Rema} | 0 av 3 skannet\n"
                + $"Pickup date: {Day(-1)}\n  - [5] tap: {Kiwi} | 0 av 4 skannet\ntabs:", screen);
        }

        [Fact]
        public void OpenFutureAndDoneTabsShowTheirJobsInTheirDefaultOrder()
        {
            FirstLogIn();

            // Each tab groups by its own date, newest first: Open by order date, Future by pickup
            // date (Day(7) before Day(1)), Done by collected date (Day(-3) before Day(-5)).
            Assert.Contains($"Order date: {Day(-1)}\n  - [3] tap: {Rema} | 0 av 1 skannet\ntabs:", AppFixture.Tap("Open"));
            Assert.Contains($"Pickup date: {Day(7)}\n  - [3] tap: {Rema} | 0 av 5 skannet\nPickup date: {Day(1)}\n  - [4] tap: {Kiwi} | 0 av 2 skannet\ntabs:", AppFixture.Tap("Future"));
            Assert.Contains($"Collected date: {Day(-3)}\n  - [3] tap: {Kiwi} | 0 av 2 skannet\nCollected date: {Day(-5)}\n  - [4] tap: {Rema} | 0 av 1 skannet\ntabs:", AppFixture.Tap("Done"));
        }

        [Fact]
        public void SortSheetOffersTheTabsOrdersAndRegroupsUnderTheChosenOne()
        {
            FirstLogIn();

            AppFixture.Tap("Sorter");
            // On the day plan the sheet offers order, pickup and postal sorts, each both ways,
            // plus Cancel.
            Assert.Equal(new[] { "Order date (newest first)", "Order date (oldest first)", "Pickup date (newest first)", "Pickup date (oldest first)", "Postal code (ascending)", "Postal code (descending)", "Cancel" }, Screen.Pending.Buttons);
            var screen = Screen.Answer("Postal code (ascending)");
            // Ascending postcode puts Kiwi's 0475 before Rema's 0552, and the card numbers follow
            // the new order.
            Assert.Contains($"Postal code: 0475\n  - [3] tap: {Kiwi} | 0 av 4 skannet\nPostal code: 0552\n  - [4] tap: {Rema}", screen);
            AppFixture.Tap("Sorter");
            Assert.Equal(screen, Screen.Answer("Cancel"));
            // Dismissed without a choice, the sheet answers null: nothing changes and nothing fails.
            AppFixture.Tap("Sorter");
            // Standard error is captured while the sheet is dismissed, so an error the app only
            // writes there still fails the test through the empty check below.
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                Assert.Equal(screen, Screen.Do("back"));
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave later tests writing
                // into this StringWriter.
                Console.SetError(stderr);
            }
            Assert.Empty(errors.ToString());

            AppFixture.Tap("Done");
            AppFixture.Tap("Sorter");
            // The Done tab swaps the pickup-date pair for the collected-date pair, placed first.
            Assert.Equal(new[] { "Collected date (newest first)", "Collected date (oldest first)", "Order date (newest first)", "Order date (oldest first)", "Postal code (ascending)", "Postal code (descending)", "Cancel" }, Screen.Pending.Buttons);
            Assert.Contains($"Collected date: {Day(-5)}\n  - [3] tap: {Rema}", Screen.Answer("Collected date (oldest first)"));
        }

        [Fact]
        public void FilterNarrowsTheListByStoreNameStoreNumberOrPostalPlace()
        {
            var all = FirstLogIn();
            // Find gives the number of the search field, which the "type" commands address.
            var search = Screen.Find("Search");

            var screen = Screen.Do($"type {search} kiwi");
            Assert.Contains(Kiwi, screen);
            Assert.DoesNotContain("Rema", screen);
            // "000011" matches Rema by store number, not by name.
            screen = Screen.Do($"type {search} 000011");
            Assert.Contains(Rema, screen);
            Assert.DoesNotContain("Kiwi", screen);
            // A postal place matching no job leaves the "No assignments" text.
            Assert.Contains("No assignments", Screen.Do($"type {search} Trondheim"));
            // "OSLO" matches every job, so the only difference is the search field's shown value;
            // "kiwi" above shows the matching ignores case.
            Assert.Equal(all.Replace("= \"\"", "= \"OSLO\""), Screen.Do($"type {search} OSLO"));
            // Typing nothing clears the filter and gives back the screen exactly as it was after
            // login.
            Assert.Equal(all, Screen.Do($"type {search}"));
        }

        [Fact]
        public void PullingToRefreshFetchesTheServersJobsAtOnce()
        {
            FirstLogIn();
            try
            {
                _app.StartServer(ChangedSeed());
                // A second login right after the first keeps the stored lists, so the new job 1009
                // is not shown yet.
                Assert.DoesNotContain("Meny Torshov", _app.LogIn());

                // Refresh fetches from the server at once, whatever the time since the last fetch.
                var screen = Screen.Do("refresh");

                Assert.Contains($"Pickup date: {Day(0)}\n  - [3] tap: Meny Torshov | Thorvald Meyers gate 50 | 0552 Oslo | 0 av 6 skannet\n  - [4] tap: {Rema} | 0 av 3 skannet\nPickup date: {Day(-1)}", screen);
                // Job 1002's "0 av 2" card is gone, because the seed no longer has 1002.
                Assert.DoesNotContain("0 av 2 skannet", screen);
            }
            finally
            {
                // Restores the shipped seed even when an assertion fails.
                _app.StartServer();
            }
        }

        [Fact]
        public void WithinTheHourAndOfflineTheListsComeFromTheLocalCopy()
        {
            FirstLogIn();
            try
            {
                _app.StartServer(ChangedSeed());
                var dayplan = _app.LogIn();
                Assert.Contains($"{Rema} | 0 av 2 skannet", dayplan);
                Assert.DoesNotContain("Meny Torshov", dayplan);
                AppFixture.Tap("Open");
                // Returning to the day plan shows the same stored list, with no new fetch.
                Assert.Equal(dayplan, AppFixture.Tap("Day plan"));

                // The day plan's fetch stored the future jobs too; offline the Future tab shows them.
                Screen.Do("net off");
                Assert.Contains($"Pickup date: {Day(7)}\n  - [3] tap: {Rema} | 0 av 5 skannet", AppFixture.Tap("Future"));
            }
            finally
            {
                // The network goes back on before the server restarts, so later tests are not left
                // offline.
                Screen.Do("net on");
                _app.StartServer();
            }
        }

        [Fact]
        public void TappingACardOpensThatJobsDetailPageUnderItsStoreName()
        {
            FirstLogIn();

            // The detail page is pushed on the day plan's route and titled with the tapped store's
            // name.
            Assert.StartsWith("== //DayplanPage/AssignmentDetailPage · Kiwi Sagene\n", AppFixture.Tap("Kiwi Sagene"));
        }

        /// <summary>
        /// Each row gives a status code, a planned date as days and minutes after today's midnight
        /// (or none), and the tabs whose query returns the job. Status 1 at today 23:59 stays on
        /// Assigned, while tomorrow 00:00 is Future. Status 3 thirty days ahead is only Open, and
        /// status 2 today is only Collected.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 23 * 60 + 59, "Assigned")]
        [InlineData(1, 1, 0, "Future")]
        [InlineData(1, 1, 1, "Future")]
        [InlineData(1, -30, 0, "Assigned")]
        [InlineData(3, 30, 0, "Open")]
        [InlineData(2, 0, 600, "Collected")]
        [InlineData(1, null, 0, "Assigned")]
        public async Task EachTabReadsItsStatusWithinItsPlannedDateLimits(int status, int? days, int minutes, string tabs)
        {
            StartedInEnglish();
            // The local database service the app registered, queried the way the tabs query it.
            var db = DependencyService.Get<ILocalDatabaseService>();
            // With no planned date, the order date (today) stands for it.
            var job = new Assignment { Id = "issue7", Status = status, OrderDate = DateTime.Today, PlannedPickupDate = days.HasValue ? DateTime.Today.AddDays(days.Value).AddMinutes(minutes) : null, StoreName = "T", StoreNo = "1", PostalNo = "1", PostalAddress = "T" };
            await db.AddAssignmentAsync(job);
            try
            {
                var found = new List<TabAssignmentStatusEnum>();
                // Every tab value is queried and the matching names are joined by spaces, so
                // "Assigned" means that tab alone and no other.
                foreach (var tab in Enum.GetValues<TabAssignmentStatusEnum>())
                    if ((await db.GetAssignmentsAsync(tab)).Any(a => a.Id == job.Id))
                        found.Add(tab);
                Assert.Equal(tabs, string.Join(" ", found));
            }
            finally
            {
                // Deleted in finally so job "issue7" cannot turn up in later tests' lists.
                await db.DeleteAssignmentAsync(job.Id);
            }
        }

        /// <summary>
        /// Rows give the tab, a sort order (null for the tab's default) and a cap (0 for none). C
        /// has no planned pickup date, so it drops out of pickup-date groups, and B has no
        /// collected date. Row 2 caps the default day plan at 1, which keeps B (13:00) ahead of A
        /// (9:00). Postal numbers show padded to four digits ("552" gives "0552"). The last row
        /// sorts descending with cap 2, so only 5003 and 0552 remain.
        /// </summary>
        [Theory]
        [InlineData(TabAssignmentStatusEnum.Assigned, null, 0, "Pickup date: 10.03.2024 B,A")]
        [InlineData(TabAssignmentStatusEnum.Assigned, null, 1, "Pickup date: 10.03.2024 B")]
        [InlineData(TabAssignmentStatusEnum.Open, null, 0, "Order date: 03.03.2024 B | Order date: 02.03.2024 C | Order date: 01.03.2024 A")]
        [InlineData(TabAssignmentStatusEnum.Collected, null, 0, "Collected date: 12.03.2024 A | Collected date: 11.03.2024 C")]
        [InlineData(TabAssignmentStatusEnum.Collected, SortOrderEnum.CollectedDateAscending, 0, "Collected date: 11.03.2024 C | Collected date: 12.03.2024 A")]
        [InlineData(TabAssignmentStatusEnum.Future, SortOrderEnum.PickUpDateAscending, 0, "Pickup date: 10.03.2024 A,B")]
        [InlineData(TabAssignmentStatusEnum.Future, SortOrderEnum.PickUpDateDescending, 0, "Pickup date: 10.03.2024 B,A")]
        [InlineData(TabAssignmentStatusEnum.Assigned, SortOrderEnum.OrderDateAscending, 0, "Order date: 01.03.2024 A | Order date: 02.03.2024 C | Order date: 03.03.2024 B")]
        [InlineData(TabAssignmentStatusEnum.Open, SortOrderEnum.PostalNumberAscending, 0, "Postal code: 0475 C | Postal code: 0552 A | Postal code: 5003 B")]
        [InlineData(TabAssignmentStatusEnum.Open, SortOrderEnum.PostalNumberDescending, 2, "Postal code: 5003 B | Postal code: 0552 A")]
        public void GroupingSortsByTheTabsOrderUpToMaxAssignments(TabAssignmentStatusEnum tab, SortOrderEnum? order, int max, string groups)
        {
            // The expected group names are the English texts.
            StartedInEnglish();
            var jobs = new[]
            {
                new Assignment { Id = "A", PostalNo = "552", OrderDate = new DateTime(2024, 3, 1), PlannedPickupDate = new DateTime(2024, 3, 10, 9, 0, 0), PickupDate = new DateTime(2024, 3, 12) },
                new Assignment { Id = "B", PostalNo = "5003", OrderDate = new DateTime(2024, 3, 3), PlannedPickupDate = new DateTime(2024, 3, 10, 13, 0, 0) },
                new Assignment { Id = "C", PostalNo = "475", OrderDate = new DateTime(2024, 3, 2), PickupDate = new DateTime(2024, 3, 11) },
            };
            // The view model is built on the main thread through Screen.Invoke.
            var model = Screen.Invoke(() => new AssignmentsViewModel { AssignmentStatus = tab, DbAssignments = jobs });
            // A cap of 0 in the rows stands for no cap and is stored as 200; finally resets it to
            // 200 for other tests.
            Preferences.Set("MaxAssignments", max > 0 ? max : 200);
            try
            {
                Screen.Invoke(() => model.GroupAssignments(order));
            }
            finally
            {
                Preferences.Set("MaxAssignments", 200);
            }

            // The groups are replaced on the main thread after GroupAssignments returns.
            Assert.Equal(groups, Screen.Invoke(() => string.Join(" | ", model.AssignmentGroups.Select(g => $"{g.Name} {string.Join(",", g.Select(c => c.Id))}"))));
        }

        /// <summary>
        /// Each row gives a status code, scanned bins and bags without barcode for a job ordered
        /// with 3 bins, then the expected glyph text and the app resource key of its colour.
        /// </summary>
        [Theory]
        [InlineData(2, 2, 0, "&#xf058;", "GreenColor")]
        [InlineData(2, 0, 1, "&#xf111;", "GreenColor")]
        [InlineData(3, 1, 0, "&#xf192;", "YellowColor")]
        [InlineData(1, 0, 2, "&#xf192;", "YellowColor")]
        [InlineData(1, 0, 0, "&#xf111;", "TextColor")]
        public void CardIconAndColourFollowTheJobsProgress(int status, int scanned, int bags, string icon, string colour)
        {
            StartedInEnglish();

            var card = Screen.Invoke(() => AssignmentsViewModel.MapAssignmentToViewModel(new Assignment { Status = status, NumberOfBinsScanned = scanned, NumberOfBagsWithoutBarcode = bags, NumberOfBins = 3, PostalNo = "552" }));

            Assert.Equal(icon, card.GlypIcon);
            // The colour is read from the app's resources on the main thread, so the card must
            // hold that same resource value.
            Assert.Equal(Screen.Invoke(() => (Color)Application.Current.Resources[colour]), card.IconColor);
            // The card counts bags without barcode as scanned: 2+0 and 0+1 give 2 and 1 of 3, and
            // postal "552" shows as "0552".
            Assert.Equal((scanned + bags, 3, "0552"), (card.NumberOfBinsScanned, card.NumberOfBins, card.PostalNo));
        }
    }
}
