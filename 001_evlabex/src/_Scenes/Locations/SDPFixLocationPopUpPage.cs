/*
 * Shows a bottom-anchored popup where a user can propose new geofence coordinates for a delivery
 * stop and send them to the customer manager. The constructor builds the card synchronously and
 * then starts a location lookup. That lookup's result is kept in _position rather than handed back
 * to any caller. The read-only latitude and longitude entries start with the stop's stored
 * coordinates and change only when the user copies in the fetched position. Submitting parses both
 * entries into an update model, awaits the update call, reports the outcome in an alert and then
 * closes the popup through the same path as Cancel.
 */
using System;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Models;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Plugin.Geolocator;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using FFImageLoading.Forms;
using evlabex._API.Exceptions;
using System.Linq;
using evlabex.Animations;

namespace evlabex._Scenes.Locations
{
    /// <summary>
    /// One instance serves one stop and one parent view; after the first Submit sets busy, any
    /// later Submit on the same instance is ignored.
    /// </summary>
    public class SDPFixLocationPopUpPage : PopupPage
    {
        /// <summary>
        /// Last device position fetched by GetCurrentLocationAsync. It is null while that lookup
        /// runs, after it fails or finds no fix, and the Use My Current Position handler reads it.
        /// </summary>
        Position _position { get; set; }

        /// <summary>
        /// Raised by OnClose just before the popup is popped, so the owner hears about both a
        /// Cancel and a finished submit; closing by a background tap does not go through OnClose.
        /// </summary>
        public EventHandler CloseFixLocationEventHandler { get; set; }

        SDPStop _stop { get; set; }

        Entry _latitudeEntry { get; set; }

        Entry _longitudeEntry { get; set; }

        Common.SDPTabbedView _parentTabbedView { get; set; }

        /// <summary>
        /// Gate for SubmitGeocodeButtonClicked, so repeated taps or the duplicate tap and click
        /// handlers start only one update call.
        /// </summary>
        bool busy { get; set; } = false;


        public SDPFixLocationPopUpPage(SDPStop stop, Common.SDPTabbedView ParentTabbedView)
        {
            Animation = new SDPModalAnimation();

            // A tap outside the card dismisses the popup directly, without raising
            // CloseFixLocationEventHandler.
            this.CloseWhenBackgroundIsClicked = true;

            _stop = stop;

            _parentTabbedView = ParentTabbedView;

            // Initialize is async void and not awaited: CreateUI runs before its first await, so
            // Content is already set when the constructor returns, while the location lookup
            // finishes later.
            Initialize();
        }

        async void Initialize()
        {
            CreateUI();

            // The returned Position is discarded; the result reaches the UI only through the
            // _position field.
            await GetCurrentLocationAsync();
        }

        /// <summary>
        /// Builds the whole card: stop details, an explanatory notice, the coordinate grid, the
        /// current-position button and the Cancel/Submit row, all stacked in outerLayout inside a
        /// scroll view inside a white frame.
        /// </summary>
        void CreateUI()
        {
            // End vertical alignment pins the card to the bottom of the popup, and the horizontal
            // margin of 10 keeps it off the screen edges.
            StackLayout layout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,                
                Padding = new Thickness(0, 0, 0, -10),
                Margin = new Thickness(10, 50, 10, 10)
            };

