/*
 * Shows one route's details: a top bar with back and directions controls, a white summary card for
 * the route, and a pull-to-refresh list of its stops, where a tap on a stop opens that stop's
 * details page. The constructor stores the route and calls CreateUI, which runs CreateTopBar and
 * then CreateBody. CreateTopBar first refills _directionsList through CreateDirectionsOptionsList
 * and then binds the hidden picker to it. CreateBody builds the stop rows through CreateListGrid.
 * A pull-to-refresh reloads the route through App.RouteManager, replaces _route and calls CreateUI
 * again, so every view and the directions list are rebuilt from the new data. Picking a directions
 * entry turns its stored stop indices into coordinates and, after two confirmations, opens a
 * driving-directions URL through Launcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace evlabex._Scenes.Routes
{
    public class SDPRoutesDetailPage : SDPContentPage
    {
        #region Vars
        /// <summary>
        /// Root layout built by CreateUI and handed to AddMainGrid; a new one replaces it after
        /// each successful refresh.
        /// </summary>
        private SDPGrid _mainGrid;
        /// <summary>
        /// Zero-size picker that shares the map button's cell. Focusing it shows the entries of
        /// _directionsList as the menu of direction groups.
        /// </summary>
        private SDPPicker _directionsPicker;
        /// <summary>
        /// Passed on to each stop details page, and used as the owner of the error report after a
        /// failed refresh.
        /// </summary>
        private SDPTabbedView _parentTabbedView;
        /// <summary>
        /// Route shown on the page. Every label and the directions list read from it, and a
        /// successful refresh replaces it with the reloaded model.
        /// </summary>
        private SDPRoute _route;
        /// <summary>
        /// Stop to open automatically on the next OnAppearing. It is cleared as soon as it is used,
        /// and on refresh, so it opens at most once.
        /// </summary>
        private SDPStop _subsequentStop;
        /// <summary>
        /// Each entry pairs a menu label such as "Stops 1, 2 and 3" with indices into
        /// _route.NonRemovedRouteStops. The same list instance is cleared and refilled on every
        /// rebuild.
        /// </summary>
        private readonly List<Tuple<string, int[]>> _directionsList = new List<Tuple<string, int[]>>();
        #endregion
        #region Page Creation and Generation

        /// <summary>
        /// subsequentStop is optional. When it is given, OnAppearing pushes that stop's details
        /// page, so a caller can land straight on a stop with this route page beneath it in the
        /// navigation stack.
        /// </summary>
        public SDPRoutesDetailPage(SDPRoute route, SDPTabbedView tabbedView, SDPStop subsequentStop = null)
        {
            //Page Settings
            NavigationPage.SetHasNavigationBar(this, false);
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;

            //Route Object and Parent Tabbed View
            _parentTabbedView = tabbedView;
            _route = route;
            _subsequentStop = subsequentStop;

            //Displays a Loading Screen
            ShowHUD(false);
            CreateUI();
            HideHUD();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Navigates only when the constructor was given a stop. The field is cleared straight
            // afterwards, so coming back from the stop page does not push it again.
            if (_subsequentStop != null)
            {
                GoToStopDetails(_subsequentStop);
                _subsequentStop = null;
            }
            // Logged on every appearance, including each return from a stop details page.
            Analytics.TrackEvent("Route Details Page");
        }

        /// <summary>
        /// Builds the root grid inside Task.Run and, after the await, passes it to AddMainGrid. Row
        /// 0 is sized Auto to fit the top bar, and row 1 is a star row that takes the remaining
        /// height for the body. The constructor calls this, and so does each successful refresh,
        /// which rebuilds every view from the current _route.
        /// </summary>
        private async void CreateUI()
        {
            _mainGrid = await Task.Run(() =>
            {
                //Background
                CreateBackground();

                var returnMe  = new SDPGrid(0)
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                //Define Rows and Columns
                returnMe.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                returnMe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                returnMe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            
                //Generate Grid TopBar and Row Views
                var topBar = CreateTopBar();
                returnMe.Children.Add(topBar, 0, 0);
                var body = CreateBody();
                returnMe.Children.Add(body, 0, 1);
                return returnMe;
            });
            // Runs after the await, on the context that called CreateUI.
            AddMainGrid(_mainGrid);
        }

        /// <summary>
        /// Columns are star, auto, star, so the two outer columns split the leftover width equally
        /// and the title stays centred whatever the icon widths are. _directionsList is refilled
        /// first because the map button's visibility and the picker's items are both read from it
        /// while this method runs.
        /// </summary>
        private SDPGrid CreateTopBar()
        {
            var topBar = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center
            };

            //defines 3 columns- Back Button, Title, Directions Button
            topBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // A fixed 50-unit row gives the bar a constant height.
            topBar.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });

            //Tap gesture for the back button
            var tapBackGesture = new TapGestureRecognizer();
            // The back arrow pops this page off the navigation stack.
            tapBackGesture.Tapped += (sender, e) =>
            {
                GoBack();
            };

            //Back Button Label
            var backButton = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = FontAwesomeIcons.ArrowLeft,
                HeightRequest = 25,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * .03, 0, 0, 0),
                FontSize = SDPLabel.ExtraLarge(),
            };
            // The arrow text is a Font Awesome glyph, so it renders as intended only with the
            // solid Font Awesome font set here.
            backButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            backButton.GestureRecognizers.Add(tapBackGesture);

            //Title Label
            var title = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = "Route Details",
                CharacterSpacing = 1.5,            
                FontSize = SDPLabel.ExtraLarge(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };

            //Directions Button
            CreateDirectionsOptionsList();
            var tapGesture = new TapGestureRecognizer();
            // A tap on the map icon focuses the hidden picker in MapButton_Tapped.
            tapGesture.Tapped += (sender, e) =>
            {
                MapButton_Tapped();
            };
            // Hidden when no direction groups were built. For example, the list is empty when
            // every non-removed stop is numbered 0 or 999.
            var mapButton = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = "\uF5A0",
                HeightRequest = 25,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * .03, 0),
                FontSize = SDPLabel.ExtraLarge(),
                IsVisible = _directionsList.Count != 0
            };
            mapButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            mapButton.GestureRecognizers.Add(tapGesture);

            //invisible picker used to present the options
            _directionsPicker = new SDPPicker
            {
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
            // Scale and opacity are both animated to 0, and with zero width and height the picker
            // stays out of sight. IsVisible stays true so that MapButton_Tapped can still focus
            // it.
            _directionsPicker.ScaleTo(0);
            _directionsPicker.FadeTo(0);
            // On iOS, WhenFinished commits the selection only when the picker is dismissed, not
            // while the wheel scrolls, so SelectedIndex holds the final choice by the time
            // Unfocused fires.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(_directionsPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            // Unfocused fires on every dismissal, whether or not a choice was made; the handler
            // checks SelectedIndex to tell the two cases apart.
            _directionsPicker.Unfocused += (sender, e) =>
            {
                DirectionsPicker_Unfocused(sender, e);
            };
            
            //Add Components to TopBar
            topBar.Children.Add(backButton, 0, 0);
            topBar.Children.Add(title, 1, 0);
            topBar.Children.Add(mapButton, 2, 0);
            // The picker sits in column 2, under the same cell as the map button.
            topBar.Children.Add(_directionsPicker, 2, 0);
            return topBar;
        }

        /// <summary>
        /// Two rows: an Auto row for the white route summary card and a star row for the
        /// pull-to-refresh stop list, so the list gets whatever height the card leaves. Top to
        /// bottom, the card holds the name and stage, the dispatch time and trailer, the driver, an
        /// optional second driver, a divider and the load figures.
        /// </summary>
        private SDPGrid CreateBody()
        {
            //Seperating the body and list into two views so that the list resizes for 
            //Grid AND PullToRefreshLayout

            //Body Grid definition and components
            var returnMe = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
                RowSpacing = 0
            };
            returnMe.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            returnMe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            returnMe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            //Contains the Header Stuff
            var routeInfo = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                Margin = new Thickness(App.PageManager.ScreenWidth * .03),
                Padding = new Thickness(0),
            };
            routeInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            //Contains (Route Name) and (Route Status)
            SDPGrid header = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                ColumnSpacing = App.PageManager.ScreenWidth * .03,
                Margin = new Thickness(0, 0, 0, 4)
            };
            // The name takes a star column and the stage an Auto column, so the stage keeps its
            // natural width on the right and the name gets the rest.
            header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // Shows the route number and name joined by " - ", for example 12 and "North" give "12
            // - North". It wraps to at most two lines, then truncates with an ellipsis.
            var routeName = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = _route.RouteNumber + " - " + _route.RouteName,
                FontSize = SDPLabel.Medium(),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            // Uses the fixed MovedOut dark colour for every route, matching the trailer number
            // label; it does not vary with the route's own state.
            var routeStatus = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.MovedOut),
                Text = _route.GetNameForRouteStage(),
                FontSize = SDPLabel.Small(),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            header.Children.Add(routeName, 0, 0);
            header.Children.Add(routeStatus, 1, 0);

            //Contains (Dispatch Time) and (Trailer Number)
            SDPGrid dispatchTrailerName = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                ColumnSpacing = App.PageManager.ScreenWidth * .03,
                Margin = new Thickness(0, 0, 0, 4)
            };
            dispatchTrailerName.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            dispatchTrailerName.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            dispatchTrailerName.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // "ddd" gives the culture's abbreviated day name, and HH is a 24-hour clock, so a 2:05
            // pm dispatch ends in "14:05".
            var dispatch = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Dispatch: " + _route.AdjustedDispatchTime.ToString("ddd") + ", " + _route.AdjustedDispatchTime.ToString("MM/dd HH:mm"),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };
            dispatchTrailerName.Children.Add(dispatch, 0, 0);
            var trailerNumber = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.MovedOut),
                Text = _route.TrailerNumber,
                FontSize = SDPLabel.Small(),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            dispatchTrailerName.Children.Add(trailerNumber, 1, 0);

            //Contains (Driver Name) and (Second Driver Name)
            var driverOne = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Assigned Driver: " + _route.AssignedDriverName,
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };
            // Text comes from the route. The label is added to the card below only when that text
            // is not the empty string.
            var driverTwo = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = _route.AssignedHelperOrSecondaryDriver(),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };

            //Contains (Divider 1) a boxview used to seperate sections
            var divider1 = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetBlackColor()
            };

            //Contains (Weight), (Cubes), (Cases), (Stops)
            var routeLoadData = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 4, 0, 0)
            };
            routeLoadData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            routeLoadData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            routeLoadData.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            routeLoadData.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // N0 rounds to whole numbers with group separators, so a weight of 12345.6 shows as
            // "12,346 LBs" in an en-US culture; cases and cubes use the same format.
            var weight = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Weight: " + _route.TotalWeight.ToString("N0") + " LBs",
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };
            var cases = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Cases: " + _route.TotalCases.ToString("N0"),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };
            var cubes = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Cubes: " + _route.TotalCubes.ToString("N0"),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };
            var stops = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Stops: " + _route.NumberOfStops,
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };
            // Two-by-two layout: cases and stops on the first row, weight and cubes on the second.
            routeLoadData.Children.Add(cases, 0, 0);
            routeLoadData.Children.Add(stops, 1, 0);
            routeLoadData.Children.Add(weight, 0, 1);
            routeLoadData.Children.Add(cubes, 1, 1);

            //Create Route Info
            routeInfo.AddRowAndView(header, 1, GridUnitType.Auto);
            routeInfo.AddRowAndView(dispatchTrailerName, 1, GridUnitType.Auto);
            routeInfo.AddRowAndView(driverOne, 1, GridUnitType.Auto);
            // The second-driver row is skipped for an empty string, so no blank gap is left in the
            // card.
            if (driverTwo.Text != "")
            {
                routeInfo.AddRowAndView(driverTwo, 1, GridUnitType.Auto);
            }
            // The divider row uses an absolute size, so the black BoxView shows as a fixed rule
            // between the people and the load figures.
            routeInfo.AddRowAndView(divider1, 1, GridUnitType.Absolute);
            routeInfo.AddRowAndView(routeLoadData, 2, GridUnitType.Auto);

            //Add Components to Body
            var routeInfoHolder = new SDPFrame(0, ObjectIdentifierTypes.None)
            {
                Content = routeInfo,
                BorderColor = SDPColorMaker.GetTransparentColor(),
                HasShadow = false,
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Margin = new Thickness(App.PageManager.ScreenWidth * .03),
                CornerRadius = 0,
                Padding = new Thickness(0)
            };
            // The card goes into the Auto row 0 of the body.
            returnMe.Children.Add(routeInfoHolder, 0, 0);


            //Wrap the ListWrapper Grid with the thingy that does the refreshing
            var scrollView = new ScrollView();
            scrollView.VerticalOptions = LayoutOptions.StartAndExpand;
            scrollView.BackgroundColor = SDPColorMaker.GetTransparentColor();
            // CreateListGrid builds every stop row at once here, as part of the same layout pass.
            scrollView.Content = CreateListGrid();

            var refreshView = new PullToRefreshLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = scrollView,
                RefreshColor = SDPColorMaker.GetThemeDarkBlue(),
                IsPullToRefreshEnabled = true
            };

            // The command only sets IsRefreshing to true. The reload itself runs in
            // RefreshView_PropertyChanged, which watches that property, so a pull while a refresh
            // is already running changes nothing.
            refreshView.RefreshCommand = new Command(() =>
            {
                if (!refreshView.IsRefreshing)
                {
                    refreshView.IsRefreshing = true;
                }
            });
            // Every property change on the layout reaches the handler, which filters for
            // IsRefreshing.
            refreshView.PropertyChanged += (sender, e) =>
            {
                RefreshView_PropertyChanged(sender, e);
            };
            returnMe.Children.Add(refreshView, 0, 1);
            return returnMe;
        }
        /// <summary>
        /// Builds one row per entry of _route.RouteStops, which unlike the directions list includes
        /// removed stops. Each row is a coloured frame around a grid that holds a round stop-number
        /// badge, a white info frame whose labels depend on the kind of stop, and, for ordinary
        /// stops, a chevron. Stops numbered 0 and 999 become the "Dispatch" and "Return to Center"
        /// rows: they get a caption row, no customer details and no chevron, and tapping them opens
        /// nothing because GoToStopDetails ignores those numbers.
        /// </summary>
        private SDPGrid CreateListGrid()
        {
            //Actual Stop List
            var routeList = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnSpacing = 0,
                RowSpacing = App.PageManager.ScreenWidth * .03,
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };
            routeList.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            //Create Individual Stops
            for (int i = 0; i < _route.RouteStops.Count; i++)
            {
                // Declared inside the loop, so each tap handler below captures its own stop rather
                // than the last one in the list.
                SDPStop currentStop = _route.RouteStops[i];

                //Stop Number
                var stopNumberLabel = new SDPLabel(i, ObjectIdentifierTypes.None)
                {
                    Text = currentStop.StopNumber.ToString(),
                    TextColor = currentStop.RoutePlanModificationTypeId == (int)SDPRouteModificationTypes.MovedOut || currentStop.RoutePlanModificationTypeId == (int)SDPRouteModificationTypes.Removed ? SDPColorMaker.GetDarkGreyColor() : SDPColorMaker.GetWhiteColor(),
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = SDPLabel.Normal()
                };
                // At 40x40 with a CornerRadius of 20, half the side, the badge is drawn as a
                // circle.
                var stopNumberFrame = new SDPFrame(0, ObjectIdentifierTypes.None)
                {
                    Content = stopNumberLabel,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    BackgroundColor = currentStop.RoutePlanModificationTypeId == (int)SDPRouteModificationTypes.MovedOut || currentStop.RoutePlanModificationTypeId == (int)SDPRouteModificationTypes.Removed ? SDPColorMaker.GetLightGreyColor() : SDPColorMaker.GetThemeDarkBlue(),
                    BorderColor = currentStop.RoutePlanModificationTypeId == (int)SDPRouteModificationTypes.MovedOut || currentStop.RoutePlanModificationTypeId == (int)SDPRouteModificationTypes.Removed ? SDPColorMaker.GetLightGreyColor() : SDPColorMaker.GetThemeDarkBlue(),
                    CornerRadius = 20,
                    HasShadow = false
                };

                //Gesture
                var tapGestureRecognizer = new TapGestureRecognizer();
                // This recognizer is added to the badge here and to the info frame further down,
                // so a tap on either one opens this stop's details.
                tapGestureRecognizer.Tapped += (sender, e) =>
                {
                    GoToStopDetails(currentStop);
                };
                stopNumberFrame.GestureRecognizers.Add(tapGestureRecognizer);

                //Label
                var customerNameLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = currentStop.CustomerName,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                };

                //Label
                var scheduledTimeLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = "Schedule: " + currentStop.AdjustedDeliveryDateTime.ToString("MM/dd HH:mm"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                };

                //Label
                var arrivalTimeLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = "Actual: " + currentStop.TelogisArrivalDeliveryDateTime.ToString("MM/dd HH:mm"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                };

                //Label
                var departureTimeLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = "Actual: " + currentStop.TelogisDepartureDeliveryDateTime.ToString("MM/dd HH:mm"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                };

                //Label
                var customerAddressLabel = new SDPLabel(i, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = currentStop.Address,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.None
                };

                //Label
                string cityState = "";
                // City alone, or "City, State" when both are set. A state with no city leaves the
                // label empty. For example, City "Springfield" and State "IL" give "Springfield,
                // IL".
                if (!SDPStringSugar.IsStringWhitespaceOrEmpty(currentStop.City))
                {
                    cityState += currentStop.City;
                    if (!SDPStringSugar.IsStringWhitespaceOrEmpty(currentStop.State))
                    {
                        cityState += ", " + currentStop.State;
                    }
                }
                var cityStateLabel = new SDPLabel(i, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = cityState,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.None
                };

                //Label
                var customerNumberLabel = new SDPLabel(i, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = "Customer: " + currentStop.BillTo + "-" + currentStop.ShipTo.ToString("000"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.None
                };

                //Label
                var numberOfCasesWeightLabel = new SDPLabel(i, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = currentStop.Cases + " CS | " + currentStop.Weight + " LBs",
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.None
                };

                //Stack vertically to put tags and address in
                var stopInfoStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IsClippedToBounds = false,
                    Spacing = App.PageManager.ScreenWidth * .01
                };

                //Put Tags and Address into frame
                var stopInfo = new SDPFrame(0, ObjectIdentifierTypes.None)
                {
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    Content = stopInfoStack
                };

                // Tags go first in the stack: the modification tag, then the no-order tag, then
                // the time and customer labels.
                if (currentStop.IsModified())
                {
                    var tag = new SDPLabel(0, ObjectIdentifierTypes.None)
                    {
                        TextColor = SDPColorMaker.getDarkColorForRouteModificationType(currentStop.RoutePlanModificationTypeId),
                        Text = currentStop.ModifiedTypeString().ToUpper(),
                        LineBreakMode = LineBreakMode.NoWrap,
                        FontSize = SDPLabel.Normal(),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        FontAttributes = FontAttributes.Bold
                    };
                    stopInfoStack.Children.Add(tag);
                }
                // A stop counts as no-order when NoOrder is 1 and OrderNumber is 0. Its tag is
                // black while the stop still carries cases or weight, and uses the Removed dark
                // colour otherwise. Further down, its wrapper and holder also take the Removed
                // colours.
                if (currentStop.NoOrder == 1 && currentStop.OrderNumber == 0)
                {
                    var tag = new SDPLabel(0, ObjectIdentifierTypes.None)
                    {
                        TextColor = (currentStop.Cases > 0 || currentStop.Weight > 0) ? SDPColorMaker.GetBlackColor() : SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.Removed),
                        Text = currentStop.NoOrderString().ToUpper(),
                        LineBreakMode = LineBreakMode.NoWrap,
                        FontSize = SDPLabel.Normal(),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        FontAttributes = FontAttributes.Bold
                    };
                    stopInfoStack.Children.Add(tag);
                }
                // Ordinary stops show the customer name, the schedule and the arrival time; the 0
                // and 999 rows show the schedule and the departure time instead.
                if (currentStop.StopNumber != 0 && currentStop.StopNumber != 999)
                {
                    stopInfoStack.Children.Add(customerNameLabel);
                    stopInfoStack.Children.Add(scheduledTimeLabel);
                    // The arrival line is left out when the time formats as "01/01 00:00", which
                    // is how DateTime's default value formats with this pattern.
                    if (currentStop.TelogisArrivalDeliveryDateTime.ToString("MM/dd HH:mm") != "01/01 00:00")
                    {
                        stopInfoStack.Children.Add(arrivalTimeLabel);
                    }
                }
                else
                {
                    stopInfoStack.Children.Add(scheduledTimeLabel);
                    // The departure line uses the same rule, checking the departure time instead.
                    if (currentStop.TelogisDepartureDeliveryDateTime.ToString("MM/dd HH:mm") != "01/01 00:00")
                    {
                        stopInfoStack.Children.Add(departureTimeLabel);
                    }
                }
                if (currentStop.StopNumber != 0 && currentStop.StopNumber != 999)
                {
                    stopInfoStack.Children.Add(customerAddressLabel);
                    stopInfoStack.Children.Add(cityStateLabel);
                    // The customer line pads ShipTo to three digits, so BillTo 1234 with ShipTo 7
                    // shows as "Customer: 1234-007".
                    stopInfoStack.Children.Add(customerNumberLabel);
                }
                // The cases and weight line, such as "40 CS | 1200 LBs", appears only for ordinary
                // stops that are neither MovedOut nor Removed.
                if (currentStop.StopNumber != 0 && currentStop.StopNumber != 999 && 
                    currentStop.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.MovedOut && currentStop.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.Removed)
                {
                    stopInfoStack.Children.Add(numberOfCasesWeightLabel);
                }
                // Shares the badge's recognizer, so a tap anywhere on the info text opens the same
                // details page.
                stopInfo.GestureRecognizers.Add(tapGestureRecognizer);

                //Shows Stops in a grid
                var stopWrapper = new SDPGrid(i)
                {
                    BackgroundColor = SDPColorMaker.getColorForRouteModificationType(currentStop.RoutePlanModificationTypeId),
                    RowSpacing = 4,
                    Margin = new Thickness(1),
                    Padding = new Thickness(App.PageManager.ScreenWidth * .03 - 1)
                };
                // The no-order colour replaces the modification colour chosen above.
                if (currentStop.NoOrder == 1 && currentStop.OrderNumber == 0)
                {
                    stopWrapper.BackgroundColor = SDPColorMaker.getColorForRouteModificationType((int)SDPRouteModificationTypes.Removed);
                }
                // Columns are weighted 2:6:1, so the badge, the info and the chevron take 2/9, 6/9
                // and 1/9 of the width.
                stopWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                stopWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
                stopWrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                stopWrapper.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                // Row index for the badge and the info: 0 normally, and 1 when a caption row sits
                // above them.
                int rowLocation = 0;
                // The 0 and 999 rows get an extra Auto row. The caption goes in row 0 and spans
                // the badge and info columns: "Dispatch" for 0, "Return to Center" for 999.
                if (currentStop.StopNumber == 0 || currentStop.StopNumber == 999)
                {
                    stopWrapper.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    var dispatchReturn = new SDPLabel(i, ObjectIdentifierTypes.None)
                    {
                        TextColor = SDPColorMaker.GetBlackColor(),
                        Text = currentStop.StopNumber == 0 ? "Dispatch" : "Return to Center",
                        LineBreakMode = LineBreakMode.NoWrap,
                        FontSize = SDPLabel.Normal(),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        FontAttributes = FontAttributes.Bold
                    };
                    stopWrapper.Children.Add(dispatchReturn, 0, rowLocation);
                    Grid.SetColumnSpan(dispatchReturn, 2);
                    rowLocation = 1;
                }
                //add stops and arrow to list
                stopWrapper.Children.Add(stopNumberFrame, 0, rowLocation);
                stopWrapper.Children.Add(stopInfo, 1, rowLocation);
                // Only ordinary stops get the chevron. They never get a caption row, so placing it
                // in row 0 lines it up with their badge and info.
                if (currentStop.StopNumber != 0 && currentStop.StopNumber != 999)
                {
                    // Chevron Label
                    var chevronLabel = new SDPLabel(i, ObjectIdentifierTypes.None)
                    {
                        Text = "\uF054",
                        TextColor = SDPColorMaker.GetLightGreyColor(),
                        FontSize = SDPLabel.Large(),
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * .03, 0),
                    };
                    chevronLabel.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

                    
                    //Invisible Hit Box
                    var hitBoxHolder = new SDPFrame(i, ObjectIdentifierTypes.None)
                    {
                        BackgroundColor = SDPColorMaker.GetTransparentColor(),
                        BorderColor = SDPColorMaker.GetTransparentColor(),
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        Content = chevronLabel,
                        HasShadow = false
                    };
                    var tapHiddenHitboxGesture = new TapGestureRecognizer();
                    tapHiddenHitboxGesture.Tapped += (sender, e) =>
                    {
                        GoToStopDetails(currentStop);
                    };
                    hitBoxHolder.GestureRecognizers.Add(tapHiddenHitboxGesture);
                    stopWrapper.Children.Add(hitBoxHolder, 2, 0);
                }


                //Defines Stop Item in a frame with a color
                var stopItemHolder = new SDPFrame(0, ObjectIdentifierTypes.None)
                {
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = SDPColorMaker.getDarkColorForRouteModificationType(currentStop.RoutePlanModificationTypeId),
                    CornerRadius = 0,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    Margin = new Thickness(App.PageManager.ScreenWidth * .03, 0),
                    Content = stopWrapper
                };
                // The no-order colour again replaces the modification colour on the outer frame.
                if (currentStop.NoOrder == 1 && currentStop.OrderNumber == 0)
                {
                    stopItemHolder.BackgroundColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.Removed);
                }
                //Defines the thickness of the route item and the height for the empty stops method
                routeList.AddRowAndView(stopItemHolder, App.PageManager.ScreenHeight * .15, GridUnitType.Auto);
            }
            // The finished grid becomes the ScrollView content in CreateBody.
            return routeList;
        }
        #endregion
        #region Events

        /// <summary>
        /// Called inside the Task.Run in CreateUI. It paints the bottom inset area the same grey as
        /// the body.
        /// </summary>
        private void CreateBackground()
        {
            SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeBackgroundGrey());
        }

        /// <summary>
        /// Opens the hidden picker by focusing it; the choice is handled later, when the picker
        /// loses focus.
        /// </summary>
        private async void MapButton_Tapped()
        {
            if (_directionsList.Count == 0)
            {
                await MakeAlert("No Stops", "The Route you are viewing contains no stops to map.");
            }
            _directionsPicker.Focus();
        }

        private async void DirectionsPicker_Unfocused(object sender, EventArgs e)
        {
            //the picker was displayed via tap, and then the unfocus was triggered
            //when tapping anywhere else. So I need to check to see if an option was selected
            //before it was unfocused
            if (_directionsPicker.SelectedIndex == -1)
            {
                return;
            }
            // Item2 holds indices into NonRemovedRouteStops. The list is rebuilt from _route on
            // every CreateUI, so the indices match the route now held.
            var selectedTuple = (Tuple<string, int[]>)_directionsPicker.SelectedItem;
            // Cleared, so the picker opened again and dismissed without a choice asks nothing.
            _directionsPicker.SelectedIndex = -1;
            // Coordinates are kept in group order; LaunchMapApp makes the last one the destination
            // and any earlier ones waypoints.
            var locations = new List<Tuple<double, double>>();
            foreach (int stopIndex in selectedTuple.Item2)
            {
                locations.Add(new Tuple<double, double>(_route.NonRemovedRouteStops[stopIndex].Latitude, 
                    _route.NonRemovedRouteStops[stopIndex].Longitude));
            }
            // Two confirmations run in sequence. Answering No to the first or Cancel to the second
            // returns without opening anything.
            if(await DisplayAlert("Open Directions to " + selectedTuple.Item1 + "?", "", "Yes", "No"))
            {
                if (await DisplayAlert("Directions Disclaimer", "Directions are not truck specific. Talmemex does not endorse the driving instructions provided by any third party mapping service. The instructions presented may be inaccurate or represent a route not suited for your vehicle.", "Accept", "Cancel"))
                {
                    await LaunchMapApp(locations);
                }
            }
        }

        /// <summary>
        /// Runs on every property change of the refresh layout, but acts only when IsRefreshing turns
        /// true. On success the route is reloaded and the whole UI rebuilt. On failure an alert
        /// shows the error title and text, and an error report is also shown when an exception is
        /// attached.
        /// </summary>
        private async void RefreshView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(PullToRefreshLayout.IsRefreshing) && ((PullToRefreshLayout)sender).IsRefreshing)
            {
                // TalmemexCenterNo is parsed with int.Parse, so a non-numeric value throws here
                // instead of producing a failed result.
                LogicResult<SDPRoute> result = await App.RouteManager.GetRouteByRouteId(_route.RouteId, int.Parse(_route.TalmemexCenterNo));
                if (result.Successful)
                {
                    // Clearing _subsequentStop stops the rebuilt page from opening a stop again on
                    // a later OnAppearing.
                    _route = result.Model;
                    _subsequentStop = null;
                    ShowHUD(false);
                    // CreateUI rebuilds the top bar as well, so _directionsList and the picker
                    // reflect the reloaded stops.
                    CreateUI();
                    HideHUD();
                }
                else if (result.Exception != null)
                {
                    // With an exception, the error report and then the titled alert are shown,
                    // each awaited before the next.
                    await ErrorHandler.ErrorAlert(_parentTabbedView, result.Exception);
                    await MakeAlert(result.ErrorTitle, result.ErrorText);
                }
                else
                {
                    await MakeAlert(result.ErrorTitle, result.ErrorText);
                }
                // Ends the spinner on every outcome, so a failed refresh can be pulled again.
                ((PullToRefreshLayout)sender).IsRefreshing = false;
            }
        }

        /// <summary>
        /// The analytics event is logged on every call, including taps that reach the 0 and 999
        /// rows, but only other stop numbers push a details page. That page gets a location built
        /// from the stop's own center number, bill-to and ship-to values, plus the current route
        /// and tabbed view.
        /// </summary>
        private async void GoToStopDetails(SDPStop selectedStop)
        {
            Analytics.TrackEvent("Route Details Page: Individual Stop Tapped");
            if (selectedStop.StopNumber != 0 && selectedStop.StopNumber != 999)
            {
                SDPStopDetailsPage stopDetailsPage = new SDPStopDetailsPage(new SDPLocation()
                {
                    TalmemexCenterNo = selectedStop.TalmemexCenterNumber,
                    BillTo = selectedStop.BillTo,
                    ShipTo = selectedStop.ShipTo,
                    Stop = selectedStop
                }, _route, _parentTabbedView);
                await Navigation.PushAsync(stopDetailsPage);
            }
        }

        private async void GoBack()
        {
            // Pops this page, returning to whatever page pushed it.
            await Navigation.PopAsync();
        }

        //let the user drive given a set of stops
        private async Task LaunchMapApp(List<Tuple<double, double>> Locations)
        {
            // Each direction group holds one to three stops, so only those counts build a request;
            // an empty list returns at once.
            Analytics.TrackEvent("Route Details Page: Map Button Tapped");

            string request = "";
            switch (Locations.Count)
            {
                case 0:
                    return;
                case 1:
                    // The request is a Google Maps driving-directions URL.
                    // FormattableString.Invariant writes the doubles with a dot decimal separator
                    // in any culture, so 41.5 stays "41.5" rather than "41,5".
                    request = FormattableString.Invariant($"https://www.google.com/maps/dir/?api=1&destination={Locations[0].Item1},{Locations[0].Item2}&travelmode=driving");
                    break;
                case 2:
                    // With two stops, the second is the destination and the first the only
                    // waypoint.
                    request = FormattableString.Invariant($"https://www.google.com/maps/dir/?api=1&destination={Locations[1].Item1},{Locations[1].Item2}&travelmode=driving&waypoints={Locations[0].Item1},{Locations[0].Item2}");
                    break;
                case 3:
                    // With three stops, the third is the destination, and the first two are
                    // waypoints joined by %7C, the percent-encoded pipe.
                    request = FormattableString.Invariant($"https://www.google.com/maps/dir/?api=1&destination={Locations[2].Item1},{Locations[2].Item2}&travelmode=driving&waypoints={Locations[0].Item1},{Locations[0].Item2}%7C{Locations[1].Item1},{Locations[1].Item2}");
                    break;
            }
            // The URL opens only when the platform reports that it can handle it; otherwise
            // nothing happens and no message is shown.
            if (await Launcher.CanOpenAsync(request))
            {
                await Launcher.OpenAsync(request);
            }
        }

        /// <summary>
        /// Walks NonRemovedRouteStops and groups consecutive stops into menu entries of up to
        /// three. A 999 stop in the second or third slot shortens a group, and a 0 or 999 in the
        /// first slot is skipped one step at a time. Example with stop numbers [0,1,2,3,4,999]:
        /// index 0 is skipped. Index 1 gives "Stops 1, 2 and 3" with indices {1,2,3} and moves to
        /// 4. Index 4 sees 999 next and no index 6, giving "Stop 4" with {4}. The loop then ends.
        /// </summary>
        private void CreateDirectionsOptionsList()
        {
            // Each rebuild (pull-to-refresh) makes the list again from the reloaded route.
            _directionsList.Clear();
            int i = 0;
            while (i < _route.NonRemovedRouteStops.Count)
            {
                SDPStop stopOne = _route.NonRemovedRouteStops[i];
                SDPStop stopTwo = null;
                // Count - 1 >= i + 1 is a bounds check meaning index i+1 exists; the next check
                // does the same for i+2.
                if(_route.NonRemovedRouteStops.Count - 1 >= i + 1)
                {
                    // A 999 entry is never put into a group as a second or third stop.
                    stopTwo = _route.NonRemovedRouteStops[i+1].StopNumber == 999 ? null : _route.NonRemovedRouteStops[i+1];
                }
                SDPStop stopThree = null;
                if (_route.NonRemovedRouteStops.Count - 1 >= i + 2)
                {
                    stopThree = _route.NonRemovedRouteStops[i+2].StopNumber == 999 ? null : _route.NonRemovedRouteStops[i+2];
                
                }

                //skip the dispatch and return-to-center entries
                if (stopOne.StopNumber != 999 && stopOne.StopNumber != 0)
                {
                    // "Stop" becomes "Stops" only when a second stop joins the group.
                    string directionsString = "Stop";
                    if (stopTwo != null)
                    {
                        directionsString += "s ";
                        directionsString += stopOne.StopNumber;
                        if (stopThree != null)
                        {
                            directionsString += ", " + stopTwo.StopNumber + " and " + stopThree.StopNumber;
                            _directionsList.Add(new Tuple<string, int[]>(directionsString, new int[]{ i,i+1,i+2}));
                        }
                        else
                        {
                            directionsString += " and " + stopTwo.StopNumber;
                            _directionsList.Add(new Tuple<string, int[]>(directionsString, new int[] { i, i + 1 }));
                        }
                    }
                    else
                    {
                        directionsString += " " + stopOne.StopNumber;
                        _directionsList.Add(new Tuple<string, int[]>(directionsString, new int[] { i }));
                    }
                    // Moves three ahead after every group that was added, whatever its size.
                    i = i + 3;
                }
                else
                {
                    // A dispatch or return entry advances one index, so the next group can start
                    // right after it.
                    i++;
                }
            }
        }
        #endregion
    }
}
