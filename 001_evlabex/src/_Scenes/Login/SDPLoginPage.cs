/*
 * Builds and runs a login screen with two sign-in paths: a driver/helper number plus a four-digit
 * PIN, or an account sign-in through the credential manager's AzureLogin. The constructor starts
 * DoNonDriverTest without waiting for it. That method reads stored preferences and either signs a
 * returning non-driver straight in or builds the form through CreateUI. Changes to the entry text
 * and focus keep the login button's enabled state and opacity in step with the fields. Any
 * successful sign-in ends in RedirectToRouteSearch, which replaces the application's main page
 * with a five-tab view, so this page leaves the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;

using Xamarin.Essentials;
using Xamarin.Forms;

using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Files;
using evlabex._Scenes.Inbox;
using evlabex._Scenes.Locations;
using evlabex._Scenes.Routes;
using evlabex._Scenes.Settings;

namespace evlabex._Scenes.Login
{
	public class SDPLoginPage : SDPContentPage
	{
		/// <summary>
		/// Root layout. Row 0 holds the logo bar and row 1 holds the scrollable form. AddRowAndView
		/// later appends a third row for the version label.
		/// </summary>
		SDPGrid _mainGrid;
		SDPGrid _topGrid;
		SDPGrid _bodyGrid;

		SDPImage _logoImage;

		/// <summary>
		/// These entries and the login button are read by EnableLoginButton, which must therefore
		/// run only after CreateViews has created all three.
		/// </summary>
		SDPEntry _driverNumberEntry;
		SDPEntry _PINEntry;

		SDPLabel _forgotPINLabel;

		SDPLabel _newUserLabel;
		SDPLabel _otherLoginLabel;

		SDPFrame _loginButton;

		/// <summary>
		/// These flags are set once in DoNonDriverTest and are read only there.
		/// </summary>
		bool _hasLoggedInBefore;
		bool _isNonDriver;
		bool _isNonDriverAndHasLoggedInBefore;

		public SDPLoginPage()
		{
			NavigationPage.SetHasNavigationBar( this, false );
			
			// This is an async void call, so the constructor returns before the preferences check
			// or any UI exists. The page content appears when DoNonDriverTest reaches CreateUI or
			// signs the user in.
			DoNonDriverTest();

            Analytics.TrackEvent("Login Page");
		}

        protected async Task CheckLatestVersion()
        {
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This is set on every appearance, not just the first, so returning to this page from
			// a pushed page such as registration restores the close-app behaviour.
			App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.CloseApp;
		}

		void CreateUI()
		{
			ShowHUD( false );

			CreateBackground();
			CreateViews();
			// Run after CreateViews because it reads both entries and the button. The PIN entry
			// starts empty, so the button always starts disabled and dimmed even when a stored
			// driver number is filled in.
			EnableLoginButton();

			HideHUD();
		}

		void CreateBackground()
		{
			SetTopInsetAreaBackgroundColor( SDPColorMaker.GetThemeDarkBlue() );
			SetBottomInsetAreaBackgroundColor( SDPColorMaker.GetThemeDarkBlue() );
		}

		void CreateViews()
		{
			// The main grid's own background matches the inset areas set in CreateBackground, so
			// the whole screen shows one colour.
			_mainGrid = new SDPGrid( 0 )
			{
				ColumnSpacing = 0,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue()
			};

			_mainGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );

			_mainGrid.RowDefinitions.Add( new RowDefinition()
			{
				Height = new GridLength( 1, GridUnitType.Auto ),
			} );
			_mainGrid.RowDefinitions.Add( new RowDefinition()
			{
				Height = new GridLength( 1, GridUnitType.Star ),
			} );

			CreateTopGrid();
			CreateBodyGrid();

			AddMainGrid( _mainGrid );
		}

		void CreateTopGrid()
		{
			_topGrid = new SDPGrid( 0 )
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness( 0, 20, 0, 0 )
			};

			// A Star, Auto, Star layout splits the spare width equally on either side of the logo
			// column, which centres the logo horizontally.
			_topGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );
			_topGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Auto )
			} );
			_topGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );

			_topGrid.RowDefinitions.Add( new RowDefinition()
			{
				Height = new GridLength( 70, GridUnitType.Absolute )
			} );

			_logoImage = new SDPImage( 0 )
			{
				Source = "White_Logo",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit
			};

			_topGrid.Children.Add( _logoImage, 1, 0 );

			_mainGrid.Children.Add( _topGrid, 0, 0 );
		}

		void CreateBodyGrid()
		{
			_bodyGrid = new SDPGrid( 0 )
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				RowSpacing = 0,
				Padding = new Thickness( App.PageManager.ScreenWidth * 0.03 )
			};

			_bodyGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );

			_bodyGrid.RowDefinitions.Add( new RowDefinition()
			{
				Height = new GridLength( 1, GridUnitType.Star )
			} );

			SDPGrid loginGrid = new SDPGrid( 0 )
			{
				VerticalOptions = LayoutOptions.Center,
				RowSpacing = App.PageManager.ScreenWidth * 0.02,
				ColumnSpacing = 0,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness( 0 )
			};
			Frame loginFrame = new Frame()
			{
				Content = loginGrid,
				HasShadow = false,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				CornerRadius = 0,
				Padding = new Thickness( App.PageManager.ScreenWidth * 0.02, App.PageManager.ScreenWidth * 0.03 )
			};

			loginGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );

			// The last stored driver number, or an empty string when none is saved. It pre-fills
			// the number entry so a returning driver only types the PIN.
			var driverHelperNumber = PreferencesHelper.Get( PreferenceKeys.DriverNumber.ToString(), "" );

			//=======================================================================================================//
			SDPLabel welcomeLabel = new SDPLabel( 0 )
			{
				Text = "TALMEMEX Driver",
				FontSize = SDPLabel.Large(),
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
			};

			// Each AddRowAndView call appends a new row below the previous one, so the order of
			// these calls sets the top-to-bottom order of the form.
			loginGrid.AddRowAndView( welcomeLabel, 1, GridUnitType.Auto );
			//=======================================================================================================//

			BoxView dividerOne = new BoxView();
			dividerOne.BackgroundColor = SDPColorMaker.GetWhiteColor();
			// The negative horizontal margin equals the body padding (0.03 × width), so the white
			// line reaches past the form's edges. Its 1-unit absolute row makes it a one-unit-tall
			// rule.
			dividerOne.Margin = new Thickness( -App.PageManager.ScreenWidth * 0.03, 0 );
			loginGrid.AddRowAndView( dividerOne, 1, GridUnitType.Absolute );

			//=======================================================================================================//
			_driverNumberEntry = new SDPEntry()
			{
				Placeholder = "Driver/Helper Number",
				Text = driverHelperNumber,
				MaxLength = 8,
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				IsPassword = false,
				IsSpellCheckEnabled = false,
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				HeightRequest = 40,
				Keyboard = Keyboard.Numeric
			};
			// These handlers are attached after the initializer sets Text, so filling in the
			// stored number does not call EnableLoginButton before the other controls exist.
			_driverNumberEntry.TextChanged += ( sender, e ) => { EnableLoginButton(); };
			_driverNumberEntry.PropertyChanged += ( sender, e ) => { if ( e.PropertyName == "IsFocused" ) { EnableLoginButton(); } };

			loginGrid.AddRowAndView( _driverNumberEntry, 1, GridUnitType.Auto );
			//=======================================================================================================//

			SDPGrid pinRowGrid = new SDPGrid( 0 )
			{
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness( 0 ),
				Margin = new Thickness( 0, 0, 0, App.PageManager.ScreenWidth * 0.03 )
			};

			pinRowGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( App.PageManager.ScreenWidth * 0.3, GridUnitType.Absolute )
			} );
			pinRowGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );

			pinRowGrid.RowDefinitions.Add( new RowDefinition()
			{
				Height = new GridLength( 1, GridUnitType.Auto )
			} );

			_PINEntry = new SDPEntry()
			{
				Placeholder = "PIN",
				Text = "",
				MaxLength = 4,
				TextColor = SDPColorMaker.GetBlackColor(),
				FontSize = SDPLabel.Normal(),
				VerticalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				IsPassword = true,
				IsSpellCheckEnabled = false,
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				HeightRequest = 40,
				Keyboard = Keyboard.Numeric
			};
			_PINEntry.TextChanged += ( sender, e ) => { EnableLoginButton(); };
			_PINEntry.PropertyChanged += ( sender, e ) => { if ( e.PropertyName == "IsFocused" ) { EnableLoginButton(); } };

			_forgotPINLabel = new SDPLabel( 0 )
			{
				Text = "Forgot PIN?",
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontSize = SDPLabel.Normal(),
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
			};

			var forgotPINTapGR = new TapGestureRecognizer();
			forgotPINTapGR.Tapped += ( sender, e ) => { ForgotPIN_Tapped( sender, e ); };
			_forgotPINLabel.GestureRecognizers.Add( forgotPINTapGR );

			pinRowGrid.Children.Add( _PINEntry, 0, 0 );
			pinRowGrid.Children.Add( _forgotPINLabel, 1, 0 );


			loginGrid.AddRowAndView( pinRowGrid, 1, GridUnitType.Auto );
			//=======================================================================================================//

			SDPLabel loginLabel = new SDPLabel( 0 )
			{
				Text = "Login",
				FontSize = SDPLabel.Medium(),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The button starts at 0.4 opacity to match the disabled state EnableLoginButton sets
			// when a field is empty.
			_loginButton = new SDPFrame( 0 )
			{
				Content = loginLabel,
				BorderColor = SDPColorMaker.GetWhiteColor(),
				Opacity = 0.4,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				HasShadow = false,
				CornerRadius = 4,
				Padding = new Thickness( App.PageManager.ScreenWidth * 0.01, App.PageManager.ScreenWidth * 0.04 ),
				Margin = new Thickness( App.PageManager.ScreenWidth * 0.09, 0 )
			};

			var loginTapGR = new TapGestureRecognizer();
			// Because the button is a Frame with a tap recognizer, it is not a real Button.
			// LoginButton_Tapped checks IsEnabled itself.
			loginTapGR.Tapped += ( sender, e ) => { LoginButton_Tapped( sender, e ); };
			_loginButton.GestureRecognizers.Add( loginTapGR );

			loginGrid.AddRowAndView( _loginButton, 60, GridUnitType.Absolute );
			//=======================================================================================================//

            BoxView dividerTwo = new BoxView();
            // Transparent, so this one-unit row only adds the grid's row spacing as a gap above
            // the new-user links.
            dividerTwo.BackgroundColor = SDPColorMaker.GetTransparentColor();
            dividerTwo.Margin = new Thickness(-App.PageManager.ScreenWidth * 0.03, 0);
            loginGrid.AddRowAndView(dividerTwo, 1, GridUnitType.Absolute);

			//=======================================================================================================//

			SDPGrid newUserGrid = new SDPGrid( 0 )
			{
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness( 0 ),
				Margin = new Thickness( 0 )
			};

			newUserGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );
			newUserGrid.ColumnDefinitions.Add( new ColumnDefinition()
			{
				Width = new GridLength( 1, GridUnitType.Star )
			} );

			newUserGrid.RowDefinitions.Add( new RowDefinition()
			{
				Height = new GridLength( 1, GridUnitType.Auto )
			} );

            _newUserLabel = new SDPLabel( 0 )
			{
				Text = "New Driver/Helper?",
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.NoWrap,
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				FontAttributes = FontAttributes.Bold
			};
			var registerTapGR = new TapGestureRecognizer();
			registerTapGR.Tapped += ( sender, e ) => { RegisterButton_Tapped( sender, e ); };
			_newUserLabel.GestureRecognizers.Add( registerTapGR );

            _otherLoginLabel = new SDPLabel( 0 )
			{
				Text = "Not a Driver/Helper?",
				FontSize = SDPLabel.Normal(),
				LineBreakMode = LineBreakMode.NoWrap,
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.Start,
				FontAttributes = FontAttributes.Bold
			};
			var otherLoginTapGR = new TapGestureRecognizer();
			otherLoginTapGR.Tapped += ( sender, e ) => { OtherLogin_Tapped( sender, e ); };
			_otherLoginLabel.GestureRecognizers.Add( otherLoginTapGR );

			newUserGrid.Children.Add( _newUserLabel, 0, 0 );
			newUserGrid.Children.Add( _otherLoginLabel, 1, 0 );

			loginGrid.AddRowAndView( newUserGrid, 1, GridUnitType.Auto );

			//=======================================================================================================//

			_bodyGrid.Children.Add( loginFrame, 0, 0 );

			var bodyScrollView = new ScrollView()
			{
				Margin = new Thickness( 0 ),
				Padding = new Thickness( 0 ),
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Orientation = ScrollOrientation.Vertical,
				Content = _bodyGrid
			};

			// Shows "Version <version> : <build>" from the platform IAppVersionAndBuild service,
			// placed in a new row at the bottom of the main grid under the scroll view.
			var versionLabel = new SDPLabel( 0 )
			{
				Text = "Version " + DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber() + " : " + DependencyService.Get<IAppVersionAndBuild>().GetBuildNumber(),
				TextColor = SDPColorMaker.GetBlackColor(),
				Opacity = 0.4,
				FontSize = SDPLabel.Small(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.End,
				Margin = new Thickness( 4, 4, 8, 8 ),
			};

			_mainGrid.Children.Add( bodyScrollView, 0, 1 );
			_mainGrid.AddRowAndView( versionLabel, 1, GridUnitType.Auto );

		}

		/// <summary>
		/// This method first resets both entries to their normal colours so marks from an earlier
		/// attempt are cleared. Each failed check turns a placeholder red and overwrites
		/// errorMessages, so only the last failing rule is shown. For example, with both fields
		/// empty all three checks fail and the alert reads "Security PIN must be four numbers
		/// long".
		/// </summary>
		async Task<bool> ValidateFields()
		{
			string errorMessages = "";
			_driverNumberEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
			_PINEntry.BackgroundColor = SDPColorMaker.GetWhiteColor();
			_driverNumberEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();
			_PINEntry.PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor();

			if ( _driverNumberEntry.Text.IsStringWhitespaceOrEmpty() )
			{
				_driverNumberEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
				errorMessages = "Driver/Helper Number is a required field";
			}

			if ( _PINEntry.Text.IsStringWhitespaceOrEmpty() )
			{
				_PINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
				errorMessages = "Security PIN is a required field";
			}

			// This check also catches an empty PIN (length 0 < 4). It is the only check here that
			// tests for digits, so a PIN such as "12a4" fails here.
			if ( _PINEntry.Text == null || _PINEntry.Text.Length < 4 || !_PINEntry.Text.IsDigitsOnly() )
			{
                _PINEntry.PlaceholderColor = SDPColorMaker.GetRedColor();
                errorMessages = "Security PIN must be four numbers long";
			}

            if (errorMessages != "")
            {
                await MakeAlert("Invalid Fields", errorMessages);
            }

			// The method returns true only when no check set a message. In that case no alert is
			// shown.
			return (errorMessages == "");
		}
        
		/// <summary>
		/// Only an exact empty string disables the button. Whitespace-only text enables it and is
		/// then rejected by ValidateFields when the user taps.
		/// </summary>
		void EnableLoginButton()
		{
			if( _PINEntry.Text == "" || _driverNumberEntry.Text == "" )
			{
				_loginButton.Opacity = 0.40;
				_loginButton.IsEnabled = false;
			}
			else
			{
				_loginButton.Opacity = 1;
				_loginButton.IsEnabled = true;
			}
		}

		async void LoginButton_Tapped( object sender, EventArgs e )
		{
			// The tap recognizer is still attached while the button is disabled, so this guard is
			// what stops a login attempt with an empty field.
			if( _loginButton.IsEnabled )
			{
				_loginButton.FlashFrame();

                ShowHUD(false);
				// The HUD is hidden after DriverLogin finishes whatever path it takes. On success
				// the page has already been replaced by then.
				await DriverLogin();
				HideHUD();
			}
		}

		async void RegisterButton_Tapped( object sender, EventArgs e )
		{
            await _newUserLabel.FlashText();
			// Registration is pushed on this page's navigation stack, so going back returns here
			// and OnAppearing runs again.
			await Navigation.PushAsync( new SDPDriverRegistrationPage() );
		}

		async void ForgotPIN_Tapped( object sender, EventArgs e )
		{
            await _forgotPINLabel.FlashText();
			await Navigation.PushAsync( new SDPDriverRecoverPINPage() );
		}

		async void OtherLogin_Tapped( object sender, EventArgs e )
		{
            await _otherLoginLabel.FlashText();
			ShowHUD( false );
			// Unlike the driver path, this path does no field validation. The account sign-in runs
			// directly.
			await AzureLogin();
			HideHUD();
		}

		async void DoNonDriverTest()
		{
            await CheckLatestVersion();

			// Both preference reads default to false when the key is missing. On a fresh install
			// _isNonDriver is therefore true but _hasLoggedInBefore is false, so the combined flag
			// is false and the form is built.
			_hasLoggedInBefore = PreferencesHelper.Get( PreferenceKeys.UserHasLoggedInBefore.ToString(), false );
			_isNonDriver = !PreferencesHelper.Get( PreferenceKeys.UserIsDriver.ToString(), false );
			_isNonDriverAndHasLoggedInBefore = ( _isNonDriver && _hasLoggedInBefore );

			// A returning staff user skips the form and goes straight to the account sign-in. If
			// that sign-in fails, its alert is followed by the form, so the user can sign in again.
			if( _isNonDriverAndHasLoggedInBefore )
			{
				ShowHUD( false );
				await AzureLogin();
				HideHUD();
				// A null current user after AzureLogin means the sign-in did not succeed. Only
				// then is the form built. On success RedirectToRouteSearch has already replaced
				// the main page.
				if( App.CredentialManager.CurrentUser == null )
				{
					CreateUI();
				}
			}
			else
			{
				CreateUI();
			}
		}

		async Task DriverLogin()
		{
			// Invalid fields already produced an alert inside ValidateFields, so this returns
			// without calling the credential manager.
			if( !( await ValidateFields() ) )
			{
				return;
			}

			var result = await App.CredentialManager.Login( _driverNumberEntry.Text, _PINEntry.Text );

            // The result is handled in one of three ways: success navigates away, an exception
            // goes to the shared error alert, and any other failure shows the result's own title
            // and text.
            if( result.Successful )
            {
                RedirectToRouteSearch();
            }
			else if (result.Exception != null)
			{
				await ErrorHandler.ErrorAlert( this, result.Exception );
			}
			else
			{
				await DisplayAlert( result.ErrorTitle, result.ErrorText, "OK" );

                if( result.ErrorTitle == "Invalid PIN or Driver Number" )
                {
					// Clearing the PIN raises TextChanged, which calls EnableLoginButton and
					// disables the button until a new PIN is typed. The driver number stays as
					// entered.
					_PINEntry.Text = "";
                }
			}
		}

		async Task AzureLogin()
		{
			// This follows the same three-way result handling as DriverLogin, but clears no fields
			// because this path has none.
			var result = await App.CredentialManager.AzureLogin();

			if( result.Successful )
			{
				RedirectToRouteSearch();
			}
			else if( result.Exception != null )
			{
				await ErrorHandler.ErrorAlert( this, result.Exception );
			}
			else
			{
				await DisplayAlert( result.ErrorTitle, result.ErrorText, "OK" );
			}
		}

		void RedirectToRouteSearch()
		{
			// Each tab view receives the tab page and its own index, and each index matches its
			// position in the list (0 to 4). The two strings are the tab title and icon glyph
			// passed to AssignTabsAndBuildUI.
			var tabPage = new SDPTabbedView();

			var contentViews = new List<Tuple<SDPTabbedContentView, string, string>>()
			{
				new Tuple<SDPTabbedContentView, string, string>( new SDPRouteSearchPage( tabPage, 0 ), "Routes", "\uF0D1" ),
				new Tuple<SDPTabbedContentView, string, string>( new SDPLocationSearchPage( tabPage, 1 ), "Locations", "\uF3C5" ),
				new Tuple<SDPTabbedContentView, string, string>( new SDPInboxPage( tabPage, 2 ), "Inbox", "\uF0E0" ),
                new Tuple<SDPTabbedContentView, string, string>( new SDPFolderFileListingTabView( tabPage, 3 ), "Files", "\uF15C" ),
                new Tuple<SDPTabbedContentView, string, string>( new SDPSettingsPage( tabPage, 4 ), "Settings", "\uF013" )
			};

            tabPage.AssignTabsAndBuildUI( contentViews );

			// Replacing MainPage drops this login page and its navigation stack. Back navigation
			// cannot return to the login screen.
			Application.Current.MainPage = new NavigationPage( tabPage );

			// This runs only on Android, and only when the push notification manager is not set to
			// respond to a push.
			if (Device.RuntimePlatform == Device.Android && !App.PushNotificationManager.ShouldRespondToPush )
			{
				Device.StartTimer(TimeSpan.FromSeconds(0.05), () =>
				{
					tabPage.DidSelectTabAtIndex(0);
					// Returning false stops the timer after its first tick, so tab 0 is selected
					// once, about 50 ms after the new main page is set.
					return false;
				});
			}
		}
	}
}
