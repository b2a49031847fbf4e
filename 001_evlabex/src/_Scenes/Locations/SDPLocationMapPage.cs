/*
 * Shows one delivery stop on a map page made of a top bar, a map body and a collapsible bottom
 * pane with the stop's details and phone number. The constructor first builds the page without a
 * user position. HandlePermissionsAndGetLocation then works asynchronously: it obtains location
 * permission, reads the device position and rebuilds the whole page with CreateUI(true), so the
 * map can be centred between the user and the stop. Every CreateUI call replaces _mainGrid,
 * bottomGrid and the expandable-row fields, and ShowHideInfoPane, ShowInfoPane and HideInfoPane
 * share that state. Tap handlers go back, toggle the pane, dial the stop, or open the fix-location
 * popup after a permission check.
 */
using System;
using System.Linq;
using evlabex._Scenes.Common;
using evlabex._CustomViewElements;
using Xamarin.Forms;
using Plugin.Geolocator;
using evlabex._Helpers;
using Xamarin.Forms.Maps;
using evlabex._Models;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;

namespace evlabex._Scenes.Locations
{
	/// <summary>
	/// Page for a single SDPStop. It holds the device position, the map zoom distance and
	/// references into the current layout, so that tap handlers and animations can reach the
	/// controls built in CreateUI.
	/// </summary>
	public class SDPLocationMapPage : SDPContentPage
	{

        /// <summary>
        /// Guards the one-time insertion of _expandableInfoGrid into the bottom pane.
        /// ShowHideInfoPane sets it to false on the first toggle, and each rebuild of the bottom
        /// pane sets it back to true.
        /// </summary>
        private bool _firstTimeLoaded = true;

        //Get Current Location
        private Plugin.Geolocator.Abstractions.Position _position;
        /// <summary>
        /// Zoom distance in miles that CreateBody computes. The map radius is this value plus 0.5
        /// miles.
        /// </summary>
        private double _furthestDistance;
        /// <summary>
        /// Stop supplied to the constructor. Its coordinates, names, address, phone and delivery
        /// time feed the map pin, the labels, the dialer and the fix-location popup.
        /// </summary>
        private SDPStop _stop;

        //Layer
        private SDPGrid _mainGrid;
        /// <summary>
        /// Bottom pane from the latest CreateUI call. ShowHideInfoPane inserts _expandableInfoGrid
        /// into row 4 of this grid, so it must be the same build that created _expandableRow.
        /// </summary>
        private SDPGrid bottomGrid;

        /// <summary>
        /// Not used for the layout. It is only passed on to SDPFixLocationPopUpPage in
        /// FixLocation_Tapped.
        /// </summary>
        private SDPTabbedView _parentTabbedView;

        //Animation
        private SDPLabel showHideButton;
        /// <summary>
        /// Row 4 of the bottom pane. The show and hide animations resize it to expand or collapse
        /// the info grid.
        /// </summary>
        private RowDefinition _expandableRow;
        /// <summary>
        /// Target height of the expanded row. It starts at 0 for each build and is set to 120 on
        /// the first toggle. ShowHideInfoPane compares the row's current height with it to decide
        /// between showing and hiding.
        /// </summary>
        private double _expandableRowHeight;
        /// <summary>
        /// Holds the customer number and the next delivery time. It is built with each bottom pane
        /// but is only placed into the layout on the first toggle.
        /// </summary>
        private SDPGrid _expandableInfoGrid;

        /// <summary>
        /// The page is usable at once, because CreateUI(false) centres the map on the stop. The
        /// location lookup runs afterwards without being awaited, so the constructor returns before
        /// permission or position is known.
        /// </summary>
        public SDPLocationMapPage(SDPStop Stop, SDPTabbedView ParentTabbedView)
		{
            //Disable Navigation Bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Registers PopView as the current back-button behavior on the app's page manager
            // while this page is shown.
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;

            //Assigns the stop object for later use in the Map
            _stop = Stop;
            // Kept only so that it can be handed to the fix-location popup.
            _parentTabbedView = ParentTabbedView;

            // Builds an initial layout that uses only the stop's coordinates. A later
            // CreateUI(true) replaces it completely once a position is available.
            CreateUI(false);

            // Fire-and-forget async void call. Any exceptions are handled inside the method, which
            // pops the page if something fails outside the position lookup.
            HandlePermissionsAndGetLocation();

            // Records an App Center analytics event each time this page is constructed.
            Analytics.TrackEvent("Stop Map Page", null);
        }

