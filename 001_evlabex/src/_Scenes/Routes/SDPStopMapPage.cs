/*
 * Shows one route stop on a map with a top bar, a map body and a bottom info pane, and lets the
 * driver call the stop, open driving directions or open a location-fix popup. The constructor
 * finds the neighbouring stops by stop number and builds the page centred on the stop. It then
 * starts a background location request, which rebuilds the whole page around the device's position
 * once a fix arrives. CreateUI rebuilds all three parts each time, so every build resets the
 * collapsible info pane and the directions options that the tap handlers later read through
 * fields. The info pane is toggled by the arrow, the stop labels or the map pin, and animates one
 * grid row between 0 and 120 units high. Directions choices go through a hidden picker, two
 * confirmations and a Google Maps URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Locations;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Thickness = Xamarin.Forms.Thickness;
using Position = Xamarin.Forms.Maps.Position;
using Map = Xamarin.Forms.Maps.Map;
using NavigationPage = Xamarin.Forms.NavigationPage;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace evlabex._Scenes.Routes {
    public class SDPStopMapPage : SDPContentPage {
        #region Fields

        /// <summary>
        /// The device's last fix, or the stop's own coordinates when there is no fix or no
        /// permission; CreateBody assigns the stop's coordinates in those cases.
        /// </summary>
        private Plugin.Geolocator.Abstractions.Position _position;
        /// <summary>
        /// Map half-extent in miles before the 0.5-mile margin is added: 0.7 of the stop-to-device
        /// distance, or 2 when there is no fix.
        /// </summary>
        private double _furthestDistance;
        private SDPStop _stop;
        private SDPRoute _parentRoute;

        private SDPGrid _mainGrid;
        /// <summary>
        /// Bottom pane of the most recent build; the info-pane toggle inserts into this one.
        /// </summary>
        private SDPGrid _bottomGrid;

        /// <summary>
        /// The arrow label; only it is rotated on toggles, whichever label was tapped.
        /// </summary>
        private SDPLabel showHideButton;
        /// <summary>
        /// Row 4 of the bottom pane; its Height is the value the show and hide animations drive.
        /// </summary>
        private RowDefinition _expandableRow;
        /// <summary>
        /// Target height of the open pane: 0 until the first toggle of a build, then 120.
        /// </summary>
        private double _expandableRowHeight;
        /// <summary>
        /// Info grid of the latest build, added to row 4 on the first toggle and faded in and out
        /// afterwards.
        /// </summary>
        private SDPGrid _expandableInfoGrid;

        /// <summary>
        /// Neighbouring stops by StopNumber; they decide which directions options are offered.
        /// </summary>
        private SDPStop _prevStop;
        private SDPStop _nextStop;

        /// <summary>
        /// Passed on to the fix-location popup.
        /// </summary>
        private SDPTabbedView _parentTabbedView;

        /// <summary>
        /// True until the first toggle of the pane last built. That toggle inserts its info grid
        /// before anything can animate.
        /// </summary>
        private bool _firstTimeLoaded = true;
        /// <summary>
        /// Items for the directions picker: display text plus an option code (0, 1 or 2) read when
        /// the picker closes.
        /// </summary>
        private List<Tuple<string, int>> _directionsList = new List<Tuple<string, int>>();

        #endregion

        public SDPStopMapPage(SDPStop stop, SDPRoute parentRoute, SDPTabbedView tabbedView) {
            NavigationPage.SetHasNavigationBar(this, false);

            _stop = stop;

            // Sorting first makes neighbours follow stop number rather than list position; with
            // duplicate stop numbers FindIndex takes the first match.
            List<SDPStop> orderedStops = parentRoute.RouteStops.OrderBy(s => s.StopNumber).ToList();
            // If the stop is absent the index is -1: the previous stop stays null, and when there
            // are stops the next stop becomes the lowest-numbered one, because -1 < Count - 1
            // picks index 0.
            int currentStopIndex = orderedStops.FindIndex(s => s.StopNumber == stop.StopNumber);
            // The first stop has no previous stop and the last no next one; those stay null.
            _prevStop = currentStopIndex > 0 ? orderedStops[currentStopIndex - 1] : null;
            _nextStop = currentStopIndex < orderedStops.Count - 1 ? orderedStops[currentStopIndex + 1] : null;

            _parentTabbedView = tabbedView;
            _parentRoute = parentRoute;
            // The first build runs before any location is known, so the map starts centred on the
            // stop without the user's dot.
            CreateUI(false);

            // Not awaited: the constructor returns at once, and the location task rebuilds the
            // page later if a fix succeeds.
            HandlePermissionsAndGetLocation().ConfigureAwait(false);

            Analytics.TrackEvent("Stop Map Page");
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Set on every appearance, so it applies again whenever this page becomes visible
            // after another.
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;
        }

        #region Utilities

        #region Location

        /// <summary>
        /// Gets location permission, reads one position fix and rebuilds the UI around it. A failed
        /// fix (while the page is open) or an Unknown status retries by calling this method again,
        /// with no retry limit.
        /// </summary>
        private async Task HandlePermissionsAndGetLocation() {
            try {
                // Check, then request if needed, then check again through PermissionsUtils; only
                // the final status decides the branch below.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                if (status != PermissionStatus.Granted) {
                    // The rationale case only adds one PermissionsUtils call before the request;
                    // the request itself runs either way.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location)) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    }
                    // If the request still does not grant, PermissionsUtils.CheckPermissions gets
                    // one more call and its result becomes the status.
                    status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    if (status != PermissionStatus.Granted) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    }
                }

                if (status == PermissionStatus.Granted) {
                    int defaultGoTo = 0;
                    try {
                        var locator = CrossGeolocator.Current;
                        // Accuracy 100 and a 5000 ms timeout bound the fix; anything the plugin
                        // throws lands in the inner catch and sets the retry flag.
                        locator.DesiredAccuracy = 100;
                        _position = await locator.GetPositionAsync((TimeSpan.FromMilliseconds(5000)));
                        // A successful fix replaces the whole page, so the map re-centres between
                        // stop and device and the info pane starts collapsed again. If no position
                        // comes back, CreateBody falls back to the stop's coordinates.
                        CreateUI(true);
                    }
                    catch {
                        defaultGoTo = 1;
                    }
                    // The retry is kept outside the catch so the recursive await does not run
                    // inside the exception handler. It stops once the page is closed.
                    if (defaultGoTo == 1 && Navigation.NavigationStack.Contains(this)) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                        await HandlePermissionsAndGetLocation();
                    }
                }
                else {
                    // Unknown is not treated as final: the method starts over and returns before
                    // reaching the alert.
                    if (status == PermissionStatus.Unknown) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                        await HandlePermissionsAndGetLocation();
                        return;
                    }

                    // Shown for denied or any other non-Unknown status; the page stays open on the
                    // stop-centred map.
                    await MakeAlert("Location Permission Needed", "TALMEMEX Driver needs to use your location, please change this in your Device Settings");
                }
            }
            catch {
                // Exceptions from the permission calls or the alert pop this page instead of
                // leaving it half-loaded.
                GoBack();
            }
        }

        #endregion

        #region Methods

        private void CreateUI(bool doesHaveLocationPermission) {
            _mainGrid = new SDPGrid {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Top bar at Auto height, map at Star so it takes all leftover space, bottom pane at
            // Auto so it grows as the info row animates open and the map shrinks to match.
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            SDPGrid topBar = CreateTopBar();
            _mainGrid.Children.Add(topBar, 0, 0);

            SDPGrid body = CreateBody(doesHaveLocationPermission);
            _mainGrid.Children.Add(body, 0, 1);

            // _bottomGrid is reassigned on each build; ShowHideInfoPane adds the info grid into
            // whichever pane was built last.
            _bottomGrid = CreateStaticBottomPane();
            _mainGrid.Children.Add(_bottomGrid, 0, 2);

            AddMainGrid(_mainGrid);
        }

        private SDPGrid CreateTopBar() {
            SDPGrid grid = new SDPGrid(0) {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Star, Auto, Star: the two side columns share the leftover width equally, which keeps
            // the Auto title column centred whatever the back and Fix controls measure.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            // Left margin is 3% of screen width; e.g. a screen 400 units wide gives 12.
            SDPLabel backButton = new SDPLabel(0) {
                Text = "\uF060",
                HeightRequest = 25,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, 0, 0),
                FontSize = SDPLabel.ExtraLarge()
            };
            backButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            TapGestureRecognizer tgrback = new TapGestureRecognizer();
            tgrback.Tapped += (object sender, EventArgs e) => GoBack();
            backButton.GestureRecognizers.Add(tgrback);

            grid.Children.Add(backButton, 0, 0);

            SDPLabel title = new SDPLabel(0) {
                Text = $"Stop {_stop.StopNumber}",
                FontSize = SDPLabel.ExtraLarge(),
                CharacterSpacing = 1.5,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            grid.Children.Add(title, 1, 0);

            // The Fix caption sits above its icon in one vertical stack. Both carry the same right
            // margin, 3% of screen width plus 5, so they line up.
            SDPLabel fixLabel = new SDPLabel(0) {
                Text = "Fix",
                HeightRequest = 22,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03 + 5, 0)
            };

            SDPLabel fixButton = new SDPLabel(0) {
                Text = "\uF3C5",
                HeightRequest = 28,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03 + 5, -5),
                FontSize = SDPLabel.ExtraLarge()
            };
            fixButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            StackLayout fixStack = new StackLayout() {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0),
                Spacing = 0,
                Margin = new Thickness(0),
                Children = { fixLabel, fixButton }
            };
            // The recognizer is on the stack, so a tap on either the caption or the icon opens the
            // fix flow.
            TapGestureRecognizer tgrfix = new TapGestureRecognizer();
            tgrfix.Tapped += (object sender, EventArgs e) => FixLocation_Tapped(sender, e);
            fixStack.GestureRecognizers.Add(tgrfix);
            grid.Children.Add(fixStack, 2, 0);

            return grid;
        }

        private SDPGrid CreateBody(bool doesHaveLocationPermission) {
            SDPGrid grid = new SDPGrid(0) {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Map map;
            // With permission, the map shows the user's dot and frames both the stop and the
            // device. Without it, the map is a 2.5-mile view around the stop.
            if (doesHaveLocationPermission) {
                Position centerPosition = new Position();
                if (_position == null) {
                    centerPosition = new Position(_stop.Latitude, _stop.Longitude);
                    _position = new Plugin.Geolocator.Abstractions.Position(_stop.Latitude, _stop.Longitude);

                    // No fix despite permission: _position becomes the stop itself, giving the
                    // same 2-mile base as the no-permission view.
                    _furthestDistance = 2;
                }
                else {
                    _furthestDistance = 0;

                    // E.g. stop and device 10 miles apart give 7; with the 0.5 below that is a
                    // 7.5-mile radius from the midpoint, which reaches past each end, 5 miles
                    // away.
                    _furthestDistance = 0.7 * CalculateDistance(_stop.Latitude, _stop.Longitude, _position.Latitude, _position.Longitude, 1);

                    double midPointLat = (_stop.Latitude + _position.Latitude) / 2;
                    double midPointLong = (_stop.Longitude + _position.Longitude) / 2;
                    centerPosition = new Position(midPointLat, midPointLong);
                }
                map = new Map(MapSpan.FromCenterAndRadius(centerPosition, Distance.FromMiles(_furthestDistance + 0.5))) {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsShowingUser = true
                };
            }
            else {


                Position centerLocation = new Position(_stop.Latitude, _stop.Longitude);
                _position = new Plugin.Geolocator.Abstractions.Position(_stop.Latitude, _stop.Longitude);
                _furthestDistance = 2;

                map = new Map(MapSpan.FromCenterAndRadius(centerLocation, Distance.FromMiles(_furthestDistance + 0.5))) {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsShowingUser = false
                };
            }

            map.Pins.Clear();

            Position stopPosition = new Position(_stop.Latitude, _stop.Longitude);
            // With an empty CustomerName the pin shows the address as its label and a single space
            // as its second line, which keeps the address from appearing twice.
            Pin pin = new Pin() {
                Type = PinType.Place,
                Position = stopPosition,
                Label = _stop.CustomerName == "" ? _stop.Address : _stop.CustomerName,
                Address = _stop.CustomerName == "" ? " " : _stop.Address
            };

            // Tapping the pin toggles the bottom info pane without rotating the arrow, since
            // Pin_Clicked passes no label.
            pin.MarkerClicked += (object sender, PinClickedEventArgs e) => Pin_Clicked(sender, e);

            map.Pins.Add(pin);

            grid.Children.Add(map, 0, 0);


            return grid;
        }

        private SDPGrid CreateStaticBottomPane() {
            SDPGrid grid = new SDPGrid(0) {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, App.PageManager.ScreenWidth * 0.03,
                    App.PageManager.ScreenWidth * 0.03)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Row plan: 0 a 1-unit handle line, 1 the toggle arrow, 2 name and stop number, 3
            // address, 4 the expandable info row, 5 a 1-unit divider, 6 the 50-unit phone and
            // directions bar.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Each build of the pane starts collapsed, with _expandableRowHeight at 0, and its first
            // toggle inserts this build's info grid into row 4.
            _firstTimeLoaded = true;
            _expandableRowHeight = 0;
            _expandableRow = new RowDefinition { Height = new GridLength(_expandableRowHeight) };
            grid.RowDefinitions.Add(_expandableRow);
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            #region static items

            // A negative horizontal margin equal to the pane's padding lets the handle line run
            // edge to edge; e.g. 400 wide gives 12 padding and a -12 margin.
            BoxView handle = new BoxView { BackgroundColor = SDPColorMaker.GetBlackColor(), Margin = new Thickness(-App.PageManager.ScreenWidth * 0.03, 0) };
            grid.Children.Add(handle, 0, 0);

            showHideButton = new SDPLabel(0) {
                Text = "\uF0D8",
                FontSize = SDPLabel.XXL(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = SDPColorMaker.GetLightGreyColor(),
                Margin = new Thickness(0, -App.PageManager.ScreenWidth * 0.02)
            };
            showHideButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // One recognizer is shared by the arrow, the name line and the address. Its sender is
            // whichever label was tapped; all of them are SDPLabel, the type ShowHide_Tapped casts
            // to.
            tgr.Tapped += (object sender, EventArgs e) => ShowHide_Tapped(sender, e);
            showHideButton.GestureRecognizers.Add(tgr);
            grid.Children.Add(showHideButton, 0, 1);

            SDPLabel stopNumberAndCustomerName = new SDPLabel(0) {
                Text = _stop.CustomerName + "  /   Stop " + _stop.StopNumber,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Large(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };
            stopNumberAndCustomerName.GestureRecognizers.Add(tgr);
            grid.Children.Add(stopNumberAndCustomerName, 0, 2);

            SDPLabel stopNumber = new SDPLabel(0) {
                Text = "Stop" + _stop.StopNumber,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };
            stopNumber.GestureRecognizers.Add(tgr);

            SDPLabel address = new SDPLabel(0) {
                Text = _stop.Address + ", " + _stop.City + ", " + _stop.State + " " + _stop.Zip,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            address.GestureRecognizers.Add(tgr);

            grid.Children.Add(address, 0, 3);

            #endregion

            #region expandable

            ContentView expandable = new ContentView() {
                BackgroundColor = SDPColorMaker.GetBlackColor(),
                IsClippedToBounds = true
            };
            SDPGrid insides = new SDPGrid(0) {
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };

            insides.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            insides.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            insides.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            insides.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            insides.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            SDPLabel rptext = new SDPLabel(0) {
                Text = "Route: " + _parentRoute.RouteNumber + " - " + _parentRoute.RouteName,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.None
            };
            insides.Children.Add(rptext, 0, 0);

            // ShipTo is padded to three digits, so BillTo 1234 with ShipTo 7 reads Customer:
            // 1234-007; long text is cut at the tail.
            SDPLabel ctext = new SDPLabel(0) {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Customer: " + _stop.BillTo + "-" + _stop.ShipTo.ToString("000"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0)
            };
            insides.Children.Add(ctext, 0, 1);

            // Month/day and 24-hour time, e.g. 03/07 14:05; the / in the pattern is the current
            // culture's date separator.
            SDPLabel stext = new SDPLabel(0) {
                Text = "Scheduled for: " + _stop.AdjustedDeliveryDateTime.ToString("MM/dd HH:mm"),
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.None
            };
            insides.Children.Add(stext, 0, 2);

            expandable.Content = insides;
            // Kept in a field so the first toggle can insert it into row 4 and later toggles can
            // fade it.
            _expandableInfoGrid = insides;

            #endregion

            BoxView bottomPaneDivider = new BoxView { BackgroundColor = SDPColorMaker.GetBlackColor() };
            grid.Children.Add(bottomPaneDivider, 0, 5);

            #region dial and directions

            // Columns Star, 10, Star: the phone number is right-aligned in the left half and
            // Directions left-aligned in the right half, so both meet at the pipe in the narrow
            // middle column.
            SDPGrid directionsGrid = new SDPGrid(0) {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03
            };
            directionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            directionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            directionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            directionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            SDPLabel phoneNumberText = new SDPLabel(0) {
                Text = SDPStringSugar.PhoneNumberFormatter(_stop.Phone),
                TextColor = SDPColorMaker.GetLinkTextColor(),
                FontSize = SDPLabel.Large(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
            };
            SDPFrame wrappedPhoneNumberText = new SDPFrame(0) {
                Content = phoneNumberText,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 0
            };
            // Registered on both the label and its frame, so a tap anywhere on the framed number
            // starts the call flow.
            TapGestureRecognizer phoneNumberTapped = new TapGestureRecognizer();
            phoneNumberTapped.Tapped += (object sender, EventArgs e) => PhoneButton_Clicked(sender, e);
            phoneNumberText.GestureRecognizers.Add(phoneNumberTapped);
            wrappedPhoneNumberText.GestureRecognizers.Add(phoneNumberTapped);
            directionsGrid.Children.Add(wrappedPhoneNumberText, 0, 0);

            SDPLabel pipeText = new SDPLabel(0) {
                Text = "|",
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.ExtraLarge(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            directionsGrid.Children.Add(pipeText, 1, 0);

            SDPLabel directionsButton = new SDPLabel(0) {
                Text = "Directions",
                TextColor = SDPColorMaker.GetLinkTextColor(),
                FontSize = SDPLabel.Large(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };
            SDPFrame wrappedDirectionsButton = new SDPFrame(0) {
                Content = directionsButton,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 0
            };

            // Filled before the picker is built because the list is its ItemsSource.
            CreateDirectionsOptionsList();

            // Zero-sized, and faded to opacity 0 just below, the picker shares the cell with the
            // Directions label and acts only as a hidden list opened by focusing it. Item1 is the
            // shown text.
            SDPPicker directionsPicker = new SDPPicker() {
                ItemsSource = _directionsList,
                ItemDisplayBinding = new Binding("Item1"),
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetBlackColor(),
                IsVisible = true,
                HeightRequest = 0,
                WidthRequest = 0,
                Title = "Directions To...",
                Margin = new Thickness(0)
            };
            directionsPicker.FadeTo(0);
            // The choice is handled when the picker loses focus, i.e. when it closes, not on each
            // index change.
            directionsPicker.Unfocused += (object sender, FocusEventArgs e) => DirectionsPicker_SelectedIndexChanged(sender, e);
            // On iOS, WhenFinished commits the selection only when the user finishes with the
            // picker rather than on every wheel movement.
            directionsPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(UpdateMode.WhenFinished);

            TapGestureRecognizer pickerTapped = new TapGestureRecognizer();
            // Tapping the visible Directions text focuses the hidden picker, which opens its
            // selection list.
            pickerTapped.Tapped += (object sender, EventArgs e) => directionsPicker.Focus();
            directionsButton.GestureRecognizers.Add(pickerTapped);
            wrappedDirectionsButton.GestureRecognizers.Add(pickerTapped);
            directionsGrid.Children.Add(wrappedDirectionsButton, 2, 0);
            directionsGrid.Children.Add(directionsPicker, 2, 0);

            grid.Children.Add(directionsGrid, 0, 6);

            #endregion

            return grid;
        }

        #endregion

        #region TapEvents

        /// <summary>
        /// PopAsync is not awaited, so callers carry on before the page has gone.
        /// </summary>
        private void GoBack() {
            Navigation.PopAsync();
        }

        private void ShowHide_Tapped(object sender, EventArgs e) {
            // The sender is one of the labels sharing the pane's recognizer; passing it on makes
            // the arrow rotate with the pane.
            SDPLabel button = (SDPLabel)sender;
            ShowHideInfoPane(button);
        }

        private void Pin_Clicked(object sender, EventArgs e) {
            ShowHideInfoPane();
        }

        private async void PhoneButton_Clicked(object sender, EventArgs e) {
            Analytics.TrackEvent("Stop Map Page: Customer Phone Button Tapped");
            // Android asks for confirmation before dialling; other platforms go straight to the
            // tel: link. Either way nothing happens if the Launcher reports the link cannot be
            // opened.
            if (Device.RuntimePlatform == Device.Android)
            {
                bool answer = await DisplayAlert("Call " + SDPStringSugar.PhoneNumberFormatter(_stop.Phone) + "?", "", "Yes", "No");
                if (answer)
                {
                    if (await Launcher.CanOpenAsync($"tel:{_stop.Phone}"))
                    {
                        await Launcher.OpenAsync($"tel:{_stop.Phone}");
                    }
                }
            }
            else
            {
                if (await Launcher.CanOpenAsync($"tel:{_stop.Phone}"))
                {
                    await Launcher.OpenAsync($"tel:{_stop.Phone}");
                }
            }
        }

        /// <summary>
        /// A row shorter than the target opens, otherwise it closes. With the target at 120, a
        /// collapsed row (0) or one caught mid-animation (e.g. 60) opens, and a row at 120 closes.
        /// A null button means the call came from the map pin.
        /// </summary>
        private async void ShowHideInfoPane(SDPLabel button = null) {
            if (!_firstTimeLoaded) {
                if (_expandableRow.Height.Value < _expandableRowHeight) {
                    ShowInfoPane(button);
                }
                else {
                    HideInfoPane(button);
                }
            }
            else {
                _firstTimeLoaded = false;
                // Row 4 of the pane built last, since _bottomGrid always points to that pane.
                _bottomGrid.Children.Add(_expandableInfoGrid, 0, 4);
                // Made transparent over 10 ms before the row grows, so the text only shows after
                // ShowInfoPane's fade-in.
                await _expandableInfoGrid.FadeTo(0, 10);
                // The target is set only now, so until the first toggle both the row height and
                // the target stay 0.
                _expandableRowHeight = 120;
                // Recurses once: _firstTimeLoaded is now false and the row is 0 < 120, so
                // ShowInfoPane opens it.
                ShowHideInfoPane(button);
            }
        }

        private async void ShowInfoPane(SDPLabel button) {
            // Each frame sets row 4's height, moving from its current height to the target with
            // CubicInOut easing; Clamp keeps the height from going below 0.
            Animation show = new Animation(d => {
                _expandableRow.Height = new GridLength(Clamp(d, 0, double.MaxValue), GridUnitType.Absolute);
            }, _expandableRow.Height.Value, _expandableRowHeight, Easing.CubicInOut);
            if (button != null) {
                // Awaited, so the arrow turns to 180 degrees over 250 ms before the row starts to
                // grow; pin taps skip the turn.
                await showHideButton.RotateTo(180, 250);
            }
            // 16 ms frames over 500 ms, then the finished callback fades the info grid in over 250
            // ms. Show and hide commit under the same name on this page.
            show.Commit(this, "the animation", 16, 500, Easing.Linear, (doub, cancelled) => {
                _expandableInfoGrid.FadeTo(1, 250);
            });
        }

        private async void HideInfoPane(SDPLabel button) {
            // Animates row 4 from its current height down to 0 with the same easing and clamp as
            // ShowInfoPane.
            Animation hide = new Animation(d => {
                _expandableRow.Height = new GridLength(Clamp(d, 0, double.MaxValue), GridUnitType.Absolute);
            }, _expandableRow.Height.Value, 0, Easing.CubicInOut);
            if (button != null) {
                await showHideButton.RotateTo(0, 250);
            }
            // The text fades out fully over 250 ms before the row shrinks, so the row collapses
            // already blank.
            await _expandableInfoGrid.FadeTo(0, 250);
            hide.Commit(this, "the animation", 16, 500, Easing.Linear);
        }

        private async void DirectionsPicker_SelectedIndexChanged(object sender, EventArgs e) {
            SDPPicker picker = (SDPPicker)sender;
            // -1 means nothing was chosen.
            if (picker.SelectedIndex == -1) {
                return;
            }
            Tuple<string, int> selectedItem = (Tuple<string, int>)picker.SelectedItem;
            // Cleared, so the picker opened again and dismissed without a choice asks nothing.
            picker.SelectedIndex = -1;

            // Zero source coordinates mean no origin: LaunchMapApp then leaves the origin out of
            // the URL.
            double sourceLong = 0;
            double sourceLat = 0;
            double destLong = 0;
            double destLat = 0;
            string pickerTitle = "";

            // Codes come from CreateDirectionsOptionsList: 0 is previous stop to this stop, 1
            // current location to this stop, 2 this stop to the next. Codes 0 and 2 are listed
            // only when that neighbour exists with non-zero coordinates.
            switch (selectedItem.Item2) {
                case 0:
                    sourceLong = _prevStop.Longitude;
                    sourceLat = _prevStop.Latitude;
                    destLong = _stop.Longitude;
                    destLat = _stop.Latitude;
                    pickerTitle = "Stop " + _prevStop.StopNumber + " to Stop " + _stop.StopNumber;
                    break;
                case 1:
                    destLong = _stop.Longitude;
                    destLat = _stop.Latitude;
                    pickerTitle = "Current Location to Stop " + _stop.StopNumber;
                    break;
                case 2:
                    sourceLong = _stop.Longitude;
                    sourceLat = _stop.Latitude;
                    destLong = _nextStop.Longitude;
                    destLat = _nextStop.Latitude;
                    pickerTitle = "Stop " + _stop.StopNumber + " to Stop " + _nextStop.StopNumber;
                    break;
                // Any other code acts like code 1.
                default:
                    destLong = _stop.Longitude;
                    destLat = _stop.Latitude;
                    pickerTitle = "Current Location to Stop " + _stop.StopNumber;
                    break;
            }

            // Two confirmations in a row: No on the first or Cancel on the disclaimer ends the
            // flow without opening anything.
            bool openDirectionsAnswer = await DisplayAlert("Open Directions from " + pickerTitle + "?", "", "Yes", "No");
            if (openDirectionsAnswer) {
                bool acceptDisclaimerAnswer = await DisplayAlert("Directions Disclaimer", "Directions are not truck specific. Talmemex does not endorse the driving instructions provided by any third party mapping service. The instructions presented may be inaccurate or represent a route not suited for your vehicle.", "Accept", "Cancel");
                if (acceptDisclaimerAnswer) {
                    await LaunchMapApp(sourceLat, sourceLong, destLat, destLong);
                }
            }
        }

        private async Task LaunchMapApp(double sourceLat, double sourceLong, double destLat, double destLong) {
            string request;
            // An origin is sent only when both source coordinates are non-zero; option 1 leaves
            // them at 0 and gets a destination-only URL.
            if (!sourceLat.Equals(0) && !sourceLong.Equals(0)) {
                // Invariant formatting keeps dots as decimal separators; under a culture that
                // writes 45,5 the value would clash with the comma between latitude and longitude.
                request = FormattableString.Invariant($"https://www.google.com/maps/dir/?api=1&origin={sourceLat},{sourceLong}&destination={destLat},{destLong}&travelmode=driving");
            } else {
                request = FormattableString.Invariant($"https://www.google.com/maps/dir/?api=1&destination={destLat},{destLong}&travelmode=driving");
            }
            // If the Launcher reports the URL cannot be opened, the method returns without a
            // message.
            if (await Launcher.CanOpenAsync(request))
            {
                await Launcher.OpenAsync(request);
            }
        }

        /// <summary>
        /// Runs the same permission steps as the location loader, but a status still not granted
        /// after the request ends the method quietly. A granted status opens the fix-location popup
        /// for this stop.
        /// </summary>
        private async void FixLocation_Tapped(object sender, EventArgs e) {
            try {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                if (status != PermissionStatus.Granted) {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location)) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    }
                    status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    if (status != PermissionStatus.Granted) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                        return;
                    }
                }
                if (status == PermissionStatus.Granted) {
                    int goToDefaultBehavior = 0;
                    try {
                        // The popup receives the stop and the tabbed view this page was given.
                        SDPFixLocationPopUpPage fixLocationModalPage = new SDPFixLocationPopUpPage(_stop, _parentTabbedView);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(fixLocationModalPage);
                        // Subscribed after the push completes; the close event pops the top popup
                        // from the popup stack.
                        fixLocationModalPage.CloseFixLocationEventHandler += (s, ea) => {
                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                        };
                    }
                    catch {
                        goToDefaultBehavior = 1;
                    }
                    // If building or pushing the popup throws, permissions are checked again and
                    // the whole handler restarts; the restart is not awaited.
                    if (goToDefaultBehavior == 1) {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                        FixLocation_Tapped(sender, e);
                    }
                }
            }
            catch {
                // Exceptions from the permission calls end in the settings alert, whereas the
                // location loader closes the page instead.
                await MakeAlert("Location Permission Needed", "TALMEMEX Driver needs to use your location, please change this in your Device Settings");
            }
        }

        private void CreateDirectionsOptionsList() {
            // Cleared first because every rebuild of the bottom pane calls this on the same list;
            // without it the options would repeat.
            _directionsList.Clear();
            // A missing stop, or one with a zero latitude or longitude (treated as having no
            // location), gets no route option from or to it.
            if (_prevStop != null && !_prevStop.Longitude.Equals(0)) {
                if (!_prevStop.Latitude.Equals(0)) {
                    _directionsList.Add(new Tuple<string, int>("Stop " + _prevStop.StopNumber + " to Stop " + _stop.StopNumber, 0));
                }
            }
            // Always offered, so the list holds one to three options. E.g. for stop 1 of five, the
            // list is Current Location to Stop 1 and Stop 1 to Stop 2.
            _directionsList.Add(new Tuple<string, int>("Current Location to Stop " + _stop.StopNumber, 1));
            if (_nextStop != null && !_nextStop.Longitude.Equals(0)) {
                if (!_nextStop.Latitude.Equals(0)) {
                    _directionsList.Add(new Tuple<string, int>("Stop " + _stop.StopNumber + " to Stop " + _nextStop.StopNumber, 2));
                }
            }
        }

        #endregion

        #region Random Tools/Helpers

        /// <summary>
        /// Haversine great-circle distance between two points given in degrees; type 1 gives miles,
        /// any other value kilometres.
        /// </summary>
        public double CalculateDistance(double Latitude1, double Longitude1, double Latitude2, double Longitude2, int type) {
            double R = (type == 1) ? 3960 : 6371; // distance in miles or kilometers
            double dLat = ToRadiant(Latitude2 - Latitude1);
            double dLon = ToRadiant(Longitude2 - Longitude1);

            // a is the squared half-chord; e.g. two points one degree of latitude apart on one
            // meridian give a ≈ 7.6e-5.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRadiant(Latitude1)) * Math.Cos(ToRadiant(Latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Math.Min keeps Asin's argument within its domain if rounding pushes sqrt(a) just
            // above 1. For the one-degree example c ≈ 0.01745, and the result is about 69.1 miles.
            double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return R * c;
        }

        /// <summary>
        /// Degrees to radians: 180 gives π, 90 gives π/2.
        /// </summary>
        double ToRadiant(double val) {
            return (Math.PI / 180) * val;
        }

        /// <summary>
        /// Caps at maxValue first, then raises to at least minValue; e.g. Clamp(-3, 0,
        /// double.MaxValue) is 0 and Clamp(50, 0, 120) is 50.
        /// </summary>
        private double Clamp(double value, double minValue, double maxValue) {
            return Math.Max(Math.Min(value, maxValue), minValue);
        }

        #endregion

        #endregion
    }
}
