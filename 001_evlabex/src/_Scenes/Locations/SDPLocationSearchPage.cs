/*
 * Builds a tab page for finding customer locations. A slide-in filter panel collects a center, a
 * concept, a sort order and eight text fields, and the page body shows the results as tappable
 * cards. A search can start from the panel's Search button or from a pull-to-refresh. Search
 * checks the inputs, calls the customer manager, stores the rows in _locationList and hands them
 * to DisplayLocations, which filters, sorts and renders them. The concept list for a center is
 * read from the cache or loaded through the lookup manager, and it is reloaded whenever the center
 * picker changes. In training mode the page also shows tooltip pop-ups seven to nine, and progress
 * flags keep each one from being shown twice.
 */
using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Training;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.ComponentModel;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using UpdateMode = Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker;

using static Xamarin.Forms.LayoutOptions;
using static Xamarin.Forms.NavigationPage;
using static Xamarin.Forms.VisualElement;
using static Xamarin.Forms.Device;
using static Xamarin.Forms.FontAttributes;
using static Xamarin.Forms.LineBreakMode;
using static Xamarin.Forms.StackOrientation;

namespace evlabex._Scenes.Locations
{
    /// <summary>
    /// Tab content for location search. Its state lives in fields: the pickers and entries of the
    /// filter panel, the last search results, and whether any search has finished yet.
    /// </summary>
    public class SDPLocationSearchPage : SDPTabbedContentView
    {
		private SDPGrid _mainGrid;
		private SDPGrid filterTitleGrid;
        private SDPSlidingView _slidingView;
		private SDPLabel _searchIcon;
		private SDPEntry _searchEntry;

		private Picker _sortPicker;
		private Picker _centerPicker;
		private Picker _conceptPicker;

		private ScrollView _mainScrollingView;
		private PullToRefreshLayout _refreshView;

		private SDPLabel _billToLabel;

		/// <summary>
		/// Center number used by GetConceptsForCenter when the center picker has no selection. It
		/// is set once, from the user's saved center.
		/// </summary>
		private string _chosenCenter;
		/// <summary>
		/// Display text of the chosen concept, copied from _concept whenever the concept picker
		/// changes. Search sends it only when a non-blank row is picked.
		/// </summary>
		private string _chosenConcept;

		private readonly List<SDPCenter> _centerList = new List<SDPCenter>();
		/// <summary>
		/// Results of the last successful search. DisplayLocations renders from this list and
		/// GoToLocationDetails looks locations up in it by CustomerID, so it is cleared and
		/// refilled only after a search succeeds.
		/// </summary>
		private readonly List<SDPLocation> _locationList = new List<SDPLocation>();
		private readonly List<SDPConcept> _conceptList = new List<SDPConcept>();

		private SDPEntry _billToEntry;
		private SDPEntry _shipToEntry;
        private SDPEntry _addressEntry;
        private SDPEntry _cityEntry;
        private SDPEntry _stateEntry;
        private SDPEntry _zipEntry;
        private SDPEntry _customerNameEntry;
        private SDPEntry _storeNumberEntry;
        private SDPFrame _searchXFrame;
		private SDPGrid _slidingViewSearchParameterGrid;

		/// <summary>
		/// Holds only the concept string of the current picker selection. It is created once in the
		/// constructor and then changed in place.
		/// </summary>
		private readonly SDPConcept _concept;

		private SDPTrainingPopUpPage _locationSearchTrainingModalSeven;
		private SDPTrainingPopUpPage _locationSearchTrainingModalEight;
		private SDPTrainingPopUpPage _locationSearchTrainingModalNine;

		private TapGestureRecognizer _dismissGesture;

		/// <summary>
		/// Stays true until the first successful search. It picks the hint card ("Tap the Filter
		/// Icon…") over the "No Locations Found" card when a list is empty.
		/// </summary>
		private bool _firstTimeOnLocationSearchPage = true;

		public SDPLocationSearchPage(SDPTabbedView ParentTabbedView, int tabIndex)
        {
			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
			SetParentTabbedView(ParentTabbedView, tabIndex);

			if (App.CredentialManager.CurrentUser.IsDriver)
			{
				// Drivers and other users both start from the user's SavedCenter.
				_chosenCenter = App.CredentialManager.CurrentUser.SavedCenter;
			}
			else
			{
				_chosenCenter = App.CredentialManager.CurrentUser.SavedCenter;
			}

			// The center list comes from the credential manager. It must be set before
			// CreateSlidingView, which builds the center picker from it.
			_centerList = App.CredentialManager.CurrentUserCenterList;

			_concept = new SDPConcept();

			// The order matters. CreateSlidingView creates _slidingView, which Initialize then
			// shows. CreateSlidingView is async void and may suspend while concepts load, so
			// CreateUI and Initialize can run before the concept picker and the rest of the panel
			// exist.
			CreateSlidingView();
			CreateUI();
			Initialize();
		}

		/// <summary>
		/// Builds the filter panel. It holds a title bar with a dismiss arrow, the sort, center and
		/// concept pickers, a grid of eight labelled entries, a Search button and a filler box, all
		/// inside a vertical ScrollView. The panel is added to the page's children only at the very
		/// end, after the concept list has been awaited.
		/// </summary>
		private async void CreateSlidingView()
        {
			//this is the slider that contains the Filters that will be hidden on start up
			_slidingView = new SDPSlidingView(this)
            {
				WidthRequest = Width
			};
            // Two columns: a 1-unit dark grey strip on the left that acts as the panel's edge, and
            // a star column that holds the scrolling contents.
            SDPGrid mainContainer = new SDPGrid(0) //main slider panel
			{
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
			    ColumnSpacing = 0,
			    RowSpacing = 0,
			    Padding = new Thickness(0),
			    Margin = new Thickness(0),

            };
            mainContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
            mainContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingView.AddSlidingContentView(mainContainer);

            BoxView blankSideBox = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
                Margin = new Thickness(0, 0, 0, 0),
            };

            //actual panel contents
            _slidingViewSearchParameterGrid = new SDPGrid(0)
            {
                VerticalOptions = Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),

