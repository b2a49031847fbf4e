/*
 * Shows a driver/helper registration form that collects last name, email, driver number and a PIN
 * entered twice, then registers the user through App.CredentialManager. The constructor builds the
 * whole view tree once, and every entry's text and focus events call EnableRegisterButton, which
 * keeps the Register button dimmed and disabled while any field is empty. A tap on the enabled
 * button runs ValidateFields first and calls RegisterUser only if validation passes. The result
 * then picks a success alert, an error alert or a message alert, and the success and message cases
 * pop the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using evlabex._CustomViewElements;
using evlabex._Logic;
using evlabex._Helpers;
using Microsoft.AppCenter.Analytics;
using evlabex._Scenes.Common;
using evlabex._API.Exceptions;

namespace evlabex._Scenes.Login
{
    /// <summary>
    /// Views that ValidateFields, EnableRegisterButton and RegisterNewDriver read after
    /// construction are kept in fields; purely decorative views stay local to the builder methods.
    /// </summary>
    public class SDPDriverRegistrationPage : SDPContentPage
    {
        //Views
        SDPGrid _mainGrid;
        SDPGrid _topGrid;
        SDPGrid _bodyGrid;
        SDPImage _logoImage;

        SDPEntry _lastNameEntry;
        SDPEntry _emailEntry;

        SDPEntry _driverNumberEntry;
        SDPEntry _PINEntry;
        SDPEntry _confirmPINEntry;

        SDPFrame _registerButton;

        /// <summary>
        /// Builds the page eagerly, so every entry field exists before any event handler or button
        /// state check can run.
        /// </summary>
        public SDPDriverRegistrationPage()
        {
            // The system navigation bar is hidden because the top grid supplies its own back
            // arrow.
            NavigationPage.SetHasNavigationBar(this, false);
            // Sets the app-wide back behaviour to pop this view, which matches what the on-screen
            // arrow does through GoBack.
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;

            CreateUI();

            Analytics.TrackEvent("Registration Page");
        }

        void CreateUI()
        {
            // The HUD is shown while the views are built and hidden right after, with nothing
            // awaited in between.
            ShowHUD(false);
            CreateBackground();
            CreateViews();
            // Must run after CreateViews because it reads all five entries and _registerButton.
            // Since each entry starts with empty text, the button starts dimmed and disabled.
            EnableRegisterButton();
            HideHUD();
        }

        void CreateBackground()
        {
            // Both safe-area insets take the theme dark blue so they blend with the main grid's
            // background.
            SetTopInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
            SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
        }

        void CreateViews()
        {
            // Two rows: an auto-height header for the back arrow and logo, and a star row that
            // gives all remaining height to the scrollable form.
            _mainGrid = new SDPGrid(0)
            {
                ColumnSpacing = 0,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue()
            };
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            _mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            _mainGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            // These builders add their grids to _mainGrid, so they must run after it is created
            // and before it is attached to the page.
            CreateTopGrid();
            CreateBodyGrid();

            AddMainGrid(_mainGrid);
        }

        void CreateTopGrid()
        {
            _topGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 20, 0, 0)
            };
            // The 1:2:1 star columns give the logo the middle half of the width, with equal side
            // columns. For example, on a 400-wide screen that is 100, 200 and 100.
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            _topGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(70)
            });

            // The back arrow is a font glyph, not an image, so it needs the FontAwesome solid font
            // set just below to render. Its left margin is 3% of the screen width, which is 12 on
            // a 400-wide screen.
            SDPLabel backLabel = new SDPLabel(0)
            {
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
            backLabel.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            TapGestureRecognizer backTapRecognizer = new TapGestureRecognizer();
            backTapRecognizer.Tapped += (sender, e) =>
            {
                GoBack();
            };
            backLabel.GestureRecognizers.Add(backTapRecognizer);
            _topGrid.Children.Add(backLabel, 0, 0);

            _logoImage = new SDPImage(0)
            {
                Source = "White_Logo", 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                VerticalOptions = LayoutOptions.Center, 
                Aspect = Aspect.AspectFit
            };
            _topGrid.Children.Add(_logoImage, 1, 0);

            _mainGrid.Children.Add(_topGrid, 0, 0);
        }

        void CreateBodyGrid()
        {
            // Padding and spacing throughout the body scale with screen width. A 400-wide screen
            // gives 12 body padding, 8 row spacing in the form and a frame padding of 8
            // horizontally and 12 vertically.
            _bodyGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                RowSpacing = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03)
            };
            _bodyGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            _bodyGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            SDPGrid formGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = App.PageManager.ScreenWidth * 0.02,
                ColumnSpacing = 0,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0)
            };
            // The form grid is wrapped in a transparent, shadowless frame so it gets its own
            // padding. The body grid then sits in a ScrollView, so the form can scroll when it is
            // taller than the space left.
            Frame frame = new Frame
            {
                Content = formGrid,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                HasShadow = false,
                CornerRadius = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.02, App.PageManager.ScreenWidth * 0.03),
            };

            formGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            SDPLabel headerLabel = new SDPLabel(0)
            {
                Text = "Driver/Helper Registration", 
                FontSize = SDPLabel.Large(), 
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap, 
                TextColor = SDPColorMaker.GetWhiteColor(), 
                HorizontalTextAlignment = TextAlignment.Center, 
                VerticalOptions = LayoutOptions.Start, 
                HorizontalOptions = LayoutOptions.Center
            };
            formGrid.AddRowAndView(headerLabel, 1, GridUnitType.Auto);

            // The negative horizontal margin of 3% of screen width pushes the white separator past
            // the form's edges, into the frame's 2% padding and beyond.
            BoxView boxView = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(), 
                Margin = new Thickness(-App.PageManager.ScreenWidth * 0.03, 0), 
            };
            formGrid.AddRowAndView(boxView, 1, GridUnitType.Absolute);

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
                Keyboard = Keyboard.Default
            };
            // Re-evaluates the button on every keystroke, so it lights up as soon as the last
            // empty field gets a character.
            _lastNameEntry.TextChanged += (sender, e) =>
            {
                EnableRegisterButton();
            };

            // Focus changes also trigger a re-check, comparing the property name against the
            // string "IsFocused".
            _lastNameEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsFocused")
                {
                    EnableRegisterButton();
                }
            };
            formGrid.AddRowAndView(_lastNameEntry, 1, GridUnitType.Auto);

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
                Keyboard = Keyboard.Email
            };
            _emailEntry.TextChanged += (sender, e) =>
            {
                EnableRegisterButton();
            };

            _emailEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsFocused")
                {
                    EnableRegisterButton();
                }
            };
            formGrid.AddRowAndView(_emailEntry, 1, GridUnitType.Auto);

            // MaxLength caps the driver number at 8 characters. The numeric keyboard only shapes
            // input on screen, so ValidateFields is what checks the content.
            _driverNumberEntry = new SDPEntry()
            {
                Placeholder = "Driver/Helper Number", 
                Text = "", 
                MaxLength = 8,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(), 
                VerticalOptions = LayoutOptions.Start, 
                HorizontalTextAlignment = TextAlignment.Start,
                IsPassword = false, 
                IsSpellCheckEnabled = false, 
                HeightRequest = 40, 
                BackgroundColor = SDPColorMaker.GetWhiteColor(), 
                Keyboard = Keyboard.Numeric
            };
            formGrid.AddRowAndView(_driverNumberEntry, 1, GridUnitType.Auto);
            _driverNumberEntry.TextChanged += (sender, e) =>
            {
                EnableRegisterButton();
            };

            _driverNumberEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsFocused")
                {
                    EnableRegisterButton();
                }
            };

            // The PIN is capped at 4 characters and masked. Combined with the length check in
            // ValidateFields, only exactly four characters can pass.
            _PINEntry = new SDPEntry()
            {
                Placeholder = "Security PIN", 
                Text = "", 
                MaxLength = 4,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(), 
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start, 
                HorizontalTextAlignment = TextAlignment.Start, 
                IsPassword = true,
                WidthRequest = App.PageManager.ScreenWidth * 0.3, 
                IsSpellCheckEnabled = false, 
                HeightRequest = 40, 
                BackgroundColor = SDPColorMaker.GetWhiteColor(), 
                Keyboard = Keyboard.Numeric
            };
            _PINEntry.TextChanged += (sender, e) =>
            {
                EnableRegisterButton();
            };

            _PINEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsFocused")
                {
                    EnableRegisterButton();
                }
            };
            formGrid.AddRowAndView(_PINEntry, 1, GridUnitType.Auto);

            _confirmPINEntry = new SDPEntry()
            {
                Placeholder = "Confirm PIN", 
                Text = "", 
                MaxLength = 4,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontSize = SDPLabel.Normal(), 
                HorizontalOptions = LayoutOptions.Start, 
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start, 
                IsPassword = true,
                WidthRequest = App.PageManager.ScreenWidth * 0.3,
                IsSpellCheckEnabled = false, 
                HeightRequest = 40, 
                BackgroundColor = SDPColorMaker.GetWhiteColor(), 
                Keyboard = Keyboard.Numeric
            };
            _confirmPINEntry.TextChanged += (sender, e) =>
            {
                EnableRegisterButton();
            };

            _confirmPINEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsFocused")
                {
                    EnableRegisterButton();
                }
            };
            formGrid.AddRowAndView(_confirmPINEntry, 1, GridUnitType.Auto);

            SDPLabel registerButtonLabel = new SDPLabel(0)
            {
                Text = "Register", 
                CharacterSpacing = 1.5, 
                FontSize = SDPLabel.Normal(), 
                FontAttributes = FontAttributes.Bold, 
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center, 
                VerticalTextAlignment = TextAlignment.Center
            };
            // Starts at 0.40 opacity, the same value EnableRegisterButton uses for the disabled
            // state, so its first look matches the disabled state.
            _registerButton = new SDPFrame(0)
            {
                Content = registerButtonLabel, 
                BorderColor = SDPColorMaker.GetWhiteColor(), 
                Opacity = 0.40, 
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), 
                HasShadow = false,
                CornerRadius = 4, 
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.01, App.PageManager.ScreenWidth * 0.04),
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.09, 0)
            };
            TapGestureRecognizer registerButtonTapRecognizer = new TapGestureRecognizer();
            // The tap recognizer fires on this frame whether or not it is enabled.
            // RegisterButton_Tapped is where IsEnabled is actually checked.
            registerButtonTapRecognizer.Tapped += (sender, e) =>
            {
                RegisterButton_Tapped();
            };
            _registerButton.GestureRecognizers.Add(registerButtonTapRecognizer);
            formGrid.AddRowAndView(_registerButton, 60, GridUnitType.Absolute);

            _bodyGrid.Children.Add(frame, 0, 0);
            ScrollView scrollView = new ScrollView
            {
                Content = _bodyGrid, 
                Margin = new Thickness(0), 
                Padding = new Thickness(0),
                BackgroundColor = SDPColorMaker.GetTransparentColor(), 
                Orientation = ScrollOrientation.Vertical
            };
            _mainGrid.Children.Add(scrollView, 0, 1);
        }

        /// <summary>
        /// Resets every entry to a white background and the default placeholder colour, then runs
        /// all checks in a fixed order. Each failing field's placeholder turns red, and each
        /// failure overwrites message, so only the last failure's text is shown. For example, an
        /// empty last name plus mismatched PINs gives both red placeholders but the alert "Security
        /// PINs must match". It returns true only when no check failed, after awaiting any alert.
        /// </summary>
        async Task<bool> ValidateFields()
        {
            string message = "";
            _lastNameEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
            _emailEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
            _driverNumberEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
            _PINEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
            _confirmPINEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();

            _lastNameEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
            _emailEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
            _driverNumberEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
            _PINEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
            _confirmPINEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();

            // A value of spaces only enables the Register button, because EnableRegisterButton
            // only tests for "", but this check rejects it here.
            if (_lastNameEntry.Text.IsStringWhitespaceOrEmpty())
            {
                _lastNameEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Last Name is a required field";
            }
            if (_emailEntry.Text.IsStringWhitespaceOrEmpty())
            {
                _emailEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Email is a required field";
            }
            else if (!_emailEntry.Text.IsValidEmail())
            {
                _emailEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Email is in an invalid format";
            }
            if (_driverNumberEntry.Text.IsStringWhitespaceOrEmpty())
            {
                _driverNumberEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Driver/Helper Number is a required field";
            }
            if (_PINEntry.Text.IsStringWhitespaceOrEmpty())
            {
                _PINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Security PIN is a required field";
            }
            if(!_PINEntry.Text.IsDigitsOnly())
            {
                _PINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Security PIN must be numbers only";
            }
            // Runs after the digits check, so its message wins when both fail. With MaxLength 4, a
            // PIN of "12" fails here, because length 2 is less than 4.
            if (_PINEntry.Text == null || _PINEntry.Text.Length < 4)
            {
                _PINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Security PIN must be four numbers long";
            }
            if (_confirmPINEntry.Text.IsStringWhitespaceOrEmpty())
            {
                _confirmPINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Confirmation PIN is a required field";
            }
            // Any of four faults reports the same message: null, fewer than 4 characters,
            // different from the PIN, or not digits only. For example, PIN "1234" with
            // confirmation "1243" fails on the mismatch alone.
            if (_confirmPINEntry.Text == null || _confirmPINEntry.Text.Length < 4 || _confirmPINEntry.Text != _PINEntry.Text || !_confirmPINEntry.Text.IsDigitsOnly())
            {
                _confirmPINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                message = "Security PINs must match";
            }
            if (message != "")
            {
                await MakeAlert("Invalid Fields", message);
            }

            return message == "";
        }

        /// <summary>
        /// Compares each entry's text only against the empty string, so any non-empty content, even
        /// spaces, enables the button. All five fields must be non-empty to reach the enabled
        /// branch, which restores full opacity.
        /// </summary>
        void EnableRegisterButton()
        {
            if(_PINEntry.Text == "" || _driverNumberEntry.Text == "" || _lastNameEntry.Text == "" || _confirmPINEntry.Text == "" || _emailEntry.Text == "")
            {
                _registerButton.Opacity = 0.40;
                _registerButton.IsEnabled = false;
            }
            else
            {
                _registerButton.Opacity = 1;
                _registerButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pops this page off the navigation stack. Used by the back arrow and after the success
        /// and message-alert outcomes of registration.
        /// </summary>
        async void GoBack()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Taps on a disabled button do nothing. When enabled, the frame flashes and the HUD stays
        /// up for the whole of RegisterNewDriver, including a validation failure that returns
        /// early.
        /// </summary>
        async void RegisterButton_Tapped()
        {
            if(_registerButton.IsEnabled)
            {
                _registerButton.FlashFrame();
                ShowHUD(false);
                await RegisterNewDriver();
                HideHUD();
            }
        }

        async Task RegisterNewDriver()
        {
            // Validation failures stop here, and ValidateFields has already shown its own alert.
            if (!await ValidateFields())
            {
                return;
            }

            // Arguments go in the order driver number, last name, email, PIN, taken straight from
            // the entries without trimming.
            LogicResult logicResult = await App.CredentialManager.RegisterUser(_driverNumberEntry.Text, _lastNameEntry.Text, _emailEntry.Text, _PINEntry.Text);

            // Three outcomes: success shows a confirmation and returns to the previous page, and a
            // result carrying an exception is passed to ErrorHandler and leaves the user on the
            // form.
            if (logicResult.Successful)
            {
                await DisplayAlert("Success!", "You've been successfully registered. Please log in", "OK");
                GoBack();
            }
            else if (logicResult.Exception != null)
            {
                await ErrorHandler.ErrorAlert(this, logicResult.Exception);
            }
            else
            {
                // Any other failure shows the result's own title and text, then leaves the form
                // just as success does.
                await DisplayAlert(logicResult.ErrorTitle, logicResult.ErrorText, "OK");
                GoBack();
            }
        }
    }
}
