/*
 * Drives the app through AppFixture's text screen commands (tap, type, pick, net off and on) and
 * asserts on the rendered screen, whose first line names the current route, for example "==
 * //LoginPage". Server-side effects are checked by calling the server's HTTP API directly through
 * ServerUser. The app, its preferences and the server are shared by every test. Tests that
 * register, update, link or delete data therefore restart the server from its seed in finally, and
 * tests that change preferences or the network set them back there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Pelsalio.Logistics.Apps.PickUp.Tests.AppFixture;

namespace Pelsalio.Logistics.Apps.PickUp.Tests
{
    /// <summary>Sign-in, account and profile, from the login page.</summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>
        /// A second seeded account, used where a test needs a driver other than the fixture's
        /// default or removes one.
        /// </summary>
        const string Driver2 = "driver2@pickup.test", Driver2Password = "Passord2!";

        readonly AppFixture _app;

        public AccountTests(AppFixture app) => _app = app;

        [Fact]
        public void StartSignsInWithStoredCredentialsAndOfflineWithAStoredToken()
        {
            // StartApp without keepSignIn removes the stored token and credentials, so the app
            // opens on the login page. After LogIn, a start that keeps them goes straight to the
            // day plan.
            Assert.StartsWith("== //LoginPage", _app.StartApp());
            _app.LogIn();
            Assert.StartsWith("== //DayplanPage", _app.StartApp(keepSignIn: true));
            try
            {
                // With the network off, the start cannot reach the server. Reaching the day plan
                // with a known job on it shows that the stored token and stored jobs are enough
                // offline.
                Screen.Do("net off");
                Launcher.Program.Start();
                var screen = Screen.Render();
                Assert.True(screen.StartsWith("== //DayplanPage"), screen);
                Assert.Contains("Rema 1000 Grünerløkka", screen);
            }
            finally
            {
                // Connectivity is static, so the network must be back on for every later test.
                Screen.Do("net on");
            }
        }

        [Fact]
        public void LoginWithEmptyFieldsSendsNothingAndAWrongPasswordFails()
        {
            _app.StartApp();
            var screen = Tap("Log in");
            // Two required-field messages (email and password) and no wrong-password text show
            // that the form stopped before anything was sent.
            Assert.Equal(2, Regex.Matches(screen, "This field is required").Count);
            Assert.DoesNotContain("Wrong username or password.", screen);

            // The password differs from DriverPassword only in its last character.
            screen = _app.LogIn(Driver, "Passord1?");
            Assert.StartsWith("== //LoginPage", screen);
            Assert.Contains("Wrong username or password.", screen);

            // A server error with a JSON body is shown as an error, not taken as a token that wipes the jobs.
            _app.LogIn();
            var url = FreeUrl() + "/";
            using var server = new HttpListener { Prefixes = { url } };
            server.Start();
            // Only the first request is answered, with status 500 and a JSON problem body.
            _ = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                context.Response.StatusCode = 500;
                context.Response.Close(Encoding.UTF8.GetBytes("{\"title\":\"Internal Server Error\",\"status\":500}"), false);
            });
            // The next log-in goes to the listener. The fixture's address is restored in finally
            // so that later tests reach the real server again.
            Preferences.Set("ApiUrl", url);
            try
            {
                screen = _app.LogIn();
            }
            finally
            {
                Preferences.Set("ApiUrl", _app.Url);
            }
            Assert.StartsWith("== //LoginPage", screen);
            Assert.Contains("Something went wrong.", screen);
            // Job 1001 was stored by the successful log-in above. Because it is still in the local
            // database, the failed response did not clear the jobs.
            Assert.NotNull(PickUp.App.Database.GetAssignmentAsync("1001").Result);
        }

        [Fact]
        public void LoggingInAsAnotherDriverDropsTheFirstDriversJobs()
        {
            // Twice, so the first driver's jobs and the time of their last fetch are surely stored.
            _app.LogIn();
            Assert.Contains("Rema 1000 Grünerløkka", _app.LogIn());

            // After the switch, only the second driver's jobs may be listed.
            var screen = _app.LogIn(Driver2, Driver2Password);
            Assert.Contains("Coop Extra Moholt", screen);
            Assert.DoesNotContain("Rema 1000", screen);
        }

        [Fact]
        public void RegisteringAnAccountLinksTheChosenTransporter()
        {
            try
            {
                _app.StartApp();
                var screen = Tap("Register");
                Assert.Contains("choices: Oslo Transport AS | Trondheim Frakt AS | Bergen Logistikk AS", screen);
                // Submitting the empty form gives six required-field messages plus the password
                // length rule.
                screen = Tap("Register");
                Assert.Equal(6, Regex.Matches(screen, "This field is required").Count);
                Assert.Contains("At least 8 characters", screen);

                Type("First name", "Per");
                Type("Last name", "Berg");
                Type("Phone", "99887766");
                Pick("Transporter", "Bergen Logistikk AS");
                Type("Email", Driver);
                Type("Password", "Passord9!");
                Pick("Language", "Norsk");
                // The default driver's email is already taken on the server, so only the email is
                // changed before the next attempt.
                Assert.Contains("A user with this e-mail already exists.", Tap("Register"));

                Type("Email", "per@pickup.test");
                Assert.Contains("Your account has been created", Tap("Register"));
                Assert.StartsWith("== //LoginPage ·", Tap("Log in"));
                Assert.StartsWith("== //DayplanPage", _app.LogIn("per@pickup.test", "Passord9!"));
                // Bergen Logistikk AS is the third choice in the picker, so the new user's first
                // transporter must carry id "3" rather than the preselected first one.
                Assert.Equal("3", (string)ServerUser("per@pickup.test", "Passord9!")["transporters"][0]["transporterId"]);
            }
            finally
            {
                // Restarting from the seed removes the registered user before other tests run.
                _app.StartServer();
            }
        }

        [Fact]
        public void ForgotPasswordNeedsAKnownUsername()
        {
            _app.StartApp();
            Tap("Forgot password?");
            var screen = Tap("Send new password");
            // The route is still the forgot-password page and no reset error appears, so the empty
            // email was rejected before any request was made.
            Assert.StartsWith("== //LoginPage/ForgotPasswordPage", screen);
            Assert.Contains("This field is required", screen);
            Assert.DoesNotContain("Could not reset", screen);

            Type("Email", "nobody@pickup.test");
            Assert.Contains("Could not reset the password.", Tap("Send new password"));
            Type("Email", Driver);
            Assert.Contains("A new password has been sent", Tap("Send new password"));
        }

        [Fact]
        public void PersonalInformationIsSavedOnTheServerAndItsLanguageApplied()
        {
            try
            {
                OpenProfile("Personal information");
                Assert.Contains("entry \"First name\" = \"Ola\"", Screen.Render());
                Type("First name", "");
                var screen = Tap("Update");
                Assert.StartsWith("== //ProfilePage/PersonalInformationPage", screen);
                Assert.Contains("This field is required", screen);

                Type("First name", "Olav");
                Type("Phone", "90000001");
                Pick("Language", "Norsk");
                // The confirmation is already in Norwegian, and the next tap uses the Norwegian
                // tab title for the same reason.
                Assert.Contains("Opplysningene dine er oppdatert.", Tap("Update"));
                Assert.StartsWith("== //ProfilePage · Profil", Tap("Profil"));
                var user = ServerUser(Driver, DriverPassword);
                Assert.Equal(("Olav", "90000001"), ((string)user["firstName"], (string)user["phone"]));
            }
            finally
            {
                // Later tests match English texts, so the language is set back.
                Preferences.Set("Language", "en");
                _app.StartServer();
            }
        }

        [Fact]
        public void ChangingThePasswordShowsItsRulesAndChecksTheConfirmation()
        {
            try
            {
                OpenProfile("Change password");
                // Rule rows: at least 8 characters, a lowercase letter, an uppercase letter, a digit.
                Type("New password", "abc");
                // "abc" is short and has no uppercase letter or digit, so only the lowercase row
                // is met.
                Assert.Equal("-+--", Rules());
                Type("New password", "ABCdefgh");
                // "ABCdefgh" has eight characters and both cases but no digit, so only the last
                // row fails.
                Assert.Equal("+++-", Rules());
                Type("New password", "Passord3x");
                Assert.Equal("++++", Rules());

                Type("Confirm password", "Passord3y");
                var screen = Tap("Update");
                // A mismatched confirmation keeps the user on the change-password page.
                Assert.StartsWith("== //ProfilePage/ChangePasswordPage", screen);
                Assert.Contains("The passwords do not match", screen);

                Type("Confirm password", "Passord3x");
                Assert.Contains("Your password has been changed.", Tap("Update"));
                Assert.StartsWith("== //ProfilePage ·", Tap("Profile"));
                // Logging in with the new password proves the server stored it.
                Assert.StartsWith("== //DayplanPage", _app.LogIn(Driver, "Passord3x"));
            }
            finally
            {
                // The restart restores the seeded password that LogIn uses by default.
                _app.StartServer();
            }
        }

        [Fact]
        public void FriendRequestLinksTheChosenTransporter()
        {
            try
            {
                var screen = OpenProfile("Transporter request");
                // The first transporter is preselected.
                Assert.Contains("picker \"Transporter\" = \"Oslo Transport AS\" choices: Oslo Transport AS | Trondheim Frakt AS | Bergen Logistikk AS", screen);
                Pick("Transporter", "Trondheim Frakt AS");
                Tap("Send request");
                Assert.StartsWith("== //DayplanPage", Tap("Show my day plan"));
                // Trondheim Frakt AS is the second choice, with id "2". It is looked for among all
                // of the user's transporters rather than at a fixed position.
                Assert.Contains(ServerUser(Driver, DriverPassword)["transporters"].AsArray(), t => (string)t["transporterId"] == "2");
            }
            finally
            {
                _app.StartServer();
            }
        }

        [Fact]
        public void QuestionsAndAnswersAreListedFromTheProfileAndFromAJob()
        {
            Assert.Contains("What do I do if a barcode cannot be read?", OpenProfile("Questions and answers"));
            Screen.Do("back");
            Tap("Day plan");
            Tap("Kiwi Sagene");
            // Questions and answers are also reached from a job's quality check.
            Assert.Contains("The store is closed. What now?", Tap("Quality check"));
        }

        [Fact]
        public void TheBarcodeReaderSwitchIsKeptAndAJobShowsTheCameraButtonWithIt()
        {
            try
            {
                _app.LogIn();
                // The reader is off by default (finally sets it back to false), so the job shows
                // no camera button yet.
                Assert.DoesNotContain("button \"Camera\"", Tap("Kiwi Sagene"));
                Screen.Do("back");
                Tap("Profile");
                // Find gives the number of the first switch on the page, and toggling that number
                // flips it.
                Assert.Contains("switch on", Screen.Do($"toggle {Screen.Find("switch")}"));

                // A restart that keeps sign-in shows whether the switch was stored.
                _app.StartApp(keepSignIn: true);
                Assert.Contains("switch on", Tap("Profile"));
                Tap("Day plan");
                Assert.Contains("button \"Camera\"", Tap("Kiwi Sagene"));
            }
            finally
            {
                Preferences.Set("BarcodeReader", false);
            }
        }

        [Fact]
        public void ChangingTheLanguageChangesTheTextsAtOnceAndIsKept()
        {
            try
            {
                OpenProfile("Language");
                // Answer chooses Norsk from the list that the Language row opened. The texts
                // change without a restart.
                var screen = Screen.Answer("Norsk");
                Assert.Contains("Språk | Norsk", screen);
                Assert.Contains("button \"Logg ut\"", screen);
                Tap("Språk");
                Assert.Contains("button \"Wyloguj się\"", Screen.Answer("Polski"));
                // A new start must keep the Polish texts.
                Assert.Contains("Plan dnia", _app.StartApp(keepSignIn: true));
            }
            finally
            {
                Preferences.Set("Language", "en");
            }
        }

        [Fact]
        public void DeletingTheAccountAsksFirstThenDeactivatesItAndLogsOut()
        {
            try
            {
                _app.LogIn(Driver2, Driver2Password);
                Tap("Profile");
                Assert.Contains("Are you sure you want to delete your account?", Tap("Delete account"));
                // Cancel returns to the profile page and leaves the account able to log in.
                Assert.StartsWith("== //ProfilePage ·", Tap("Cancel"));
                Assert.NotNull(ServerUser(Driver2, Driver2Password));

                Tap("Delete account");
                Assert.StartsWith("== //LoginPage", Tap("Confirm"));
                // After Confirm the server no longer lets the user log in.
                Assert.Null(ServerUser(Driver2, Driver2Password));
                Assert.Contains("Wrong username or password.", _app.LogIn(Driver2, Driver2Password));
            }
            finally
            {
                // The restart brings the deleted seeded user back.
                _app.StartServer();
            }
        }

        [Fact]
        public void LoggingOutReturnsToTheLoginPageAndTheNextStartStaysThere()
        {
            Assert.StartsWith("== //LoginPage", OpenProfile("Log out"));
            // Logging out removed the stored sign-in, so even a start that keeps sign-in stays on
            // the login page.
            Assert.StartsWith("== //LoginPage", _app.StartApp(keepSignIn: true));
        }

        [Fact]
        public void TheOfflineNoticeComesBackUntilTheNetworkIsOn()
        {
            _app.LogIn();
            try
            {
                // One notice, however many view models were made; n is how many.
                Assert.Contains("snack: No Internet", Screen.Do("net off"));
                Screen.Do("net on");
                // The number of retry taps needed to clear the notice is the number of notices
                // shown. Exactly one is expected.
                var n = RetryUntilClear();
                Assert.Equal(1, n);

                Screen.Do("net off");
                // With the network still off, tapping retry as many times as before must leave the
                // notice up.
                for (var i = 0; i < n; i++)
                    Tap("Tap to retry");
                Assert.Contains("snack: No Internet", Screen.Render());
                Screen.Do("net on");
                // Once the network is on, the same number of taps clears it again.
                Assert.Equal(n, RetryUntilClear());
            }
            finally
            {
                Screen.Do("net on");
                // No notice is left over to cover the screens of later tests.
                RetryUntilClear();
            }
        }

        /// <summary>
        /// Taps "Tap to retry" while the page has such an element (Find gives a number above 0), at
        /// most 20 times, so a notice that never clears still ends the loop. Afterwards the screen
        /// must show no offline text, and the count of taps is returned.
        /// </summary>
        static int RetryUntilClear()
        {
            var n = 0;
            for (; Screen.Find("Tap to retry") > 0 && n < 20; n++)
                Tap("Tap to retry");
            Assert.DoesNotContain("No Internet", Screen.Render());
            return n;
        }

        string OpenProfile(string item)
        {
            // Each call logs in afresh, so the profile is opened from a fresh start.
            _app.LogIn();
            Tap("Profile");
            return Tap(item);
        }

        /// <summary>
        /// Finds the element whose text contains the field name and types into it. An empty text
        /// clears the field.
        /// </summary>
        static void Type(string field, string text) => Screen.Do($"type {Screen.Find(field)} {text}");

        static void Pick(string field, string choice) => Screen.Do($"pick {Screen.Find(field)} {choice}");

        /// <summary>The password rules on the page, + where met and - where not.</summary>
        static string Rules() => Screen.Invoke(() => string.Concat(Labels(Shell.Current.CurrentPage)
            .Where(l => l.Text is "\uf00c" or "\uf00d").Select(l => l.Text == "\uf00c" ? '+' : '-')));

        /// <summary>
        /// Walks the logical tree depth-first, listing each child before its own descendants and
        /// dropping every element that is not a Label. This gives Rules the rule glyph labels in
        /// page order.
        /// </summary>
        static IEnumerable<Label> Labels(Element e) =>
            ((IElementController)e).LogicalChildren.SelectMany(c => Labels(c).Prepend(c as Label)).Where(l => l != null);

        /// <summary>The user as the server holds it, or null when it does not let the user log in.</summary>
        JsonNode ServerUser(string user, string password)
        {
            using var client = new HttpClient { BaseAddress = new Uri(_app.Url) };
            // A failed log-in, such as for a deactivated account, returns null instead of a user.
            var login = client.PostAsJsonAsync("/api/jwt", new { username = user, password }).Result;
            if (!login.IsSuccessStatusCode)
                return null;
            var token = JsonNode.Parse(login.Content.ReadAsStringAsync().Result);
            // The access token from the log-in response authorizes the fetch of the user by the
            // userId returned with it.
            client.DefaultRequestHeaders.Authorization = new("Bearer", (string)token["accessToken"]);
            return JsonNode.Parse(client.GetStringAsync($"/api/Users/{token["userId"]}").Result);
        }
    }
}