                RowSpacing = App.PageManager.ScreenWidth * 0.02,
                ColumnSpacing = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.SafeAreaInsets.Top, App.PageManager.ScreenWidth * 0.03, App.PageManager.SafeAreaInsets.Bottom + App.PageManager.ScreenWidth * 0.03),
                Margin = new Thickness(0),

            };

            _slidingViewSearchParameterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Rows: 0 title, 1 a 1-unit divider, 2 left empty (as Auto it collapses to zero), 3
            // sort, 4 center, 5 concept, 6 text inputs, 7 a 1-unit divider, 8 Search button, 9
            // filler. The row indices used at the end of this method must match this list.
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _slidingViewSearchParameterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            ScrollView slidingScrollView = new ScrollView
            {
                VerticalOptions = Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Orientation = ScrollOrientation.Vertical,
                Content = _slidingViewSearchParameterGrid,

            };

            mainContainer.Children.Add(blankSideBox, 0, 0);
            mainContainer.Children.Add(slidingScrollView, 1, 0);

            // Three columns, star/auto/star. This keeps the "Filters" title in the middle column
            // centred, while the dismiss arrow sits at the right end of the third column.
            filterTitleGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				VerticalOptions = Center,
			};

			filterTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			filterTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			filterTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			filterTitleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// Font Awesome glyph label. The glyph is set by code point, so SetFontAwesomeFont
			// below is needed for it to show.
			SDPLabel arrowRight = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "\uF061",
                HeightRequest = 28,
                WidthRequest = 28,
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				HorizontalOptions = End,
                VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
                FontSize = SDPLabel.Large(),
			};

			arrowRight.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			// The recognizer is kept in a field. Tapping the arrow flashes it and then slides the
			// panel away through DismissButton_Tapped.
			_dismissGesture = new TapGestureRecognizer();
			_dismissGesture.Tapped += (sender, e) => DismissButton_Tapped(sender, e);
			arrowRight.GestureRecognizers.Add(_dismissGesture);

			filterTitleGrid.Children.Add(arrowRight, 2, 0);

			SDPLabel title = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "Filters",
				FontSize = SDPLabel.Large(),
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				Margin = new Thickness(0),
				HorizontalOptions = Center,
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = Bold
			};

			filterTitleGrid.Children.Add(title, 1, 0);

			BoxView dividerView = new BoxView
			{
				BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
				Margin = new Thickness(0, 0, 0, 0),
			};

			StackLayout sortPickerStack = new StackLayout
			{
				VerticalOptions = Center,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Spacing = 4,
				Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03),
			};

			SDPLabel sortLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "Sort By  ",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0),
			};

			// The sort options come from SDPLocationSortPicker. DisplayLocations reads only
			// SelectedIndex: index 1 sorts by customer number, and any other value keeps the name
			// order.
			_sortPicker = new SDPLocationSortPicker()
			{
                ItemsSource = SDPLocationSortPicker.LocationSortByOptions,
				FontSize = SDPLabel.Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				VerticalOptions = Center,
				Visual = VisualMarker.Material,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				Title = "Sort By",
				Margin = new Thickness(0),
			};
			_sortPicker.Focused += SortPicker_Focused;
			_sortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;
			// This is set after the handler is attached, so SortPicker_SelectedIndexChanged (which
			// does nothing) sees the initial selection.
			_sortPicker.SelectedIndex = 0;
			// On iOS, WhenFinished raises selection changes only when the picker closes, not on
			// every wheel movement. This matters most for the center picker, whose change triggers
			// a concept reload.
			_sortPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

			sortPickerStack.Children.Add(_sortPicker);

			StackLayout centerPickerStack = new StackLayout
			{
				VerticalOptions = Center,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Spacing = 4,
				Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03),
			};

			_centerPicker = new SDPPicker
			{
				ItemsSource = _centerList.OrderBy(c => c.CenterName).ToList(),
				ItemDisplayBinding = new Binding("CenterName"),
				VerticalOptions = Start,
				FontSize = SDPLabel.Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				Title = "Center",
				Visual = VisualMarker.Material,
				Margin = new Thickness(0),
			};
			// Pre-selection: if the user's DefaultCenter appears in the credential manager's
			// center list, select it. Otherwise try SavedCenter. FindIndex returns -1 when nothing
			// matches, which leaves the picker empty, and Search then asks for a center.
			if (App.CredentialManager.CurrentUserCenterList.Any(c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.DefaultCenter))
			{
				_centerPicker.SelectedIndex = _centerList.FindIndex(0, c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.DefaultCenter);
			}
			else
			{
				_centerPicker.SelectedIndex = _centerList.FindIndex(0, c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.SavedCenter);
			}
			// The handlers are attached after the initial SelectedIndex is set. So pre-selecting a
			// center does not fire a concept reload; the concepts are loaded once, just below.
			_centerPicker.Focused += CenterPicker_Focused;
			_centerPicker.SelectedIndexChanged += CenterPicker_SelectedIndexChanged;
			_centerPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

			// Awaits the concepts for the pre-selected center, or for _chosenCenter when no center
			// is selected. A null result (failed or empty load) becomes an empty list, so the
			// picker always has at least one row.
			List<SDPConcept> conceptList = await GetConceptsForCenter() ?? new List<SDPConcept>();
			// A blank SDPConcept is put at index 0 as the "no concept" row. Search treats
			// SelectedIndex 0 or below as no concept filter. For example, with concepts A and B
			// the picker rows are blank, A, B.
			conceptList.Insert(0, new SDPConcept());

			StackLayout conceptPickerStack = new StackLayout
			{
				VerticalOptions = Center,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Spacing = 4,
				Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03),
			};

			_conceptPicker = new SDPPicker
			{
                ItemsSource = conceptList,
                ItemDisplayBinding = new Binding("Concept"),
				TitleColor = SDPColorMaker.GetLighterTextColor(),
				VerticalOptions = Start,
				FontSize = SDPLabel.Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				Title = "Concept",
				Visual = VisualMarker.Material,
				Margin = new Thickness(0),
				SelectedIndex = 0
			};
			_conceptPicker.Focused += ConceptPicker_Focused;
			_conceptPicker.SelectedIndexChanged += ConceptPicker_SelectedIndexChanged;
			_conceptPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

            centerPickerStack.Children.Add(_centerPicker);
			conceptPickerStack.Children.Add(_conceptPicker);

			SDPGrid inputGrid = new SDPGrid(0)
			{
				VerticalOptions = Start,
				ColumnSpacing = App.PageManager.ScreenWidth * 0.01,
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = SDPColorMaker.GetTransparentColor()
			};
			inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// Label column against entry column in a 1:3 ratio, with eight fixed 60-unit rows, one
			// per field pair.
			inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
			inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

			_billToLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "Bill To      ",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_billToEntry = new SDPEntry
			{
				Placeholder = "Enter Bill To",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				MaxLength = 10,
				Text = "",
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Start,
				IsPassword = false,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Numeric,
			};

			// Only the Unfocused handlers of Bill To, Ship To, Store No., State and Zip do work.
			// They check the text and colour it when focus leaves. The other attached handlers are
			// empty.
			_billToEntry.TextChanged += BillToEntry_TextChanged;
			_billToEntry.Focused += BillToEntry_Focused;
			_billToEntry.Unfocused += BillToEntry_Unfocused;

			SDPLabel shipToLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "Ship To",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_shipToEntry = new SDPEntry
			{
				Placeholder = "Enter Ship To",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				Text = "",
				MaxLength = 10,
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Numeric,
			};

            _shipToEntry.TextChanged += ShipToEntry_TextChanged;
			_shipToEntry.Focused += ShipToEntry_Focused;
			_shipToEntry.Unfocused += ShipToEntry_Unfocused;

			SDPLabel customerNameLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
				Text = "Customer",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_customerNameEntry = new SDPEntry
			{
                Placeholder = "Enter Customer Name",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				Text = "",
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				HorizontalTextAlignment = TextAlignment.Start,
				IsTextPredictionEnabled = false,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Default,
			};

			_customerNameEntry.TextChanged += CustomerNameEntry_TextChanged;
			_customerNameEntry.Focused += CustomerNameEntry_Focused;
			_customerNameEntry.Unfocused += CustomerNameEntry_Unfocused;

			SDPLabel storeNumberLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
				Text = "Store No.",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_storeNumberEntry = new SDPEntry
			{
                Placeholder = "Enter Store Number",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				Text = "",
				MaxLength = 5,
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				HorizontalTextAlignment = TextAlignment.Start,
				IsTextPredictionEnabled = false,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Default,
			};

			_storeNumberEntry.TextChanged += StoreNumber_TextChanged;
			_storeNumberEntry.Focused += StoreNumber_Focused;
			_storeNumberEntry.Unfocused += StoreNumber_Unfocused;


			SDPLabel addressLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
				Text = "Address",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_addressEntry = new SDPEntry
			{
                Placeholder = "Enter Address",
				Text = "",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				IsTextPredictionEnabled = false,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Default
			};

			_addressEntry.TextChanged += AddressEntry_TextChanged;
			_addressEntry.Focused += AddressEntry_Focused;
			_addressEntry.Unfocused += AddressEntry_Unfocused;

			SDPLabel cityLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
				Text = "City  ",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_cityEntry = new SDPEntry
			{
                Placeholder = "Enter City",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				Text = "",
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				IsTextPredictionEnabled = false,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Default
			};

			_cityEntry.TextChanged += CityEntry_TextChanged;
			_cityEntry.Focused += CityEntry_Focused;
			_cityEntry.Unfocused += CityEntry_Unfocused;

			SDPLabel stateLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
				Text = "State  ",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_stateEntry = new SDPEntry
			{
                Placeholder = "Enter State Abbreviation",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				MaxLength = 2,
				Text = "",
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				IsTextPredictionEnabled = false,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter)
			};

			_stateEntry.TextChanged += StateEntry_TextChanged;
			_stateEntry.Focused += StateEntry_Focused;
			_stateEntry.Unfocused += StateEntry_Unfocused;

			SDPLabel zipLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
				Text = "Zip  ",
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = Start,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = Center,
				Margin = new Thickness(0)
			};

			_zipEntry = new SDPEntry
			{
				Text = "",
				Placeholder = "Enter Zip",
                PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				MaxLength = 5,
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				IsTextPredictionEnabled = false,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				Keyboard = Keyboard.Numeric
			};

			_zipEntry.TextChanged += ZipEntry_TextChanged;
			_zipEntry.Focused += ZipEntry_Focused;
			_zipEntry.Unfocused += ZipEntry_Unfocused;

			inputGrid.Children.Add(_billToLabel, 0, 0);
			inputGrid.Children.Add(_billToEntry, 1, 0);
			inputGrid.Children.Add(shipToLabel, 0, 1);
			inputGrid.Children.Add(_shipToEntry, 1, 1);
			inputGrid.Children.Add(customerNameLabel, 0, 2);
			inputGrid.Children.Add(_customerNameEntry, 1, 2);
			inputGrid.Children.Add(storeNumberLabel, 0, 3);
			inputGrid.Children.Add(_storeNumberEntry, 1, 3);
			inputGrid.Children.Add(addressLabel, 0, 4);
			inputGrid.Children.Add(_addressEntry, 1, 4);
			inputGrid.Children.Add(cityLabel, 0, 5);
			inputGrid.Children.Add(_cityEntry, 1, 5);
			inputGrid.Children.Add(stateLabel, 0, 6);
			inputGrid.Children.Add(_stateEntry, 1, 6);
			inputGrid.Children.Add(zipLabel, 0, 7);
			inputGrid.Children.Add(_zipEntry, 1, 7);

			BoxView inputDivider = new BoxView
			{
				BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
				VerticalOptions = Start,
			};

            // Height of the blank box under the Search button: a third of the screen height on
            // Android, a quarter on iOS, and zero on other platforms.
            double fillerHeight = 0;
            if(Device.RuntimePlatform == Device.Android){
                fillerHeight = App.PageManager.ScreenHeight/3;
            } else if(Device.RuntimePlatform == Device.iOS){
                fillerHeight = App.PageManager.ScreenHeight/4;
            }
            SDPLabel searchFrameBody = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
					Text = "Search",
					CharacterSpacing = 1.5,
					FontSize = SDPLabel.Normal(),
					TextColor = SDPColorMaker.GetWhiteColor(),
					FontAttributes = Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
			};

			// The Search button is a frame with a tap recognizer. Tapping flashes it and runs
			// SearchWithHUD, which first hides the panel.
			SDPFrame searchFrame = new SDPFrame(0, ObjectIdentifierTypes.None)
			{
					Content = searchFrameBody,
					BorderColor = SDPColorMaker.GetWhiteColor(),
					BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
					VerticalOptions = Start,
					HasShadow = false,
					CornerRadius = 4,
					Padding = new Thickness(App.PageManager.ScreenWidth * 0.05),
					Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
			};

			var searchFrameGesture = new TapGestureRecognizer();
			searchFrameGesture.Tapped += (sender, e) => SearchButton_Tapped(sender, e);
			searchFrame.GestureRecognizers.Add(searchFrameGesture);

			BoxView fillerBox = new BoxView
			{
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				HeightRequest = fillerHeight,
				MinimumHeightRequest = fillerHeight,
				Margin = new Thickness(0),
			};

			// Children go into the rows defined above. Row 2 gets nothing and collapses.
			_slidingViewSearchParameterGrid.Children.Add(filterTitleGrid, 0, 0);
			_slidingViewSearchParameterGrid.Children.Add(dividerView, 0, 1);
			_slidingViewSearchParameterGrid.Children.Add(sortPickerStack, 0, 3);
            _slidingViewSearchParameterGrid.Children.Add(centerPickerStack, 0, 4);
            _slidingViewSearchParameterGrid.Children.Add(conceptPickerStack, 0, 5);
            _slidingViewSearchParameterGrid.Children.Add(inputGrid, 0, 6);
            _slidingViewSearchParameterGrid.Children.Add(inputDivider, 0, 7);
            _slidingViewSearchParameterGrid.Children.Add(searchFrame, 0, 8);
            _slidingViewSearchParameterGrid.Children.Add(fillerBox, 0, 9);
			// The panel is sized to the parent's full width and height, with no x or y constraint.
			// It is added only after the awaited concept load, so for a short time the page can
			// have no panel.
			Children.Add(_slidingView, null, null, Constraint.RelativeToParent((p) => { return p.Width; }), Constraint.RelativeToParent((p) => { return p.Height; }));
		}

		/// <summary>
		/// Creates the main UI.
		/// </summary>
		private void CreateUI()
        {
			// Builds the visible page: the top bar in an Auto row, a 1-unit white border row that
			// CreateTopBar fills, and the body (search row plus result list) in the star row.
			SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetWhiteColor());

			_mainGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
				ColumnSpacing = 0,
				RowSpacing = 0
			};
			_mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			_mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			_mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
			_mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// CreateTopBar also adds the 1-unit border grid straight into _mainGrid row 1. So
			// _mainGrid must exist before it is called.
			SDPGrid _topGrid = CreateTopBar();
			_mainGrid.Children.Add(_topGrid, 0, 0);

			SDPGrid bodyGrid = CreateBody();
			_mainGrid.Children.Add(bodyGrid, 0, 2);

			AddMainGrid(_mainGrid);
		}

		/// <summary>
		/// Creates the top bar with the logo and title
		/// </summary>
		/// <returns>The SDPGrid.</returns>
		private SDPGrid CreateTopBar()
        {
			// Dark blue bar, 50 units tall, with three columns: logo on the left, title in the
			// centred Auto column, filter icon on the right.
			SDPGrid topBarGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 0, 0),
				RowSpacing = 0,
			};

			topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			topBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

			SDPGrid bottomBorderSpacerFillGrid = new SDPGrid(0)
			{
				VerticalOptions = LayoutOptions.Center,
				RowSpacing = 0,
				ColumnSpacing = 0,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				Padding = new Thickness(0, 0, 0, 0),
				Margin = new Thickness(0)
			};

			// The white line is inset by 3% of the screen width on each side and drawn in the
			// 1-unit row of _mainGrid.
			BoxView bottomBorderView = new BoxView
			{
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Margin = new Thickness(0 + App.PageManager.ScreenWidth * 0.03,0,0 + App.PageManager.ScreenWidth * 0.03,0),
			};

			// AddRowAndView here makes a 1-unit absolute row, so the border is one unit thick.
			bottomBorderSpacerFillGrid.AddRowAndView(bottomBorderView, 1, GridUnitType.Absolute);

			_mainGrid.Children.Add(bottomBorderSpacerFillGrid, 0, 1);

			SDPLabel titleLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "Locations",
				CharacterSpacing = 1.5,
				FontSize = SDPLabel.ExtraLarge(),
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = Center,
				HorizontalOptions = Center,
				FontAttributes = Bold
			};

            SDPLabel filterLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "\uF0B0",
                HeightRequest = 25,
                WidthRequest = 25,
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = End,
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03+5, 0),
				FontSize = SDPLabel.ExtraLarge(),
			};

			filterLabel.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
    		SDPFrame filterFrame = new SDPFrame(0, ObjectIdentifierTypes.None)
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				Content = filterLabel,
			};

			// Tapping the filter icon only slides the panel in. Nothing is searched until the
			// panel's Search button is pressed or the list is pulled down.
			var filterGesture = new TapGestureRecognizer();
			filterGesture.Tapped += (sender, e) => FilterButton_Tapped(sender, e);
			filterLabel.GestureRecognizers.Add(filterGesture);

			SDPImage _logoImage = new SDPImage(0)
			{
				HorizontalOptions = Start,
				VerticalOptions = Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
				Source = "White_Logo.png",
				Aspect = Aspect.AspectFit
			};

			// Tapping the logo flashes it and then switches to tab 0 through TalmemexLogo_Tapped.
			var animateOnTouch = new TapGestureRecognizer();
			animateOnTouch.Tapped += (sender, e) => TalmemexLogo_Tapped(sender, e);
			_logoImage.GestureRecognizers.Add(animateOnTouch);

			topBarGrid.Children.Add(titleLabel, 1, 0);
			topBarGrid.Children.Add(filterFrame, 2, 0);
			topBarGrid.Children.Add(_logoImage, 0, 0);

			return topBarGrid;
		}

		/// <summary>
		/// Creates the main body of the page
		/// </summary>
		/// <returns>The SDPGrid.</returns>
		private SDPGrid CreateBody()
        {
			// Two rows: the search-within-results bar (Auto) and the pull-to-refresh list (star).
			SDPGrid bodyGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
				RowSpacing = 0,
			};

			bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			StackLayout searchGridContainerStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = App.PageManager.ScreenWidth * 0.03,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.02),
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			SDPLabel backIcon = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "\uF410",
				HeightRequest = 28,
                WidthRequest = 28,
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = Start,
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
				FontSize = SDPLabel.ExtraLarge(),
			};

			backIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
			// Clear-search button. It starts hidden and is shown by SearchEntry_Changed only while
			// the search entry has text.
			_searchXFrame = new SDPFrame(0, ObjectIdentifierTypes.None)
			{
					BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
					HorizontalOptions = Start,
					Padding = new Thickness(10,0,10,0),
					Margin = new Thickness(0,0,0,0),
					Content = backIcon,
					IsVisible = false,
			};

			var backIconGesture = new TapGestureRecognizer();
			backIconGesture.Tapped += (sender, e) => SearchXButton_Tapped(sender, e);
			backIcon.GestureRecognizers.Add(backIconGesture);

			// The search icon and the search entry start hidden. DisplayLocations shows them only
			// when it is given a non-empty list.
			_searchIcon = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Text = "\uF002",
                HeightRequest = 30,
                WidthRequest = 30,
				FontSize = SDPLabel.Large(),
				HorizontalOptions = End,
				VerticalOptions = Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = SDPColorMaker.GetWhiteColor(),
				IsVisible = false,
			};

			_searchIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			var searchIconGesture = new TapGestureRecognizer();
			searchIconGesture.Tapped += (sender, e) => SearchIcon_Tapped(sender, e);
			_searchIcon.GestureRecognizers.Add(searchIconGesture);

			// Filters the results already loaded. The text is trimmed and upper-cased, then tested
			// against each location with CustomerSearchDoesApply when DisplayLocations runs, not
			// as each key is typed.
			_searchEntry = new SDPEntry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Placeholder = "Search within results...",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				Text = "",
				FontSize = SDPLabel.Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				VerticalOptions = CenterAndExpand,
				HeightRequest = 40,
				IsVisible = false,
			};

			// PropertyChanged fires for every property of the entry, not just Text. The handler
			// only recomputes whether the clear button is visible, so extra calls do no harm.
			_searchEntry.PropertyChanged += SearchEntry_Changed;

			searchGridContainerStack.Children.Add(_searchEntry);
			searchGridContainerStack.Children.Add(_searchXFrame);
			searchGridContainerStack.Children.Add(_searchIcon);

			bodyGrid.Children.Add(searchGridContainerStack, 0, 0);

			_mainScrollingView = new ScrollView
			{
				Margin = new Thickness(0),
				BackgroundColor = SDPColorMaker.GetTransparentColor()
			};

            // Scrolling the results removes focus from the search entry, which closes its
            // keyboard.
            _mainScrollingView.Scrolled += (sender, e) =>
            {
                _searchEntry.Unfocus();
            };

			_refreshView = new PullToRefreshLayout
			{
				Content = _mainScrollingView,
				RefreshColor = SDPColorMaker.GetThemeDarkBlue(),
				IsPullToRefreshEnabled = true,
			};

			// The command only sets IsRefreshing to true. The search itself starts in
			// RefreshView_PropertyChanged when that property changes, and Search sets it back to
			// false when it ends. The early return keeps a second pull from starting another
			// search.
			_refreshView.RefreshCommand = new Command(() =>
			{
				if (_refreshView.IsRefreshing)
				{
					return;
				}

				_refreshView.IsRefreshing = true;
			});

			_refreshView.PropertyChanged += RefreshView_PropertyChanged;

			bodyGrid.Children.Add(_refreshView, 0, 1);

			return bodyGrid;
		}

		/// <summary>
		/// Initialize the page after view and UI is setup
		/// </summary>
		public async void Initialize()
		{
			ParentTabbedView.Push7EventHandler += async (sender, obj) =>
			{
				// Tooltip seven is shown only in training mode and only while progress flag 6 is
				// unset. PushModalSeven sets the flag, so later events do nothing.
				if (App.CredentialManager.CurrentUser.InTrainingMode && !SDPTrainingVM.TrainingProgressArray[6])
				{
					await PushModalSeven();
				}
			};
			await _slidingView.ShowView();
		}

		/// <summary>
		/// Navigate to the location's details page
		/// </summary>
		/// <param name="customerId"></param>
		private void GoToLocationDetails(string customerId)
		{
			// Looks the card's CustomerID up in _locationList. This works because every card is
			// built from the list's current contents and carries its CustomerID as the details
			// frame's ObjectIdentifier.
			var locationClicked = _locationList.FirstOrDefault(l => l.CustomerID == customerId);
			Navigation.PushAsync(new SDPLocationDetailsPage(locationClicked, ParentTabbedView));
		}
		
		/// <summary>
		/// Highlights the search elements that are required if not difined.
		/// </summary>
		/// <param name="red">If set to <c>true</c> red.</param>
		private void MakeElementsRed(bool red)
		{
			// false restores the default placeholder colour on all eight entries and sets the
			// concept picker's text to that colour. true turns them all red. The center picker is
			// coloured separately in Search.
			if (!red)
			{
				_conceptPicker.TextColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
				_billToEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
				_shipToEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
                _addressEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
                _cityEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
                _stateEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
                _zipEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
                _customerNameEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
                _storeNumberEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			}
			else
			{
				_conceptPicker.TextColor = SDPColorMaker.GetRedColor();
				_billToEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
				_shipToEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                _addressEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                _cityEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                _stateEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                _zipEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                _customerNameEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                _storeNumberEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
			}
		}

		/// <summary>
		/// Display the locations in cards
		/// </summary>
		/// <param name="locationList"></param>
        private async Task DisplayLocations(List<SDPLocation> locationList)
        {
			// Copies the list first, so filtering and sorting never change the caller's list,
			// which is often _locationList itself.
			var displayedLocations = locationList.ToList();

			// The search bar is shown only when the unfiltered list has rows, even if the text
			// filter later removes all of them.
			_searchEntry.IsVisible = !(locationList.Count == 0);
			_searchIcon.IsVisible = !(locationList.Count == 0);

			if (!string.IsNullOrEmpty(_searchEntry.Text))
			{
				displayedLocations = displayedLocations
				.Where(i => i.CustomerSearchDoesApply(_searchEntry.Text.Trim().ToUpperInvariant()))
				.ToList();
			}

			// Sorts by name first. For sort option 1 it sorts again by CustomerNumber. OrderBy is
			// stable, so equal numbers keep their name order; for example, two rows with number
			// 100 stay in A-then-B name order.
			displayedLocations = displayedLocations.OrderBy(o => o.CustomerName).ToList();
			if(_sortPicker.SelectedIndex == 1)
			{
				displayedLocations = displayedLocations.OrderBy(o => o.CustomerNumber).ToList();
			}

			if (_mainScrollingView == null)
			{
				return;
			}

			// The card grid is built inside Task.Run and then set as the scroll view's content. A
			// NotSupportedException raised when the content is set is shown in an alert.
			var customerGrid = await Task.Run(() => CreateLocationCardListGrid(displayedLocations));

            try
            {
                _mainScrollingView.Content = customerGrid;
            }
            catch (NotSupportedException exception)
            {
                await MakeAlert("Error Creating RefreshView: " + exception.Message, "Pulling down to refresh disabled");
            }
        }

		/// <summary>
		/// Create card to appear in list.
		/// </summary>
		/// <returns>The location card list grid.</returns>
		/// <param name="locationList">Location list.</param>
        private SDPGrid CreateLocationCardListGrid(List<SDPLocation> locationList)
        {
			// One column of cards with 3% padding. Each card or empty card gets its own Auto row,
			// and a "Last refreshed" stamp always comes last.
			SDPGrid outerGrid = new SDPGrid(0)
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
				BackgroundColor = SDPColorMaker.GetTransparentColor()
			};

			// With no rows, a single placeholder card is shown. Before any successful search it is
			// transparent and says to tap the filter icon; after one it is white and says nothing
			// was found.
			if (locationList.Count == 0)
			{
				//create a empty grid card to match style
				SDPGrid emptyCardGrid = new SDPGrid(0)
				{
					VerticalOptions = Center,
					BackgroundColor = SDPColorMaker.GetTransparentColor(),
					RowSpacing = 0,
				};

				SDPFrame cardFrame = new SDPFrame(0, ObjectIdentifierTypes.None)
				{
					BackgroundColor = _firstTimeOnLocationSearchPage?SDPColorMaker.GetTransparentColor():SDPColorMaker.GetWhiteColor(),
					Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
					Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.03),
					VerticalOptions = Center,
					Content = emptyCardGrid,
					CornerRadius = 0,
					HasShadow = false
				};

				SDPLabel nameLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
				{
					Margin = new Thickness(0),
					TextColor = SDPColorMaker.GetBlackColor(),
					Text = _firstTimeOnLocationSearchPage?"Tap the Filter Icon to find Locations":"No Locations Found",
					FontSize = SDPLabel.Large(),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = Center,
					HorizontalOptions = Center,
					FontAttributes = FontAttributes.None


				};

				emptyCardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				emptyCardGrid.AddRowAndView(nameLabel, 1, GridUnitType.Star);

				outerGrid.AddRowAndView(cardFrame, 1, GridUnitType.Auto);
			}
			else
			{
				outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                for (int i = 0; i < locationList.Count; i++)
				{
          			// The loop index goes to CreateLocationCard, which uses it as the identifier
          			// number of the details label and frame.
          			outerGrid.AddRowAndView(CreateLocationCard(locationList[i], i), 1, GridUnitType.Auto);
				}
			}

			SDPLabel lastRefreshedLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Margin = new Thickness(0),
				TextColor = SDPColorMaker.GetDarkGreyColor(),
				Text = "Last refreshed " + DateTime.Now.ToString("MM/dd/yy HH:mm"),
				FontSize = SDPLabel.Small(),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = Center,
				HorizontalOptions = Center,
				FontAttributes = FontAttributes.None
			};

			outerGrid.AddRowAndView(lastRefreshedLabel, 1, GridUnitType.Auto);

			return outerGrid;
		}

		/// <summary>
		/// Create a card for a single location.
		/// </summary>
		/// <returns>The location card.</returns>
		/// <param name="currentLocation">Current location.</param>
        private SDPFrame CreateLocationCard(SDPLocation currentLocation, int index)
        {
			// Card layout: the name (up to two lines, bold) and the customer number in a tappable
			// grid, then the next delivery, a 1-unit divider, and a 60-unit row with the Details
			// button on the right.
			SDPLabel nameLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Margin = new Thickness(0,0,0,4),
				TextColor = SDPColorMaker.GetBlackColor(),
				Text = currentLocation.CustomerName,
				FontSize = SDPLabel.Normal(),
				MaxLines = 2,
				LineBreakMode = WordWrap,
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
				VerticalOptions = Start,
				HorizontalOptions = LayoutOptions.Start,
				FontAttributes = FontAttributes.Bold
			};

			SDPLabel customerNumberLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				TextColor = SDPColorMaker.GetDarkGreyColor(),
				Text = "Customer: " + currentLocation.CustomerNumber,
				FontSize = SDPLabel.Normal(),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalOptions = Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontAttributes = FontAttributes.None,
				Margin = new Thickness(0, 1, 0, 1)

			};

			SDPLabel nextDeliveryLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
			{
				Margin = new Thickness(0,0,0,4),
				TextColor = SDPColorMaker.GetDarkGreyColor(),
				Text = "Next Delivery: " + currentLocation.NextDeliveryDateTime.ToString("ddd") + ", " + currentLocation.NextDeliveryDateTime.ToString("MM/dd/yy HH:mm"),
				FontSize = SDPLabel.Normal(),
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
				VerticalOptions = Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontAttributes = FontAttributes.None
			};

			BoxView divider = new BoxView {
				BackgroundColor = SDPColorMaker.GetBlackColor(),
				Margin = new Thickness(0,0,0,0),
			};

			SDPLabel detailsLabel = new SDPLabel(index, ObjectIdentifierTypes.None)
			{
				Margin = new Thickness(App.PageManager.ScreenWidth * 0.06, App.PageManager.ScreenWidth * 0.01),
				Text = "Details",
                CharacterSpacing = 1.5,
        		TextColor = SDPColorMaker.GetWhiteColor(),
        		FontSize = SDPLabel.Normal(),
        		FontAttributes = Bold,
        		HorizontalTextAlignment = TextAlignment.Center,
    			VerticalTextAlignment = TextAlignment.Center,
			};

			// The frame stores the location's CustomerID as its ObjectIdentifier. Both tap
			// handlers below read it, so they never touch currentLocation directly.
			SDPFrame detailsButton = new SDPFrame(index, ObjectIdentifierTypes.CustomerId, currentLocation.CustomerID)
			{
				HasShadow = false,
				BorderColor = SDPColorMaker.GetWhiteColor(),
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				CornerRadius = 4,
				HeightRequest = 40,
				WidthRequest = 120,
				MinimumHeightRequest = 40,
				MinimumWidthRequest = 120,
				Content = detailsLabel,
				Padding = new Thickness(0),
			};

			SDPGrid buttonGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness(0, App.PageManager.ScreenWidth * 0.03,0, 0),
				ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
			};
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// Two empty star columns followed by an Auto column push the 120-unit Details button
			// to the right edge.
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Auto) });
			buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			buttonGrid.Children.Add(detailsButton, 2, 0);

			var detailsButtonGesture = new TapGestureRecognizer();
			// Tapping Details flashes the button and opens the details page. The name and number
			// area below opens the same page without the flash.
			detailsButtonGesture.Tapped += (sender, eventargs) => {
				detailsButton.FlashFrame();
				GoToLocationDetails(detailsButton.ObjectIdentifier);
			};
			detailsButton.GestureRecognizers.Add(detailsButtonGesture);

			var tapRecognizer = new TapGestureRecognizer();
			tapRecognizer.Tapped += (sender, eventargs) => GoToLocationDetails(detailsButton.ObjectIdentifier);

			SDPGrid cardFrameGrid = new SDPGrid(0)
			{
				VerticalOptions = Start,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				RowSpacing = 0,
				ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
				Margin = new Thickness(0, 0, 0, 4)
			};
			cardFrameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			cardFrameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

			cardFrameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			cardFrameGrid.Children.Add(nameLabel, 0, 0);
			cardFrameGrid.Children.Add(customerNumberLabel, 0, 1);
			cardFrameGrid.GestureRecognizers.Add(tapRecognizer);

            SDPGrid frameGrid = new SDPGrid(0)
			{
				VerticalOptions = Start,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				RowSpacing = 0,
			};
            SDPFrame cardFrame = new SDPFrame(0, ObjectIdentifierTypes.None)
			{
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
				Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.03),
				VerticalOptions = Center,
				Content = frameGrid,
				CornerRadius = 0,
				HasShadow = false
			};

			frameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            frameGrid.AddRowAndView(cardFrameGrid, 1, GridUnitType.Auto);
			frameGrid.AddRowAndView(nextDeliveryLabel, 1, GridUnitType.Auto);
			frameGrid.AddRowAndView(divider, 1, GridUnitType.Absolute);
            frameGrid.AddRowAndView(buttonGrid, 60, GridUnitType.Absolute);

			return cardFrame;
		}
		
		/// <summary>
		/// Run the search (with the hud)
		/// </summary>
		private async Task SearchWithHUD()
        {
			await _slidingView.HideView();
			ShowHUD(true);
			await Search();
			HideHUD();
		}

