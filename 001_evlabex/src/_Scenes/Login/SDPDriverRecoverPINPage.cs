// DO NOT LOCALIZE ANY STRINGS IN THIS FILE

using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using evlabex._Helpers;
using evlabex._CustomViewElements;
using evlabex._Scenes.Common;
using evlabex._Logic;
using Microsoft.AppCenter.Analytics;
using evlabex._API.Exceptions;

namespace evlabex._Scenes.Login
{
    /// <summary>
    /// Runs the screen where a driver asks for their PIN to be emailed to them. The constructor
    /// builds the whole layout: a back arrow, a logo, three entries (last name, email, and a driver
    /// number prefilled from preferences) and a framed "Retrieve PIN" button. Each text or focus
    /// change in an entry re-runs EnableRetrievePinButton, which dims and disables the button while
    /// any entry's Text is null. A tap on the enabled button runs RetrievePIN. RetrievePIN first
    /// runs ValidateFields, then calls CredentialManager.RecoverDriverPIN and handles success, a
    /// returned exception or an error message. The entry and button fields are read by the enable
    /// and validation methods, so those methods must only run after CreateViews has assigned the
    /// fields.
    /// </summary>
    public class SDPDriverRecoverPINPage : SDPContentPage
    {
        /// <summary>
        /// _mainGrid has two rows: an Auto-height row 0 holding _topGrid and a Star row 1 holding
        /// the scrollable body.
        /// </summary>
        private SDPGrid _mainGrid;
        private SDPGrid _topGrid;
        private SDPGrid _bodyGrid;

        private SDPImage _logoImage;
        private SDPEntry _lastNameEntry;
        private SDPEntry _emailEntry;
        private SDPEntry _driverNumberEntry;
        private SDPFrame _retrieveButton;

        public SDPDriverRecoverPINPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Setting PopView makes the page manager treat the device back button as a pop of this
            // page, the same as the on-screen arrow.
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;

            CreateUI();
            Analytics.TrackEvent("Recover Pin Page");
        }

        /// <summary>
        /// CreateViews must come before EnableRetrievePinButton, because that method reads the
        /// entry fields and _retrieveButton, which are null until CreateViews assigns them.
        /// </summary>
        private void CreateUI()
        {
            // The HUD covers the whole page (ExposeNavBar false) and is hidden again once the
            // synchronous layout build finishes.
            ShowHUD(false);
            CreateBackground();
            CreateViews();
            EnableRetrievePinButton();
            HideHUD();
        }

        private void CreateBackground()
        {
            // Both inset areas are painted the same dark blue as the grids, so the safe areas
            // match the page background.
            SetTopInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
            SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
        }

        private void CreateViews()
        {
            // _mainGrid is created before CreateTopGrid and CreateBodyGrid because each of them
            // adds its content to it. AddMainGrid attaches the finished grid afterwards.
            _mainGrid = new SDPGrid { ColumnSpacing = 0, BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), };
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            CreateTopGrid();
            CreateBodyGrid();

