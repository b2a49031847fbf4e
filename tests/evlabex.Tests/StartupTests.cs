using System.Threading.Tasks;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// The app's start as on the phone (through the Android host stand-in, against the gateway stand-in):
    /// splash, user agreement, login, then the driver's routes.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public async Task FirstStart_AcceptAgreementAndLogIn_ShowsTheDriversRoutes()
        {
            await using var app = await AppSession.StartAsync();
            Assert.Contains("User Agreement", app.Screen);

            Assert.Contains("== SDPLoginPage", app.Tap("I Accept"));

            var screen = app.LogIn("1001", "1234");
            Assert.Contains("== SDPTabbedView", screen);
            Assert.Contains("101 - Riverside North", screen);
            Assert.Contains("Assigned Driver: Maria Lopez", screen);
            Assert.DoesNotContain("Riverside South", screen);
        }
    }
}