#region UIEVENTS

		/// <summary>
		/// DimissButton pressed, hide the sliding view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void DismissButton_Tapped(object sender, EventArgs e)
        {
			// Waits for the arrow's flash to end before hiding the panel. It assumes the sender is
			// an SDPLabel.
			await (sender as SDPLabel).FlashText();
			await _slidingView.HideView();
		}

		/// <summary>
		/// Filter Button Tapped, show the search parm sliding view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void FilterButton_Tapped(object sender, EventArgs e)
        {
			await _slidingView.ShowView();
		}

		/// <summary>
		/// Talmemex Logo Tapped on the Locations Page, navigate back to dashboard.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void TalmemexLogo_Tapped(object sender, EventArgs e)
		{
			// The tab switch runs as the flash's callback, so it happens after the logo has
			// flashed.
			await (sender as SDPImage).FlashImage(() =>
			{
				ParentTabbedView.DidSelectTabAtIndex(0);
			});
		}

		/// <summary>
		/// Handle focused event for the sort by picker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SortPicker_Focused(object sender, FocusEventArgs e)
		{

		}
		
		/// <summary>
		/// Handle Selected changed event for sort by picker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SortPicker_SelectedIndexChanged(object sender, EventArgs e)
		{

		}
		
		/// <summary>
		/// Handle focused event for the center picker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CenterPicker_Focused(object sender, FocusEventArgs e)
		{
		}

		/// <summary>
		/// Handle Selected changed event for center picker, when we switch customer we need to query available concepts
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void CenterPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			_conceptPicker.SelectedIndex = -1;
			ShowHUD(true);
			var conceptList = await GetConceptsForCenter() ?? new List<SDPConcept>();
			conceptList.Insert(0, new SDPConcept());

            _conceptPicker.ItemsSource = conceptList;
            // The display binding is set again after the items are replaced, so rows keep showing
            // each concept's Concept text.
            _conceptPicker.ItemDisplayBinding = new Binding("Concept");
			HideHUD();
		}

		/// <summary>
		/// Handle Focused event for concept picker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ConceptPicker_Focused(object sender, FocusEventArgs e)
		{
		}

        private void ConceptPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Reads the picker's display string at the selected index, or "" when nothing is
			// selected. That string becomes _chosenConcept, which Search sends only when the index
			// is above 0.
			_concept.Concept = (_conceptPicker.SelectedIndex > -1) ? (_conceptPicker.Items[_conceptPicker.SelectedIndex]) : "";
			_chosenConcept = _concept.Concept;
		}

        private void BillToEntry_Focused(object sender, FocusEventArgs e)
        {

        }

		private void BillToEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void BillToEntry_Unfocused(object sender, EventArgs e)
		{
			SDPEntry bill_to_entry = sender as SDPEntry;
			// Valid when it holds zero to five digits; the lazy ? has no effect with both anchors.
			// "" and "12345" keep the default colour, while "123456" or "12a" turn both the text
			// and the placeholder red. A valid entry's text is drawn in the placeholder colour.
			if (Regex.IsMatch(bill_to_entry.Text, @"^[0-9]{0,5}?$"))
			{
				bill_to_entry.PlaceholderColor = bill_to_entry.TextColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			}
			else
			{
				bill_to_entry.PlaceholderColor = bill_to_entry.TextColor = SDPColorMaker.GetRedColor();
			}
		}

        private void ShipToEntry_Focused(object sender, FocusEventArgs e)
        {

        }

		private void ShipToEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void ShipToEntry_Unfocused(object sender, EventArgs e)
		{
			SDPEntry ship_to_entry = sender as SDPEntry;
			// Same rule as Bill To, but with at most four digits: "1234" passes and "12345" turns
			// red.
			if (Regex.IsMatch(ship_to_entry.Text, @"^[0-9]{0,4}?$"))
			{
				ship_to_entry.PlaceholderColor = ship_to_entry.TextColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			}
			else
			{
				ship_to_entry.PlaceholderColor = ship_to_entry.TextColor = SDPColorMaker.GetRedColor();
			}
		}
		
		private void CustomerNameEntry_Focused(object sender, FocusEventArgs e)
		{

		}

		private void CustomerNameEntry_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void CustomerNameEntry_Unfocused(object sender, EventArgs e)
		{
		}

		private void StoreNumber_Focused(object sender, FocusEventArgs e)
		{

		}

		private void StoreNumber_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void StoreNumber_Unfocused(object sender, EventArgs e)
		{
			SDPEntry store_number_entry = sender as SDPEntry;
			// Needs exactly five ASCII letters or digits: "A12B3" passes, while "" or "1234" turn
			// red. So an empty Store No. shows red after focus leaves.
			if (Regex.IsMatch(store_number_entry.Text, @"^[a-zA-Z0-9]{5}?$"))
			{
				store_number_entry.PlaceholderColor = store_number_entry.TextColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			}
			else
			{
				store_number_entry.PlaceholderColor = store_number_entry.TextColor = SDPColorMaker.GetRedColor();
			}
		}

		private void AddressEntry_Focused(object sender, FocusEventArgs e)
		{

		}

		private void AddressEntry_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void AddressEntry_Unfocused(object sender, EventArgs e)
		{
		}

		private void CityEntry_Focused(object sender, FocusEventArgs e)
		{

		}

		private void CityEntry_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void CityEntry_Unfocused(object sender, EventArgs e)
		{
		}
		
		private void StateEntry_Focused(object sender, FocusEventArgs e)
		{

		}

		private void StateEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void StateEntry_Unfocused(object sender, EventArgs e)
		{
			SDPEntry state_entry = sender as SDPEntry;
			// Case-sensitive match against a fixed list of two-letter uppercase codes; (?-i:)
			// turns off case-insensitivity inside the group. "TX" passes, while "tx", "ZZ" and ""
			// turn red.
			if (Regex.IsMatch(state_entry.Text, @"^(?-i:A[LKSZRAEP]|C[AOT]|D[EC]|F[LM]|G[AU]|HI|I[ADLN]|K[SY]|LA|M[ADEHINOPST]|N[CDEHJMVY]|O[HKR]|P[ARW]|RI|S[CD]|T[NX]|UT|V[AIT]|W[AIVY])$"))
			{
				state_entry.PlaceholderColor = state_entry.TextColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			}
			else
			{
				state_entry.PlaceholderColor = state_entry.TextColor = SDPColorMaker.GetRedColor();
			}
		}

		private void ZipEntry_Focused(object sender, FocusEventArgs e)
		{

		}

		private void ZipEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void ZipEntry_Unfocused(object sender, EventArgs e)
		{
			SDPEntry zip_entry = sender as SDPEntry;
			// Exactly five digits: "12345" passes, while "1234" and "" turn red.
			if (Regex.IsMatch(zip_entry.Text, @"^[0-9]{5}?$"))
			{
				zip_entry.PlaceholderColor = zip_entry.TextColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			}
			else
			{
				zip_entry.PlaceholderColor = zip_entry.TextColor = SDPColorMaker.GetRedColor();
			}
		}

		private async void RefreshView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			// This runs on every property change of the refresh layout. A search is started
			// when IsRefreshing turns true. Until the filters are built (their concepts still
			// loading) a pull has nothing to search and only ends.
			var isRefreshing = e.PropertyName == nameof(PullToRefreshLayout.IsRefreshing) && (sender as PullToRefreshLayout).IsRefreshing;

			if (isRefreshing && _conceptPicker == null)
			{
				// Setting this to false fires this handler again, but then isRefreshing is false,
				// so nothing loops.
				_refreshView.IsRefreshing = false;
			}
			else if (isRefreshing)
			{
				await Search();
			}
		}

		/// <summary>
		/// Search Button Tapped,
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void SearchButton_Tapped(object sender, EventArgs e)
        {
			(sender as SDPFrame).FlashFrame();
			// The frame flash is not awaited, so the panel starts sliding away while the button
			// flashes.
			await SearchWithHUD();

		}

		/// <summary>
		/// Search X Button Tapped, clear the search text
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void SearchXButton_Tapped(object sender, EventArgs e)
        {
			// Clearing the text also hides the X through SearchEntry_Changed. Setting IsVisible
			// directly here keeps it hidden either way. The full, unfiltered list is then redrawn
			// if there is one.
			_searchEntry.Text = "";
			_searchXFrame.IsVisible = false;
			if (_locationList.Count != 0)
			{
				ShowHUD(true);
				await DisplayLocations(_locationList);
				HideHUD();

			}

		}

		/// <summary>
		/// Search Icon Tapped,
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void SearchIcon_Tapped(object sender, EventArgs e)
        {
			// The icon applies the current search text: DisplayLocations reads _searchEntry.Text
			// itself. With no stored results nothing is redrawn.
			await _searchIcon.FlashText();

			if (_locationList.Count != 0)
			{
				ShowHUD(true);
				await DisplayLocations(_locationList);
				HideHUD();

			}


		}

		/// <summary>
		/// Shows the X icon only when there is search text
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SearchEntry_Changed(object sender, PropertyChangedEventArgs e)
		{
			// True for any text other than the empty string, including text made only of spaces.
			_searchXFrame.IsVisible = _searchEntry.Text != "";
		}