            AddMainGrid(_mainGrid);
        }

        private void CreateTopGrid()
        {
            // The escaped character is drawn as an icon by the Font Awesome solid font set on the
            // next line. The left margin is 3% of screen width, so a 400-unit screen gives 12.
            var backButton = new SDPLabel { Text = "\uF060", HeightRequest = 25, WidthRequest = 25, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, 0, 0), FontSize = SDPLabel.ExtraLarge(), };
            backButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            var tapBackButtonGesture = new TapGestureRecognizer();
            // A tap on the arrow pops the page through GoBack whatever the form's state.
            tapBackButtonGesture.Tapped += (object sender, EventArgs e) => 
                { 
                    GoBack();
                };
            backButton.GestureRecognizers.Add(tapBackButtonGesture);

            _logoImage = new SDPImage { Source = "White_Logo", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, };

            _topGrid = new SDPGrid { BackgroundColor = SDPColorMaker.GetTransparentColor(), VerticalOptions = LayoutOptions.Start, Padding = new Thickness(0, 20, 0, 0), };
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Star widths 1:2:1 give the logo half the header width. On a 400-unit row the columns
            // are 100, 200 and 100 wide, and the empty right column keeps the logo centred.
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The header row is a fixed 70 units tall, below the grid's 20-unit top padding.
            _topGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) });

            _topGrid.Children.Add(backButton, 0, 0);
            _topGrid.Children.Add(_logoImage, 1, 0);
            _mainGrid.Children.Add(_topGrid, 0, 0);
        }

        private void CreateBodyGrid()
        {
            _bodyGrid = new SDPGrid { BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), RowSpacing = 0, Padding = new Thickness(App.PageManager.ScreenWidth * 0.03), };
            _bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Row spacing scales with screen width: 2% of 400 gives 8 units between rows.
            var subBodyGrid = new SDPGrid { VerticalOptions = LayoutOptions.Start, RowSpacing = App.PageManager.ScreenWidth * 0.02, ColumnSpacing = 0, BackgroundColor = SDPColorMaker.GetTransparentColor(), Padding = new Thickness(0), };
            var subBodyFrame = new Frame { Content = subBodyGrid, VerticalOptions = LayoutOptions.Start, BackgroundColor = SDPColorMaker.GetTransparentColor(), CornerRadius = 0, Padding = new Thickness(App.PageManager.ScreenWidth * 0.02, App.PageManager.ScreenWidth * 0.03), HasShadow = false, };
            subBodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pageTitleLabel = new SDPLabel { Text = "Forgotten PIN", FontSize = SDPLabel.Large(), FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, };
            subBodyGrid.AddRowAndView(pageTitleLabel, 1, GridUnitType.Auto);

            // The negative horizontal margin of 3% of screen width pulls the white line past the
            // frame's 2% padding on each side. Its Absolute row of 1 makes it a one-unit divider.
            BoxView spacer = new BoxView { BackgroundColor = SDPColorMaker.GetWhiteColor(), Margin = new Thickness(-App.PageManager.ScreenWidth * 0.03, 0), };
            subBodyGrid.AddRowAndView(spacer, 1, GridUnitType.Absolute);

            // Text starts as an empty string rather than null. The null test in
            // EnableRetrievePinButton therefore treats this entry as filled from the start, and
            // blank input is caught later by ValidateFields.
            _lastNameEntry = new SDPEntry
            {
                Placeholder = "Last Name",
                Text = "",
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false,
                IsSpellCheckEnabled = false,
                HeightRequest = 40,
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Keyboard = Keyboard.Default,
            };
            // Both text edits and focus changes re-evaluate the button state.
            _lastNameEntry.TextChanged +=
            (object sender, TextChangedEventArgs e) =>
            {
                EnableRetrievePinButton();
            };
            _lastNameEntry.PropertyChanged +=
            (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            {
                // PropertyChanged fires for every property of the entry, so only the "IsFocused"
                // change is acted on.
                if (e.PropertyName == "IsFocused")
                    EnableRetrievePinButton();
            };
            subBodyGrid.AddRowAndView(_lastNameEntry, 1, GridUnitType.Auto);

            _emailEntry = new SDPEntry
            {
                Placeholder = "Email Address",
                Text = "",
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false,
                IsSpellCheckEnabled = false,
                HeightRequest = 40,
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Keyboard = Keyboard.Email,
            };
            _emailEntry.TextChanged +=
            (object sender, TextChangedEventArgs e) =>
            {
                EnableRetrievePinButton();
            };
            _emailEntry.PropertyChanged +=
            (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == "IsFocused")
                    EnableRetrievePinButton();
            };
            subBodyGrid.AddRowAndView(_emailEntry, 1, GridUnitType.Auto);

            // The driver number is prefilled from the stored preference, with an empty string as
            // the default when none is stored.
            var driverNumberText = PreferencesHelper.Get(PreferenceKeys.DriverNumber.ToString(), "");
            // MaxLength caps the driver number at 8 characters, and the numeric keyboard is
            // offered.
            _driverNumberEntry = new SDPEntry
            {
                Placeholder = "Driver/Helper Number",
                Text = driverNumberText,
                MaxLength = 8,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false,
                IsSpellCheckEnabled = false,
                HeightRequest = 40,
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Keyboard = Keyboard.Numeric,
            };
            _driverNumberEntry.TextChanged +=
            (object sender, TextChangedEventArgs e) =>
            {
                EnableRetrievePinButton();
            };
            _driverNumberEntry.PropertyChanged +=
            (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == "IsFocused")
                    EnableRetrievePinButton();
            };
            subBodyGrid.AddRowAndView(_driverNumberEntry, 1, GridUnitType.Auto);

            var retrieveButtonText = new SDPLabel
            {
                Text = "Retrieve PIN",
                CharacterSpacing = 1.5,
                FontSize = SDPLabel.Normal(),
                FontAttributes = FontAttributes.Bold,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // The button starts at 0.4 opacity, the same value EnableRetrievePinButton uses for
            // the disabled state. Its horizontal margin is 9% of screen width per side, 36 units
            // on a 400-unit screen.
            _retrieveButton = new SDPFrame
            {
                Content = retrieveButtonText,
                BorderColor = SDPColorMaker.GetWhiteColor(),
                Opacity = 0.4,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HasShadow = false,
                CornerRadius = 4,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.01, App.PageManager.ScreenWidth * 0.04),
                Margin = new Thickness(App.PageManager.ScreenWidth * (0.03 * 3), 0),
            };
            // A frame has no click event, so taps come through a gesture recognizer. The handler
            // checks IsEnabled itself.
            var retrieveButtonTapGestureRecognizer = new TapGestureRecognizer();
            retrieveButtonTapGestureRecognizer.Tapped +=
            (object sender, EventArgs e) =>
            {
                RetrievePinButton_Tapped();
            };
            _retrieveButton.GestureRecognizers.Add(retrieveButtonTapGestureRecognizer);
            // The button gets a fixed 60-unit row.
            subBodyGrid.AddRowAndView(_retrieveButton, 60, GridUnitType.Absolute);

            _bodyGrid.Children.Add(subBodyFrame, 0, 0);

            // The ScrollView lets the body scroll vertically when it is taller than the Star row
            // it sits in.
            ScrollView scrollableBody = new ScrollView { Content = _bodyGrid, Margin = new Thickness(0), Padding = new Thickness(0), BackgroundColor = SDPColorMaker.GetTransparentColor(), Orientation = ScrollOrientation.Vertical };

            _mainGrid.Children.Add(scrollableBody, 0, 1);
        }

        /// <summary>
        /// All entry backgrounds and placeholder colours are reset first, so red marks from an
        /// earlier attempt are cleared. Each failing check turns its placeholder red and overwrites
        /// errorMessage, so the alert shows only the last failure. For example, a blank last name
        /// and a blank driver number turn both placeholders red but alert "Driver Number is a
        /// required field". The method returns true only when no check failed.
        /// </summary>
        public async Task<bool> ValidateFields()
        {
            string errorMessage = "";

            _lastNameEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
            _emailEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
            _driverNumberEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();

            _lastNameEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
            _emailEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
            _driverNumberEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();

            if (SDPStringSugar.IsStringWhitespaceOrEmpty(_lastNameEntry.Text))
            {
                _lastNameEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                errorMessage = "Last Name is a required field";
            }
            if (SDPStringSugar.IsStringWhitespaceOrEmpty(_emailEntry.Text))
            {
                _emailEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                errorMessage = "Email is a required field";
            }
            else if (!SDPStringSugar.IsValidEmail(_emailEntry.Text))
            {
                _emailEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                errorMessage = "Email is in an invalid format";
            }
            if (SDPStringSugar.IsStringWhitespaceOrEmpty(_driverNumberEntry.Text))
            {
                _driverNumberEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                errorMessage = "Driver Number is a required field";
            }
            // The alert is awaited before returning, so the caller resumes only after it is
            // dismissed.
            if (errorMessage != "")
                await MakeAlert("Invalid Fields", errorMessage);

            return errorMessage == "";
        }

        /// <summary>
        /// Only null counts as missing here, so empty or whitespace text still enables the button.
        /// The content is checked only by ValidateFields.
        /// </summary>
        private void EnableRetrievePinButton()
        {
            if (_driverNumberEntry.Text == null || _lastNameEntry.Text == null || _emailEntry.Text == null)
            {
                _retrieveButton.Opacity = 0.4;
                _retrieveButton.IsEnabled = false;
            }
            else
            {
                _retrieveButton.Opacity = 1;
                _retrieveButton.IsEnabled = true;
            }
        }

        private async void RetrievePinButton_Tapped()
        {
            // A tap is ignored while the button is disabled, because the gesture recognizer fires
            // regardless of IsEnabled.
            if(_retrieveButton.IsEnabled)
            {
                // FlashFrame is started before the request is awaited.
                _retrieveButton.FlashFrame();

                await RetrievePIN();
            }
        }

        /// <summary>
        /// GoBack is async void: callers cannot await it, and execution continues before the pop
        /// finishes.
        /// </summary>
        private async void GoBack()
        {
            await Navigation.PopAsync();
        }

        private async Task RetrievePIN()
        {
            // When validation fails, the method returns before the HUD is shown, and the alert has
            // already been dismissed.
            if (await ValidateFields() == false)
                return;

            // Arguments go in the order driver number, last name, email, which differs from the
            // on-screen order. The HUD covers the page until the request ends.
            ShowHUD(false);
            var result = await App.CredentialManager.RecoverDriverPIN(_driverNumberEntry.Text, _lastNameEntry.Text, _emailEntry.Text);
            // There are three outcomes. Success and a server-reported error both close the page. A
            // returned exception keeps the page open so the form can be resubmitted. Each branch
            // hides the HUD before showing its alert.
            if (result.Successful == true)
            {
                HideHUD();

                await DisplayAlert("Success!", "An email has been sent to you containing your Security PIN", "OK");
                // GoBack is not awaited, so RetrievePIN finishes while the pop is still in
                // progress.
                GoBack();
            }
            else if (result.Exception != null)
            {
                HideHUD();

                // ErrorHandler.ErrorAlert gets this page and the exception and is awaited. The
                // page stays open afterwards.
                await ErrorHandler.ErrorAlert(this, result.Exception);
            }
            else
            {
                HideHUD();

                // Title and text come from the result itself, so the message shown depends on what
                // RecoverDriverPIN returned.
                await DisplayAlert(result.ErrorTitle, result.ErrorText, "OK");
                GoBack();
            }
        }
    }
}
