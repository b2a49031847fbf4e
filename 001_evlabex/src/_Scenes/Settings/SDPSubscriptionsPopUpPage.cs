/*
 * Shows the signed-in user's route subscriptions grouped by center in a popup, and lets them
 * subscribe to a new route or remove an existing one. The constructor sets the popup behaviour and
 * starts Initialize. Initialize takes the center list from App.CredentialManager, builds the
 * controls, and then loads subscriptions from App.UserManager. The loader groups consecutive
 * subscriptions that share a TalmemexCenterNo, sorts the groups by center name, and binds them to
 * the collection view. After a successful subscribe or remove, the whole list is fetched again,
 * and Done raises CloseModalEventHandler before popping the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex.Animations;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace evlabex._Scenes.Settings
{
    
    public class SDPSubscriptionsPopUpPage : Rg.Plugins.Popup.Pages.PopupPage
    {
    	Rg.Plugins.Popup.Pages.PopupPage popupPage = new Rg.Plugins.Popup.Pages.PopupPage();
    	
    	/// <summary>
    	/// Rebuilt from scratch on each successful load. It is still null when CreateUI first
    	/// assigns it as ItemsSource, so the list stays empty until the first load finishes.
    	/// </summary>
    	private List<SDPSubscriptionGroup> _subscriptionGroups;

        /// <summary>
        /// Replaced in Initialize by the credential manager's center list. The subscribe handler
        /// searches it to turn the picker's display text back into a center.
        /// </summary>
        private List<SDPCenter> centerList = new List<SDPCenter>();

        /// <summary>
        /// Working list during grouping. Each SDPSubscriptionGroup keeps the list that was current
        /// when the group was built, so the loader starts a new list after each group instead of
        /// clearing this one.
        /// </summary>
        private List<SDPUserRouteSubscription> _userRouteSubscriptions;

        private ActivityIndicator activityInd;
        
        /// <summary>
        /// The instance created here is replaced in CreateUI. ShowActivityIndicator shows and hides
        /// this stack together with activityInd.
        /// </summary>
        Xamarin.Forms.StackLayout hudStack = new Xamarin.Forms.StackLayout();

        private SDPPicker centerPicker;

        private SDPEntry routeEntry;

        private Button addRouteButton;
        
        private Button doneButton;

        /// <summary>
        /// Assigned again for every row the item template builds, so it ends up holding only the
        /// most recent row's button. The remove handler therefore takes its button from sender, not
        /// from this field.
        /// </summary>
        private Button removeRouteButton;
        
        Xamarin.Forms.CollectionView routeCollectionView = new Xamarin.Forms.CollectionView(); 
        
        /// <summary>
        /// Overwritten each time the group header template runs, once per group header, in the same
        /// way removeRouteButton is.
        /// </summary>
        Label _centerNameLabel = new Label();

        public DataTemplate ItemTemplate { get; set; }
        
        public DataTemplate DataTemplate { get; set; }
        
        /// <summary>
        /// Raised by the Done handler just before the popup is popped, so subscribers run while the
        /// page is still on the popup stack.
        /// </summary>
        public EventHandler CloseModalEventHandler { get; set; }

        public SDPSubscriptionsPopUpPage()
        {
	        Animation = new SDPModalAnimation();

	        // A tap outside the frame closes the popup as well as the Done button.
	        CloseWhenBackgroundIsClicked = true;
	        // Not awaited, because a constructor cannot await. The constructor returns before the
	        // subscriptions have loaded.
	        Initialize();
        }

        /// <summary>
        /// The order of steps matters. CreateUI must run before the load, because the loader calls
        /// ShowActivityIndicator, which uses hudStack and activityInd, and it also sets ItemsSource
        /// on routeCollectionView.
        /// </summary>
        async void Initialize()
        {
	        centerList = App.CredentialManager.CurrentUserCenterList;
	        
	        CreateUI();

	        await CreateSDPUserRouteSubscriptionsCollection();
        }

        /// <summary>
        /// Builds the control tree only, with no data. mainStack holds a white frame whose vertical
        /// stack contains, in order: header, divider, the center/route grid, divider, spinner,
        /// grouped collection view, divider, and Done button.
        /// </summary>
        void CreateUI()
        {
	        var mainStack = new Xamarin.Forms.StackLayout
	        {
		        BackgroundColor = Xamarin.Forms.Color.Transparent, 
		        VerticalOptions = LayoutOptions.EndAndExpand, 
		        HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
		        Padding = new Thickness(0, 0, 0, -50),
		        Margin = new Thickness(10, 200, 10, 10)
	        };
	        
	        var innerFrame = new Frame
	        {
		        BackgroundColor = Xamarin.Forms.Color.White,
		        VerticalOptions = LayoutOptions.End,
		        HorizontalOptions = LayoutOptions.FillAndExpand,
		        Padding = new Thickness(10, 10, 0, 30),
		        CornerRadius = 5
	        };

			var innerFrameStackLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				Orientation = Xamarin.Forms.StackOrientation.Vertical,
				BackgroundColor = Xamarin.Forms.Color.White
	        };

	        var headerLabel = new SDPLabel
	        {
		        Text = "Route Subscriptions",
		        HorizontalOptions = LayoutOptions.Center,
		        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
		        FontAttributes = FontAttributes.Bold,
		        FontSize = SDPLabel.ExtraLarge(),
		        Padding = new Thickness( 0, 5),
	        };
	        
	        innerFrameStackLayout.Children.Add(headerLabel);
			            
	        var topDivider = new BoxView
	        {
		        HeightRequest = 1,
		        BackgroundColor = Xamarin.Forms.Color.Black,
		        Margin = new Thickness(0, 10, 10, 10),
	        };
	        
	        innerFrameStackLayout.Children.Add(topDivider);

	        // The columns are 50 units for the labels, star width for the picker and entry, and
	        // 140 units for Subscribe. Row 0 holds the center controls, row 1 the route controls,
	        // and row 2 the example hint under the entry.
	        var addCenterOuterGrid = new SDPGrid
	        {
		        RowSpacing = 10,
		        ColumnSpacing = 5,
		        VerticalOptions = LayoutOptions.Start,
		        HorizontalOptions = LayoutOptions.StartAndExpand,
		        Margin = new Thickness(0, 5),
		        
		        ColumnDefinitions =
		        {
			        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute)},
			        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
			        new ColumnDefinition { Width = new GridLength(140, GridUnitType.Absolute)}
		        },
		        RowDefinitions =
		        {
			        new RowDefinition
			        {
				        Height = new GridLength(1, GridUnitType.Auto)
			        },
			        new RowDefinition
			        {
				        Height = new GridLength(1, GridUnitType.Auto)
			        },
			        new RowDefinition
			        {
				        Height = new GridLength(1, GridUnitType.Auto)
			        }
		        }
	        };
	        
	        var centerLabel = new SDPLabel
	        {
		        Text = "Center: ",
		        HorizontalOptions = LayoutOptions.Start,
		        VerticalOptions = LayoutOptions.Center,
		        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
		        FontSize = SDPLabel.Small(),
	        };

	        centerPicker = new SDPPicker()
	        {
		        ItemsSource = App.CredentialManager.CurrentUserCenterList,
		        ItemDisplayBinding = new Binding("CenterName"),
		        VerticalOptions = LayoutOptions.Center,
		        HorizontalOptions = LayoutOptions.Start,
		        FontSize = SDPLabel.Normal(),
		        TextColor = SDPColorMaker.GetBlackColor(),
		        Title = "Center",
		        Visual = Xamarin.Forms.VisualMarker.Material,
		        BackgroundColor = SDPColorMaker.GetPickerBGColor(),
		        Margin = new Thickness(0),
		        MinimumWidthRequest = 150,
		        WidthRequest = 150
	        };
	        
	        if (App.CredentialManager.CurrentUserCenterList.Any(c=>c.TalmemexCenterNo == App.CredentialManager.CurrentUser.SavedCenter))
	        {
		        // Sets the picker's starting center: the saved center when the list has it, else
		        // the default center (FindIndex gives -1, no selection, when that is absent too).
		        centerPicker.SelectedIndex = App.CredentialManager.CurrentUserCenterList.FindIndex(0, c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.SavedCenter);
	        }
	        else
	        {
		        centerPicker.SelectedIndex = App.CredentialManager.CurrentUserCenterList.FindIndex(0, c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.DefaultCenter);
	        }
	        
	        // Fires when the picker's selection changes. Nothing in this class calls it when
	        // SelectedIndex is set from code above, because this handler is attached afterwards.
	        centerPicker.SelectedIndexChanged += (sender, e) => CenterPicker_SelectedIndexChanged(sender, e);
	        
	        // On iOS, SelectedIndexChanged is raised only when the user finishes with the picker,
	        // not on every scroll through the wheel.
	        Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(centerPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
	        
	        addCenterOuterGrid.Children.Add(centerLabel, 0, 0);
	        addCenterOuterGrid.Children.Add(centerPicker, 1, 0);
	       
	       
	        var routeLabel = new SDPLabel
	        {
		        Text = "Route: ",
		        HorizontalOptions = LayoutOptions.Start,
		        VerticalOptions = LayoutOptions.Center,
		        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
		        FontSize = SDPLabel.Small(),
	        };
	        
	        // MaxLength here and the regex in RouteEntryTextChanged together keep the route at no
	        // more than four letters or digits.
	        routeEntry = new SDPEntry
	        {
		        MaxLength = 4,
		        VerticalOptions = LayoutOptions.Center,
		        HorizontalOptions = LayoutOptions.StartAndExpand,
		        Placeholder = "Enter Route Number",
		        MinimumWidthRequest = 150
	        };
	        routeEntry.TextChanged += (sender, e) => RouteEntryTextChanged(sender, e);
	        
	        
	        var exampleRouteNumberLabel = new SDPLabel
	        {
		        Text = " Example: 101T",
		        FontAttributes = FontAttributes.Italic,
		        HorizontalOptions = LayoutOptions.Start,
		        VerticalOptions = LayoutOptions.Center,
		        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
		        FontSize = SDPLabel.Small(),
	        };
	        
	        // Starts disabled and faded to 0.4 opacity. RouteEntryTextChanged enables it once the
	        // entry holds three or more characters.
	        addRouteButton = new Button
	        {
		        CornerRadius = 5,
		        BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
		        HorizontalOptions = LayoutOptions.CenterAndExpand,
		        VerticalOptions = LayoutOptions.Center,
		        HeightRequest = 30,
		        Padding = new Thickness(5,0),
		        Margin = new Thickness(-5,0,5,0),
		        Text = "Subscribe",
		        FontAttributes = FontAttributes.Bold,
		        CharacterSpacing = 1.1, 
		        TextColor = Xamarin.Forms.Color.White,
		        FontSize = SDPLabel.Small(),
		        IsEnabled = false,
		        Opacity = 0.4
	        };
	        // The tap gesture and the Clicked event both lead to AddRouteButton_Clicked.
	        var addRouteGesture = new TapGestureRecognizer();
	        addRouteGesture.Tapped += (sender, e) => AddRouteButton_Clicked(sender, e);
	        addRouteButton.GestureRecognizers.Add(addRouteGesture);
	        
	        addRouteButton.Clicked += (sender, e) => AddRouteButton_Clicked(sender, e);
	        
	        addCenterOuterGrid.Children.Add(routeLabel, 0, 1);
	        addCenterOuterGrid.Children.Add(routeEntry, 1, 1);
	        addCenterOuterGrid.Children.Add(exampleRouteNumberLabel, 1, 2);
	        addCenterOuterGrid.Children.Add(addRouteButton, 2, 1);
	        
	        innerFrameStackLayout.Children.Add(addCenterOuterGrid);
	        
	        var middleDivider = new BoxView
	        {
		        HeightRequest = 1,
		        BackgroundColor = Xamarin.Forms.Color.Black,
		        Margin = new Thickness(0, 10, 10, 10),
	        };
	        
	        innerFrameStackLayout.Children.Add(middleDivider);
	        
	        // Replaces the field initialiser's stack, so the one that ShowActivityIndicator
	        // toggles is the one added to the layout below.
	        hudStack = new Xamarin.Forms.StackLayout();
	        activityInd = new Xamarin.Forms.ActivityIndicator
	        {
		        WidthRequest = 60,
		        HeightRequest = 60,
		        IsRunning = false,
		        IsEnabled = false,
		        IsVisible = false,
		        Color = SDPColorMaker.GetThemeDarkBlue(),
		        BackgroundColor = Xamarin.Forms.Color.Transparent,
	        };
					
	        hudStack.Children.Add(activityInd);
	        
	        innerFrameStackLayout.Children.Add(hudStack);
	        
	        // Collection View

	        StackLayout cvStackLayout = new StackLayout();
	        

	        // Grouped mode expects each item in ItemsSource to be a group that enumerates its
	        // subscriptions. The header comes from the group's CenterName and each row from a
	        // subscription's Route.
	        routeCollectionView = new Xamarin.Forms.CollectionView
	        {
		        SelectionMode = SelectionMode.Single,
		        VerticalScrollBarVisibility = ScrollBarVisibility.Always,
		        HeightRequest = App.PageManager.ScreenHeight / 3,
		        ItemsSource = _subscriptionGroups,
		        BackgroundColor = Xamarin.Forms.Color.FromHex("fbfbfb"),
		        IsGrouped = true,
	        };

	        routeCollectionView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
	        {
		        ItemSpacing = 10
	        };
	        
	        // Each row is a horizontal stack holding the route number label and an "X" remove
	        // button, placed in the first cell of a one-row grid.
	        routeCollectionView.ItemTemplate = new Xamarin.Forms.DataTemplate(() =>
	        {
		        Grid cvGrid = new Grid
		        {			
			        HorizontalOptions = LayoutOptions.StartAndExpand,
			        VerticalOptions = LayoutOptions.Start,
			        RowSpacing = 10, 
			        ColumnSpacing = 5,
			        ColumnDefinitions = {
				        new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Auto)},
				        new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Star)},
				        new ColumnDefinition { Width =  new GridLength(1, GridUnitType.Absolute)}
			        },
			        RowDefinitions = {
				        new RowDefinition
				        {
					        Height = new GridLength(30 ,GridUnitType.Absolute)
				        }
			        }
		        };

		        var details = new StackLayout
		        {
			        WidthRequest = 280,
			        Orientation = Xamarin.Forms.StackOrientation.Horizontal,
		        };

		        var routeNumberLabel = new Xamarin.Forms.Label
		        {
			        WidthRequest = 100,
			        HorizontalOptions = LayoutOptions.End,
			        VerticalOptions = LayoutOptions.Center,
			        BackgroundColor = Xamarin.Forms.Color.LightGray,
			        Padding = new Thickness(20, 5, 20, 0),
			        FontAttributes = FontAttributes.Bold,
			        FontSize = SDPLabel.Normal(),
			        HeightRequest = 30,
			        Margin = new Thickness(30,0,10,0)
		        };
		        routeNumberLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Route");
		        
		        details.Children.Add(routeNumberLabel);
		        
		        removeRouteButton = new Button
		        {
			        CornerRadius = 5,
			        BackgroundColor = Xamarin.Forms.Color.FromHex("121488"),
			        HorizontalOptions = LayoutOptions.Start,
			        VerticalOptions = LayoutOptions.Center,
			        Padding = new Thickness(5,0),
			        HeightRequest = 30,
			        FontAttributes = FontAttributes.Bold,
			        TextColor = Xamarin.Forms.Color.White,
			        FontSize = SDPLabel.Normal(),
			        Text = "X",
		        };
		        // Carries the row's subscription id as text on the button.
		        // RemoveRouteButton_Clicked reads it back with Convert.ToInt32.
		        removeRouteButton.SetBinding(Element.ClassIdProperty, "UserRouteSubscriptionId");
		        // Binds the whole subscription item as the parameter. The remove handler shown
		        // here reads only ClassId.
		        removeRouteButton.SetBinding(Button.CommandParameterProperty, ".");
		        var removeRouteGesture = new TapGestureRecognizer();
		        // Both the gesture and Clicked call RemoveRouteButton_Clicked with the tapped
		        // button as sender.
		        removeRouteGesture.Tapped += (sender, e) => RemoveRouteButton_Clicked(sender, e);
		        removeRouteButton.GestureRecognizers.Add(removeRouteGesture);
		        
		        removeRouteButton.Clicked += (sender, e) => RemoveRouteButton_Clicked(sender, e);
		        
		        details.Children.Add(removeRouteButton);
        
		        cvGrid.Children.Add(details, 0, 0);
		        return cvGrid;
	        });

	        // Builds one header per group: a dark blue bar showing the group's CenterName. The
	        // negative left margin and wide left padding offset the text inside the bar.
	        routeCollectionView.GroupHeaderTemplate = new Xamarin.Forms.DataTemplate(() =>
	        {
		        var grid = new Xamarin.Forms.Grid
		        {
			        Padding = 3,
			        RowDefinitions =
			        {
				        new RowDefinition {Height = GridLength.Auto},
			        },
			        ColumnDefinitions =
			        {
				        new ColumnDefinition {Width = GridLength.Auto},
			        }
		        };

		        _centerNameLabel = new Label
		        {
			        
			        BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
			        HeightRequest = 30,
			        WidthRequest = 280,
			        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
		            FontSize = SDPLabel.Medium(),
		            Padding = new Thickness(50, 5, 0, 5),
		            TextColor = Xamarin.Forms.Color.White,
		            Margin = new Thickness(-40, 5, 0, 5),
		            FontAttributes = FontAttributes.Bold
		        };
		        _centerNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "CenterName");
		        grid.Children.Add(_centerNameLabel, 0, 0);

		        return grid;
	        });
					
	        // Adds a blank five-unit label after each group, giving space before the next header.
	        routeCollectionView.GroupFooterTemplate = new Xamarin.Forms.DataTemplate(() =>
	        {
		        var footer = new Label
		        {
			        Text = " ",
			        HeightRequest = 5,
			        Margin = new Thickness(0,0,0,5)
		        };

		        return footer;
	        });
	        
	        cvStackLayout.Children.Add(routeCollectionView);
	        
	        innerFrameStackLayout.Children.Add(cvStackLayout);
	        
	        var bottomDivider = new BoxView
	        {
		        HeightRequest = 1,
		        BackgroundColor = Xamarin.Forms.Color.Black,
		        Margin = new Thickness(0, 10, 10, 10),
	        };
	        
	        innerFrameStackLayout.Children.Add(bottomDivider);
	        
	        var doneButtonSDPGrid = new SDPGrid
	        {
		        BackgroundColor = Xamarin.Forms.Color.White,
		        HorizontalOptions = LayoutOptions.CenterAndExpand,
		        VerticalOptions = LayoutOptions.End,
		        RowSpacing = 5,
		        ColumnSpacing = 10,
		        Margin = new Thickness(5),
		        ColumnDefinitions =
		        {
			        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)}
		        },
		        RowDefinitions =
		        {
			        new RowDefinition
			        {
				        Height = new GridLength(1, GridUnitType.Auto)
			        }
		        }
	        };
	        
	        doneButton = new Button
	        {
		        CornerRadius = 5,
		        BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
		        HorizontalOptions = LayoutOptions.Center,
		        VerticalOptions = LayoutOptions.Start,
		        WidthRequest = 180,
		        HeightRequest = 40,
		        Padding = new Thickness(20, 5),
		        Text = "Done",
		        FontAttributes = FontAttributes.Bold,
		        CharacterSpacing = 1.1, 
		        TextColor = Xamarin.Forms.Color.White,
		        FontSize = SDPLabel.Normal()
	        };
	        var doneButtonTapGesture = new TapGestureRecognizer();
	        // The Done button, like Subscribe, is wired through both a tap gesture and Clicked.
	        doneButtonTapGesture.Tapped += (sender, e) => DoneButton_Clicked(sender, e); ;
	        doneButton.GestureRecognizers.Add(doneButtonTapGesture);
	        doneButton.Clicked += (sender, e) => DoneButton_Clicked(sender, e);
	        doneButtonSDPGrid.Children.Add(doneButton, 0, 0);
	        
	        var bottomSDPStack = new StackLayout
	        {
		        HorizontalOptions = LayoutOptions.CenterAndExpand,
		        VerticalOptions = LayoutOptions.StartAndExpand,
		        BackgroundColor = Xamarin.Forms.Color.White,
		        Margin = new Thickness(0,0,0,0)
	        };
	        
	        bottomSDPStack.Children.Add(doneButtonSDPGrid);
	        
	        innerFrameStackLayout.Children.Add(bottomSDPStack);
	        
				            		        
	        innerFrame.Content = innerFrameStackLayout;

	        mainStack.Children.Add(innerFrame);

	        // Assigned last, so the page shows the tree only once it is fully built.
	        Content = mainStack;
        }

        
        /// <summary>
        /// Works out the starting center index as text, using the default center unless
        /// DefaultCenter is "-1", and the saved center otherwise. If the center list is null, the
        /// ?. yields a null int?, whose ToString gives an empty string.
        /// </summary>
        private void CenterPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
	        string initialIndex = "-1";
	        
	        SDPUserProfile user = App.CredentialManager.CurrentUser;
	        
	        if (user.DefaultCenter != "-1")
	        {
		        initialIndex = App.CredentialManager.CurrentUserCenterList?.FindIndex(0,
			        c => c.TalmemexCenterNo == user.DefaultCenter).ToString();
	        }
	        else
	        {
		        initialIndex = App.CredentialManager.CurrentUserCenterList?.FindIndex(0,
			        c => c.TalmemexCenterNo == user.SavedCenter).ToString();
	        }
	        
	        // Guards the list access. SelectedIndex is -1 when the picker has no selection, and
	        // indexing with -1 would throw.
	        if (centerPicker.SelectedIndex >= 0)
	        {
		        var selectedTalmemexCenterNo = App.CredentialManager.CurrentUserCenterList[centerPicker.SelectedIndex].TalmemexCenterNo.ToString();
	        }

        }

        private void OnClose(object sender, EventArgs e)
        {
	        CloseModalEventHandler?.Invoke(this, e);
	        
	        Navigation.PopPopupAsync();
        }
        
        /// <summary>
        /// Notifies subscribers first and then removes the top popup. PopPopupAsync is not awaited,
        /// so the handler returns before the popup has closed.
        /// </summary>
        private void DoneButton_Clicked(object sender, EventArgs e)
        {
	        CloseModalEventHandler?.Invoke(this, e);
	        
	        Navigation.PopPopupAsync();
        }
        
        /// <summary>
        /// Flow: show the spinner, ask for confirmation, call the server, then reload or report the
        /// error. Every branch, including Cancel, ends by hiding the spinner.
        /// </summary>
        private async void RemoveRouteButton_Clicked(object sender, EventArgs e)
        {
	        ShowActivityIndicator(true);
	        
	        // Relies on sender being the row's Button, which both the gesture path and the Clicked
	        // path provide.
	        Button button = (Button) sender;
	        
	        // Example: a ClassId of "42" becomes 42. Convert.ToInt32 returns 0 for a null string.
	        var subscriptionIdFromButton = Convert.ToInt32(button.ClassId);
	        
	        var confirm = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Are you sure you want to remove this route from your route subscriptions list?", "", "Remove It", "Cancel");

	        if (confirm == true)
	        {
		        LogicResult result = await App.UserManager.RemoveUserRouteSubscription(subscriptionIdFromButton);
		        
		        // Success here is judged by an HTTP 200 status, while the subscribe handler checks
		        // result.Successful.
		        if (result.StatusCode == HttpStatusCode.OK)
		        {
			        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success!", "Route has been removed from your route subscriptions list.", "OK");
			        
			        // Fetches and regroups the whole list again rather than removing one row. The
			        // loader shows and hides its own spinner, so the next line hides it once more.
			        await CreateSDPUserRouteSubscriptionsCollection();
			        
			        ShowActivityIndicator(false);

			        // Clears any route still in the entry. This also disables Subscribe again
			        // through RouteEntryTextChanged.
			        routeEntry.Text = "";
		        }
		        else if (result.Exception != null)
		        {
			        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(result.ErrorTitle, result.ErrorText, "OK");
			        ShowActivityIndicator(false);
		        }
		        else
		        {
			        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(result.ErrorTitle, result.ErrorText, "OK");
			        ShowActivityIndicator(false);
		        }
	        }
	        else
	        {
		        ShowActivityIndicator(false);
	        }
        }
        
        /// <summary>
        /// The local routeEntry is the sender and shadows the field of the same name. It refers to
        /// the entry that raised the event.
        /// </summary>
        private void RouteEntryTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
	        var routeEntry = (SDPEntry) sender;
	        
	        // Example: "10" leaves Subscribe disabled at 0.4 opacity, while "101" or "101T"
	        // enables it. With MaxLength at 4, only three or four characters enable it.
	        if (routeEntry.Text == "" || routeEntry.Text.Length <= 2)
	        {
		        addRouteButton.Opacity = 0.4;
		        addRouteButton.IsEnabled = false;
	        }
	        else
	        {
		        addRouteButton.Opacity = 1;
		        addRouteButton.IsEnabled = true;
	        }
	        
	        if(e.NewTextValue == null)
		        return;

	        // Accepts zero to four ASCII letters or digits and otherwise puts back the previous
	        // text. Example: typing "10-" reverts to "10".
	        if (Regex.IsMatch(e.NewTextValue, @"^[a-zA-Z0-9]{0,4}$"))
		        routeEntry.Text = e.NewTextValue;
	        else
		        routeEntry.Text = e.OldTextValue;

        }
        
        /// <summary>
        /// The center is found by matching the picker's display text against CenterName, so the
        /// match depends on center names being distinct. With no center picked, nothing is sent.
        /// </summary>
        private async void AddRouteButton_Clicked(object sender, EventArgs e)
        {
	        // SelectedIndex is -1 when no center is picked, so the user is told, and nothing is
	        // sent to the server.
	        if (centerPicker.SelectedIndex == -1)
	        {
		        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Center Selection Required", "A Center must be selected to subscribe to a route", "OK");
		        return;
	        }
	        
	        // Items holds the picker's display strings, built from CenterName through
	        // ItemDisplayBinding, so this compares names.
	        var selectedCenter = centerList.FirstOrDefault(c => c.CenterName == centerPicker.Items[centerPicker.SelectedIndex]);
	        
	        var selectedTalmemexCenterNo = selectedCenter.TalmemexCenterNo;

	        SDPPOSTUserRouteSubscriptionModel postUserRouteSubscriptionModel = new SDPPOSTUserRouteSubscriptionModel();
	        
	        postUserRouteSubscriptionModel.UserId = App.CredentialManager.CurrentUser.ID;
	        // TalmemexCenterNo is held as text on the center, and the model needs an int.
	        postUserRouteSubscriptionModel.TalmemexCenterNo = Convert.ToInt32(selectedTalmemexCenterNo);
	        // Routes are sent in upper case. Example: "101t" is sent as "101T".
	        postUserRouteSubscriptionModel.Route = routeEntry.Text.ToUpper();
	        postUserRouteSubscriptionModel.ApplicationTypeId = (int)ApplicationTypes.EvlaBex;
	        
	        LogicResult result = await App.UserManager.UpdateUserRouteSubscription(postUserRouteSubscriptionModel);
	        
	        // Success means the request was accepted. As the alert says, the route appears in the
	        // list only if it exists, which the reload below will show.
	        if (result.Successful)
	        {
		        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Route Subscription Successfully Sent!", "If Route exists it will be added to your route subscriptions list.", "OK");
		        
		        // The list is reloaded and the entry cleared only on success. After an error, the
		        // typed route stays in the entry so the user can try again.
		        await CreateSDPUserRouteSubscriptionsCollection();
		        
		        routeEntry.Text = "";
	        }
	        else if (result.Exception != null)
	        {
		        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(result.ErrorTitle, result.ErrorText, "OK");
	        }
	        else
	        {
		        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(result.ErrorTitle, result.ErrorText, "OK");
	        }
        }
    
        #region Action Log View
        
        /// <summary>
        /// Switches the stack and the indicator together. Hiding hudStack removes the spinner's
        /// space from the layout, and when showing, the stack is made visible before the indicator
        /// starts.
        /// </summary>
        private void ShowActivityIndicator(bool visible)
        {
	        if (visible)
	        {
		        hudStack.IsVisible = true;
		        
		        activityInd.IsEnabled = true;
		        activityInd.IsRunning = true;
		        activityInd.IsVisible = true;
	        }
	        else
	        {
		        activityInd.IsEnabled = false;
		        activityInd.IsRunning = false;
		        activityInd.IsVisible = false;
		        
		        hudStack.IsVisible = false;
	        }
        }

        #endregion
        
        #region Helper Functions //////////////////////////////////////////////////////////////////////////////////////
        
        /// <summary>
        /// Fetches the user's subscriptions, groups them by center, sorts the groups by name, and
        /// binds them. It shows the spinner at the start and hides it on every path.
        /// </summary>
        private async Task CreateSDPUserRouteSubscriptionsCollection()
        {
	        ShowActivityIndicator(true);
	        
	        var userID = App.CredentialManager.CurrentUser.ID;
	        
	        LogicResult<List<SDPUserRouteSubscription>> result = await App.UserManager.GetUserRouteSubscriptions(userID);

            if (result.Successful)
            {
	            _subscriptionGroups = new List<SDPSubscriptionGroup>();
	            
	            var userRouteSubscriptionsList =  result.Model.ToList();
	            
				_userRouteSubscriptions = new List<SDPUserRouteSubscription>();
				
				// Zero stands for "no center yet". The first subscription's center becomes the
				// current one.
				int currentCenterNo = 0;
				int subscriptionCenterNo = 0;
				
				// Groups only consecutive runs. Example: centers [5, 5, 7] give a group for 5
				// holding two items when the 7 is reached, then a group for 7 holding one item
				// after the loop. Centers [5, 7, 5] would give two separate groups for 5.
				foreach (var sdpUserSubscription in userRouteSubscriptionsList)
				{
					if (currentCenterNo == 0)
					{
						currentCenterNo = sdpUserSubscription.TalmemexCenterNo;
					}
					
					subscriptionCenterNo = sdpUserSubscription.TalmemexCenterNo;
					
					if (subscriptionCenterNo != currentCenterNo)
					{
						// The name is looked up from the current user's center list. If no center
						// matches, the group's CenterName is null.
						_subscriptionGroups.Add(new SDPSubscriptionGroup(GetCenterNameByTalmemexCenterNo(currentCenterNo), _userRouteSubscriptions));
						
						_userRouteSubscriptions = new List<SDPUserRouteSubscription>();
						
						currentCenterNo = subscriptionCenterNo;
					}
					
					_userRouteSubscriptions.Add(sdpUserSubscription);
				}
				
				// Adds the last run, which the loop never closes. With an empty result this still
				// adds one group, for center number 0, with no subscriptions.
				_subscriptionGroups.Add(new SDPSubscriptionGroup(GetCenterNameByTalmemexCenterNo(currentCenterNo), _userRouteSubscriptions));

				// Orders the groups by center name. The default string ordering puts a null name
				// first.
				var sortedSubscriptionList = _subscriptionGroups.OrderBy(l => l.CenterName).ToList();

				ShowActivityIndicator(false);

				// Both the page and the collection view get a view model built from the same
				// sorted list.
				this.BindingContext = new GroupedSubscriptionsViewModel(sortedSubscriptionList);
				routeCollectionView.BindingContext = new GroupedSubscriptionsViewModel(sortedSubscriptionList);
				
				// Setting ItemsSource directly is what replaces the rows shown, including the null
				// source CreateUI started with.
				routeCollectionView.ItemsSource = sortedSubscriptionList;
            }
            else if (result.Exception != null)
            {
	            // Shows the error with OK and Cancel. The choice is not read, and the spinner is
	            // hidden afterwards either way.
	            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(result.ErrorTitle, result.ErrorText, "OK", "Cancel"); 
	            ShowActivityIndicator(false);
            }
            else
            {
	            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(result.ErrorTitle, result.ErrorText, "OK", "Cancel");
	            ShowActivityIndicator(false);
            }
        }
        
        /// <summary>
        /// The center list stores TalmemexCenterNo as a string, so the int is compared as text: 12
        /// matches "12" but not "012". Returns null when nothing matches. Throws if two centers
        /// share the number, because SingleOrDefault allows at most one match.
        /// </summary>
        private string GetCenterNameByTalmemexCenterNo(int talmemexCenterNo) //Returns CenterName
        {
	        return App.CredentialManager.CurrentUserCenterList.Where(c => c.TalmemexCenterNo == talmemexCenterNo.ToString()).Select(s=>s.CenterName).SingleOrDefault();
        }
        
        #endregion ////////////////////////////////////////////////////////////////////////////////////////////////////
    }
}