            Frame smallView = new Frame
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 20),
                CornerRadius = 5
            };

            ScrollView scrollView = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Vertical
            };

            StackLayout outerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 5
            };

            // Nesting order is layout > smallView (Frame) > scrollView > outerLayout, so long
            // content scrolls inside the rounded frame.
            scrollView.Content = outerLayout;
            smallView.Content = scrollView;
            layout.Children.Add(smallView);

            Label customerLabel = new Label
            {
                Text = _stop.CustomerName,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Large(),
                Padding = new Thickness(0, 5)
            };

            outerLayout.Children.Add(customerLabel);

            // Shows both numbers joined by a dash, so BillTo 12 and ShipTo 3 display as "Customer:
            // 12-3".
            Label billToShipToLabel = new Label
            {
                Text = "Customer: " + _stop.BillTo.ToString() + "-" + _stop.ShipTo.ToString(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Large(),
                Padding = new Thickness(0, 5)
            };

            outerLayout.Children.Add(billToShipToLabel);

            Label streetLabel = new Label
            {
                Text = _stop.Address,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                Padding = new Thickness(0, 5),
                TextColor = SDPColorMaker.GetThemeDarkBlue()
            };

            outerLayout.Children.Add(streetLabel);

            // Joined as "City, State"; a missing part leaves only the comma and space beside the
            // other.
            Label cityStateLabel = new Label
            {
                Text = _stop.City + ", " + _stop.State,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                Padding = new Thickness(0, 5),
                TextColor = SDPColorMaker.GetThemeDarkBlue()
            };

            outerLayout.Children.Add(cityStateLabel);

            Label zipLabel = new Label
            {
                Text = _stop.Zip,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                Padding = new Thickness(0, 5),
                TextColor = SDPColorMaker.GetThemeDarkBlue()
            };

            outerLayout.Children.Add(zipLabel);

            BoxView detailsDivider = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Black,
                Margin = new Thickness(0, 10)
            };

            outerLayout.Children.Add(detailsDivider);

            Label enterCustomerDetailsInformation = new Label
            {
                Text = "If you believe the stop delivery details are not updated in Verizon Connect correctly, please update geofencing information below and submit.",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 5,
                Padding = new Thickness(0, 10),
                FontSize = SDPLabel.Normal()
            };

            outerLayout.Children.Add(enterCustomerDetailsInformation);

            BoxView noticeDivider = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Black,
                Margin = new Thickness(0, 10)
            };

            outerLayout.Children.Add(noticeDivider);

            Label addressInformation = new Label
            {
                Text = "Update Geofence",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Large(),
                Padding = new Thickness(0, 20)
            };

            outerLayout.Children.Add(addressInformation);

            SDPGrid verifyAddyGrid = new SDPGrid(0)
            {
                RowSpacing = 15,
                ColumnSpacing = 5,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 5)
            };
            // Two 5-star columns split the width evenly, one for latitude and one for longitude.
            verifyAddyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            verifyAddyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            // Two auto-height rows: labels in the first, entries in the second.
            verifyAddyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            verifyAddyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            Label latitudeLabel = new Label
            {
                Text = "Lattitude: ",
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = SDPLabel.Normal()
            };

            // Children.Add takes column then row, so each label sits above its own entry in the
            // same column.
            verifyAddyGrid.Children.Add(latitudeLabel, 0, 0);

            // Read-only, so its text is either the stop's stored latitude or one copied from
            // _position; Submit parses this text back to a double.
            _latitudeEntry = new Entry
            {
                Placeholder = "Enter Latitude",
                Text = _stop.Latitude.ToString(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsReadOnly = true,
                WidthRequest = 210
            };

            verifyAddyGrid.Children.Add(_latitudeEntry, 0, 1);

            Label longitudeLabel = new Label
            {
                Text = "Longitude: ",
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = SDPLabel.Normal(),
            };

            verifyAddyGrid.Children.Add(longitudeLabel, 1, 0);

            _longitudeEntry = new Entry
            {
                Placeholder = "Enter Longitude",
                Text = _stop.Longitude.ToString(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsReadOnly = true,
                WidthRequest = 210
            };

            verifyAddyGrid.Children.Add(_longitudeEntry, 1, 1);
           
            outerLayout.Children.Add(verifyAddyGrid);

            Button useCurrentLocationButton = new Button
            {
                Text = "Use My Current Position",
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                Padding = new Thickness(20, 0),
                Margin = new Thickness(0,10,0,10),
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                CharacterSpacing = 1.5,
                TextColor = Color.White,
                CornerRadius = 5
            };

            // The button gets both a tap recognizer and a Clicked handler, so one press can reach
            // UseCurrentLocationButtonClicked twice; copying the same values again changes
            // nothing.
            var useCurrentLocationButtonTapRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            useCurrentLocationButtonTapRecognizer.Tapped += (sender, e) => {
                UseCurrentLocationButtonClicked(sender, e);
            };

            useCurrentLocationButton.GestureRecognizers.Add(useCurrentLocationButtonTapRecognizer);

            useCurrentLocationButton.Clicked += (sender, e) => {
                UseCurrentLocationButtonClicked(sender, e);
            };

            outerLayout.Children.Add(useCurrentLocationButton);

            BoxView buttonsDivider = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Black,
                Margin = new Thickness(0, 10)
            };

            outerLayout.Children.Add(buttonsDivider);

            Grid bottomLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5),
                RowSpacing = 5,
                ColumnSpacing = 10
            };

            bottomLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
            bottomLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
            bottomLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            Button cancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.Silver,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 160,
                HeightRequest = 45,
                Padding = new Thickness(20, 5),
                Margin = new Thickness(0, 10, 0, 30),
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                CharacterSpacing = 1.5,
                TextColor = Xamarin.Forms.Color.FromHex("565656"),
                CornerRadius = 5
            };

            // Cancel is wired the same way as the current-position button, so OnClose may run from
            // either the tap or the click.
            var closeTapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            closeTapGestureRecognizer.Tapped += (sender, e) =>
            {
                OnClose(sender, e);
            };

            cancelButton.GestureRecognizers.Add(closeTapGestureRecognizer);

            cancelButton.Clicked += (sender, e) => {
                OnClose(sender, e);
            };

            Button submitButton = new Button
            {
                Text = "Submit",
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 160,
                HeightRequest = 45,
                Padding = new Thickness(20, 5),
                Margin = new Thickness(0, 10, 0, 30),
                FontAttributes = FontAttributes.Bold,
                FontSize = SDPLabel.Normal(),
                CharacterSpacing = 1.5,
                TextColor = Color.White,
                CornerRadius = 5
            };

            var submitTapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            submitTapGestureRecognizer.Tapped += (sender, e) => {
                SubmitGeocodeButtonClicked(sender, e);
            };

            // Only Clicked reaches the submit handler here; its busy check drops any repeated
            // press.
            submitButton.Clicked += (sender, e) => {
                SubmitGeocodeButtonClicked(sender, e);
            };

            // Cancel sits at the end of the left column and Submit at the start of the right, so
            // the pair meets in the middle of the row.
            bottomLayout.Children.Add(cancelButton, 0, 0);
            bottomLayout.Children.Add(submitButton, 1, 0);

            outerLayout.Children.Add(bottomLayout);

            Content = layout;
        }

        /// <summary>
        /// Shared exit for Cancel and for the end of a submit: notifies the owner first, then
        /// removes this popup from the popup stack.
        /// </summary>
        void OnClose(object sender, EventArgs e)
        {
            CloseFixLocationEventHandler?.Invoke(this, e);
            // Not awaited, so the handler returns before the pop animation ends.
            Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Copies the fetched device coordinates into both entries, replacing the stop's stored
        /// values; it has no effect on the server until Submit.
        /// </summary>
        void UseCurrentLocationButtonClicked(object sender, EventArgs e)
        {
            // No fix yet (lookup still running, failed or unavailable), so the button silently
            // does nothing and the entries keep their current text.
            if (_position == null)
                return;

            _latitudeEntry.Text = _position.Latitude.ToString();
            _longitudeEntry.Text = _position.Longitude.ToString();
        }

        /// <summary>
        /// Runs at most one submit per popup: it sets busy and disables the pressed button before
        /// awaiting the update call.
        /// </summary>
        async void SubmitGeocodeButtonClicked(object sender, EventArgs e)
        {
            // busy is checked and set before the first await, so a second press arriving during
            // the call returns at once.
            if (busy)
                return;
            else
                busy = true;

            ((Button)sender).IsEnabled = false;

            // The popup closes inside DoCustomerUpdateAddressCall once the result has been shown.
            await DoCustomerUpdateAddressCall(e);
        }


        /// <summary>
        /// Tries a cached fix first and a fresh two-second fix second, storing the outcome in
        /// _position. It returns null when neither works.
        /// </summary>
        async Task<Position> GetCurrentLocationAsync()
        {
            // Cleared first so a failed lookup never leaves an older position for the
            // current-position button to copy.
            _position = null;

            try
            {
                Plugin.Geolocator.Abstractions.IGeolocator locator = Plugin.Geolocator.CrossGeolocator.Current;

                // Requested accuracy passed to the geolocator plugin before either position call.
                locator.DesiredAccuracy = 5;

                // The cached last-known fix returns immediately when present, skipping the
                // availability check and the slower fresh request.
                _position = await locator.GetLastKnownLocationAsync();

                if (_position != null)
                {
                    return _position;
                }

                // Only reached when no cached fix exists; if location services are off or
                // unsupported, the user is alerted and no fresh fix is attempted.
                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    await DisplayAlert("Geocode Error", "Please check your settings and make sure ", "OK");

                    return null;
                }

                // Fresh fix with a 2000 ms timeout, no cancellation token and no heading. A
                // timeout or other error lands in the empty catch and leaves _position null.
                _position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(2000.0), null, false);
            }
            catch (System.Exception)
            {
            }

            // Both paths return the value held in _position, null when every attempt failed.
            if (_position == null)
                return null;

            return _position;
        }

        /// <summary>
        /// Builds the update model from the entries, the stop and the current user. It sends the
        /// model, shows the outcome, then hides the HUD and closes the popup on both success and
        /// failure.
        /// </summary>
        async Task DoCustomerUpdateAddressCall(EventArgs e)
        {
            // Progress HUD on the parent view covers the wait for the server; it is hidden at the
            // end.
            _parentTabbedView.ShowHUD(false);
            SDPCustomerUpdateAddressModel model = new SDPCustomerUpdateAddressModel();
            model.Latitude = System.Convert.ToDouble(_latitudeEntry.Text);
            model.Longitude = System.Convert.ToDouble(_longitudeEntry.Text);
            // TalmemexCenterNumber is converted to an int, so the model carries the center as a
            // whole number.
            model.CenterNumber = System.Convert.ToInt32(_stop.TalmemexCenterNumber);
            model.BillTo = _stop.BillTo;
            model.ShipTo = _stop.ShipTo;
            // Drivers are identified by their ID; any other user is sent as "LastName, FirstName".
            model.UserName = App.CredentialManager.CurrentUser.IsDriver ? App.CredentialManager.CurrentUser.ID : App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;

            // The call reports failure through LogicResult rather than by throwing, so the flow
            // continues to the alert and close steps.
            _Logic.LogicResult result = await App.CustomerManager.UpdateCustomerAddress(model);

            if (result.Successful)
            {
                await DisplayAlert("Success!", "Geofence information will be reviewed for update", "OK");
            }
            else
            {
                // An exception is shown through ErrorHandler; otherwise the result's own title and
                // text are shown.
                if (result.Exception != null)
                    await ErrorHandler.ErrorAlert(this, result.Exception);
                else
                    await DisplayAlert(result.ErrorTitle, result.ErrorText, "OK");
            }

            // Reached after the success or error alert is dismissed, since each alert is awaited.
            _parentTabbedView.HideHUD();
            // Closing through OnClose also raises CloseFixLocationEventHandler, so the owner is
            // told the submit is finished whatever its result.
            OnClose(this, e);
        }
    }
}
