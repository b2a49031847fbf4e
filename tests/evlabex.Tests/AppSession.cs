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

        public static async Task<AppSession> StartAsync()
        {
            var session = new AppSession();
            session.Gateway = GatewayApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await session.Gateway.StartAsync();
            session.StartApp();
            return session;
        }

        /// <summary>Starts the app (again: a second start keeps the data folder, as the phone keeps preferences).</summary>
        public string StartApp()
        {
            Host?.Dispose();
            Host = new Host(GatewayUrl, DataFolder, TextWriter.Null);
            Host.Start();
            return Screen = Host.Screen();
        }

        public string Run(string command) => Screen = Host.Run(command);

        public string Tap(string text) => Run("tap " + Number(text));

        /// <summary>Types into the entry whose line (placeholder or text) holds label.</summary>
        public string Type(string label, string text) => Run("type " + Number(label) + " " + text);

        public string Answer(string button) => Run("answer " + button);

        /// <summary>Accepts the agreement on a first start, then logs in with number and PIN.</summary>
        public string LogIn(string driverNumber = "1001", string pin = "1234")
        {
            if (Screen.Contains("User Agreement"))
                Tap("I Accept");
            Type("Driver/Helper Number", driverNumber);
            Type("\"PIN\"", pin);
            return Tap("Login");
        }

        /// <summary>The number the screen gives the actionable element whose line holds text.</summary>
        public int Number(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"))
                ?? throw new InvalidOperationException("No element \"" + text + "\" on the screen:\n" + Screen);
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