#endregion

		/// <summary>
		/// Search for locations based upon the criteria.
		/// </summary>
		private async Task Search()
        {
			// Checks run in order: tooltip nine (in training mode, once), then a center selection
			// is required, then at least one of the eight text fields must be non-empty. Each
			// failed check shows an alert whose callback ends the pull-to-refresh, and then
			// returns.
			if (App.CredentialManager.CurrentUser.InTrainingMode)
			{
				// The null check guards the progress array, which the flag-7 check in Initialize
				// does not do. Setting flag 8 inside PushModalNine keeps this tooltip from showing
				// again.
				if (SDPTrainingVM.TrainingProgressArray != null && !SDPTrainingVM.TrainingProgressArray[8])
				{
					await PushModalNine();
				}
			}
			if (_centerPicker.SelectedIndex == -1)
			{
				await MakeAlert("Center Selection Required", "A Center must be selected to search for customers", () =>
				{
					_refreshView.IsRefreshing = false;
				});
				_centerPicker.TextColor = SDPColorMaker.GetRedColor();
				_centerPicker.TitleColor = SDPColorMaker.GetRedColor();
				return;
			}
			// Needs at least one field whose text is not empty. The concept picker alone does not
			// meet this rule, but MakeElementsRed still colours it red with the entries.
			if (_billToEntry.Text == "" && _shipToEntry.Text == "" && _addressEntry.Text == "" && _cityEntry.Text == ""
				&& _stateEntry.Text == "" && _zipEntry.Text == "" && _customerNameEntry.Text == "" && _storeNumberEntry.Text == "")
			{
				MakeElementsRed(true);
				// Opens the panel again so the fields that were just marked red are visible behind
				// the alert.
				await _slidingView.ShowView();
                await MakeAlert("Search Filter Required", "Fill out one of the fields marked in red, then press \"SEARCH\" ", () => {
					_refreshView.IsRefreshing = false;
				});
				return;
			}
			// All checks passed: the center picker and the other filter fields go back to their
			// normal colours before the request is built.
			_centerPicker.TextColor = SDPColorMaker.GetBlackColor();
			_centerPicker.TitleColor = SDPColorMaker.GetBlackColor();
			MakeElementsRed(false);
			Analytics.TrackEvent("Location Search Page: Location Search Conducted");

			string center_selected = (_centerPicker.SelectedIndex < 0) ? null : (_centerList[_centerPicker.SelectedIndex].TalmemexCenterNo);
			// Each text field becomes null when it is empty or whitespace, so the request carries
			// only the filters the user filled in. One analytics event is logged for each filter
			// that is sent.
			string billToNumber_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_billToEntry.Text)) ? null : (_billToEntry.Text);
			string shipToNumber_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_shipToEntry.Text)) ? null : (_shipToEntry.Text);
			string concept_selected = (_conceptPicker.SelectedIndex <= 0) ? null : (_chosenConcept);
			string customerName_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_addressEntry.Text)) ? null : (_addressEntry.Text);
			string city_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_cityEntry.Text)) ? null : (_cityEntry.Text);
			string state_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_stateEntry.Text)) ? null : (_stateEntry.Text);
			string zip_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_zipEntry.Text)) ? null : (_zipEntry.Text);
			string customerNumber_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_customerNameEntry.Text)) ? null : (_customerNameEntry.Text);
			string storeNumber_selected = (SDPStringSugar.IsStringWhitespaceOrEmpty(_storeNumberEntry.Text)) ? null : (_storeNumberEntry.Text);
			if (billToNumber_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Bill To' value used as search value");
			}
			if (shipToNumber_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Ship To' value used as search value");
			}
			if (concept_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Concept Picker' value used as search value");
			}
			if (customerName_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Address' value used as search value");
			}
			if (city_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'City' value used as search value");
			}
			if (state_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'State' value used as search value");
			}
			if (zip_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Zip' value used as search value");
			}
			if (customerNumber_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Customer Name' value used as search value");
			}
			if (storeNumber_selected != null)
			{
				Analytics.TrackEvent("Location Search Page: 'Store Number' value used as search value");
			}

			// The arguments are passed by position, in the order center, concept, bill-to,
			// ship-to, then the values read from the customer name and store entries, then the
			// address entry, city, state and zip.
			var searchResult = await App.CustomerManager.GetCustomersBySearch(center_selected, concept_selected, billToNumber_selected, shipToNumber_selected, 
                customerNumber_selected, storeNumber_selected, customerName_selected, city_selected, state_selected, zip_selected);

			if (searchResult.Successful)
			{
				// Rows with ShipTo 9999 are dropped and the rest are sorted by name. The stored
				// list is replaced only on success, so a failed search leaves the old results and
				// cards in place.
				var results = searchResult.Model.Where(l => l.ShipTo != 9999).OrderBy(o => o.CustomerName);
				// Once a search has succeeded, an empty result shows "No Locations Found" instead
				// of the first-visit hint.
				_firstTimeOnLocationSearchPage = false;
				_locationList.Clear();
				_locationList.AddRange(results);
				await DisplayLocations(results.ToList());
			}
			else
			{
				if (searchResult.Exception != null)
				{
					// On failure the error handler shows any exception first, then an alert with
					// the result's error title and text.
					await ErrorHandler.ErrorAlert(ParentTabbedView, searchResult.Exception);
				}

				await MakeAlert(searchResult.ErrorTitle, searchResult.ErrorText);
			}

			// Both paths end the refresh spinner and re-enable pulling. The early returns above
			// rely on their alert callbacks to clear IsRefreshing instead.
			_refreshView.IsPullToRefreshEnabled = true;
			_refreshView.IsRefreshing = false;
		}

		private async Task<List<SDPConcept>> GetConceptsForCenter()
		{
			// Uses the selected center's number when there is one, otherwise _chosenCenter, the
			// user's saved center from the constructor.
			var centerNumber = (_centerPicker.SelectedIndex < 0) ? (_chosenCenter) : (_centerList[_centerPicker.SelectedIndex].TalmemexCenterNo.ToString());

			// Attempt to grab concepts for a center from cache first
			var conceptsCached = App.CacheManager.Get<List<SDPConcept>>($"centernumber.{centerNumber}");
			// The cache key is "centernumber." plus the center number. A cached empty list counts
			// as a miss, so a center that once returned no concepts is asked again each time. When
			// this branch returns, the method finishes without suspending.
			if (conceptsCached != null && conceptsCached.Any()) {
				return conceptsCached.OrderBy(concept => concept.Concept).ToList();
			}


			// On a cache miss the lookup manager is called. A successful non-null result is cached
			// under the same key and returned sorted by Concept.
			var searchResult = await App.LookupManager.GetConceptsByCenterNumber(centerNumber);

			if (searchResult.Successful)
			{
				if (searchResult.Model != null)
				{
					App.CacheManager.Set($"centernumber.{centerNumber}", searchResult.Model);
					
					return searchResult.Model.OrderBy(concept => concept.Concept).ToList();
				}
				else
				{
					// A successful call with no model returns null and caches nothing. Callers
					// turn null into an empty list before adding the blank row.
					return null;
				}
			}
			else
			{
				if (searchResult.Exception != null)
				{
					await ErrorHandler.ErrorAlert(ParentTabbedView, searchResult.Exception);
				}

				// On failure the user sees the error alerts, and the method returns null, which
				// callers treat the same as an empty list.
				await MakeAlert(searchResult.ErrorTitle, searchResult.ErrorText);
				return null;
			}
		}

