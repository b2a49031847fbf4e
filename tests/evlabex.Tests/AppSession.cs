using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DroidHost;
using GatewayServer;
using Microsoft.AspNetCore.Builder;

namespace evlabex.Tests
{
    /// <summary>
    /// The gateway replacement started in-process on a loopback port with fresh seed data, and the app started
    /// under the Android host with its own data folder, driven as a user drives it.
    /// </summary>
    public sealed class AppSession : IAsyncDisposable
    {
        public WebApplication Gateway { get; private set; }
        public string GatewayUrl => Gateway.Urls.First();
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "evlabex-test-" + Guid.NewGuid().ToString("N"));
        public Host Host { get; private set; }
        public string Screen { get; private set; }
        readonly StringWriter _output = new StringWriter();

        /// <summary>What the host has written besides the screen: "(the phone opens …)", exceptions on the UI thread.</summary>
        public string Output => _output.ToString();

        /// <summary>Starts the gateway, then the app (from a tapped push message when gcm is given).</summary>
        public static async Task<AppSession> StartAsync(string gcm = null)
        {
            var session = new AppSession();
            session.Gateway = GatewayApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await session.Gateway.StartAsync();
            session.StartApp(gcm);
            return session;
        }

        /// <summary>A started app with a driver logged in (the agreement accepted).</summary>
        public static async Task<AppSession> LoggedInAsync(string driverNumber = "1001", string pin = "1234")
        {
            var session = await StartAsync();
            session.LogIn(driverNumber, pin);
            return session;
        }

        /// <summary>Starts the app (again: a second start keeps the data folder, as the phone keeps preferences).</summary>
        public string StartApp(string gcm = null)
        {
            Host?.Dispose();
            Host = new Host(GatewayUrl, DataFolder, _output) { Gcm = gcm };
            Host.Start();
            return Screen = Host.Screen();
        }

        public string Run(string command) => Screen = Host.Run(command);

        public string Tap(string text) => Run("tap " + Number(text));

        /// <summary>Types into the entry whose line (placeholder or text) holds label.</summary>
        public string Type(string label, string text) => Run("type " + Number(label) + " " + text);

        public string Answer(string button) => Run("answer " + button);

        /// <summary>The staff user's Microsoft account signed in on the phone, then "Not a Driver/Helper?".</summary>
        public string StaffSignIn()
        {
            Run("account dana.reed@example.com Dana Reed");
            return Tap("Not a Driver/Helper?");
        }

        /// <summary>Accepts the agreement on a first start, then logs in with number and PIN.</summary>
        public string LogIn(string driverNumber = "1001", string pin = "1234")
        {
            if (Screen.Contains("User Agreement"))
                Tap("I Accept");
            Type("Driver/Helper Number", driverNumber);
            Type("\"PIN\"", pin);
            return Tap("Login");
        }

        /// <summary>Taps a tab of the bottom bar ("[icon] | name", with its badge if any).</summary>
        public string TapTab(string name)
        {
            var line = Screen.Split('\n').Last(l => Regex.IsMatch(l, @"\[\d+\] \[icon \w+\] \| " + name + @"( \| \d+)?\s*$"));
            return Run("tap " + Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>The line of the first actionable element whose line holds text, below the line that holds label.</summary>
        public string LineAfter(string label, string text) =>
            Screen.Split('\n').SkipWhile(l => !l.Contains(label)).First(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"));

        public int After(string label, string text) =>
            int.Parse(Regex.Match(LineAfter(label, text), @"\[(\d+)\]").Groups[1].Value);

        /// <summary>The number the screen gives the actionable element whose line holds text.</summary>
        public int Number(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"))
                ?? throw new InvalidOperationException("No element \"" + text + "\" on the screen:\n" + Screen + "\nHost output:\n" + Output);
            return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }

        public async ValueTask DisposeAsync()
        {
            Host?.Dispose();
            await Gateway.DisposeAsync();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }
}
