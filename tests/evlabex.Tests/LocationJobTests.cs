/*
 * Drives the Locations tab and the details pages through an app session the way a driver would, by
 * tapping, typing and reading back the text drawing of the screen, with the gateway's seed data
 * behind it. Each test logs in with its own session and disposes of it at the end. OpenLocation,
 * Nth and Offline turn common screen actions into one call. Find and OnTopPage read the live
 * Xamarin.Forms page tree on the host's UI thread for things the text drawing does not show, such
 * as colours, picker indexes and map regions. Several tests edit a note or photo and then reopen
 * the page to check that the saved value came back from the gateway.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Locations;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// The Locations tab's jobs and the note sections of the details pages, as a driver does them on the phone
    /// (through the Android host stand-in, against the gateway stand-in's seed: Maria Lopez, center 22 Riverside;
    /// Family Diner #412 (4501-001) is stop 1 of today's 101 and has three notes and a Lot Entry photo).
    /// </summary>
    public class LocationJobTests
    {

        /// <summary>Locations tab, a search by customer name, then the location's details.</summary>
        static string OpenLocation(AppSession app, string name)
        {
            // The search panel may already be open from an earlier visit, so the filter icon is
            // tapped only when the customer name entry is not on screen.
            app.Tap("| Locations");
            if (!app.Screen.Contains("Enter Customer Name"))
                app.Tap("[icon f0b0]");
            app.Type("Enter Customer Name", name);
            app.Tap("] Search");
            // The first Details button on the results is opened, so the name must be narrow enough
            // that the wanted location's card comes first.
            return app.Tap("] Details");
        }

        /// <summary>The number of the nth (0-based) numbered element whose line holds text.</summary>
        static int Nth(AppSession app, string text, int n)
        {
            // Only lines that carry a bracketed element number are counted, so labels that contain
            // the text but cannot be tapped are skipped. ElementAt throws when fewer than n+1 such
            // lines exist. For example, with four section pencils, n = 3 picks the fourth one, the
            // Other section.
            var line = app.Screen.Split('\n').Where(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]")).ElementAt(n);
            // Reads the first bracketed number on the chosen line, which is the number that
            // commands such as "tap N" and "type N" take.
            return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>The first element of type T under root (the page tree as the app built it) that matches.</summary>
        static T Find<T>(Element root, Func<T, bool> match) where T : Element
        {
            // The tree is searched depth-first and the node itself is tested before its children,
            // so the first match in document order wins.
            if (root is T found && match(found))
                return found;
            // Returns null when no node in the subtree matches, because FirstOrDefault gets only
            // nulls back from every child.
            return ((IElementController)root).LogicalChildren.Select(child => Find(child, match)).FirstOrDefault(e => e != null);
        }

        /// <summary>Runs command offline, answers its alerts (there is one at least), then goes online again.</summary>
        static string Offline(AppSession app, string command)
        {
            app.Run("offline");
            var screen = app.Run(command);
            // Alerts are drawn as lines that begin with "**", so this requires the offline command
            // to have raised at least one.
            Assert.Contains("**", screen);
            // One failure can stack several alerts, such as a failed save followed by a failed
            // reload, so each is dismissed until the screen no longer starts with an alert.
            while (screen.StartsWith("**"))
                screen = app.Answer("OK");
            // Online is restored only after every alert is answered, so the screen returned is the
            // page as it stands after the failure.
            app.Run("online");
            return screen;
        }

        /// <summary>
        /// Searches the page on top of the navigation stack on the UI thread, with the result
        /// wrapped in a completed task for Invoke. It returns null when nothing matches.
        /// </summary>
        static T OnTopPage<T>(AppSession app, Func<T, bool> match) where T : Element =>
            app.Host.Invoke(() => Task.FromResult(Find(Application.Current.MainPage.Navigation.NavigationStack.Last(), match)));

        #region J21 search locations, J22 filter them

        [Fact]
        public async Task SearchLocations_ByCenterConceptAndFields_ChecksTheFiltersAndCachesConcepts()
        {
            await using var app = await AppSession.LoggedInAsync();
            var screen = app.Tap("| Locations");
            // The center picker starts on the logged-in driver's default center.
            Assert.Contains("picker \"Center\": Riverside", screen);

            // With every filter empty, the search is refused before any request is made.
            Assert.Contains("Search Filter Required", app.Tap("] Search"));
            app.Answer("OK");
            // A zip not of 5 digits turns red on leaving the field, without blocking the search.
            app.Type("Enter Zip", "282");
            // The predicate accepts anything, so this is simply the search page on top of the
            // stack.
            var search = OnTopPage<SDPLocationSearchPage>(app, _ => true);
            Assert.Equal(SDPColorMaker.GetRedColor(), Find<Entry>(search, e => e.Placeholder == "Enter Zip").TextColor);
            // Clears the center on the UI thread with index -1, which the screen commands cannot
            // do, so the next search fails the center-required check rather than the filter check.
            app.Host.Invoke(() => Task.FromResult(Find<Picker>(search, p => p.Title == "Center").SelectedIndex = -1));
            Assert.Contains("Center Selection Required", app.Tap("] Search"));
            app.Answer("OK");

            // The name is searched as a name only, in the chosen center (Riverside, not Lakeview's #501).
            app.Tap("[icon f0b0]");
            // app.Number gives the element number of the picker line, and "pick N value" chooses
            // that entry.
            app.Run("pick " + app.Number("picker \"Center\"") + " Riverside");
            // The zip is emptied so that the earlier 3-digit value does not narrow this name
            // search.
            app.Type("Enter Zip", "");
            app.Type("Enter Customer Name", "diner");
            screen = app.Tap("] Search");
            Assert.Contains("Family Diner #412 | Customer: 4501-001", screen);
            Assert.Contains("Family Diner #415 | Customer: 4501-002", screen);
            // The #501 location matches the name but belongs to the other center, so it must be
            // filtered out by the chosen center.
            Assert.DoesNotContain("#501", screen);

            app.Tap("[icon f0b0]");
            app.Type("Enter Customer Name", "");
            app.Run("pick " + app.Number("picker \"Concept\"") + " Burger Barn");
            app.Type("Enter State Abbreviation", "NC");
            screen = app.Tap("] Search");
            Assert.Contains("Burger Barn #88", screen);
            Assert.DoesNotContain("Family Diner", screen);

            // Each center's concepts are fetched once: offline, the ones already fetched still fill the picker.
            app.Tap("[icon f0b0]");
            app.Run("pick " + app.Number("picker \"Center\"") + " Lakeview");
            // Going offline after Lakeview's concepts were fetched once makes any new fetch fail,
            // so the picker can only be filled from what was cached.
            app.Run("offline");
            app.Run("pick " + app.Number("picker \"Center\"") + " Riverside");
            screen = app.Run("pick " + app.Number("picker \"Center\"") + " Lakeview");
            app.Run("online");
            // An alert would mean the concepts were requested again and failed.
            Assert.DoesNotContain("**", screen);
            // The concept list of the center that was fetched earlier is still offered in full
            // while offline.
            Assert.Contains("{None | Burger Barn | Family Diner | Independent | Pizza Place}", screen);

            // The address is searched as the address line (Lakeview's 55 Canal St), not as the whole center.
            app.Type("Enter State Abbreviation", "");
            // The concept set to Burger Barn above is reset to None so the address alone decides
            // the result.
            app.Run("pick " + app.Number("picker \"Concept\"") + " None");
            app.Type("Enter Address", "Canal St");
            screen = app.Tap("] Search");
            Assert.Contains("Pizza Place #12", screen);
            Assert.DoesNotContain("#501", screen);
        }

        [Fact]
        public async Task FilterFoundLocations_ByText_ShowsMatchingCardsUntilCleared()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("| Locations");
            app.Type("Enter Customer Name", "diner");
            app.Tap("] Search");

            app.Type("Search within results", "oak grove");
            // The magnifier icon applies the in-results filter to the cards already found, without
            // a new search.
            var screen = app.Tap("[icon f002]");
            Assert.Contains("Family Diner #415", screen);
            Assert.DoesNotContain("Family Diner #412", screen);

            // The X icon clears the filter text, and both cards found by the search come back.
            screen = app.Tap("[icon f410]");
            Assert.Contains("Family Diner #412", screen);
            Assert.Contains("Family Diner #415", screen);
        }

        #endregion

        #region J23 location details

        [Fact]
        public async Task LocationDetails_ShowNextDeliveryAddressNotesAndPhotos_AndRefresh()
        {
            await using var app = await AppSession.LoggedInAsync();
            var screen = OpenLocation(app, "#412");
            // The details page is identified by its type name in the screen header.
            Assert.Contains("== SDPLocationDetailsPage", screen);
            foreach (var text in new[] { "Family Diner #412", "Customer Number: 4501-001", "Next Delivery Planned for:", "Assigned Driver: Maria Lopez",
                         "12 Mill St", "Riverside, NC", "(704) 555-0142", "Lot Entry/Parking", "Park in the rear lot, entrance on Mill St.",
                         "Driver Delivery Suggestions", "Deliver through the kitchen door.", "Safety", "Low awning at the dock.", "Other",
                         "image (StreamImageSource)" })
                Assert.Contains(text, screen);

            // Another device saves the Other note; a pull shows it.
            var other = app.Host.Invoke(() => App.CustomerManager.GetCustomerDriverArtifactsByBillToShipTo(22, 4501, 1)).Model
                .First(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other);
            // The note is changed straight through the customer manager, the way another device
            // would, so the open page still shows the old text until it reloads.
            Assert.True(app.Host.Invoke(() => App.CustomerManager.UpdateCustomerArtifact(other.DriverArtifactId.ToString(),
                new SDPPutArtifact { DriverArtifactId = other.DriverArtifactId, Note = "Closed on Sundays.", UserName = "20002", CreatedBy = "Carter, James" })).Successful);
            screen = app.Run("refresh " + app.Number("pull-to-refresh"));
            // A refresh draws the rebuilt page after the old one, so only the text after the last
            // "Customer Details" heading is checked.
            Assert.Contains("Closed on Sundays.", screen.Substring(screen.LastIndexOf("Customer Details")));
        }

        #endregion

        #region J15 driver notes

        [Fact]
        public async Task DriverNote_OnStopAndLocation_SavedAndReadBack_CancelKeepsTheSavedNote()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("Details");
            app.Tap("Family Diner #412");

            // Stop details, Lot Entry/Parking: edit and save, then cancel an edit.
            app.Tap("[icon f303]");
            app.Type("editor", "Gate code 55, park behind the dumpsters.");
            app.Tap("Save");
            app.Tap("[icon f060]");
            var screen = app.Tap("Family Diner #412");
            // The editor line reads "No Notes Found" as its placeholder, followed by its current
            // text. The saved note is read back after leaving and reopening the stop.
            Assert.Contains("editor \"No Notes Found\": Gate code 55, park behind the dumpsters.", screen);
            app.Tap("[icon f303]");
            app.Type("editor", "not to be kept");
            screen = app.Tap("Cancel");
            // Cancel drops the typed text and brings back the last saved note.
            Assert.Contains("editor \"No Notes Found\": Gate code 55, park behind the dumpsters.", screen);

            // The same customer's location: its note is that one; edit, save, cancel.
            app.Tap("[icon f060]");
            app.Tap("[icon f060]");
            screen = OpenLocation(app, "#412");
            // The location's Lot Entry/Parking section shows the note saved on the stop, so both
            // pages share the same customer note.
            Assert.Contains("editor \"No Notes Found\": Gate code 55, park behind the dumpsters.", screen);
            // Index 3 is the fourth section's pencil. The sections run Lot Entry/Parking, Driver
            // Delivery Suggestions, Safety and Other, so this edits Other.
            app.Run("tap " + Nth(app, "[icon f303]", 3));
            app.Run("type " + Nth(app, "editor", 3) + " Ring the bell twice.");
            app.Tap("Save");
            app.Tap("[icon f060]");
            // The details page is reopened from the search results so that the note is read back
            // from the gateway.
            screen = app.Tap("] Details");
            Assert.Contains("editor \"No Notes Found\": Ring the bell twice.", screen);
            app.Run("tap " + Nth(app, "[icon f303]", 3));
            app.Run("type " + Nth(app, "editor", 3) + " not to be kept");
            screen = app.Tap("Cancel");
            Assert.Contains("editor \"No Notes Found\": Ring the bell twice.", screen);
        }

        [Fact]
        public async Task DriverNote_CancelOnStopWhileOffline_AlertsAndGivesTheSectionsBack()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("Details");
            app.Tap("Family Diner #412");
            app.Tap("[icon f303]");
            app.Run("offline");

            // Cancel reloads the notes and photos, and offline that reload fails with a "Not
            // Connected" alert.
            var screen = app.Tap("Cancel");
            Assert.Contains("Not Connected", screen);
            while (screen.StartsWith("**"))
                screen = app.Answer("OK");
            app.Run("online");
            // The notes and photos could not be reloaded; the sections' camera and pencil are back all the same.
            Assert.Equal(4, Regex.Matches(screen, @"\[icon f303\]").Count);
            // The first section still shows its seeded note, which was drawn before the failed
            // reload.
            Assert.Contains("editor \"No Notes Found\": Park in the rear lot, entrance on Mill St.", screen);
        }

        [Fact]
        public async Task DriverNote_SaveWhileOffline_Alerts_AndTheNextSaveOnlineIsKept()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("Details");
            app.Tap("Family Diner #412");

            // Offline, the save and the notes' reload fail with alerts; online again, the next save goes through.
            string SaveOfflineThenOnline(int section, string note)
            {
                // The first pencil opens the editor and the Save then runs offline. Offline
                // answers every alert and then goes back online.
                app.Run("tap " + Nth(app, "[icon f303]", section));
                Offline(app, "tap " + app.Number("Save"));
                // After the failed save the editor has closed, so the pencil is tapped again to
                // make the online attempt.
                app.Run("tap " + Nth(app, "[icon f303]", section));
                app.Run("type " + Nth(app, "editor", section) + " " + note);
                return app.Tap("Save");
            }

            // Section 0 is Lot Entry/Parking on the stop page.
            SaveOfflineThenOnline(0, "Gate code 77.");
            app.Tap("[icon f060]");
            // After leaving and reopening the stop, the page shows the note typed during the
            // online attempt.
            Assert.Contains("editor \"No Notes Found\": Gate code 77.", app.Tap("Family Diner #412"));

            app.Tap("[icon f060]");
            app.Tap("[icon f060]");
            OpenLocation(app, "#412");
            // Section 3 is Other on the location page.
            SaveOfflineThenOnline(3, "Ring twice.");
            app.Tap("[icon f060]");
            Assert.Contains("editor \"No Notes Found\": Ring twice.", app.Tap("] Details"));
            // A "!!" line in the output marks a failure outside the expected alerts, and none must
            // have been written during either attempt.
            Assert.DoesNotContain("!!", app.Output);
        }

        #endregion

        #region J20 add photos (SDPAddImagesModalPage), J19 view and delete them

        [Fact]
        public async Task AddPhoto_OnStopAndLocationSections_ShowsItAndOpensFullSize_BrowseAndDelete()
        {
            await using var app = await AppSession.LoggedInAsync();
            // The bytes written here go to the file named by the photo command, and that file is
            // what Choose Photo then picks.
            var png = Path.Combine(app.DataFolder, "photo.png");
            Directory.CreateDirectory(app.DataFolder);
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            app.Run("photo " + png);
            app.Tap("Details");
            app.Tap("Family Diner #412");

            // Stop, Lot Entry/Parking (one photo already): the added one follows it.
            Assert.Contains("== SDPAddImagesModalPage", app.Tap("[icon f030]"));
            app.Tap("Choose Photo");
            var screen = app.Tap("Save");
            Assert.Contains("== SDPStopDetailsPage", screen);
            // Only images before the Driver Delivery Suggestions heading belong to Lot
            // Entry/Parking. They are the seeded photo plus the one just added, so 2.
            Assert.Equal(2, Regex.Matches(screen.Substring(0, screen.IndexOf("Driver Delivery Suggestions")), "image \\(StreamImageSource\\)").Count);
            // Index 1 is the second image, the one just added, so the viewer opens at 2 of 2.
            screen = app.Run("tap " + Nth(app, "image (StreamImageSource)", 1));
            Assert.Contains("Viewing 2 of 2 Photos", screen);
            Assert.Contains("Viewing 1 of 2 Photos", app.Tap("Previous"));
            Assert.Contains("Viewing 2 of 2 Photos", app.Tap("Next"));
            // The trash icon deletes the photo on view. After the Delete confirmation and the OK
            // on success, the stop page is shown again.
            app.Tap("[icon f2ed]");
            app.Answer("Delete");
            screen = app.Answer("OK");
            Assert.Contains("== SDPStopDetailsPage", screen);
            // Only the seeded photo remains on the stop page after the delete.
            Assert.Single(Regex.Matches(screen, "image \\(StreamImageSource\\)"));

            // Location, Other (no photo yet).
            app.Tap("[icon f060]");
            app.Tap("[icon f060]");
            OpenLocation(app, "#412");
            // The fourth camera icon belongs to the Other section, which the add-images page
            // names.
            Assert.Contains("Other", app.Run("tap " + Nth(app, "[icon f030]", 3)));
            app.Tap("Choose Photo");
            screen = app.Tap("Save");
            Assert.Contains("image (StreamImageSource)", screen.Substring(screen.IndexOf("Other")));
            // Image 0 is Lot Entry's seeded photo, so image 1 is the photo just added to Other.
            screen = app.Run("tap " + Nth(app, "image (StreamImageSource)", 1));
            Assert.Contains("== SDPBigImageModalPage", screen);
            Assert.Contains("Viewing 1 of 1 Photos", screen);

            // Offline, the photo cannot load: its alerts, and the page is not left busy.
            app.Tap("[icon f060]");
            // Loading the full-size photo fails offline. The viewer stays open with its alerts
            // answered and must not be left marked busy.
            screen = Offline(app, "tap " + Nth(app, "image (StreamImageSource)", 1));
            Assert.Contains("== SDPBigImageModalPage", screen);
            Assert.DoesNotContain("(busy)", screen);
        }

        #endregion

        #region J24 location map, J18 fix a geofence

        [Fact]
        public async Task LocationMap_AllowedOnRequest_CentresBetweenGpsAndPin_ShowsInfo()
        {
            await using var app = await AppSession.LoggedInAsync();
            ((PermissionsImplementation)CrossPermissions.Current).SetStatus(Permission.Location, PermissionStatus.Denied);
            // This GPS fix is 0.1 degrees north and west of the location's pin.
            app.Run("gps 35.3112 -80.985");
            OpenLocation(app, "#412");

            var screen = app.Tap("12 Mill St");
            Assert.Contains("== SDPLocationMapPage", screen);
            Assert.DoesNotContain("Location Permission Needed", screen);
            Assert.Equal(PermissionStatus.Granted, app.Host.Invoke(() => CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>()));
            // A map still centred on the pin's latitude alone is rejected, so only one that has
            // already been re-centred is taken.
            var map = OnTopPage<Map>(app, m => m.Pins.Count > 0 && m.VisibleRegion.Center.Latitude != 35.2112);
            // The centre is the midpoint between GPS and pin: latitude (35.3112 + 35.2112) / 2 =
            // 35.2612, and longitude (-80.985 + -80.885) / 2 = -80.935, both compared to 4 places.
            Assert.Equal(35.2612, map.VisibleRegion.Center.Latitude, 4);
            Assert.Equal(-80.935, map.VisibleRegion.Center.Longitude, 4);

            // Index 1 is the second line that shows the pin, and tapping it brings up the pin's
            // info with the next delivery.
            screen = app.Run("pin " + Nth(app, "pin \"Family Diner #412\" 12 Mill St", 1));
            Assert.Contains("Next Delivery Planned for:", screen);
        }

        [Fact]
        public async Task FixGeofence_FromStopMapAndLocationMap_UsesCurrentPositionAndSubmitsOnce()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Run("gps 35.3 -80.7");
            app.Tap("Details");
            app.Tap("Family Diner #412");
            app.Tap("12 Mill St");
            // Fix is opened from the stop's map, the first of the two routes to it.
            var screen = app.Tap("Fix");
            Assert.Contains("== SDPFixLocationPopUpPage", screen);
            // The popup starts from the pin's stored latitude, 35.2112, not from the GPS fix.
            Assert.Contains("entry \"Enter Latitude\": 35.2112", screen);
            screen = app.Tap("Submit");
            Assert.Contains("Success!", screen);
            // After a successful submit the Submit button is disabled, so the same fix cannot be
            // sent twice.
            Assert.Contains("button \"Submit\"  (disabled)", screen);
            Assert.Contains("== SDPStopMapPage", app.Answer("OK"));

            // The three backs leave the popup's map, the stop and the route details for the tabs.
            app.Tap("[icon f060]");
            app.Tap("[icon f060]");
            app.Tap("[icon f060]");
            OpenLocation(app, "#412");
            app.Tap("12 Mill St");
            app.Tap("Fix");
            // This fills in the GPS fix set at the start, 35.3 and -80.7, in place of the pin's
            // position.
            screen = app.Tap("Use My Current Position");
            Assert.Contains("entry \"Enter Latitude\": 35.3", screen);
            Assert.Contains("entry \"Enter Longitude\": -80.7", screen);
            Assert.Contains("Success!", app.Tap("Submit"));
            Assert.Contains("== SDPLocationMapPage", app.Answer("OK"));
        }

        #endregion

        #region J35 tooltips

        [Fact]
        public async Task Tooltips_InTrainingMode_RunTheLocationsAndDetailsChainsOnce()
        {
            await using var app = await AppSession.LoggedInAsync();
            app.Tap("| Settings");
            // Turning on the switch in Settings enables training mode, which shows the tooltips.
            app.Run("toggle " + app.Number("switch on"));

            var screen = app.Tap("| Locations");
            Assert.Contains("== SDPTrainingPopUpPage", screen);
            Assert.Contains("image pin60.png", screen);
            // Each Close moves the popup chain to its next tip.
            Assert.Contains("Tap the Filter Icon to search for a location(s)", app.Tap("Close"));
            app.Tap("Close");
            app.Type("Enter Customer Name", "#412");
            Assert.Contains("image searchBar400.png", app.Tap("] Search"));
            app.Tap("Close");

            // Opening the details page starts a second chain of three tips, for notes, adding
            // images and deleting images.
            Assert.Contains("ADD/EDIT NOTES", app.Tap("] Details"));
            Assert.Contains("ADD IMAGES", app.Tap("Close"));
            Assert.Contains("DELETE IMAGES", app.Tap("Close"));
            Assert.Contains("== SDPLocationDetailsPage", app.Tap("Close"));

            // Shown once: the next search and details page have none.
            app.Tap("[icon f060]");
            app.Tap("[icon f0b0]");
            // Having run once, neither chain appears on a later search or details page.
            Assert.DoesNotContain("SDPTrainingPopUpPage", app.Tap("] Search"));
            Assert.DoesNotContain("SDPTrainingPopUpPage", app.Tap("] Details"));
        }

        #endregion
    }
}
