/*
 * Shows a searchable, filterable list of route cards inside one tab of a tabbed view. The
 * constructor builds a sliding filter panel and the main page, then Initialize runs a first
 * Search. Search turns the panel's controls into a server query, filters the result through the
 * route manager, stores it in _routeList and hands it to DisplayRoutes, which applies the text box
 * and sort order and builds the cards. Card taps reach a detail page through GoToRouteDetails, and
 * bell taps go through SubscribeToRouteAtIndex, which looks the route up in _routeList.
 * MyRoutes_Toggled addresses panel rows by position, so the order in which CreateSlidingView adds
 * rows must stay fixed.
 */
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Training;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace evlabex._Scenes.Routes
{
    // Inherits from SDPTabbedContentView
    public class SDPRouteSearchPage : SDPTabbedContentView
    {
        #region Variables

        #region UI
        #region General UI Variables
        /// <summary>
        /// Three-row page grid: the top bar, a one-unit divider that CreateTopBar places itself,
        /// and the body. The grid must exist before CreateTopBar runs, because that method adds to
        /// it directly.
        /// </summary>
        private SDPGrid _mainGrid;
        /// <summary>
        /// Panel that slides over the page to hold the search filters. FilterButton_Tapped shows
        /// it, and the dismiss arrow and the Search button hide it with animation. Initialize hides
        /// it instantly.
        /// </summary>
        private SDPSlidingView _slidingView;

        /// <summary>
        /// Holds the filter controls, one per row. CreateSlidingView replaces this initial
        /// instance. MyRoutes_Toggled addresses the rows it ends up with by index, so inserting,
        /// removing or reordering rows there shifts those indexes.
        /// </summary>
        private SDPGrid _slidingViewSearchParameterGrid = new SDPGrid(0);

        /// <summary>
        /// Index 0 keeps routes in dispatch-time order. Index 1 orders them by route number, both
        /// in DisplayRoutes and through the sort key that Search sends to FilterRoutes.
        /// </summary>
        private Picker _sortPicker;
        private ScrollView _mainScrollingView;
        /// <summary>
        /// Pull-to-refresh wrapper around the card list. Its IsRefreshing property triggers a
        /// search: RefreshView_PropertyChanged starts Search when the property turns true, and
        /// Search sets it back to false when it ends.
        /// </summary>
        private PullToRefreshLayout _refreshView;
        #endregion

        #region Search Option UI Variables

        /// <summary>
        /// Created only for drivers, so it stays null for other users. Search checks for null
        /// before reading it, and Initialize touches it only in the driver branch.
        /// </summary>
        private SDPSwitch _myRoutesToggle;

        private SDPSwitch _subscribedRoutesToggle;

        /// <summary>
        /// Starts on, so empty routes are hidden unless the user turns the switch off. Its state
        /// matters only when Search passes it to FilterRoutes.
        /// </summary>
        private SDPSwitch _noCustomerRoutesToggle;

        /// <summary>
        /// Label whose colour Search turns red when no center is selected and resets on the next
        /// search that has a center.
        /// </summary>
        private SDPLabel _centerPickerLabel;
        /// <summary>
        /// Lists the user's centers by CenterName. A selected index of -1 makes Search stop with an
        /// alert before any request is made.
        /// </summary>
        private Picker _centerPicker;

        /// <summary>
        /// Route name or number typed by the user. Search sends it as typed. MyRoutes_Toggled
        /// disables and clears it, keeping the old text in SavedText.
        /// </summary>
        private SDPEntry _routeNumberEntry;

        /// <summary>
        /// Each date picker is paired with the time picker below it. Date plus time of day gives
        /// one moment, and both the focus validators and Search work from those two moments.
        /// </summary>
        private SDPDatePicker _startDatePicker;
        private SDPTimePicker _startTimePicker;

        private SDPDatePicker _endDatePicker;
        private SDPTimePicker _endTimePicker;

        /// <summary>
        /// Bill To and Ship To accept digits only, which BillToShipToEntry_TextChanged enforces.
        /// Blank or whitespace text is sent to the search as null.
        /// </summary>
        private SDPEntry _billToEntry;

        private SDPEntry _shipToEntry;
        private StackLayout _shipToStack;

        /// <summary>
        /// This row, the Ship To row and the route number row are the three that MyRoutes_Toggled
        /// collapses and restores.
        /// </summary>
        private StackLayout _billToStack;
        private StackLayout _routeNumberStack;

        private StackLayout _sortPickerStack;
        #endregion
        #endregion

        /// <summary>
        /// Hidden together with _searchEntry when the last list passed to DisplayRoutes had no
        /// routes. Tapping it re-filters _routeList locally.
        /// </summary>
        private SDPLabel _searchIcon;
        private SDPTabbedView _parentTabbedView;
        /// <summary>
        /// Text filter over the shown results. DisplayRoutes reads it on every display, so changing
        /// it has no effect until the search icon or the clear button is tapped.
        /// </summary>
        private SDPEntry _searchEntry;
        /// <summary>
        /// Clear button for the text filter. It is visible only while _searchEntry has text.
        /// </summary>
        private SDPFrame _searchXFrame;

        #region Logic
        /// <summary>
        /// Routes from the last successful search, in the order FilterRoutes returned them.
        /// DisplayRoutes sorts a copy and does not reorder this list. Bell taps index into it and
        /// GoToRouteDetails searches it by route id, so it must hold every route that has a card on
        /// screen.
        /// </summary>
        private List<SDPRoute> _routeList = new List<SDPRoute>();
        /// <summary>
        /// Cache of the user's subscriptions, passed to FilterRoutes on each search. Null or empty
        /// means Search fetches them again. SubscribeToRouteAtIndex sets it to null after a
        /// successful change.
        /// </summary>
        private List<SDPLiteRoute> _subscribedRoutes = new List<SDPLiteRoute>();

        /// <summary>
        /// Heights of the filter grid rows, captured right after the grid is built.
        /// MyRoutes_Toggled uses them to restore rows it collapsed to zero height.
        /// </summary>
        private readonly List<GridLength> _slidingViewGridRowHeights = new List<GridLength>();

        /// <summary>
        /// Set when the subscriptions request returns a status other than OK. Cards built while it
        /// is set get an invisible bell with no tap handler. Each Search resets it to false before
        /// deciding again.
        /// </summary>
        private bool _hideAllBellIcons;

        #region Modal Props

        /// <summary>
        /// Training pop-ups, created in sequence by PushModalOne through PushModalSix. Each field
        /// keeps the latest instance of its step.
        /// </summary>
        private SDPTrainingPopUpPage _routesSearchTrainingModalTwo;
        private SDPTrainingPopUpPage _routesSearchTrainingModalOne;
        private SDPTrainingPopUpPage _routesSearchTrainingModalThree;
        private SDPTrainingPopUpPage _routesSearchTrainingModalFour;
        private SDPTrainingPopUpPage _routesSearchTrainingModalFive;
        private SDPTrainingPopUpPage _routesSearchTrainingModalSix;
        #endregion

        #region Preferences
        /// <summary>
        /// One-time hint flags for turning a route's notifications on or off. Each starts true and
        /// is refreshed from stored preferences on the first matching bell tap. Once the stored
        /// value is false, the flag becomes false and stays false for the life of the page.
        /// </summary>
        private bool _showBellButtonONDescription = true;
        private bool _showBellButtonOFFDescription = true;

        /// <summary>
        /// True until a search succeeds. While it is true, an empty list shows a transparent prompt
        /// card asking the user to use the filter icon, instead of a white No Routes Found card.
        /// </summary>
        private bool _firstTimeOnRouteSearchPage = true;
        #endregion
        #endregion

        #endregion

        #region Constructor
        // Constructor      
        public SDPRouteSearchPage(SDPTabbedView ParentTabbedView, int tabIndex)
        {
            // Hides the navigation bar, then registers this page with its tabbed view before
            // keeping its own reference for the detail pages it pushes.
            NavigationPage.SetHasNavigationBar(this, false);

            SetParentTabbedView(ParentTabbedView, tabIndex);
            _parentTabbedView = ParentTabbedView;

            // Training mode is turned off and a fresh progress array of 16 flags is created each
            // time the page is built. The training checks in Initialize and in the Push0 handler
            // read this state.
            App.CredentialManager.CurrentUser.InTrainingMode = false;
            SDPTrainingVM.CreateNewTrainingProgressArray(16);

            // The panel is built before the page body, and Initialize needs both because it
            // touches the toggles and the pull-to-refresh view. Initialize is async void, so the
            // constructor returns while the first search is still running.
            CreateSlidingView();
            CreateUI();

            Initialize();
        }
        #endregion

        #region UI Methods

        #region Core UI Methods
        // Sets up the sliding filter panel       
        private void CreateSlidingView()
        {
            _slidingView = new SDPSlidingView(this);

            // Two columns: a one-unit dark grey edge line in column 0, and the scrolling filter
            // panel filling the rest of the width.
            SDPGrid slidingViewMasterGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            slidingViewMasterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
            slidingViewMasterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            slidingViewMasterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            _slidingView.AddSlidingContentView(slidingViewMasterGrid);

            var blankSideBox = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
                Margin = new Thickness(0, 0, 0, 0)
            };
            slidingViewMasterGrid.Children.Add(blankSideBox, 0, 0);

            // Side padding is 3% of screen width. Top padding is the safe-area top inset, and
            // bottom padding is the bottom inset plus 3% of width. On a 400-unit-wide screen with
            // a 34-unit bottom inset, that gives 12 at the sides and 46 at the bottom.
            _slidingViewSearchParameterGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.SafeAreaInsets.Top, App.PageManager.ScreenWidth * 0.03, App.PageManager.SafeAreaInsets.Bottom + App.PageManager.ScreenWidth * 0.03),
                Margin = new Thickness(0)
            };

            var scrollView = new ScrollView
            {
                Content = _slidingViewSearchParameterGrid,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Orientation = ScrollOrientation.Vertical
            };
            slidingViewMasterGrid.Children.Add(scrollView, 1, 0);

            _slidingViewSearchParameterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Creating Top Bar
            var topBar = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                VerticalOptions = LayoutOptions.Center
            };
            topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var dismissButton = new SDPLabel(0)
            {
                Text = "\uF061",
                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
                FontSize = SDPLabel.Large()
            };
            dismissButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            var dismissTap = new TapGestureRecognizer();
            dismissTap.Tapped += (sender, e) => DismissButton_Tapped(sender, e);
            dismissButton.GestureRecognizers.Add(dismissTap);

            var titleLabel = new SDPLabel(0)
            {
                Text = "Filters",
                FontSize = SDPLabel.Large(),
                TextColor = SDPColorMaker.GetThemeDarkBlue(),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            topBar.Children.Add(dismissButton, 2, 0);
            topBar.Children.Add(titleLabel, 1, 0);

            // Row 0 is the 50-unit header and row 1 is the one-unit divider that follows it. Every
            // later row index depends on these two coming first.
            _slidingViewSearchParameterGrid.AddRowAndView(topBar, 50, GridUnitType.Absolute);

            var localBox = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
                Margin = new Thickness(0, 0, 0, 0)
            };
            _slidingViewSearchParameterGrid.AddRowAndView(localBox, 1, GridUnitType.Absolute);

            // Creating Toggles
            if (App.CredentialManager.CurrentUser.IsDriver)
            {
                var myRoutesLabel = new SDPLabel(0)
                {
                    Text = "My Routes",
                    TextColor = SDPColorMaker.GetBlackColor(),
                    FontSize = SDPLabel.Normal(),
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0)
                };

                _myRoutesToggle = new SDPSwitch(0)
                {
                    IsToggled = false,
                    Margin = new Thickness(0),
                    OnColor = SDPColorMaker.GetThemeDarkBlue(),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                var myRoutesStack = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    ColumnSpacing = 4,
                    Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
                };
                myRoutesStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                myRoutesStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                myRoutesStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                var myRoutesChildTap = new TapGestureRecognizer();
                // Tapping the label flips the switch, which raises Toggled just as a tap on the
                // switch itself would.
                myRoutesChildTap.Tapped += (sender, e) => _myRoutesToggle.IsToggled = !_myRoutesToggle.IsToggled;
                myRoutesLabel.GestureRecognizers.Add(myRoutesChildTap);

                _myRoutesToggle.Toggled += (sender, e) => MyRoutes_Toggled();
                _myRoutesToggle.Focused += (sender, e) => MyRoutesToggle_Focused(sender, e);

                myRoutesStack.Children.Add(myRoutesLabel, 0, 0);
                myRoutesStack.Children.Add(_myRoutesToggle, 1, 0);

                _slidingViewSearchParameterGrid.AddRowAndView(myRoutesStack, 1, GridUnitType.Auto);
            }

            var subscribedLabel = new SDPLabel(0)
            {
                Text = "My Alerts",
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            var subscribedTextLabelStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = 0
            };
            subscribedTextLabelStack.Children.Add(subscribedLabel);

            // My Alerts switch. Its value is passed to FilterRoutes on each search, together with
            // the cached subscriptions. Its Toggled handler does nothing, so a change is applied
            // only on the next search.
            _subscribedRoutesToggle = new SDPSwitch(0)
            {
                IsToggled = false,
                Margin = new Thickness(0),
                OnColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            var subscribedRoutesStack = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                ColumnSpacing = 4,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
            };
            subscribedRoutesStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            subscribedRoutesStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            subscribedRoutesStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            subscribedRoutesStack.Children.Add(subscribedTextLabelStack, 0, 0);
            subscribedRoutesStack.Children.Add(_subscribedRoutesToggle, 1, 0);

            var subscribedChildTap = new TapGestureRecognizer();
            subscribedChildTap.Tapped += (sender, e) => _subscribedRoutesToggle.IsToggled = !_subscribedRoutesToggle.IsToggled;
            subscribedLabel.GestureRecognizers.Add(subscribedChildTap);

            _subscribedRoutesToggle.Toggled += (sender, e) => SubscribedRoutes_Toggled();

            // Row for My Alerts (row 3 for drivers, row 2 otherwise). The Hide Empty Routes, sort
            // and center rows follow in that order.
            _slidingViewSearchParameterGrid.AddRowAndView(subscribedRoutesStack, 1, GridUnitType.Auto);

            var emptyRoutesLabel = new SDPLabel(0)
            {
                Text = "Hide Empty Routes",
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            var emptyTextLabelStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = 0
            };
            emptyTextLabelStack.Children.Add(emptyRoutesLabel);

            _noCustomerRoutesToggle = new SDPSwitch(0)
            {
                IsToggled = true,
                Margin = new Thickness(0),
                OnColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            var noCustomerRoutesStack = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                ColumnSpacing = 4,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
            };
            noCustomerRoutesStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            noCustomerRoutesStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            noCustomerRoutesStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            noCustomerRoutesStack.Children.Add(emptyTextLabelStack, 0, 0);
            noCustomerRoutesStack.Children.Add(_noCustomerRoutesToggle, 1, 0);

            var emptyChildTap = new TapGestureRecognizer();
            // As with the other switches, a tap on the label flips the switch, so the whole row
            // acts as the control.
            emptyChildTap.Tapped += (sender, e) => _noCustomerRoutesToggle.IsToggled = !_noCustomerRoutesToggle.IsToggled;
            emptyRoutesLabel.GestureRecognizers.Add(emptyChildTap);

            _noCustomerRoutesToggle.Toggled += (sender, e) => NoCustomerRoutes_Toggled();

            _slidingViewSearchParameterGrid.AddRowAndView(noCustomerRoutesStack, 1, GridUnitType.Auto);

            // Creating Sort By Picker
            _sortPickerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = 4,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
            };
            var sortPickerLabel = new SDPLabel(0)
            {
                Text = "Sort By  ",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            // Selecting index 0 here gives dispatch-time order by default. The
            // SelectedIndexChanged handler does nothing, so a new choice takes effect only at the
            // next display or search.
            _sortPicker = new SDPRouteSortPicker
            {
                ItemsSource = SDPRouteSortPicker.RouteSortByOptions,
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetBlackColor(),
                VerticalOptions = LayoutOptions.Center,
                Visual = VisualMarker.Material,
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                Title = "Sort By",
                Margin = new Thickness(0)
            };
            _sortPicker.Focused += (sender, e) => SortPicker_Focused(sender, e);
            _sortPicker.Unfocused += (sender, e) => SortPicker_Unfocused(sender, e);
            _sortPicker.SelectedIndexChanged += (sender, e) => SortPicker_SelectedIndexChanged(sender, e);
            _sortPicker.SelectedIndex = 0;
            // On iOS, the WhenFinished update mode commits the selection only when the picker is
            // dismissed, not while the wheel is turning.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(_sortPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            _sortPickerStack.Children.Add(_sortPicker);
            _slidingViewSearchParameterGrid.AddRowAndView(_sortPickerStack, 1, GridUnitType.Auto);

            // Creating Center Picker
            var centerPickerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = 4,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
            };
            _centerPickerLabel = new SDPLabel(0)
            {
                Text = "Center  ",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };

            _centerPicker = new SDPPicker
            {
                ItemsSource = App.CredentialManager.CurrentUserCenterList,
                ItemDisplayBinding = new Binding("CenterName"),
                VerticalOptions = LayoutOptions.Start,
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetBlackColor(),
                Title = "Center",
                Visual = VisualMarker.Material,
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                Margin = new Thickness(0)
            };

            // Preselects the user's default center if it is in the list, and otherwise the saved
            // center. If neither is found, FindIndex returns -1 and the picker stays empty, so
            // Search stops with the Center Selection Required alert.
            var user = App.CredentialManager.CurrentUser;
            if (App.CredentialManager.CurrentUserCenterList.Any(c => c.TalmemexCenterNo == user.DefaultCenter))
            {
                _centerPicker.SelectedIndex = App.CredentialManager.CurrentUserCenterList.FindIndex(0, c => c.TalmemexCenterNo == user.DefaultCenter);
            }
            else
            {
                _centerPicker.SelectedIndex = App.CredentialManager.CurrentUserCenterList.FindIndex(0, c => c.TalmemexCenterNo == user.SavedCenter);
            }

            _centerPicker.Focused += (sender, e) => CenterPicker_Focused(sender, e);
            _centerPicker.Unfocused += (sender, e) => CenterPicker_Unfocused(sender, e);
            _centerPicker.SelectedIndexChanged += (sender, e) => CenterPicker_SelectedIndexChanged(sender, e);

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(_centerPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            centerPickerStack.Children.Add(_centerPicker);
            _slidingViewSearchParameterGrid.AddRowAndView(centerPickerStack, 1, GridUnitType.Auto);

            // Creating Route Number Picker
            _routeNumberStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = 4,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.02, 0, App.PageManager.ScreenWidth * 0.03)
            };
            var routeNumberLabel = new SDPLabel(0)
            {
                Text = "Route Name or Number",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0)
            };
            _routeNumberEntry = new SDPEntry
            {
                Placeholder = "Enter Route Name or Number",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false,
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Default
            };
            _routeNumberEntry.TextChanged += (sender, e) => RouteNumberEntry_TextChanged(sender, e);
            _routeNumberEntry.Focused += (sender, e) => RouteNumberEntry_Focused(sender, e);
            _routeNumberStack.Children.Add(routeNumberLabel);
            _routeNumberStack.Children.Add(_routeNumberEntry);
            // Route number row, row 7 for drivers. MyRoutes_Toggled collapses it by that index.
            _slidingViewSearchParameterGrid.AddRowAndView(_routeNumberStack, 1, GridUnitType.Auto);

            // creating departingUI
            var departingStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.02, 0, 0)
            };
            var departingLabel = new SDPLabel(0)
            {
                Text = "Departing",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0)
            };
            departingStack.Children.Add(departingLabel);
            _slidingViewSearchParameterGrid.AddRowAndView(departingStack, 1, GridUnitType.Auto);

            // Both date rows share one grid. Row 0 holds Between with the start date and time, and
            // row 1 holds And with the end date and time.
            var dateTimeAreaGrid = new SDPGrid(0)
            {
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                RowSpacing = (App.PageManager.ScreenWidth * 0.03) + 5,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };
            dateTimeAreaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dateTimeAreaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            dateTimeAreaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dateTimeAreaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            dateTimeAreaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var betweenLabel = new SDPLabel(0)
            {
                Text = "Between:",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center
            };

            // Default window: drivers get yesterday 09:00 to two days ahead 12:00. Other users get
            // today, from the whole hour two hours ago to the whole hour six hours ahead. For a
            // non-driver at 14:37 that is today 12:00 to today 20:00, because only Hours is kept
            // and the minutes are dropped.
            _startDatePicker = new SDPDatePicker
            {
                Date = !App.CredentialManager.CurrentUser.IsDriver ? DateTime.Today : DateTime.Today.AddDays(-1),
                PreviousDateValue = !App.CredentialManager.CurrentUser.IsDriver ? DateTime.Today : DateTime.Today.AddDays(-1),
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetBlackColor()
            };
            _startDatePicker.DateSelected += (sender, e) => StartDatePicker_DateSelected(sender, e);
            // Dates are checked on focus changes through StartDatePicker_PropertyChanged. The
            // DateSelected handler does nothing.
            _startDatePicker.PropertyChanged += (sender, e) => StartDatePicker_PropertyChanged(sender, e);

            _startTimePicker = new SDPTimePicker
            {
                VerticalOptions = LayoutOptions.Start,
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetBlackColor(),
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                Time = !App.CredentialManager.CurrentUser.IsDriver ? new TimeSpan(DateTime.Now.AddHours(-2).TimeOfDay.Hours, 0, 0) : new TimeSpan(9, 0, 0),
                Format = "HH:mm",
                PreviousTimeValue = !App.CredentialManager.CurrentUser.IsDriver ? new TimeSpan(DateTime.Now.AddHours(-2).TimeOfDay.Hours, 0, 0) : new TimeSpan(9, 0, 0)
            };
            _startTimePicker.PropertyChanged += (sender, e) => StartTimePicker_PropertyChanged(sender, e);

            dateTimeAreaGrid.Children.Add(betweenLabel, 0, 0);
            dateTimeAreaGrid.Children.Add(_startDatePicker, 1, 0);
            dateTimeAreaGrid.Children.Add(_startTimePicker, 2, 0);

            var andStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = App.PageManager.ScreenWidth * 0.03,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.02, 0, App.PageManager.ScreenWidth * 0.03)
            };

            var andLabel = new SDPLabel(0)
            {
                Text = "And:",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center
            };

            var timeAndStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = App.PageManager.ScreenWidth * 0.03,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.02, 0, App.PageManager.ScreenWidth * 0.03)
            };

            // End date matches the start rules: two days ahead for drivers, today for others. The
            // validators reject any edit that makes the end moment earlier than the start.
            _endDatePicker = new SDPDatePicker
            {
                Date = App.CredentialManager.CurrentUser.IsDriver ? DateTime.Today + TimeSpan.FromDays(2) : DateTime.Today,
                PreviousDateValue = App.CredentialManager.CurrentUser.IsDriver ? DateTime.Today + TimeSpan.FromDays(2) : DateTime.Today,
                VerticalOptions = LayoutOptions.Start,
                FontSize = SDPLabel.Normal(),
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                TextColor = SDPColorMaker.GetBlackColor()
            };
            _endDatePicker.DateSelected += (sender, e) => EndDatePicker_DateSelected(sender, e);
            _endDatePicker.PropertyChanged += (sender, e) => EndDatePicker_PropertyChanged(sender, e);

            // End time is 12:00 for drivers, and otherwise the whole hour six hours from now,
            // computed the same way as the start time.
            _endTimePicker = new SDPTimePicker
            {
                VerticalOptions = LayoutOptions.Start,
                FontSize = SDPLabel.Normal(),
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                TextColor = SDPColorMaker.GetBlackColor(),
                Time = !App.CredentialManager.CurrentUser.IsDriver ? new TimeSpan(DateTime.Now.AddHours(6).TimeOfDay.Hours, 0, 0) : new TimeSpan(12, 0, 0),
                Format = "HH:mm",
                PreviousTimeValue = !App.CredentialManager.CurrentUser.IsDriver ? new TimeSpan(DateTime.Now.AddHours(6).TimeOfDay.Hours, 0, 0) : new TimeSpan(12, 0, 0)
            };
            _endTimePicker.PropertyChanged += (sender, e) => EndTimePicker_PropertyChanged(sender, e);

            dateTimeAreaGrid.Children.Add(andLabel, 0, 1);
            dateTimeAreaGrid.Children.Add(_endDatePicker, 1, 1);
            dateTimeAreaGrid.Children.Add(_endTimePicker, 2, 1);

            _slidingViewSearchParameterGrid.AddRowAndView(dateTimeAreaGrid, 1, GridUnitType.Auto);

            // Ship To Bill To
            _billToStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = App.PageManager.ScreenWidth * 0.03,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
            };
            var billToLabel = new SDPLabel(0)
            {
                Text = "Bill To    ",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            // MaxLength caps the field at 10 characters. The numeric keyboard only suggests
            // digits; BillToShipToEntry_TextChanged rejects anything else.
            _billToEntry = new SDPEntry
            {
                Placeholder = "Enter Bill To",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
                MaxLength = 10,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false,
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Numeric
            };
            _billToEntry.TextChanged += (sender, e) => BillToShipToEntry_TextChanged(sender, e);
            _billToEntry.Focused += (sender, e) => BillToShipToEntry_Focused(sender, e);
            _billToStack.Children.Add(billToLabel);
            _billToStack.Children.Add(_billToEntry);
            // Bill To row, row 10 for drivers, collapsed by index in MyRoutes_Toggled.
            _slidingViewSearchParameterGrid.AddRowAndView(_billToStack, 1, GridUnitType.Auto);

            _shipToStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Spacing = App.PageManager.ScreenWidth * 0.03,
                Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03)
            };
            var shipToLabel = new SDPLabel(0)
            {
                Text = "Ship To  ",
                TextColor = SDPColorMaker.GetLighterTextColor(),
                FontSize = SDPLabel.Normal(),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            _shipToEntry = new SDPEntry
            {
                Placeholder = "Enter Ship To",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
                MaxLength = 10,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                BackgroundColor = SDPColorMaker.GetPickerBGColor(),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Numeric
            };
            _shipToEntry.TextChanged += (sender, e) => BillToShipToEntry_TextChanged(sender, e);
            _shipToEntry.Focused += (sender, e) => BillToShipToEntry_Focused(sender, e);
            _shipToStack.Children.Add(shipToLabel);
            _shipToStack.Children.Add(_shipToEntry);
            // Ship To row, row 11 for drivers. It is the only parameter row sized Star rather than
            // Auto, and its starting height is saved with the others below.
            _slidingViewSearchParameterGrid.AddRowAndView(_shipToStack, 1, GridUnitType.Star);

            var horizontalLocalBox = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
                Margin = new Thickness(0, 0, 0, 0)
            };
            _slidingViewSearchParameterGrid.AddRowAndView(horizontalLocalBox, 1, GridUnitType.Absolute);

            // Extra space below the Search button: a third of screen height on Android and a fifth
            // elsewhere. On an 800-unit-tall screen that is about 266.7 or 160. Adding the 60
            // units for the button makes its row 326.7 or 220 units tall.
            double searchMarginBottom = 0;
            if (Device.RuntimePlatform == Device.Android)
            {
                searchMarginBottom = App.PageManager.ScreenHeight / 3;
            }
            else
            {
                searchMarginBottom = App.PageManager.ScreenHeight / 5;
            }

            var searchLabel = new SDPLabel(0)
            {
                Text = "Search",
                CharacterSpacing = 1.5,
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The Search button is a frame with a tap recognizer. Its large bottom margin comes
            // from searchMarginBottom, and the row height below includes that margin.
            var searchFrame = new SDPFrame(0)
            {
                Content = searchLabel,
                BorderColor = SDPColorMaker.GetWhiteColor(),
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HasShadow = false,
                CornerRadius = 4,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, searchMarginBottom)
            };

            var searchButtonTap = new TapGestureRecognizer();
            searchButtonTap.Tapped += (sender, e) => SearchButton_Tapped(sender, e);
            searchFrame.GestureRecognizers.Add(searchButtonTap);

            _slidingViewSearchParameterGrid.AddRowAndView(searchFrame, (60 + searchMarginBottom), GridUnitType.Absolute);

            // Edit grid heights to save for re-animation if tap to remove toggles
            _slidingViewGridRowHeights.Clear();
            // Rows are indexed by the child count, so this relies on the panel holding one child
            // per row, as built above.
            for (int i = 0; i < _slidingViewSearchParameterGrid.Children.Count; i++)
            {
                _slidingViewGridRowHeights.Add(_slidingViewSearchParameterGrid.RowDefinitions[i].Height);
            }

            // The panel fills the whole page through parent-relative constraints. Initialize later
            // hides it instantly.
            this.Children.Add(_slidingView, widthConstraint: Constraint.RelativeToParent(p => p.Width), heightConstraint: Constraint.RelativeToParent(p => p.Height));
        }

        // Sets up the entirety of the UI Elements       
        private void CreateUI()
        {
            // Main grid for the page. CreateUI adds the top bar and body, and CreateTopBar adds
            // the divider itself.
            _mainGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Row 1 is one unit tall for the white divider that CreateTopBar adds. Row 2 takes the
            // remaining height for the search bar and the list.
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // CreateTopBar must run after _mainGrid is assigned, because it adds the divider
            // straight into _mainGrid at row 1.
            var topBar = CreateTopBar();
            _mainGrid.Children.Add(topBar, 0, 0);

            var body = CreateBody();
            _mainGrid.Children.Add(body, 0, 2);

            // Hands the finished grid to the base tabbed content view, which places it on the
            // page.
            AddMainGrid(_mainGrid);
        }

        /// <summary>
        /// Builds the dark blue header: logo on the left, title centred by Star, Auto, Star
        /// columns, and a filter button on the right that slides the panel in. It also places the
        /// white divider into _mainGrid as a side effect.
        /// </summary>
        private SDPGrid CreateTopBar()
        {
            var topBar = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center
            };
            topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            var topStatusBarLocalBox = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // The divider is inset by 3% of screen width on each side, so it does not run edge to
            // edge.
            var localBox = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Margin = new Thickness((App.PageManager.ScreenWidth * 0.03), 0)
            };
            topStatusBarLocalBox.AddRowAndView(localBox, 1, GridUnitType.Absolute);

            _mainGrid.Children.Add(topStatusBarLocalBox, 0, 1);

            var titleLabel = new SDPLabel(0)
            {
                Text = "Routes",
                CharacterSpacing = 1.5,
                FontSize = SDPLabel.ExtraLarge(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            topBar.Children.Add(titleLabel, 1, 0);

            var filterIcon = new SDPLabel(0)
            {
                Text = "\uF0B0",
                HeightRequest = 25,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, App.PageManager.ScreenWidth * 0.03 + 5, 0),
                FontSize = SDPLabel.ExtraLarge()
            };
            filterIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            // The filter glyph sits in a transparent frame that carries the tap recognizer. The
            // frame expands to the end of the right-hand column.
            var filterButton = new SDPFrame(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Content = filterIcon
            };

            var filterButtonTap = new TapGestureRecognizer();
            filterButtonTap.Tapped += (sender, e) => FilterButton_Tapped(sender, e);
            filterButton.GestureRecognizers.Add(filterButtonTap);
            topBar.Children.Add(filterButton, 2, 0);

            var logoImage = new SDPImage(0)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
                Source = "White_Logo.png",
                Aspect = Aspect.AspectFit
            };
            topBar.Children.Add(logoImage, 0, 0);

            return topBar;
        }

        /// <summary>
        /// Builds the body: a search bar row (text filter, clear button, search icon) over the
        /// pull-to-refresh list. DisplayRoutes later replaces the scroll view's content with each
        /// new card list.
        /// </summary>
        private SDPGrid CreateBody()
        {
            var bodyGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
                RowSpacing = 0
            };
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var topSearchBarStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = App.PageManager.ScreenWidth * 0.01,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.02),
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var searchXIcon = new SDPLabel(0)
            {
                Text = "\uF410",
                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
                FontSize = SDPLabel.ExtraLarge()
            };
            searchXIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            // Hidden at first. The PropertyChanged handler on _searchEntry shows it whenever the
            // text is not empty. The tap recognizer is attached to the icon inside it, not to the
            // frame.
            _searchXFrame = new SDPFrame(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = searchXIcon,
                IsVisible = false
            };
            var searchXTap = new TapGestureRecognizer();
            searchXTap.Tapped += (sender, e) => SearchXButton_Tapped(sender, e);
            searchXIcon.GestureRecognizers.Add(searchXTap);

            _searchIcon = new SDPLabel(0)
            {
                Text = "\uF002",
                HeightRequest = 30,
                WidthRequest = 30,
                FontSize = SDPLabel.Large(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = SDPColorMaker.GetWhiteColor()
            };
            _searchIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            var searchIconTap = new TapGestureRecognizer();
            searchIconTap.Tapped += (sender, e) => SearchIcon_Tapped(sender, e);
            _searchIcon.GestureRecognizers.Add(searchIconTap);

            _searchEntry = new SDPEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Search within results...",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
                Text = "",
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetBlackColor(),
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40
            };
            // Runs on every property change of the entry, so the clear button tracks the text,
            // including when SearchXButton_Tapped empties it.
            _searchEntry.PropertyChanged += (sender, e) => _searchXFrame.IsVisible = _searchEntry.Text != "";
            topSearchBarStack.Children.Add(_searchEntry);
            topSearchBarStack.Children.Add(_searchXFrame);
            topSearchBarStack.Children.Add(_searchIcon);

            bodyGrid.Children.Add(topSearchBarStack, 0, 0);

            _mainScrollingView = new ScrollView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };
            // Scrolling the list takes focus from the text filter, which closes the keyboard.
            _mainScrollingView.Scrolled += (sender, e) => _searchEntry.Unfocus();

            _refreshView = new PullToRefreshLayout
            {
                Content = _mainScrollingView,
                RefreshColor = SDPColorMaker.GetThemeDarkBlue(),
                IsPullToRefreshEnabled = true
            };
            // Pull gesture command. It only raises IsRefreshing and ignores pulls while a refresh
            // is already running. The search itself starts in RefreshView_PropertyChanged when the
            // property turns true.
            _refreshView.RefreshCommand = new Command(() =>
            {
                if (_refreshView.IsRefreshing)
                {
                    return;
                }

                _refreshView.IsRefreshing = true;
            });
            _refreshView.PropertyChanged += (sender, e) => RefreshView_PropertyChanged(sender, e);
            bodyGrid.Children.Add(_refreshView, 0, 1);

            return bodyGrid;
        }

        /// <summary>
        /// Runs the first search, wires the training trigger and hides the filter panel. Drivers
        /// start with My Routes on, which hides the route number, Bill To and Ship To rows and
        /// makes Search ask for the driver's own routes. In both branches the HUD covers the first
        /// search.
        /// </summary>
        private async void Initialize()
        {
            if (App.CredentialManager.CurrentUser.IsDriver)
            {
                _myRoutesToggle.IsToggled = true;
                _noCustomerRoutesToggle.IsToggled = true;
                ShowHUD();

                await Search();
                HideHUD();
            }
            else
            {
                ShowHUD();

                await Search();
                HideHUD();

                // For non-drivers this switch is already on from construction, so setting it again
                // changes nothing.
                _noCustomerRoutesToggle.IsToggled = true;
            }

            // Each time the tabbed view raises Push0EventHandler while training mode is on, the
            // tour starts unless progress flag 0 is already set. PushModalOne sets that flag
            // first, so neither this event nor the check below can start the tour twice.
            ParentTabbedView.Push0EventHandler += (sender, obj) =>
            {
                if (App.CredentialManager.CurrentUser.InTrainingMode)
                {
                    var progress = SDPTrainingVM.TrainingProgressArray;

                    if (progress != null)
                    {
                        if (!progress[0])
                        {
                            PushModalOne();
                        }
                    }
                }
            };


            // The constructor set training mode off, so this check starts the tour only if
            // something turned it on while the awaited search ran.
            if (App.CredentialManager.CurrentUser.InTrainingMode)
            {
                var progress = SDPTrainingVM.TrainingProgressArray;

                if (progress != null)
                {
                    if (!progress[0])
                    {
                        PushModalOne();
                    }
                }
            }

            // The panel is hidden without animation as the last step, after the first search and
            // the training check.
            await _slidingView.HideViewInstant();
        }

        /// <summary>
        /// Runs on both focus changes of a date picker. Gaining focus records the current date as
        /// the fallback. Losing focus compares the combined start and end moments, and if the end
        /// is earlier, puts the sender's date back and alerts. Example: start Tuesday 10:00 and end
        /// moved to Monday 12:00 gives an end before the start, so the end date returns to the
        /// value it had when it gained focus.
        /// </summary>
        private async Task ValidateDatePicker(object sender, EventArgs e)
        {
            var renderedDatePicker = (SDPDatePicker)sender;

            if (renderedDatePicker.IsFocused)
            {
                renderedDatePicker.PreviousDateValue = renderedDatePicker.Date;
            }
            else
            {
                var startDateTime = _startDatePicker.Date.Add(_startTimePicker.Time);
                var endDateTime = _endDatePicker.Date.Add(_endTimePicker.Time);

                // An end equal to the start is accepted. Only a strictly earlier end is reset.
                if (endDateTime < startDateTime)
                {
                    renderedDatePicker.Date = renderedDatePicker.PreviousDateValue;

                    await MakeAlert("Incompatible Date Entered", "The end date and time occurs before the start date and time. Your date selection will be reset.");
                }
            }
        }

        /// <summary>
        /// Applies the same rule as ValidateDatePicker to the time pickers. It is async void, so
        /// callers cannot await it, and the alert may still be open after the event handler
        /// returns.
        /// </summary>
        private async void ValidateTimePicker(object sender, EventArgs e)
        {
            var renderedTimePicker = (SDPTimePicker)sender;

            if (renderedTimePicker.IsFocused)
            {
                renderedTimePicker.PreviousTimeValue = renderedTimePicker.Time;
            }
            else
            {
                var startDateTime = _startDatePicker.Date.Add(_startTimePicker.Time);
                var endDateTime = _endDatePicker.Date.Add(_endTimePicker.Time);

                if (endDateTime < startDateTime)
                {
                    renderedTimePicker.Time = renderedTimePicker.PreviousTimeValue;

                    await MakeAlert("Incompatible Time Entered", "The end date and time occurs before the start date and time. Your time selection will be reset.");
                }
            }
        }

        /// <summary>
        /// Builds one summary card. index is stored on the tappable elements; the bell handler
        /// finds the card's route in _routeList by the route itself. The route id is stored as
        /// the object identifier on the details button and the modified icon.
        /// </summary>
        private SDPFrame CreateRouteCard(SDPRoute currentRoute, int index)
        {
            var cardContent = new SDPGrid(index)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0
            };

            var card = new SDPFrame(0)
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.03),
                VerticalOptions = LayoutOptions.Center,
                Content = cardContent,
                CornerRadius = 0,
                HasShadow = false
            };

            cardContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Route Number and Name and Route Status
            var titleAreaGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                Margin = new Thickness(0, 0, 0, 4)
            };
            titleAreaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleAreaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            titleAreaGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var routeNameLabel = new SDPLabel(0)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = $"{currentRoute.RouteNumber} - {currentRoute.RouteName}",
                FontSize = SDPLabel.Medium(),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };

            // Shows the route stage name by default. A route with zero stops instead gets a red
            // badge reading No Stops, with white text and 2 units of padding.
            var routeStatusLabel = new SDPLabel(0)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.Modified),
                Text = currentRoute.GetNameForRouteStage(),
                FontSize = SDPLabel.Small(),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };

            var infoGreenBox = new SDPFrame(0)
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                CornerRadius = 2,
                HasShadow = false,
                Content = routeStatusLabel,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };

            if (currentRoute.NumberOfStops == 0)
            {
                routeStatusLabel.Text = "No Stops";
                infoGreenBox.BackgroundColor = SDPColorMaker.GetRedColor();
                infoGreenBox.Padding = new Thickness(2);
                routeStatusLabel.TextColor = SDPColorMaker.GetWhiteColor();
            }

            titleAreaGrid.Children.Add(routeNameLabel, 0, 0);
            titleAreaGrid.Children.Add(infoGreenBox, 1, 0);

            // Each section of the card becomes one Auto row of cardContent, in the order added:
            // title, dispatch and trailer, drivers, divider, totals, divider, buttons.
            cardContent.AddRowAndView(titleAreaGrid, 1, GridUnitType.Auto);

            // Dispatch Time
            var labelStack = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                Margin = new Thickness(0, 0, 0, 4)
            };
            labelStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            labelStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            labelStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Formats the adjusted dispatch time as an abbreviated weekday, then
            // month/day/two-digit year and 24-hour time. The device culture decides the weekday
            // name.
            var dispatchLabel = new SDPLabel(0)
            {
                Margin = new Thickness(0, 0, 0, 4),
                TextColor = SDPColorMaker.GetDarkGreyColor(),
                Text = "Dispatch: " + currentRoute.AdjustedDispatchTime.ToString("ddd") + ", " + currentRoute.AdjustedDispatchTime.ToString("MM/dd/yy HH:mm"),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.None
            };

            // Trailer number is shown on the right of the dispatch row, in the same colour as the
            // status text.
            var trailerNumberLabel = new SDPLabel(0)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.Modified),
                Text = currentRoute.TrailerNumber,
                FontSize = SDPLabel.Small(),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };

            labelStack.Children.Add(dispatchLabel, 0, 0);
            labelStack.Children.Add(trailerNumberLabel, 1, 0);
            cardContent.AddRowAndView(labelStack, 1, GridUnitType.Auto);

            // Assigned Driver
            var assignedDriverLabel = new SDPLabel(0)
            {
                TextColor = SDPColorMaker.GetDarkGreyColor(),
                Text = "Assigned Driver: " + currentRoute.AssignedDriverName,
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.None,
                Margin = new Thickness(0, 0, 0, 4)
            };
            cardContent.AddRowAndView(assignedDriverLabel, 1, GridUnitType.Auto);

            // Assigned Helper or 2nd Driver
            var assignedHelperOrSSTLabel = new SDPLabel(0)
            {
                TextColor = SDPColorMaker.GetDarkGreyColor(),
                Text = currentRoute.AssignedHelperOrSecondaryDriver(),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.None,
                Margin = new Thickness(0, 0, 0, 4)
            };
            // The helper or second-driver row is added only when that text is not empty. The card
            // tap is still attached to the label further down, which has no effect while the label
            // is not on screen.
            if (assignedHelperOrSSTLabel.Text != "")
            {
                cardContent.AddRowAndView(assignedHelperOrSSTLabel, 1, GridUnitType.Auto);
            }

            // Separator before weight grid
            var verticalLocalBox = new BoxView
            {
                Margin = new Thickness(0)
            };
            // One-unit black divider between the people rows and the totals.
            verticalLocalBox.BackgroundColor = SDPColorMaker.GetBlackColor();
            cardContent.AddRowAndView(verticalLocalBox, 1, GridUnitType.Absolute);

            // Route Total Weight and Cases and Cubes and Stops
            var weightGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 4, 0, 0)
            };
            weightGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            weightGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            weightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            weightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // N0 rounds to a whole number with group separators, so a weight of 12345.6 shows as
            // 12,346 LBs in a culture that groups with commas.
            var weightLabel = new SDPLabel(0)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Weight: " + currentRoute.TotalWeight.ToString("N0") + " LBs",
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var casesLabel = new SDPLabel(0)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Cases: " + currentRoute.TotalCases.ToString("N0"),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var cubesLabel = new SDPLabel(0)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Cubes: " + currentRoute.TotalCubes.ToString("N0"),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var stopsLabel = new SDPLabel(0)
            {
                TextColor = SDPColorMaker.GetBlackColor(),
                Text = "Stops: " + currentRoute.NumberOfStops.ToString(),
                FontSize = SDPLabel.Normal(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 4)
            };

            // Two-by-two grid: cases and stops on the first row, weight and cubes on the second.
            weightGrid.Children.Add(casesLabel, 0, 0);
            weightGrid.Children.Add(stopsLabel, 1, 0);
            weightGrid.Children.Add(weightLabel, 0, 1);
            weightGrid.Children.Add(cubesLabel, 1, 1);

            cardContent.AddRowAndView(weightGrid, 1, GridUnitType.Auto);

            var bottomLocalBox = new BoxView
            {
                Margin = new Thickness(0)
            };
            bottomLocalBox.BackgroundColor = SDPColorMaker.GetBlackColor();
            cardContent.AddRowAndView(bottomLocalBox, 1, GridUnitType.Absolute);

            // Bell, Modified and Details Buttons Grid
            var bottomGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0, App.PageManager.ScreenWidth * 0.03, 0, 0),
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03
            };
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The third column is Auto, so the Details button keeps its 120-unit width and the
            // bell and the modified icon share the rest equally.
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Auto) });
            bottomGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Carries the route id as its object identifier. DetailsButton_Tapped parses it back
            // with int.Parse to open the route.
            var detailsGreenBox = new SDPFrame(index, ObjectIdentifierTypes.RouteId, currentRoute.RouteId.ToString())
            {
                HasShadow = false,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HeightRequest = 36,
                WidthRequest = 120,
                MinimumWidthRequest = 120,
                CornerRadius = 4,
                Content = new SDPLabel(index)
                {
                    Margin = new Thickness(0),
                    Text = "Details",
                    CharacterSpacing = 1.5,
                    TextColor = SDPColorMaker.GetWhiteColor(),
                    FontSize = SDPLabel.Normal(),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                },
                Padding = new Thickness(0)
            };
            // Shown only for modified routes. Its tap opens details at the first modified stop,
            // using the route id carried as the identifier.
            var modifiedIcon = new SDPLabel(index, ObjectIdentifierTypes.RouteId, currentRoute.RouteId.ToString())
            {
                Text = FontAwesomeIcons.Exclaim,
                HeightRequest = 30,
                WidthRequest = 30,
                TextColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0),
                IsVisible = currentRoute.RouteWasModified,
                FontSize = SDPLabel.XXL()
            };
            modifiedIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            var modifiedTap = new TapGestureRecognizer();
            modifiedTap.Tapped += (sender, e) => ModifiedIcon_Tapped(sender, e);
            modifiedIcon.GestureRecognizers.Add(modifiedTap);

            // The glyph and colour encode the subscription state. SubscribeToRouteAtIndex flips
            // them by comparing against these exact values, so both places must change together.
            var bellButton = new SDPLabel(index)
            {
                Text = currentRoute.IsSubscribed ? "\uF0F3" : "\uF1F6",
                TextColor = currentRoute.IsSubscribed ? SDPColorMaker.GetThemeDarkBlue() : SDPColorMaker.GetLightGreyColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0),
                FontSize = SDPLabel.XXL()
            };
            bellButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            var bellButtonFrame = new SDPFrame(0)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HeightRequest = 40,
                WidthRequest = 40,
                IsClippedToBounds = false,
                Content = bellButton
            };
            // When subscriptions could not be loaded, the bell is faded to zero opacity at once
            // and gets no tap handler, so its state cannot be changed from this card.
            if (_hideAllBellIcons)
            {
                bellButton.FadeTo(0, 0);
            }
            else
            {
                var bellButtonTap = new TapGestureRecognizer();
                // The card's place in the shown (filtered, sorted) list is not its place in
                // _routeList, so the bell looks its route up there.
                bellButtonTap.Tapped += (sender, eventargs) => SubscribeToRouteAtIndex(bellButton, _routeList.IndexOf(currentRoute));
                bellButton.GestureRecognizers.Add(bellButtonTap);
            }

            bottomGrid.Children.Add(bellButtonFrame, 0, 0);
            bottomGrid.Children.Add(modifiedIcon, 1, 0);
            bottomGrid.Children.Add(detailsGreenBox, 2, 0);

            var detailButtonTap = new TapGestureRecognizer();
            detailButtonTap.Tapped += (sender, eventargs) => DetailsButton_Tapped(sender, eventargs);
            detailsGreenBox.GestureRecognizers.Add(detailButtonTap);
            // One recognizer is shared by the title area and the text labels, so tapping most of
            // the card opens the route's details. The bottom row keeps its own handlers.
            var cardTap = new TapGestureRecognizer();
            cardTap.Tapped += async (sender, eventargs) => await GoToRouteDetails(currentRoute.RouteId);
            titleAreaGrid.GestureRecognizers.Add(cardTap);
            dispatchLabel.GestureRecognizers.Add(cardTap);
            assignedDriverLabel.GestureRecognizers.Add(cardTap);
            assignedHelperOrSSTLabel.GestureRecognizers.Add(cardTap);

            // The button row has a fixed 60-unit height, enough for the 40-unit bell frame and the
            // 36-unit Details button.
            cardContent.AddRowAndView(bottomGrid, 60, GridUnitType.Absolute);

            return card;
        }

        /// <summary>
        /// Builds the whole list grid in one pass. It holds either a single placeholder card or one
        /// card per route, with the route's position as index. Both cases end with a Last refreshed
        /// label showing the current local time. DisplayRoutes calls it on a worker thread.
        /// </summary>
        private SDPGrid CreateRouteCardListGrid(List<SDPRoute> list)
        {
            var listGrid = new SDPGrid(0)
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };

            // An empty list gives one placeholder card whose text and background depend on
            // _firstTimeOnRouteSearchPage.
            if (list.Count == 0)
            {
                var noRoutesCardView = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = 0
                };

                var noRoutesCard = new SDPFrame(0)
                {
                    BackgroundColor = !_firstTimeOnRouteSearchPage ? SDPColorMaker.GetWhiteColor() : SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                    Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.03),
                    VerticalOptions = LayoutOptions.Center,
                    Content = noRoutesCardView,
                    CornerRadius = 0,
                    HasShadow = false
                };

                var noRoutesLabel = new SDPLabel(0)
                {
                    Margin = new Thickness(0),
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = !_firstTimeOnRouteSearchPage ? "No Routes Found" : "Tap Filter Icon to Find Routes",
                    FontSize = SDPLabel.Large(),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None
                };
                noRoutesCardView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                noRoutesCardView.AddRowAndView(noRoutesLabel, 1, GridUnitType.Star);

                listGrid.AddRowAndView(noRoutesCard, 1, GridUnitType.Auto);
            }
            else
            {
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                for (int i = 0; i < list.Count; i++)
                {
                    listGrid.AddRowAndView(CreateRouteCard(list[i], i), 1, GridUnitType.Auto);
                }
            }

            // The refresh time is taken when the grid is built, so re-filtering with the search
            // icon also updates it.
            var refreshTimeLabel = new SDPLabel(0)
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.GetDarkGreyColor(),
                Text = "Last refreshed " + DateTime.Now.ToString("MM/dd/yy HH:mm"),
                FontSize = SDPLabel.Small(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.None
            };
            listGrid.AddRowAndView(refreshTimeLabel, 1, GridUnitType.Auto);

            return listGrid;
        }

        #endregion

        #region Update and Modify UI

        /// <summary>
        /// Shows a list after applying the text filter and the sort. Where and OrderBy build new
        /// lists, so the list passed in is not changed. Callers pass either fresh search results or
        /// _routeList, which re-filters without a server call.
        /// </summary>
        private async Task DisplayRoutes(List<SDPRoute> list)
        {
            var toFilterList = list;

            // Visibility depends on the unfiltered count. When the text matches nothing, the
            // search bar stays visible and the user can still clear it.
            _searchEntry.IsVisible = list.Count != 0;
            _searchIcon.IsVisible = list.Count != 0;

            if (!string.IsNullOrEmpty(_searchEntry.Text))
            {
                // The text is trimmed and uppercased before matching, so ' ab12 ' is tested as
                // 'AB12'. SearchDoesApply decides what counts as a match.
                toFilterList = toFilterList.Where(i => i.SearchDoesApply(_searchEntry.Text.Trim().ToUpperInvariant())).ToList();
            }

            // Always orders by dispatch time first. For sort index 1 a second OrderBy by route
            // number follows, and because LINQ's OrderBy is stable, routes with the same number
            // stay in dispatch-time order.
            toFilterList = toFilterList.OrderBy(o => o.AdjustedDispatchTime).ToList();
            if (_sortPicker.SelectedIndex == 1)
            {
                toFilterList = toFilterList.OrderBy(o => o.RouteNumber).ToList();
            }

            if (_mainScrollingView == null)
            {
                return;
            }

            // Card views are created on a thread-pool thread with Task.Run. Only assigning the
            // result to the scroll view happens after the await.
            var grid = await Task.Run(() => CreateRouteCardListGrid(toFilterList));

            // A NotSupportedException from setting the content is reported in an alert instead of
            // escaping. In that case the list on screen is not replaced.
            try
            {
                _mainScrollingView.Content = grid;
            }
            catch (NotSupportedException ex)
            {
                await MakeAlert(title: $"Error Creating RefreshView: {ex.Message}", description: $"Pulling down to refresh disabled");
            }
        }

        /// <summary>
        /// Opens the detail page for a route id from _routeList. A route without stops is fetched
        /// again first, using its center number parsed as an integer. The fetched route is not
        /// written back to _routeList, so later taps on it fetch again. If the fetch fails nothing
        /// is pushed, and GetRouteDetails has already shown the alert.
        /// </summary>
        private async Task GoToRouteDetails(int routeId, bool goToFirstModified = false)
        {
            var route = _routeList.FirstOrDefault(r => r.RouteId == routeId);

            if (route.RouteStops == null)
            {
                route = await GetRouteDetails(route.RouteId, int.Parse(route.TalmemexCenterNo));

                if (route != null)
                {
                    // Start stop: none when the fetched route still has no stops, the first
                    // modified stop when asked, and otherwise the non-removed stop whose number
                    // reads 0.
                    var stop = route.RouteStops == null
                    ? null
                    : goToFirstModified
                    ? route.FirstModifiedStop()
                    : route.NonRemovedRouteStops.FirstOrDefault(s => s.StopNumber.ToString() == "0");

                    var page = new SDPRoutesDetailPage(route, _parentTabbedView, stop);
                    await Navigation.PushAsync(page);
                }
            }
            else
            {
                // A route that is already loaded opens at its first modified stop when asked, and
                // otherwise with no start stop.
                await Navigation.PushAsync(new SDPRoutesDetailPage(route, _parentTabbedView, goToFirstModified ? route.FirstModifiedStop() : null));
            }
        }
        #endregion

        #endregion

        #region Exposed Methods
        /// <summary>
        /// When the app was opened from a push notification, this opens the route and stop named in
        /// it. The pending push is taken at once, so the other activations of this tab while the
        /// route loads (building the tabs, appearing, ReactToPushResponse) do not open it again.
        /// </summary>
        protected internal override async void PrepareToBeActiveTab()
        {
            // Every activation of the tab is recorded as an analytics event, whether or not a push
            // is pending.
            Analytics.TrackEvent("Route Search Page");

            if (App.PushNotificationManager.ShouldRespondToPush)
            {
                App.PushNotificationManager.SetupPushResponse(false, App.PushNotificationManager.RouteId, App.PushNotificationManager.StopNumber);
                // A push-opened route is fetched with center number 0. The stop is found by
                // comparing stop numbers as text.
                var route = await GetRouteDetails(App.PushNotificationManager.RouteId, 0);

                if (route != null)
                {
                    var stop = route.RouteStops == null ? null : route.NonRemovedRouteStops.FirstOrDefault(s => s.StopNumber.ToString() == App.PushNotificationManager.StopNumber.ToString());

                    var page = new SDPRoutesDetailPage(route, _parentTabbedView, stop);
                    await Navigation.PushAsync(page);
                }

                // Once the page is pushed, or the fetch has failed, the stored push route and stop
                // are cleared as well.
                App.PushNotificationManager.SetupPushResponse(false, 0, 0);
            }
        }

        protected internal override void PrepareToBeInactiveTab()
        {
        }
        #endregion

        #region Modals
        /// <summary>
        /// Starts the training tour. Progress flag 0 is set before anything else, which stops the
        /// Push0 handler and Initialize from starting the tour again. The close handler is attached
        /// after the pop-up is pushed. Closing pops it, reports step 0 complete and shows step two.
        /// </summary>
        private async void PushModalOne()
        {
            SDPTrainingVM.TrainingProgressArray[0] = true;

            _routesSearchTrainingModalOne = new SDPTrainingPopUpPage(0, 2, false);

            await PopupNavigation.Instance.PushAsync(_routesSearchTrainingModalOne, true);

            _routesSearchTrainingModalOne.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                SDPTrainingVM.ToolTipComplete(0);

                await PushModalTwo();
            };
        }
        /// <summary>
        /// Each step follows the same pattern: mark its flag, push its pop-up, and on close pop it,
        /// report the step complete and push the next one. The constructor arguments differ per
        /// step and are passed through unchanged.
        /// </summary>
        private async Task PushModalTwo()
        {
            SDPTrainingVM.TrainingProgressArray[1] = true;

            _routesSearchTrainingModalTwo = new SDPTrainingPopUpPage(1, 1, true);

            await PopupNavigation.Instance.PushAsync(_routesSearchTrainingModalTwo, true);

            _routesSearchTrainingModalTwo.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                SDPTrainingVM.ToolTipComplete(1);

                await PushModalThree();
            };
        }

        private async Task PushModalThree()
        {
            SDPTrainingVM.TrainingProgressArray[2] = true;

            _routesSearchTrainingModalThree = new SDPTrainingPopUpPage(2, 1, true);

            await PopupNavigation.Instance.PushAsync(_routesSearchTrainingModalThree, true);

            _routesSearchTrainingModalThree.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                SDPTrainingVM.ToolTipComplete(2);

                await PushModalFour();
            };
        }

        private async Task PushModalFour()
        {
            SDPTrainingVM.TrainingProgressArray[3] = true;

            _routesSearchTrainingModalFour = new SDPTrainingPopUpPage(3, 1, true);

            await PopupNavigation.Instance.PushAsync(_routesSearchTrainingModalFour, true);

            _routesSearchTrainingModalFour.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                SDPTrainingVM.ToolTipComplete(3);

                await PushModalFive();
            };
        }

        private async Task PushModalFive()
        {
            SDPTrainingVM.TrainingProgressArray[4] = true;

            _routesSearchTrainingModalFive = new SDPTrainingPopUpPage(4, 2, true);

            await PopupNavigation.Instance.PushAsync(_routesSearchTrainingModalFive, true);

            _routesSearchTrainingModalFive.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                SDPTrainingVM.ToolTipComplete(4);

                await PushModalSix();
            };
        }

        /// <summary>
        /// Final step. Closing it pops the pop-up and reports step 5 complete without pushing
        /// another.
        /// </summary>
        private async Task PushModalSix()
        {
            SDPTrainingVM.TrainingProgressArray[5] = true;

            _routesSearchTrainingModalSix = new SDPTrainingPopUpPage(5, 1, true);

            await PopupNavigation.Instance.PushAsync(_routesSearchTrainingModalSix, true);

            _routesSearchTrainingModalSix.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                SDPTrainingVM.ToolTipComplete(5);
            };
        }
        #endregion

        #region Logic Methods
        /// <summary>
        /// Runs one full search from the panel's current values: center check, date conversion,
        /// server call, subscription load, FilterRoutes, then DisplayRoutes. Every path that
        /// reaches the end turns pull-to-refresh back on and clears IsRefreshing. The
        /// missing-center path clears IsRefreshing itself before returning.
        /// </summary>
        private async Task Search()
        {
            // Without a center, the picker and its label switch to the required-field colours.
            // They return to normal on the next search that has a center.
            if (_centerPicker.SelectedIndex == -1)
            {
                await MakeAlert("Center Selection Required", "A Center must be selected to search for routes");

                _refreshView.IsRefreshing = false;
                _centerPicker.BackgroundColor = SDPColorMaker.GetRequiredFieldMissingColor();
                _centerPickerLabel.TextColor = SDPColorMaker.GetRedColor();

                return;
            }

            _centerPicker.BackgroundColor = SDPColorMaker.GetPickerBGColor();
            _centerPickerLabel.TextColor = SDPColorMaker.GetLighterTextColor();


            // Get search parameters
            var timeZoneInfo = TimeZoneInfo.Local;
            // Local date plus time of day is shifted to UTC by subtracting the local offset for
            // that moment, then written with a literal Z. In a zone at UTC−5, a start of 09:00
            // becomes 14:00 and is sent as …T14:00:00.000Z. The offset is looked up for each
            // value, so a start and end on either side of a daylight-saving change each get their
            // own offset.
            var startDateTime = _startDatePicker.Date.Add(_startTimePicker.Time);
            var endDateTime = _endDatePicker.Date.Add(_endTimePicker.Time);
            startDateTime = startDateTime.Subtract(timeZoneInfo.GetUtcOffset(startDateTime));
            endDateTime = endDateTime.Subtract(timeZoneInfo.GetUtcOffset(endDateTime));

            var startDate = startDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            var endDate = endDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            var centerNumber = "-1";
            var user = App.CredentialManager.CurrentUser;
            if (user.DefaultCenter != "-1")
            {
                centerNumber = App.CredentialManager.CurrentUserCenterList?.FindIndex(0, c => c.TalmemexCenterNo == user.DefaultCenter).ToString();
            }
            else
            {
                centerNumber = App.CredentialManager.CurrentUserCenterList?.FindIndex(0, c => c.TalmemexCenterNo == user.SavedCenter).ToString();
            }

            // Sends the selected center's own number rather than the picker index. The check above
            // guarantees an index of 0 or more at this point.
            var searchCenterNumber = _centerPicker.SelectedIndex >= 0 ? App.CredentialManager.CurrentUserCenterList[_centerPicker.SelectedIndex].TalmemexCenterNo.ToString() : centerNumber;

            // Blank or whitespace bill and ship numbers are sent as null. The route name is sent
            // exactly as typed, which is empty while My Routes has cleared it.
            var searchBillId = _billToEntry.Text.IsStringWhitespaceOrEmpty() ? null : _billToEntry.Text;
            var searchShipId = _shipToEntry.Text.IsStringWhitespaceOrEmpty() ? null : _shipToEntry.Text;
            var searchRouteName = _routeNumberEntry.Text;

            // Bells are assumed loadable until the subscriptions request below says otherwise.
            _hideAllBellIcons = false;

            LogicResult<List<SDPRoute>> result;
            List<SDPRoute> localRoutes = null;
            // If the My Routes Toggle is on
            if (_myRoutesToggle != null && _myRoutesToggle.IsToggled)
            {
                // Call the logic method for searching for your assigned routes
                result = await App.RouteManager.GetRoutesByUserId(user.ID, searchCenterNumber, startDate, endDate);
            }
            else
            {
                // Call the logic method for searching for routes.
                result = await App.RouteManager.GetRoutesBySearch(searchCenterNumber, startDate, endDate, searchBillId, searchShipId, searchRouteName);
            }

            // A successful result clears the first-time flag, so any later empty list reads No
            // Routes Found.
            if (result.Successful)
            {
                localRoutes = result.Model.ToList();

                _firstTimeOnRouteSearchPage = false;

                // Subscriptions are fetched only while the cached list is empty. A user with no
                // subscriptions therefore causes a fetch on every search, and a non-empty list is
                // reused until the page is rebuilt or a bell changes a subscription.
                if (_subscribedRoutes == null || !_subscribedRoutes.Any())
                {
                    var subscribedRoutesResult = await App.RouteManager.GetRoutesSubscriberByUserId();
                    // Any status other than OK hides all bells on the cards built from this
                    // search, even when the routes themselves loaded.
                    _hideAllBellIcons = subscribedRoutesResult.StatusCode != HttpStatusCode.OK;

                    if (subscribedRoutesResult.Successful)
                    {
                        _subscribedRoutes = subscribedRoutesResult.Model;
                    }
                    else
                    {
                        await MakeAlert(subscribedRoutesResult.ErrorTitle, subscribedRoutesResult.ErrorText);

                        // On failure the cache is set to an empty list, so the next search tries
                        // the request again.
                        _subscribedRoutes = new List<SDPLiteRoute>();
                    }
                }

                // Sort key for FilterRoutes: ROUTENUMBER for index 1, and an empty string
                // otherwise. DisplayRoutes applies its own sort after this.
                var sortBy = string.Empty;

                if (_sortPicker.SelectedIndex == 1)
                {
                    sortBy = "ROUTENUMBER";
                }

                var localResult = await App.RouteManager.FilterRoutes(localRoutes, _subscribedRoutesToggle.IsToggled, _noCustomerRoutesToggle.IsToggled, sortBy, _subscribedRoutes);

                if (localResult.Successful)
                {
                    // _routeList is replaced only when filtering succeeds. A failure here leaves
                    // the previous routes and cards on screen.
                    _routeList.Clear();
                    _routeList.AddRange(localResult.Model);
                    await DisplayRoutes(localResult.Model);
                }
                else
                {
                    await MakeAlert(localResult.ErrorTitle, localResult.ErrorText);
                }

                localRoutes = null;
            }
            else
            {
                // A request that threw is reported twice: first through ErrorHandler, then with
                // the result's own title and text. NotFound is treated as an empty result and
                // shows the placeholder card.
                if (result.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(ParentTabbedView, result.Exception);

                    await MakeAlert(result.ErrorTitle, result.ErrorText);
                }
                else if (result.StatusCode == HttpStatusCode.NotFound)
                {
                    await DisplayRoutes(new List<SDPRoute>());
                }
                else
                {
                    await MakeAlert(result.ErrorTitle, result.ErrorText);
                }
            }

            _refreshView.IsPullToRefreshEnabled = true;
            _refreshView.IsRefreshing = false;
        }

        /// <summary>
        /// Fetches one route with its stops. On failure it shows the error alert, preceded by
        /// ErrorHandler when there was an exception, and returns null. Callers check for null
        /// before navigating.
        /// </summary>
        private async Task<SDPRoute> GetRouteDetails(int routeId, int centerNumber)
        {
            var routeResults = await App.RouteManager.GetRouteByRouteId(routeId, centerNumber);

            if (routeResults.Successful)
            {
                return routeResults.Model;
            }
            else
            {
                if (routeResults.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(ParentTabbedView, routeResults.Exception);

                    await MakeAlert(routeResults.ErrorTitle, routeResults.ErrorText);
                }
                else
                {
                    await MakeAlert(routeResults.ErrorTitle, routeResults.ErrorText);
                }
            }

            return null;
        }

        /// <summary>
        /// Flips the subscription of _routeList[index] on the server and updates the card's bell
        /// when the call succeeds. The direction is decided before the request from the route's
        /// current flag. The first time each direction is used, a one-time explanation alert is
        /// shown. The HUD is shown before the request, and the success and failure actions hide it.
        /// </summary>
        private void SubscribeToRouteAtIndex(SDPLabel bellButton, int index)
        {
            var route = _routeList[index];

            Action successAction = () =>
            {
                HideHUD();

                #region Update Local Bell State

                var indexToChange = _routeList.FindIndex(a => a.RouteId == route.RouteId);

                // The flag is flipped once, on the list entry found by route id (the same object
                // as the route captured at tap time). The cached subscriptions no longer hold, so
                // the next search fetches them again.
                _routeList[indexToChange].IsSubscribed = !_routeList[indexToChange].IsSubscribed;
                _subscribedRoutes = null;

                // Glyph and colour are toggled from what the bell currently shows, not from the
                // new flag. They stay in step because the card was built from the same flag.
                bellButton.Text = bellButton.Text == "\uF0F3" ? "\uF1F6" : "\uF0F3";
                bellButton.TextColor = bellButton.TextColor == SDPColorMaker.GetLightGreyColor() ? SDPColorMaker.GetThemeDarkBlue() : SDPColorMaker.GetLightGreyColor();
                #endregion
            };
            // Failure leaves the route's flag, the cache and the bell as they were, and only
            // reports the error for that route number.
            Action exceptionAction = async () =>
            {
                HideHUD();
                await MakeAlert("Error Subscribing to Notifications", $"There was an error while changing your notification settings for route {route.RouteNumber}. Please try again");
            };

            var isTurningOn = !route.IsSubscribed;
            // On the first turn-off the flag is still true, so the stored preference is read with
            // a default of true. If it is true, the hint is shown and false is stored. On the next
            // turn-off the read returns false and sets the flag false, which skips the check from
            // then on. The alert is started without being awaited, so the request goes out while
            // it is open.
            if (!isTurningOn && _showBellButtonOFFDescription)
            {
                _showBellButtonOFFDescription = PreferencesHelper.Get(PreferenceKeys.ShowBellOFFDescription.ToString(), true);

                if (_showBellButtonOFFDescription)
                {
                    Analytics.TrackEvent("Route Search Page: Individual Route Notification Turned Off");
                    PreferencesHelper.Set(PreferenceKeys.ShowBellOFFDescription.ToString(), false);

                    MakeAlert("Route Notification Turned Off", "You will no longer be alerted when changes occur to this route. You can manage your notification preferences on the Settings Page").ConfigureAwait(false);
                }

            }
            else if (isTurningOn && _showBellButtonONDescription)
            {
                // Same one-time pattern for turning a notification on, with its own preference
                // key.
                _showBellButtonONDescription = PreferencesHelper.Get(PreferenceKeys.ShowBellONDescription.ToString(), true);

                if (_showBellButtonONDescription)
                {
                    Analytics.TrackEvent("Route Search Page: Individual Route Notification Turned On");
                    PreferencesHelper.Set(PreferenceKeys.ShowBellONDescription.ToString(), false);

                    MakeAlert("Route Notification Turned On", "You will now be alerted when changes occur to this route. You can manage your alert preferences on the Settings Page").ConfigureAwait(false);
                }
            }

            ShowHUD();

            // Exceptions raised at the API level go to HandleException together with the action
            // the API supplies.
            Action<AppException, Action> exceptionHandlerFunc = async (ex, act) =>
            {
                await HandleException(ex, act);
            };

            // The request carries the user's notification id, the route number and the route id.
            // The same call serves both subscribe and unsubscribe.
            SDPAPI.SubscribeOrUnsubscribeToNotificationsForRoute(new SDPPOSTSubscribeToRouteModel { UserId = App.CredentialManager.CurrentUser.NotificationID, Route = route.RouteNumber, RouteId = route.RouteId }, successAction, exceptionAction, exceptionHandlerFunc);
        }
        #endregion

        #region Button Actions
        /// <summary>
        /// Flashes the icon, then opens the route at its first modified stop under the HUD. The
        /// route id comes from the icon's identifier set in CreateRouteCard.
        /// </summary>
        private async void ModifiedIcon_Tapped(object sender, EventArgs e)
        {
            var icon = (SDPLabel)sender;

            await icon.FlashText();

            ShowHUD();

            await GoToRouteDetails(int.Parse(icon.ObjectIdentifier), true);

            HideHUD();
        }

        /// <summary>
        /// FlashFrame is not awaited, so the flash runs while the details load.
        /// </summary>
        private async void DetailsButton_Tapped(object sender, EventArgs e)
        {
            var button = (SDPFrame)sender;

            button.FlashFrame();

            ShowHUD();

            await GoToRouteDetails(int.Parse(button.ObjectIdentifier));

            HideHUD();
        }

        /// <summary>
        /// Re-runs only the local text filter and sort over _routeList. No server request is made.
        /// </summary>
        private async void SearchIcon_Tapped(object sender, EventArgs e)
        {
            await ((SDPLabel)sender).FlashText();

            ShowHUD();

            await DisplayRoutes(_routeList);

            HideHUD();
        }

        /// <summary>
        /// Clears the text filter and redisplays the full _routeList. The rebuild is skipped when
        /// there are no routes to show.
        /// </summary>
        private async void SearchXButton_Tapped(object sender, EventArgs e)
        {
            _searchEntry.Text = "";
            _searchXFrame.IsVisible = false;

            if (_routeList.Count != 0)
            {
                ShowHUD();

                await DisplayRoutes(_routeList);

                HideHUD();
            }
        }

        /// <summary>
        /// The panel is hidden before the HUD is shown and the search starts. The HUD is hidden
        /// only after Search has finished, including its alerts.
        /// </summary>
        private async void SearchButton_Tapped(object sender, EventArgs e)
        {
            ((SDPFrame)sender).FlashFrame();
            await _slidingView.HideView();

            ShowHUD();

            await Search();

            HideHUD();
        }

        /// <summary>
        /// Starts a search when a pull raises IsRefreshing. Search sets IsRefreshing back to false,
        /// which raises this handler again but fails the check, so no loop follows.
        /// </summary>
        private async void RefreshView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var localRefreshView = (PullToRefreshLayout)sender;

            // Only IsRefreshing turning true starts a search, not the layout's other changes.
            if (e.PropertyName == nameof(PullToRefreshLayout.IsRefreshing) && localRefreshView.IsRefreshing)
            {
                await Search();
            }
        }

        /// <summary>
        /// Does nothing. The Hide Empty Routes and My Alerts switches only affect the next Search,
        /// which reads them when calling FilterRoutes.
        /// </summary>
        private void NoCustomerRoutes_Toggled()
        {
        }

        private void SubscribedRoutes_Toggled()
        {
        }

        /// <summary>
        /// Turning My Routes on disables and clears the route number, Bill To and Ship To fields,
        /// keeps their text in SavedText, and collapses their rows to zero height. Turning it off
        /// restores the text, the opacity and the heights saved when the panel was built. Rows 7,
        /// 10 and 11 are those fields only because the My Routes row exists, which is true whenever
        /// this handler is wired.
        /// </summary>
        private void MyRoutes_Toggled()
        {
            if (_myRoutesToggle.IsToggled)
            {
                _routeNumberEntry.IsEnabled = false;
                _routeNumberEntry.SavedText = _routeNumberEntry.Text;
                _routeNumberEntry.Text = "";
                _routeNumberStack.Opacity = 0;
                // Clearing the text means Search would send an empty route name. While My Routes
                // is on, however, Search asks for the user's own routes and does not send these
                // fields.
                _slidingViewSearchParameterGrid.RowDefinitions[7].Height = new GridLength(0, GridUnitType.Absolute);

                _billToEntry.IsEnabled = false;
                _billToEntry.SavedText = _billToEntry.Text;
                _billToEntry.Text = "";
                _billToStack.Opacity = 0;
                _slidingViewSearchParameterGrid.RowDefinitions[10].Height = new GridLength(0, GridUnitType.Absolute);

                _shipToEntry.IsEnabled = false;
                _shipToEntry.SavedText = _shipToEntry.Text;
                _shipToEntry.Text = "";
                _shipToStack.Opacity = 0;
                _slidingViewSearchParameterGrid.RowDefinitions[11].Height = new GridLength(0, GridUnitType.Absolute);

                Analytics.TrackEvent("Route Search Page: 'My Routes' Toggle turned 'On' by user");
            }
            else
            {
                _routeNumberEntry.IsEnabled = true;
                // Text is restored from SavedText. Clearing it earlier raised TextChanged, but an
                // empty string passes the digit check, so nothing was reverted.
                _routeNumberEntry.Text = _routeNumberEntry.SavedText;
                _routeNumberStack.Opacity = 1;
                _slidingViewSearchParameterGrid.RowDefinitions[7].Height = _slidingViewGridRowHeights[7];

                _billToEntry.IsEnabled = true;
                _billToEntry.Text = _billToEntry.SavedText;
                _billToStack.Opacity = 1;
                _slidingViewSearchParameterGrid.RowDefinitions[10].Height = _slidingViewGridRowHeights[10];

                _shipToEntry.IsEnabled = true;
                _shipToEntry.Text = _shipToEntry.SavedText;
                _shipToStack.Opacity = 1;
                _slidingViewSearchParameterGrid.RowDefinitions[11].Height = _slidingViewGridRowHeights[11];

                Analytics.TrackEvent("Route Search Page: 'My Routes' Toggle turned 'Off' by user");
            }
        }

        private void MyRoutesToggle_Focused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Flashes the arrow, then slides the panel away without searching. Changed filters take
        /// effect at the next search.
        /// </summary>
        private async void DismissButton_Tapped(object sender, EventArgs e)
        {
            await ((SDPLabel)sender).FlashText();
            await _slidingView.HideView();
        }

        private async void FilterButton_Tapped(object sender, EventArgs e)
        {
            await _slidingView.ShowView();
        }

        private void SortPicker_Focused(object sender, FocusEventArgs e)
        {
        }

        private void SortPicker_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void SortPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void CenterPicker_Focused(object sender, FocusEventArgs e)
        {
        }

        private void CenterPicker_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void CenterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Validation runs only on changes of the IsFocused property, matched by its name as a
        /// string.
        /// </summary>
        private async void StartDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                await ValidateDatePicker(sender, e);
            }
        }

        /// <summary>
        /// ValidateTimePicker is async void, so it is called without await.
        /// </summary>
        private void StartTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                ValidateTimePicker(sender, e);
            }
        }

        private void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
        }

        private async void EndDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                await ValidateDatePicker(sender, e);
            }
        }

        private void EndTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                ValidateTimePicker(sender, e);
            }
        }

        private void RouteNumberEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void RouteNumberEntry_Focused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the field digits-only: any non-digit reverts to the previous text. Typing 'a'
        /// after '12' produces '12a', which matches [^0-9], so the text goes back to '12'. That
        /// assignment raises TextChanged again with '12', which passes. New text that is null is
        /// ignored.
        /// </summary>
        private void BillToShipToEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var localEntry = (SDPEntry)sender;

            if (e.NewTextValue == null)
            {
                return;
            }

            if (Regex.IsMatch(e.NewTextValue, "[^0-9]"))
            {
                localEntry.Text = e.OldTextValue;
            }
        }

        private void BillToShipToEntry_Focused(object sender, FocusEventArgs e)
        {
        }
        #endregion
    }
}