#region TrainingModals

		private async Task PushModalSeven()
		{
			// The progress flag is set before the pop-up is pushed, so another Push7 event while
			// it is open does not open a second copy.
			SDPTrainingVM.TrainingProgressArray[6] = true;
			_locationSearchTrainingModalSeven = new SDPTrainingPopUpPage(6, 1, true);
			await PopupNavigation.Instance.PushAsync(_locationSearchTrainingModalSeven);
			// The close handler is attached after the push is awaited. On close it pops the
			// pop-up, waits 300 ms, marks tooltip 6 complete and chains straight into tooltip
			// eight.
			_locationSearchTrainingModalSeven.CloseToolTipEventHandler += async (sender, obj) =>
			{
				await PopupNavigation.Instance.PopAsync();
				await Task.Delay(300);
				SDPTrainingVM.ToolTipComplete(6);
				await PushModalEight();
			};
		}

		private async Task PushModalEight()
		{
			// Tooltip eight follows tooltip seven and ends the chain. Closing it pops, waits 300
			// ms and marks tooltip 7 complete.
			SDPTrainingVM.TrainingProgressArray[7] = true;
			_locationSearchTrainingModalEight = new SDPTrainingPopUpPage(7, 1, true);
			await PopupNavigation.Instance.PushAsync(_locationSearchTrainingModalEight);
			_locationSearchTrainingModalEight.CloseToolTipEventHandler += async (sender, obj) =>
			{
				await PopupNavigation.Instance.PopAsync();
				await Task.Delay(300);
				SDPTrainingVM.ToolTipComplete(7);
			};
		}

		private async Task PushModalNine()
		{
			// Tooltip nine is started from Search rather than chained. It is pushed through the
			// page's Navigation popup extensions, and Search continues after the push without
			// waiting for it to close.
			SDPTrainingVM.TrainingProgressArray[8] = true;
			_locationSearchTrainingModalNine = new SDPTrainingPopUpPage(8, 1, true);
			await Navigation.PushPopupAsync(_locationSearchTrainingModalNine);
			_locationSearchTrainingModalNine.CloseToolTipEventHandler += async (sender, obj) =>
			{
				await Navigation.PopPopupAsync();
				await Task.Delay(300);
				SDPTrainingVM.ToolTipComplete(8);
			};
		}

#endregion

#region Life cycle event
        /// <summary>
        /// Prepares this to be active tab.
        /// </summary>
        protected internal override void PrepareToBeActiveTab()
		{
			Analytics.TrackEvent("Location Search Page");
			// If the filter panel was open when the tab was left, it is raised above the other
			// children again so it is not hidden behind the main grid.
			if (_slidingView.IsShown) {
				RaiseChild(_slidingView);
			}
            // A pending push notification response is handled whenever this tab becomes active.
            if (App.PushNotificationManager.ShouldRespondToPush)
            {
                App.PushNotificationManager.SetupPushResponse();
            }
		}

        /// <summary>
        /// Prepares this to be inactive tab.
        /// </summary>
        protected internal override void PrepareToBeInactiveTab()
        {

        }

#endregion
    }
}