        /// <summary>
        /// Gets permission and then the device position, and rebuilds the page around both. A
        /// failed position read or an Unknown permission status makes the method call itself again
        /// after another permission request. It does not wait or count attempts, so it keeps
        /// retrying until it succeeds or, for the position branch, until the page leaves the
        /// navigation stack. A denied permission ends with an alert. Any other exception pops the
        /// page.
        /// </summary>
        private async void HandlePermissionsAndGetLocation()
        {
            try
            {
                // Reads the current location permission state without prompting. The branches
                // below only ask again when this state is not Granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

                if (status != PermissionStatus.Granted)
                {
                    // When the platform says a rationale should be shown,
                    // PermissionsUtils.CheckPermissions is consulted first. The status is checked
                    // again just below in either case.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    }

                    // Second attempt through the same helper when the first path did not produce
                    // Granted.
                    if (status != PermissionStatus.Granted)
                    {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    }
                }

                // The three outcomes lead to different results: Granted leads to a position
                // lookup, Unknown leads to asking again and recursing, and anything else leads to
                // the settings alert.
                if (status == PermissionStatus.Granted)
                {
                    var didGetPositionSuccessfully = true;

                    //Gets the user's current location, allows null value
                    try
                    {
                        var locator = CrossGeolocator.Current;
                        // Sets the accuracy requested from the geolocator before the single
                        // position read below.
                        locator.DesiredAccuracy = 100;

                        //Assigns the value to the Position object
                        _position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(5000), null, false);
                        // Runs only when GetPositionAsync returned without throwing within its
                        // 5000 ms timeout. The page is then rebuilt with the position, which also
                        // resets the bottom pane to collapsed.
                        CreateUI(true);
                    }
                    catch
                    {
                        didGetPositionSuccessfully = false;
                    }

                    //If the app didn't get the position, retry getting the position until it works,
                    //for as long as the page is open.
                    if (didGetPositionSuccessfully == false && Navigation.NavigationStack.Contains(this))
                    {
                        //Ask for permissions
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                        // Recursive retry. The new call starts over with a fresh permission check
                        // and position read.
                        HandlePermissionsAndGetLocation();
                    }
                }
                else if (status == PermissionStatus.Unknown)
                {
                    // Unknown is treated as "not decided yet": the helper is asked again and the
                    // whole method restarts.
                    status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    HandlePermissionsAndGetLocation();
                }
                else
                {
                    // Reached for any status other than Granted or Unknown, such as Denied. The
                    // page stays open with the stop-centred map from the constructor.
                    await MakeAlert("Location Permission Needed", "TALMEMEX Driver needs to use your location, please change this in your Device Settings", null);
                }
            }
            catch
            {
                // Catches failures of the permission calls themselves and leaves the page.
                await Navigation.PopAsync();
            }
            
        }
        
        /// <summary>
        /// Rebuilds the entire page: a 3-row grid with the top bar in an auto row, the map in a
        /// star row and the bottom pane in an auto row. _mainGrid must be assigned before
        /// CreateTopBar and CreateBody run, because both add their grids to it directly. The
        /// argument tells CreateBody whether it may centre the map using _position.
        /// </summary>
        private void CreateUI(bool doesHaveLocationPermission) //bool parameter, check if location is on
		{
            CreateBackground();

            
            // A new grid replaces the previous one on every call, and AddMainGrid receives it at
            // the end.
            _mainGrid = new SDPGrid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            // A single star column, so every section spans the full page width.
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


            SDPGrid topBar = CreateTopBar();
            _mainGrid.Children.Add(topBar, 0, 0);

            SDPGrid body = CreateBody(doesHaveLocationPermission);
            _mainGrid.Children.Add(body, 0, 1);

            // Also stores the pane in bottomGrid, which the toggle logic uses later.
            bottomGrid = CreateStaticBottomPane();
            _mainGrid.Children.Add(bottomGrid, 0, 2);

            

            // Hands the rebuilt grid to the base page's AddMainGrid.
            AddMainGrid(_mainGrid);
        }

