/*
 * Drives the Routes tab through an app session, from the route search and in-results filter to the
 * notification bell, route and stop details, directions, calling, the stop map, a pending push and
 * the training tooltips. Each test starts its own session, mostly already logged in, and reads the
 * text drawing of the screen. Service state is checked through the app's managers on the host's UI
 * thread. Tests that go offline go online again before their last checks. Links and dial strings
 * handed to the phone are read from the session output.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using evlabex._Logic;
using evlabex._Models;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// The Routes tab's jobs as a driver does them on the phone (through the Android host stand-in, against the
    /// gateway stand-in's seed: Maria Lopez drives 101 Riverside North today and tomorrow and helps on 205T Mill
    /// Creek Loop tomorrow; she gets alerts for today's 101).
    /// </summary>
    public class RouteJobTests
    {

        #region J8 search routes

        [Fact]
        public async Task SearchRoutes_FilterPanel_SearchesByNameBillToAndAlertsInRouteNumberOrder()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("[icon f0b0]");
            app.Tap("My Routes");
            // Sorting by route number is what makes the order check below meaningful.
            app.Run("pick " + app.Number("picker \"Sort By\"") + " Route Number");
            app.Type("Enter Route Name or Number", "Riverside");

            // Riverside's routes in the window, by route number: today's and tomorrow's 101, then today's 102.
            var screen = app.Tap("] Search");
            // The 101 route appears twice because the date window holds both today's run and
            // tomorrow's.
            Assert.Equal(2, Regex.Matches(screen, "101 - Riverside North").Count);
            // Both 101 cards come before 102, so the order follows the route number and not the
            // date.
            Assert.True(screen.LastIndexOf("101 - Riverside North") < screen.IndexOf("102 - Riverside South"));
            Assert.DoesNotContain("Mill Creek", screen);

            // Only routes with a stop for bill-to 6120: tomorrow's 101 has none.
            app.Tap("[icon f0b0]");
            app.Type("Enter Bill To", "6120");
            screen = app.Tap("] Search");
            // Tomorrow's 101 has no stop for bill-to 6120, so only one 101 card is left.
            Assert.Single(Regex.Matches(screen, "101 - Riverside North"));
            Assert.Contains("102 - Riverside South", screen);

            // My Alerts: only today's 101.
            app.Tap("[icon f0b0]");
            app.Tap("My Alerts");
            screen = app.Tap("] Search");
            // The route stage label is drawn on the card after its name.
            Assert.Contains("101 - Riverside North | Delivering", screen);
            Assert.DoesNotContain("Riverside South", screen);
        }

        [Fact]
        public async Task SearchRoutes_NoCenterOrEndBeforeStart_AlertsAndKeepsTheWindow()
        {
            // StartAsync leaves the app at sign-in, so a new driver can be registered before
            // logging in.
            await using var app = await AppSession.StartAsync();
            // A newly registered driver has no default center, so no center is preselected.
            Assert.True(app.Host.Invoke(() => App.CredentialManager.RegisterUser("1099", "Reyes", "ana.reyes@example.com", "4321")).Successful);

            var screen = app.LogIn("1099", "4321");
            Assert.Contains("Center Selection Required", screen);
            app.Answer("OK");

            app.Tap("[icon f0b0]");
            app.Run("pick " + app.Number("picker \"Center\"") + " Riverside");
            // The start date's line is kept so it can be compared once the bad end date has been
            // rejected.
            var start = app.Screen.Split('\n').First(l => l.Contains("] date "));
            // app.After finds the date element that follows the "And:" label, which is the
            // window's end. Setting it 3 days before today puts it before the start.
            screen = app.Run("date " + app.After("And:", "] date ") + " " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"));
            Assert.Contains("Incompatible Date Entered", screen);
            screen = app.Answer("OK");
            // The rejected end date is replaced by the default end, today plus 2 days, and the
            // start date line is unchanged.
            Assert.Contains("] date " + DateTime.Today.AddDays(2).ToString("yyyy-MM-dd"), screen);
            Assert.Contains(start, screen);

            Assert.Contains("No Routes Found", app.Tap("] Search"));
        }

        #endregion

        #region J9 filter the shown routes

        [Fact]
        public async Task FilterShownRoutes_ByText_ShowsMatchingCardsUntilCleared()
        {
            await using var app = await AppSession.LoggedInAsync();

            app.Type("Search within results", "carter");
            // The filter text matches only the 205T card, so the 101 cards are hidden.
            var screen = app.Tap("[icon f002]");
            Assert.Contains("205T - Mill Creek Loop", screen);
            Assert.DoesNotContain("Riverside North", screen);

            // The X clears the text.
            screen = app.Tap("[icon f410]");
            Assert.Contains("205T - Mill Creek Loop", screen);
            // Both 101 cards return once the filter is cleared.
            Assert.Equal(2, Regex.Matches(screen, "101 - Riverside North").Count);
        }

        #endregion

        #region J10 the bell

        [Fact]
        public async Task Bell_OnAFilteredCard_SubscribesThatRouteAndExplainsOnce()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Type("Search within results", "Mill");
            app.Tap("[icon f002]");

            // The only card shown is 205T, first in the shown list but third in the search result.
            var screen = app.Tap("[icon f1f6]");
            Assert.Contains("Route Notification Turned On", screen);
            app.Answer("OK");
            // The subscriptions are read back from the route manager, not from the screen.
            var subscribed = app.Host.Invoke(() => App.RouteManager.GetRoutesSubscriberByUserId()).Model.Select(r => r.RouteId).ToList();
            Assert.Contains(5104, subscribed);
            // The 101 subscription from the seed is kept alongside the new one.
            Assert.Contains(5101, subscribed);
            // Drawn again from the routes' own state, the bell stays on.
            Assert.Contains("[icon f0f3]", app.Tap("[icon f002]"));
            // A new search gets the subscriptions again: the bell stays on.
            screen = app.Run("refresh " + app.Number("pull-to-refresh"));
            // Subscriptions are fetched again after the refresh, so the 205T card still shows its
            // bell on.
            Assert.Contains("[icon f0f3]", screen);
            Assert.DoesNotContain("[icon f1f6]", screen);

            Assert.Contains("Route Notification Turned Off", app.Tap("[icon f0f3]"));
            Assert.Contains("[icon f1f6]", app.Answer("OK"));
            screen = app.Tap("[icon f1f6]");
            // Turning the bell on again after turning it off raises no alert.
            Assert.DoesNotContain("**", screen);
            Assert.Contains("[icon f0f3]", screen);
        }

        #endregion

        #region J11/J12 route details

        [Fact]
        public async Task RouteDetails_OpenAndRefresh_ShowsTheStopsAndRetriesAFailedRefresh()
        {
            await using var app = await AppSession.LoggedInAsync();

            var screen = app.Tap("Details");
            Assert.Contains("== SDPRoutesDetailPage", screen);
            // The stage label is "Delivering - " followed by the route's status, as in the model
            // rule.
            Assert.Contains("Delivering - 2 of 3", screen);
            Assert.Contains("Family Diner #412", screen);
            Assert.Contains("MOVED OUT | Family Diner #415", screen);
            Assert.Contains("Return to Center", screen);

            // The modified icon opens the route at its first modified stop.
            app.Run("back");
            // The f06a modified icon opens the stop page at the route's first modified stop, the
            // one that was moved out.
            screen = app.Tap("[icon f06a]");
            Assert.Contains("== SDPStopDetailsPage", screen);
            Assert.Contains("Family Diner #415", screen);
            app.Run("back");

            // The finally block brings the session back online even if an assertion inside fails.
            try
            {
                app.Run("offline");
                screen = app.Run("refresh " + app.Number("pull-to-refresh"));
                Assert.Contains("Not Connected", screen);
                // Alerts are dismissed while any OK button is still on screen.
                while (app.Screen.Contains("<OK>"))
                    app.Answer("OK");
                // The spinner stopped, so the driver can pull again.
                Assert.Contains("Not Connected", app.Run("refresh " + app.Number("pull-to-refresh")));
                while (app.Screen.Contains("<OK>"))
                    app.Answer("OK");
            }
            finally
            {
                app.Run("online");
            }
            screen = app.Run("refresh " + app.Number("pull-to-refresh"));
            Assert.DoesNotContain("**", screen);
            // This stop appears only once a refresh has succeeded.
            Assert.Contains("Rosa's Kitchen", screen);
        }

        #endregion

        #region J13 directions to the next stops

        [Fact]
        public async Task Directions_AfterRefresh_OffersEachBlockOnceAndAsksTwice()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("Details");
            // The directions are tested after a refresh, which the test name calls for.
            app.Run("refresh " + app.Number("pull-to-refresh"));

            // Stop 3 moved out, so the block is stops 1, 2 and 4.
            var screen = app.Tap("[icon f5a0]");
            Assert.Contains("** Directions To...", screen);
            // The three stops form one block, offered once.
            Assert.Single(Regex.Matches(screen, "<Stops 1, 2 and 4>"));

            Assert.Contains("Open Directions to Stops 1, 2 and 4?", app.Answer("Stops 1, 2 and 4"));
            Assert.Contains("Directions Disclaimer", app.Answer("Yes"));
            // Accepting hands the maps link to the phone's maps app: to stop 4 by way of stops 1 and 2, with the
            // points written as the link needs them on a phone set to German (decimal comma) too.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // Only the default culture of threads started from here on changes, and the finally
            // block restores the saved one.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Accept is the step that builds the link, so only it runs under the German
                // culture.
                screen = app.Answer("Accept");
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
            Assert.Contains("== SDPRoutesDetailPage", screen);
            Assert.DoesNotContain("**", screen);
            // The destination is stop 4 and the waypoints are stops 1 and 2 in order. Every number
            // uses a decimal point even under a decimal-comma culture.
            Assert.Contains("(the phone opens https://www.google.com/maps/dir/?api=1&destination=35.2205,-80.8431&travelmode=driving"
                + "&waypoints=35.2112,-80.885|35.163,-80.851)", app.Output);
            // No "!!" failure line was written while the link was built and handed off.
            Assert.DoesNotContain("!!", app.Output);
        }

        #endregion

        #region J14 stop details, J16 call the customer

        [Fact]
        public async Task StopDetails_OpenAndRefresh_ShowsTheStopAndTheSavedNotes()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("Details");

            var screen = app.Tap("Family Diner #412");
            Assert.Contains("== SDPStopDetailsPage", screen);
            // These include the stop's totals, its note sections and the manifest note.
            foreach (var text in new[] { "Stop 1", "Customer: 4501-001", "Status: Delivered", "(704) 555-0142", "Weight (LBs)", "Total: 910",
                         "Cases", "Lot Entry/Parking", "Driver Delivery Suggestions", "Safety", "Other", "Low awning at the dock.",
                         "Manifest Notes", "Back door code is 4412." })
                Assert.Contains(text, screen);

            // Another device saves the Safety note; a pull shows it.
            var safety = app.Host.Invoke(() => App.CustomerManager.GetCustomerDriverArtifactsByBillToShipTo(22, 4501, 1)).Model
                .First(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety);
            Assert.True(app.Host.Invoke(() => App.CustomerManager.UpdateCustomerArtifact(safety.DriverArtifactId.ToString(),
                new SDPPutArtifact { DriverArtifactId = safety.DriverArtifactId, Note = "Mind the low awning at dock 2.", UserName = "20002", CreatedBy = "Carter, James" })).Successful);
            screen = app.Run("refresh " + app.Number("pull-to-refresh"));
            // The rebuilt page is drawn over the old one, so it is the last on the screen.
            Assert.Contains("Mind the low awning at dock 2.", screen.Substring(screen.LastIndexOf("Stop Details")));
        }

        [Fact]
        public async Task CallCustomer_FromStopDetails_AsksBeforeDialling()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("Details");
            app.Tap("Family Diner #412");

            var screen = app.Tap("(704) 555-0142");
            Assert.Contains("Call (704) 555-0142?", screen);
            // Yes hands tel:7045550142 to the phone's dialer.
            screen = app.Answer("Yes");
            Assert.Contains("== SDPStopDetailsPage", screen);
            Assert.DoesNotContain("**", screen);
            // The dialer gets only the digits of the displayed number, so "(704) 555-0142" becomes
            // tel:7045550142.
            Assert.Contains("(the phone opens tel:7045550142)", app.Output);
            Assert.DoesNotContain("!!", app.Output);
        }

        #endregion

        #region J17 the stop map

        [Fact]
        public async Task StopMap_LocationAllowedOnRequest_ShowsThePinInfoFixAndDirections()
        {
            await using var app = await AppSession.LoggedInAsync();
            // The cast reaches SetStatus, so the test can set the permission answer the map will
            // see.
            var permissions = (PermissionsImplementation)CrossPermissions.Current;
            app.Run("gps 35.20 -80.90");
            app.Tap("Details");
            app.Tap("Family Diner #412");

            // Location not allowed yet: the map asks, and the driver allows it.
            permissions.SetStatus(Permission.Location, PermissionStatus.Denied);
            var screen = app.Tap("12 Mill St");
            Assert.Contains("== SDPStopMapPage", screen);
            Assert.DoesNotContain("Location Permission Needed", screen);
            Assert.Contains("pin \"Family Diner #412\" 12 Mill St", screen);

            screen = app.Run("pin " + app.Number("pin \"Family Diner #412\""));
            Assert.Contains("Route: 101 - Riverside North", screen);
            Assert.Contains("Customer: 4501-001", screen);
            Assert.Contains("Scheduled for:", screen);

            // Location is denied again before Fix, and the fix popup still opens.
            permissions.SetStatus(Permission.Location, PermissionStatus.Denied);
            Assert.Contains("== SDPFixLocationPopUpPage", app.Tap("Fix"));
            app.Run("back");

            screen = app.Tap("Directions");
            // Three options are offered, one per leg around stop 1 plus the leg from the current
            // location.
            Assert.Contains("<Stop 0 to Stop 1>  <Current Location to Stop 1>  <Stop 1 to Stop 2>", screen);
            Assert.Contains("Open Directions from Current Location to Stop 1?", app.Answer("Current Location to Stop 1"));
            Assert.Contains("Directions Disclaimer", app.Answer("Yes"));
            Assert.Contains("== SDPStopMapPage", app.Answer("Accept"));
            // From wherever the phone is (no origin) to stop 1.
            Assert.Contains("(the phone opens https://www.google.com/maps/dir/?api=1&destination=35.2112,-80.885&travelmode=driving)", app.Output);
        }

        #endregion

        #region J33 a pending push

        [Fact]
        public async Task TappedPush_StartsTheApp_AndAfterSignInOpensTheRouteAtTheStopOnce()
        {
            // The app starts with a tapped push payload for route 5101, stop 2, which is held
            // until a driver signs in.
            await using var app = await AppSession.StartAsync("{\"tag\":{\"RouteId\":\"5101\",\"StopNumber\":\"2\"}}");

            // LogIn with no arguments signs in as the default driver, and the held push then opens
            // the stop.
            var screen = app.LogIn();
            Assert.Contains("== SDPStopDetailsPage", screen);
            Assert.Contains("Burger Barn #88", screen);

            // Going back passes through the route details and then the tab view, so the pages were
            // pushed once each in that order.
            Assert.Contains("== SDPRoutesDetailPage", app.Run("back"));
            Assert.Contains("== SDPTabbedView", app.Run("back"));
        }

        #endregion

        #region J35 guided tooltips

        [Fact]
        public async Task Tooltips_InTrainingMode_RunTheRoutesChainOnce()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.TapTab("Settings");
            // app.After finds the switch that follows the "Hide Tooltips" label.
            app.Run("toggle " + app.After("Hide Tooltips", "] switch on"));

            var screen = app.TapTab("Routes");
            Assert.Contains("Welcome to TALMEMEX Driver!", screen);
            // Five more Routes tips follow the welcome tip, and each Close shows the next one.
            for (int tip = 1; tip <= 5; tip++)
            {
                screen = app.Tap("Close");
                Assert.Contains("== SDPTrainingPopUpPage", screen);
                Assert.Contains("ROUTES", screen);
            }
            // The last tip of the chain points at the logo.
            Assert.Contains("Click on the TALMEMEX Logo", screen);

            Assert.Contains("== SDPTabbedView", app.Tap("Close"));
            // Once the chain has finished, going back to the Routes tab shows no tooltip.
            Assert.DoesNotContain("SDPTrainingPopUpPage", app.TapTab("Routes"));
        }

        #endregion
    }
}
