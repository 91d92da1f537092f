/*
 * Checks that starting the app opens the login page, and that logging in leads to a day plan
 * showing one expected job and its address but not another.
 */
using Xunit;

namespace Pelsalio.Logistics.Apps.PickUp.Tests
{
    /// <summary>
    /// xUnit gives every class in the "App" collection the same AppFixture and runs them one at a
    /// time.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app) => _app = app;

        [Fact]
        public void LoggingInThroughTheLoginPageShowsTodaysJobsOnTheDayPlan()
        {
            Assert.StartsWith("== //LoginPage", _app.StartApp());

            var screen = _app.LogIn();

            // The screen text is the failure message, so a failed check prints the whole screen.
            Assert.True(screen.StartsWith("== //DayplanPage"), screen);
            Assert.Contains("Rema 1000 Grünerløkka", screen);
            Assert.Contains("0552 Oslo", screen);
            Assert.DoesNotContain("Coop Extra Moholt", screen);
        }
    }
}