        private void CreateBackground()
        {

        }

        //Create top bar, contains back button, title and fix location button
        private SDPGrid CreateTopBar()
        {
            // Three-column bar: back button at the left, customer title in the middle,
            // fix-location control at the right.
            SDPGrid topBarGrid = new SDPGrid()
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            



            // The Star, Auto, Star columns give the title its natural width and keep it centred,
            // because the two side columns share the remaining space equally.
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            // Fixed bar height of 50 units.
            topBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            // Places the bar in row 0 of _mainGrid directly, so _mainGrid must already exist when
            // this runs.
            _mainGrid.Children.Add(topBarGrid, 0, 0);

            //Back button
            SDPLabel backButton = new SDPLabel()
            {
                Text = "\uF060",

                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, 0, 0),
                FontSize = SDPLabel.ExtraLarge()

            };
            // The Text value is a glyph code that only renders correctly with the Font Awesome
            // solid font set here.
            backButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            // The tap handler forwards to BackButton_Tapped, which pops this page.
            var backButtonTapRecognizer = new TapGestureRecognizer();
            backButtonTapRecognizer.Tapped += (sender, e) =>
            {
                BackButton_Tapped(sender, e);
            };
            backButton.GestureRecognizers.Add(backButtonTapRecognizer);

            topBarGrid.Children.Add(backButton, 0, 0);

            //title label
            SDPLabel customerTitleLabel = new SDPLabel()
            {
                //Set text to ID
                Text = "Customer: " + _stop.BillTo.ToString() + "-" + _stop.ShipTo.ToString("000"),
                FontSize = SDPLabel.ExtraLarge() - 3,
                TextColor = SDPColorMaker.GetWhiteColor(),
                CharacterSpacing = 1.5,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            topBarGrid.Children.Add(customerTitleLabel, 1, 0);


            // Caption above the location glyph. Both share a right margin of 3% of the screen
            // width plus 5 so that they line up.
            SDPLabel fixLocation = new SDPLabel()
            {
                Text = "Fix",
                HeightRequest = 22,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03 + 5.0, 0)
            };

