using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DroidHost;
using GatewayServer;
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
            await using var gateway = GatewayApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await gateway.StartAsync();
            var data = Path.Combine(Path.GetTempPath(), "evlabex-startup-" + Guid.NewGuid().ToString("N"));
            try
            {
                using var host = new Host(gateway.Urls.First(), data);
                host.Start();

                var screen = host.Screen();
                Assert.Contains("User Agreement", screen);

                screen = host.Run("tap " + Number(screen, "I Accept"));
                Assert.Contains("== SDPLoginPage", screen);

                screen = host.Run("type " + Number(screen, "Driver/Helper Number") + " 1001");
                screen = host.Run("type " + Number(screen, "\"PIN\"") + " 1234");
                screen = host.Run("tap " + Number(screen, "Login"));

                Assert.Contains("== SDPTabbedView", screen);
                Assert.Contains("101 - Riverside North", screen);
                Assert.Contains("Assigned Driver: Maria Lopez", screen);
                Assert.DoesNotContain("Riverside South", screen);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        /// <summary>The number the screen gives the element whose line holds text.</summary>
        static int Number(string screen, string text)
        {
            var line = screen.Split('\n').First(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"));
            return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }
    }
}
