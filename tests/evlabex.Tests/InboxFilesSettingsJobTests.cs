/*
 * Drives the app's Inbox, Files, Settings, route-subscription and tooltip jobs through AppSession
 * the way a user does, and asserts on the screen text the host returns and on what the host writes
 * to its output. Each test starts its own gateway and app and disposes them through await using,
 * so no state passes between tests. Within a test, StartApp restarts the app on the same data
 * folder, so anything the phone keeps survives the restart. Screens are matched by plain text. The
 * tests treat "**" on a screen as an alert being shown and require that "!!" never appears in the
 * host output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// The Inbox, Files and Settings tabs' jobs as a user does them on the phone (through the Android host stand-in,
    /// against the gateway stand-in's seed: Maria Lopez (1001, center 22 Riverside) has two unread messages of the last
    /// week; James Carter (1002) has one about stop 1 of route 102; Aisha Khan (1003, center 23 Lakeview) drove route
    /// 301 to completion today; the staff user Dana Reed (default center 22) gets alerts for 301 at Lakeview and 101
    /// and 102 at Riverside).
    /// </summary>
    public class InboxFilesSettingsJobTests
    {

        /// <summary>The staff user signed in with the phone's Microsoft account, on the tabs.</summary>
        static async Task<AppSession> StaffSignedInAsync()
        {
            // StartAsync is used instead of LoggedInAsync because this user signs in through the
            // phone's account, not with a number and PIN, so the agreement has to be accepted here
            // by hand.
            var app = await AppSession.StartAsync();
            app.Tap("I Accept");
            Assert.Contains("== SDPTabbedView", app.StaffSignIn());
            return app;
        }

        /// <summary>
        /// The picker's element number is found by its quoted label, so "picker \"Center\"" cannot
        /// match the line of "picker \"Default Center\"". The command then sent is "pick
        /// &lt;number&gt; &lt;item&gt;", for example "pick 7 Lakeview" when the picker shows as
        /// [7], and the method returns the new screen.
        /// </summary>
        static string Pick(AppSession app, string picker, string item) => app.Run("pick " + app.Number("picker \"" + picker + "\"") + " " + item);

        /// <summary>
        /// The search for each text starts where the previous match ended, using ordinal
        /// comparison. A text listed twice, such as "Acknowledge" in J25, therefore needs two
        /// separate occurrences in that order.
        /// </summary>
        static void InOrder(string screen, params string[] texts)
        {
            var at = 0;
            foreach (var text in texts)
            {
                var next = screen.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(next >= 0, "\"" + text + "\" is missing, or out of order, in:\n" + screen);
                at = next + text.Length;
            }
        }

        #region J25-J27 inbox

        [Fact]
        public async Task J25_Inbox_ShowsTheLastWeeksMessagesNewestFirst_WithTheUnreadCountOnTheTab()
        {
            await using var app = await AppSession.LoggedInAsync();
            // The tab line ends with the unread count as its badge, and TapTab's pattern allows
            // for that badge.
            Assert.Contains("| Inbox | 2", app.Screen);

            var screen = app.TapTab("Inbox");
            InOrder(screen, "Route 101 changed", "Acknowledge", "Route 101 dispatched", "Helper assigned", "Acknowledge", "Last refreshed");
            // Only lines of actionable elements carry "] " before their text, so this counts the
            // two Acknowledge buttons and no other mentions of the word.
            Assert.Equal(2, Regex.Matches(screen, @"\] Acknowledge").Count);
            Assert.DoesNotContain("Old notice", screen);
            Assert.DoesNotContain("No Notifications Found", screen);
        }

        [Fact]
        public async Task J26_AcknowledgeAMessage_TheCountDropsAndStaysSoAfterARefresh()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.TapTab("Inbox");

            // Number picks the first matching line, so this acknowledges the newest message, which
            // is listed first.
            var screen = app.Tap("Acknowledge");
            Assert.Contains("| Inbox | 1", screen);

            // The list is reloaded. The count still reading 1 shows that the acknowledgement
            // outlives the reload.
            screen = app.Run("refresh " + app.Number("pull-to-refresh"));
            Assert.Contains("| Inbox | 1", screen);
            Assert.Single(Regex.Matches(screen, @"\] Acknowledge"));
            // The remaining button comes after "Helper assigned", so it is the older message that
            // is still unread.
            InOrder(screen, "Route 101 changed", "Helper assigned", "Acknowledge");
        }

        [Fact]
        public async Task J27_TapAMessage_OpensItsRouteAtItsStop()
        {
            await using var app = await AppSession.LoggedInAsync("1002", "2345");
            app.TapTab("Inbox");

            var screen = app.Tap("Route 102 changed");
            Assert.Contains("== SDPStopDetailsPage", screen);
            InOrder(screen, "Stop 1", "Family Diner #415", "Customer: 4501-002");

            // From the stop, the [icon f060] element leads to the route's detail page, which shows
            // that the message opened the stop within its route.
            screen = app.Tap("[icon f060]");
            Assert.Contains("== SDPRoutesDetailPage", screen);
            Assert.Contains("102 - Riverside South", screen);
        }

        #endregion

        #region J28-J29 files

        [Fact]
        public async Task J28_Files_BrowseTheCentersFilesAndFolders()
        {
            await using var app = await AppSession.LoggedInAsync();

            var screen = app.TapTab("Files");
            // The center's name heads the root listing, and "Last refreshed" follows the entries.
            InOrder(screen, "Riverside", "Dispatch Board", "Forms", "Holiday Schedule", "Yard Map", "Last refreshed");
            Assert.DoesNotContain("No Files Found", screen);

            screen = app.Tap("Forms");
            Assert.Contains("== SDPFolderFileListingPage", screen);
            InOrder(screen, "Forms", "Fuel Log", "Last refreshed");
            Assert.DoesNotContain("No Files Found", screen);

            // Going back from the folder shows the root listing again.
            Assert.Contains("Holiday Schedule", app.Tap("[icon f060]"));
        }

        [Fact]
        public async Task J29_OpenAFile_HandsItToTheViewer_AndALinkToTheBrowser()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.TapTab("Files");

            // Downloaded, permission answered (granted on this device), then written out for the external viewer.
            var screen = app.Tap("Holiday Schedule");
            Assert.DoesNotContain("**", screen);
            // Single fails when the download wrote no file or more than one into the session's
            // downloads folder.
            var saved = Directory.GetFiles(Path.Combine(app.DataFolder, "downloads")).Single();
            Assert.EndsWith(".txt", saved);
            Assert.StartsWith("Riverside center holiday schedule", File.ReadAllText(saved));

            // The .url file's address goes to the phone's browser: no error alert.
            screen = app.Tap("Dispatch Board");
            Assert.DoesNotContain("**", screen);
            Assert.Contains("Yard Map", screen);
            // The host records each address it hands to the phone in its output rather than on the
            // screen.
            Assert.Contains("(the phone opens https://www.carrier.example/dispatch/086)", app.Output);

            // Offline, the download cannot start: its alerts, and the app goes on.
            app.Run("offline");
            // Two alerts come one after the other. Answering the first shows the one titled "Error
            // Loading File", and answering that returns to the file listing.
            Assert.Contains("**", app.Tap("Holiday Schedule"));
            Assert.Contains("Error Loading File", app.Answer("OK"));
            Assert.Contains("Holiday Schedule", app.Answer("OK"));
            // The connection is restored before the check so that the session ends online.
            app.Run("online");
            Assert.DoesNotContain("!!", app.Output);
        }

        #endregion

        #region J30-J32, J36 settings

        [Fact]
        public async Task J30_NonDriver_SeesTheProfile_AndChangesTheDefaultCenter()
        {
            await using var app = await StaffSignedInAsync();

            var screen = app.TapTab("Settings");
            Assert.Contains("Dana Reed", screen);
            Assert.Contains("picker \"Default Center\": Riverside", screen);
            // This switch is only shown to drivers, so it is absent for the staff user.
            Assert.DoesNotContain("Automatically get alerts for routes assigned to me", screen);

            // The roadside picker showing Hillcrest does not make it the default: picking it asks, and Cancel
            // puts back the default.
            Pick(app, "Center", "Hillcrest");
            Assert.Contains("Hillcrest will now be your default Center.", Pick(app, "Default Center", "Hillcrest"));
            Assert.Contains("picker \"Default Center\": Riverside", app.Answer("Cancel"));

            // Confirming moves the roadside picker and its number to the new default too.
            Pick(app, "Default Center", "Lakeview");
            screen = app.Answer("Confirm");
            Assert.Contains("picker \"Center\": Lakeview", screen);
            Assert.Contains("(804) 555-0188", screen);

            // The next start's sign-in shows the chosen center in both pickers, with its number.
            app.StartApp();
            screen = app.TapTab("Settings");
            Assert.Contains("picker \"Default Center\": Lakeview", screen);
            Assert.Contains("picker \"Center\": Lakeview", screen);
            Assert.Contains("(804) 555-0188", screen);
        }

        [Fact]
        public async Task J31_NotificationPreference_SavedAndReadBack_ShowCompletedRoutesShowsThem()
        {
            // This driver's route was completed today, so the completed route is hidden until the
            // setting is switched on.
            await using var app = await AppSession.LoggedInAsync("1003", "3456");
            Assert.DoesNotContain("| Completed", app.Screen);
            app.TapTab("Settings");

            // After finds the first switch line below the label, so this toggles the switch under
            // that heading. It throws if that switch is already on, which fails the test.
            app.Run("toggle " + app.After("personnel change", "switch off"));
            app.Run("toggle " + app.After("Show Completed Routes", "switch off"));
            Assert.DoesNotContain("**", app.Screen);

            app.TapTab("Routes");
            // The refresh is needed for the list to reload with completed routes included.
            var screen = app.Run("refresh " + app.Number("pull-to-refresh"));
            Assert.Contains("301 - Lakeview Shore | Completed", screen);

            // Read back on the next start: the preference from the gateway, the switch from the phone.
            app.StartApp();
            // Unlike the staff restart in J30, a driver has to log in again after the restart.
            app.LogIn("1003", "3456");
            app.TapTab("Settings");
            // LineAfter matches "switch" in either state. Only the toggled switch reads on, while
            // the untouched "stops are added" switch stays off.
            Assert.Contains("switch on", app.LineAfter("personnel change", "switch"));
            Assert.Contains("switch off", app.LineAfter("stops are added", "switch"));
            Assert.Contains("switch on", app.LineAfter("Show Completed Routes", "switch"));
        }

        [Fact]
        public async Task J32_RoadsideNumber_OfEachCenter_OnlyTheRoadsideType()
        {
            await using var app = await AppSession.LoggedInAsync();

            var screen = app.TapTab("Settings");
            Assert.Contains("picker \"Center\": Riverside", screen);
            Assert.Contains("(704) 555-0199", screen);

            Assert.Contains("(804) 555-0188", Pick(app, "Center", "Lakeview"));
            // Hillcrest has three numbers, one of them roadside.
            screen = Pick(app, "Center", "Hillcrest");
            // Of this center's three numbers, only the roadside one is shown on the "Phone:" line.
            Assert.Contains("Phone: | (404) 555-0177", screen);

            // Tapping the number asks for confirmation before anything is dialed.
            Assert.Contains("Call (404) 555-0177?", app.Tap("Phone:"));
            // Yes hands tel:(404) 555-0177 to the phone's dialer.
            screen = app.Answer("Yes");
            Assert.DoesNotContain("**", screen);
            // The output must show the dialer address and no "!!" entry.
            Assert.Contains("(the phone opens tel:(404) 555-0177)", app.Output);
            Assert.DoesNotContain("!!", app.Output);
        }

        [Fact]
        public async Task J36_TermsAndPrivacy_GoToTheBrowser()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.TapTab("Settings");

            // Each page goes to the phone's browser, with no alert.
            Assert.DoesNotContain("**", app.Tap("Terms and Conditions"));
            // Each link tap leaves no alert on screen; only the output records the address that
            // was opened.
            Assert.Contains("(the phone opens https://www.carrier.example/Terms.html)", app.Output);
            Assert.DoesNotContain("**", app.Tap("Privacy Policy"));
            Assert.Contains("(the phone opens https://www.foodservice.example/Privacy-Policy.html)", app.Output);
        }

        #endregion

        #region J34 route subscriptions

        [Fact]
        public async Task J34_RouteSubscriptions_OpenFromRoutesSettings_AddUnderItsCenter_Remove()
        {
            await using var app = await StaffSignedInAsync();
            app.TapTab("Settings");
            // The default center is set first so that the popup's Center picker opens on Lakeview.
            Pick(app, "Default Center", "Lakeview");
            app.Answer("Confirm");

            var screen = app.Tap("Routes Settings");
            Assert.Contains("== SDPSubscriptionsPopUpPage", screen);
            Assert.Contains("picker \"Center\": Lakeview", screen);
            // Each subscribed route is listed under its center's header, and "Done" closes the
            // list.
            InOrder(screen, "Example: 101T", "Lakeview", "301", "Riverside", "101", "102", "Done");

            Pick(app, "Center", "Hillcrest");
            app.Type("Enter Route Number", "401");
            Assert.Contains("Route Subscription Successfully Sent!", app.Tap("Subscribe"));
            screen = app.Answer("OK");
            // The new route appears under its own center's header, placed ahead of Lakeview.
            InOrder(screen, "Example: 101T", "Hillcrest", "401", "Lakeview", "301", "Riverside", "101", "102", "Done");

            // After picks the first X button below the 401 line, which is that route's own remove
            // button.
            app.Run("tap " + app.After("401", "button \"X\""));
            Assert.Contains("Success!", app.Answer("Remove It"));
            screen = app.Answer("OK");
            Assert.DoesNotContain("401", screen);
            // The multiline pattern only rejects a line that holds nothing but "Hillcrest", so the
            // empty header must be gone. The Center picker's line may still name Hillcrest, which
            // rules out a plain DoesNotContain check.
            Assert.DoesNotMatch(@"(?m)^\s*Hillcrest\s*$", screen);

            screen = app.Tap("Done");
            // Done closes the popup, and the Settings page behind it is shown again.
            Assert.DoesNotContain("SDPSubscriptionsPopUpPage", screen);
            Assert.Contains("Routes Settings", screen);
        }

        #endregion

        #region J35 tooltips

        [Fact]
        public async Task J35_Tooltips_InTrainingMode_TheFilesTipAndTheSettingsChainShowOnce()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.TapTab("Settings");
            // Hide Tooltips starts on. Switching it off turns on the training tips checked below.
            app.Run("toggle " + app.After("Hide Tooltips", "switch on"));

            var screen = app.TapTab("Files");
            Assert.Contains("== SDPTrainingPopUpPage", screen);
            Assert.Contains("You can see all the Distribution Center's files here", screen);
            app.Tap("Close");
            // Opening Files a second time must not show its tip again.
            Assert.DoesNotContain("SDPTrainingPopUpPage", app.TapTab("Files"));

            screen = app.TapTab("Settings");
            // The first tip of the Settings chain is on screen with its image. Each Close then
            // shows the next tip, until the third Close leaves none.
            Assert.Contains("image gear60.png", screen);
            Assert.Contains("Manage your preferences for specific notifications", app.Tap("Close"));
            Assert.Contains("Tap here to view roadside assistance number by the center", app.Tap("Close"));
            Assert.DoesNotContain("SDPTrainingPopUpPage", app.Tap("Close"));
            // Opening Settings again must not restart the chain.
            Assert.DoesNotContain("SDPTrainingPopUpPage", app.TapTab("Settings"));
        }

        #endregion
    }
}