            SDPLabel fixLocationIcon = new SDPLabel()
            {
                Text = "\uF3C5",
                HeightRequest = 28,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03 + 5.0, -5),
                FontSize = SDPLabel.ExtraLarge()
            };
            // Same Font Awesome requirement as the back button.
            fixLocationIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            // Stacks the caption and icon vertically and pushes them to the right edge of the
            // third column.
            var fixLocationStack = new StackLayout()
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0),
                Spacing = 0,
                Margin = new Thickness(0),
                Children =
                {
                    fixLocation,
                    fixLocationIcon
                }
            };

            // The tap is attached to the whole stack, so tapping either the caption or the icon
            // opens the fix-location flow.
            var fixLocationGesture = new TapGestureRecognizer();
            fixLocationGesture.Tapped += (sender, e) =>
            {
                FixLocation_Tapped(sender, e);
            };
            fixLocationStack.GestureRecognizers.Add(fixLocationGesture);
            topBarGrid.Children.Add(fixLocationStack, 2, 0);


            return topBarGrid;
        }
        
        /// <summary>
        /// Builds the map area. With permission, the map is centred between the stop and _position,
        /// and the zoom depends on the distance between them. Without a position, the map is
        /// centred on the stop with a fixed zoom. In both cases a pin marks the stop.
        /// </summary>
        private SDPGrid CreateBody(bool doesHaveLocationPermission)
        {
            SDPGrid bodyGrid = new SDPGrid()
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Like the top bar, this adds itself to row 1 of _mainGrid, so _mainGrid must be set
            // first.
            _mainGrid.Children.Add(bodyGrid, 0, 1);

            Map map;
            Position mapCenterPosition;
            Pin stopPin;

            //Get the current location position
            if (doesHaveLocationPermission)
            {
                Position centerLocationPoint =  new Position();

                //Check if position is null
                if (_position == null)
                {
                    // There is no position yet, so the stop is used as the centre and _position is
                    // filled with the stop's own coordinates.
                    centerLocationPoint = new Position(_stop.Latitude, _stop.Longitude);

                    _position = new Plugin.Geolocator.Abstractions.Position(_stop.Latitude, _stop.Longitude);

                    // Fixed zoom: 2.0 plus the 0.5 added below gives a 2.5-mile radius around the
                    // stop.
                    _furthestDistance = 2.0;
                }
                else
                {
                    //Calculate furthest distance for the span diameter to calculate what the radius will be
                    _furthestDistance = 0;
                    // Type 1 selects the miles radius in CalculateDistance. For example, a user 10
                    // miles from the stop gives 7.0 here and a map radius of 7.5 miles around the
                    // midpoint.
                    _furthestDistance = 0.7 * CalculateDistance(_stop.Latitude, _stop.Longitude, _position.Latitude, _position.Longitude, 1);

                    //Calculate center point for the center location 
                    var averageLatitude = (_stop.Latitude + _position.Latitude) / 2.0;
                    // A plain average of the coordinates, taken as the midpoint between the stop
                    // and the user.
                    var averageLongitude = (_stop.Longitude + _position.Longitude) / 2.0;
                    centerLocationPoint = new Position(averageLatitude, averageLongitude);
                }


                // The 0.5-mile margin keeps the span from being zero when the user stands at the
                // stop.
                map = new Map(MapSpan.FromCenterAndRadius(
                                          centerLocationPoint,
                                          Distance.FromMiles(_furthestDistance + 0.5)))
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsShowingUser = false,
                };
            }
            else
            {
                
                // Same fallback as a missing position: centred on the stop with a 2.5-mile radius.
                var locationCenterPoint = new Position(_stop.Latitude, _stop.Longitude);

                // Gives _position a value even without permission, so later code can read it.
                _position = new Plugin.Geolocator.Abstractions.Position(_stop.Latitude, _stop.Longitude);

                _furthestDistance = 2.0;

                map = new Map(MapSpan.FromCenterAndRadius(
                                          locationCenterPoint,
                                          Distance.FromMiles(_furthestDistance + 0.5)))
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsShowingUser = false,
                };
            }


            //Add stop pin to map
            map.Pins.Clear();

            //Map Position Center
            mapCenterPosition = new Position(_stop.Latitude, _stop.Longitude);

            //Pin Creation
            stopPin = new Pin()
            {
                Type = PinType.Place,
                Position = mapCenterPosition,
                Label = (_stop.CustomerName == "") ? _stop.Address : _stop.CustomerName,
                Address = (_stop.CustomerName == "") ? " " : _stop.Address
            };
            // Tapping the pin's marker toggles the bottom info pane.
            stopPin.MarkerClicked += (sender, e) => Pin_Clicked(sender, e);
            // Only the stop is pinned. IsShowingUser is false, so the user's position is not drawn
            // on the map.
            map.Pins.Add(stopPin);

            // The map fills the single star cell of the body.
            bodyGrid.Children.Add(map, 0, 0);
            return bodyGrid;
        }

        /// <summary>
        /// Builds the bottom pane. The rows are, from top to bottom: a 1-unit black line, the
        /// toggle arrow, the customer name, the address, the expandable row (collapsed at 0), a
        /// 1-unit divider, and a 60-unit phone row. It also resets _expandableRow,
        /// _expandableRowHeight, _firstTimeLoaded and _expandableInfoGrid, so any pane toggled
        /// before a rebuild starts collapsed again.
        /// </summary>
        private SDPGrid CreateStaticBottomPane()
        {
            SDPGrid mainGrid = new SDPGrid()
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03)

            };

            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            // Row 0 is a 1-unit strip holding the black line below.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Each build of the pane starts collapsed, with _expandableRowHeight at 0, and its first
            // toggle inserts this build's info grid. ShowHideInfoPane sets the real target height.
            _firstTimeLoaded = true;
            _expandableRowHeight = 0;
            _expandableRow = new RowDefinition { Height = new GridLength(_expandableRowHeight, GridUnitType.Absolute) };
            mainGrid.RowDefinitions.Add(_expandableRow);

            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            // Fixed 60-unit row for the phone number.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });


            // The negative horizontal margin cancels the pane's 3% side padding, so the line spans
            // the full width.
            var pullDownBlackView = new BoxView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetBlackColor(),
                Margin = new Thickness(-App.PageManager.ScreenWidth * 0.03, 0)
            };
            mainGrid.Children.Add(pullDownBlackView, 0, 0);

            // Toggle arrow. ShowInfoPane rotates it to 180 degrees and HideInfoPane rotates it
            // back to 0.
            showHideButton = new SDPLabel()
            {
                Text = "\uF0D8",
                FontSize = SDPLabel.XXL(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = SDPColorMaker.GetLightGreyColor(),
                Margin = new Thickness(0, -App.PageManager.ScreenWidth * 0.02)
            };
            showHideButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            // This single recognizer is attached to the arrow, the customer name and the address
            // labels, so tapping any of them toggles the pane.
            var labelTapGestureRecognizer = new TapGestureRecognizer();
            labelTapGestureRecognizer.Tapped += (sender, e) =>
            {
                ShowHideInfoPane();
            };
            showHideButton.GestureRecognizers.Add(labelTapGestureRecognizer);

            mainGrid.Children.Add(showHideButton, 0, 1);


            //Customer Name
            SDPLabel customerNameLabel = new SDPLabel()
            {
                Text = _stop.CustomerName,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Large(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold

            };
            customerNameLabel.GestureRecognizers.Add(labelTapGestureRecognizer);

            mainGrid.Children.Add(customerNameLabel, 0, 2);


            //Address Line 1 (Street, City, State Zip)
            SDPLabel addressLine1Lable = new SDPLabel()
            {
                Text = _stop.Address + ", " + _stop.City + ", " + _stop.State + " " + _stop.Zip,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold

            };

            addressLine1Lable.GestureRecognizers.Add(labelTapGestureRecognizer);

            mainGrid.Children.Add(addressLine1Lable, 0, 3);


            //Address Line 2 (City, State Zip)
            SDPLabel addressLine2Lable = new SDPLabel()
            {
                Text = _stop.City + ", " + _stop.State + " " + _stop.Zip,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };

            addressLine2Lable.GestureRecognizers.Add(labelTapGestureRecognizer);

            // Its four auto rows hold the customer number in row 1 and the delivery time in row 2.
            // Rows 0 and 3 stay empty.
            _expandableInfoGrid = new SDPGrid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
            };
            //Grid Assembly
            _expandableInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            _expandableInfoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _expandableInfoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _expandableInfoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _expandableInfoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            //Customer Number
            SDPLabel customerNumberLabel = new SDPLabel()
            {

                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Customer: " + _stop.BillTo.ToString() + "-" + _stop.ShipTo.ToString("000"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),

            };

            _expandableInfoGrid.Children.Add(customerNumberLabel, 0, 1);

            SDPLabel deliveryTimeLabel = new SDPLabel()
            {
                Text = "Next Delivery Planned for: " + _stop.AdjustedDeliveryDateTime.ToString("MM/dd HH:mm"),
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.None

            };

            _expandableInfoGrid.Children.Add(deliveryTimeLabel, 0, 2);

            var expandableInfoGridContainer = new ContentView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetBlackColor(),
                IsClippedToBounds = true,
                Content = _expandableInfoGrid
            };

            var bottomPaneDivider = new BoxView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetBlackColor()
            };
            // Row 5 is the 1-unit divider above the phone row.
            mainGrid.Children.Add(bottomPaneDivider, 0, 5);

            var touchableCellUserContainerGrid = new SDPGrid()
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),

                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03
            };
            touchableCellUserContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            touchableCellUserContainerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            var dockNumberLabel = new SDPLabel()
            {
                Text = _stop.Phone.PhoneNumberFormatter(),
                TextColor = SDPColorMaker.GetLinkTextColor(),
                FontSize = SDPLabel.Large(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold


            };

            var dockNumberFrame = new SDPFrame()
            {
                Content = dockNumberLabel,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 0
            };

            // The same recognizer is placed on both the label and its frame, so a tap anywhere in
            // the 60-unit row dials.
            var dockNumberTapRecognizer = new TapGestureRecognizer();
            dockNumberTapRecognizer.Tapped += (sender, e) =>
            {
                Phone_Clicked(sender, e);
            };
            dockNumberLabel.GestureRecognizers.Add(dockNumberTapRecognizer);
            dockNumberFrame.GestureRecognizers.Add(dockNumberTapRecognizer);

            touchableCellUserContainerGrid.Children.Add(dockNumberFrame, 0, 0);


            mainGrid.Children.Add(touchableCellUserContainerGrid, 0, 6);

            return mainGrid;
        }

        /// <summary>
        /// Pops this page off the navigation stack and returns to the previous page.
        /// </summary>
        private async void BackButton_Tapped(object sender, EventArgs e)
        {
            //Go back to tabbed page
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Toggles the bottom pane, like the arrow and label taps.
        /// </summary>
        private void Pin_Clicked(object sender, PinClickedEventArgs e)
        {
            ShowHideInfoPane();
        }

        /// <summary>
        /// Dials the stop through a "tel:" URI. On Android the user confirms first through a Yes/No
        /// alert. On other platforms the dialer is launched directly. In both cases CanOpenAsync is
        /// checked first, and nothing happens when no app can handle the URI.
        /// </summary>
        private async void Phone_Clicked(object sender, EventArgs e)
        {

            if (Device.RuntimePlatform == Device.Android)
            {
                var dockDialBool = await DisplayAlert("Call " + _stop.Phone.PhoneNumberFormatter() + "?", "", "Yes", "No");
                if (dockDialBool)
                {
                    // The URI is built from the unformatted phone value, not the displayed text.
                    var open = await Xamarin.Essentials.Launcher.CanOpenAsync("tel:" + _stop.Phone);
                    if (open)
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync("tel:" + _stop.Phone);
                    }
                }
            }
            else
            {
                var open = await Xamarin.Essentials.Launcher.CanOpenAsync("tel:" + _stop.Phone);
                if (open)
                {
                    await Xamarin.Essentials.Launcher.OpenAsync("tel:" + _stop.Phone);
                }
            }
        }

        /// <summary>
        /// Toggles the info pane. On the first call it inserts _expandableInfoGrid into row 4 of
        /// bottomGrid, makes it invisible, sets the target height to 120 and calls itself again.
        /// That second call finds the row at 0 and shows it. On later calls, a row shorter than the
        /// target is expanded and otherwise collapsed. A tap during a partial collapse therefore
        /// expands again.
        /// </summary>
        private async void ShowHideInfoPane()
        {
            if (!_firstTimeLoaded)
            {
                if (_expandableRow.Height.Value < _expandableRowHeight)
                {
                    ShowInfoPane();
                }
                else
                {
                    HideInfoPane();
                }
            }
            else
            {
                //Stop from activating the animation another time.
                _firstTimeLoaded = false;
                // Only this build's bottomGrid receives the grid. A rebuild creates a new grid and
                // resets the flag, so the insertion happens again for the new pane.
                bottomGrid.Children.Add(_expandableInfoGrid, 0, 4);
                //hide grid underneath
                await _expandableInfoGrid.FadeTo(0, 10);
                // Must be set before the recursive call. Otherwise 0 < 0 would be false and the
                // first toggle would hide instead of show.
                _expandableRowHeight = 120;
                ShowHideInfoPane();
            }
        }

        private async void ShowInfoPane()
        {
            // Animates the row height from its current value to the target with CubicInOut easing.
            // Clamp keeps the height from going below zero.
            Animation show = new Animation(d => _expandableRow.Height = new GridLength(Clamp(d, 0, double.MaxValue)), _expandableRow.Height.Value, _expandableRowHeight, Easing.CubicInOut);

            // The arrow rotation finishes before the height animation starts.
            await showHideButton.RotateTo(180, 250);
            // About 16 ms per frame over 500 ms. The info grid only fades in after the row has
            // finished growing. Both show and hide use the same animation name, so committing one
            // replaces a running one on this page.
            show.Commit(this, "the animation", 16, 500, Easing.Linear, (double d, bool cancelled) =>
            {
                _expandableInfoGrid.FadeTo(1, 250);
            });





        }

        private async void HideInfoPane()
        {
            // Shrinks the row from its current height to 0 with the same easing and clamping as
            // the show animation.
            Animation hide = new Animation(d => _expandableRow.Height = new GridLength(Clamp(d, 0, double.MaxValue)), _expandableRow.Height.Value, 0, Easing.CubicInOut);

            await showHideButton.RotateTo(0, 250);
            // Fades the contents out before the row collapses, the reverse of ShowInfoPane's
            // order.
            await _expandableInfoGrid.FadeTo(0, 250);


            hide.Commit(this, "the animation", 16, 500, Easing.Linear);
        }

        /// <summary>
        /// The popup opens when permission is granted, already or on request. When the request is
        /// refused, the method returns without opening the popup.
        /// </summary>
        private async void FixLocation_Tapped(object sender, EventArgs e)
        {
            // Any exception from the permission or popup calls ends in the same settings alert as
            // a denied permission.
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    }

                    // Prompts the user directly through the permissions plugin whenever the first
                    // check was not Granted.
                    status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();

                    if (status != PermissionStatus.Granted)
                    {
                        // One more check through the helper before giving up. The method returns
                        // here whatever that check reports.
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);

                        return;
                    }

                }
                if (status == PermissionStatus.Granted)
                {
                    var didPageSucceedToOpen = true;

                    //Opens the fix location popup
                    try
                    {

                        // The popup gets the stop and the tabbed view it may need to update.
                        SDPFixLocationPopUpPage fixLocationModalPage = new SDPFixLocationPopUpPage(_stop, _parentTabbedView);
                        await PopupNavigation.Instance.PushAsync(fixLocationModalPage, true);
                        // Subscribed after the push completes. Closing the popup pops it from the
                        // popup stack with animation.
                        fixLocationModalPage.CloseFixLocationEventHandler += (s, ea) =>
                        {
                            PopupNavigation.Instance.PopAsync(true);
                        };

                        fixLocationModalPage.CloseFixLocationEventHandler -= (s, ea) =>
                        {

                        };

                    }
                    catch
                    {

                        didPageSucceedToOpen = false;
                    }

                    //If the popup didn't open, ask for permissions and retry.
                    if (didPageSucceedToOpen == false)
                    {
                        //Ask for permissions
                        status = await PermissionsUtils.CheckPermissions(Permission.Location);

                        // Recursive retry. It restarts the whole flow, including the permission
                        // check, with no delay or attempt limit.
                        FixLocation_Tapped(sender, e);
                    }
                }
                else if (status == PermissionStatus.Unknown)
                {
                    status = await PermissionsUtils.CheckPermissions(Permission.Location);
                    FixLocation_Tapped(sender, e);
                }
                else
                {
                    await MakeAlert("Location Permission Needed", "TALMEMEX Driver needs to use your location, please change this in your Device Settings", null);
                }
            }
            catch
            {
                await MakeAlert("Location Permission Needed", "TALMEMEX Driver needs to use your location, please change this in your Device Settings", null);
            }
        }

        //Helper Methods

        #region Calculate Distance
        //Formula used to calculate the distance between two geographical points
        private double CalculateDistance(double Latitude1, double Longitude1, double Latitude2, double Longitude2, int type)
        {
            // Earth radius: type 1 gives miles (3960) and any other value gives kilometres (6371),
            // so the result uses the same unit.
            double radius = (type == 1) ? 3960 : 6371;
            double dlat = ToRadian(Latitude2 - Latitude1);
            double dlon = ToRadian(Longitude2 - Longitude1);
            // Haversine term built from the half-angle differences and the cosines of both
            // latitudes.
            double a = Math.Sin(dlat / 2) * Math.Sin(dlat / 2) + Math.Cos(ToRadian(Latitude1)) * Math.Cos(ToRadian(Latitude2)) * Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            // Math.Min caps the square root at 1, so rounding can never push Asin outside its
            // domain. For example, a 1-degree latitude difference gives c ≈ 0.01745 and d ≈ 69.1
            // miles.
            double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            double d = radius * c;
            return d;
        }

        private double ToRadian(double degrees)
        {
            // Converts degrees to radians. For example, 180 gives π.
            return (Math.PI / 180) * degrees;
        }

        private double Clamp(double value, double minValue, double maxValue)
        {
            // Returns minValue when value is below it and maxValue when above, otherwise value.
            // For example, Clamp(-3, 0, double.MaxValue) is 0.
            return (value < minValue) ? minValue : (value > maxValue) ? maxValue : value;
        }

        #endregion
    }
}
