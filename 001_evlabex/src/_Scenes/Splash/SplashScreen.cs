/*
 * Shows a brief animated logo on launch, then opens either the login page or a one-time user
 * agreement page, depending on a stored preference. SplashScreen builds its layout first and then
 * runs the animation, which ends by pushing the next page. TermsAndConditionsScreen shows the
 * agreement text in a scrolling white card. Its accept button stores the "terms read" flag and
 * pushes the login page, so later launches skip the agreement. Both pages hide the navigation bar
 * and use the theme dark blue as their background.
 */
using System;

using Xamarin.Forms;
using evlabex._Scenes.Login;
using evlabex._Scenes.Common;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._CustomViewElements;
using Xamarin.Essentials;

namespace evlabex._Scenes.Splash
{
	public class SplashScreen : ContentPage
	{
          /// <summary>
          /// Created in LoadSplashScreen and animated in AnimateSplash, so both fields must be set
          /// before the animation starts.
          /// </summary>
          SDPGrid _mainGrid;
          SDPImage _logoImage;

          /// <summary>
          /// LoadSplashScreen must run before AnimateSplash, because the animation dereferences
          /// _logoImage and _mainGrid. AnimateSplash is async void, so the constructor returns at
          /// its first await while the animation and navigation continue on their own.
          /// </summary>
          public SplashScreen()
		{
               NavigationPage.SetHasNavigationBar(this, false);

               LoadSplashScreen();
               AnimateSplash();
          }

          public void LoadSplashScreen()
          {
               // Starts fully transparent, so the logo stays hidden until the first FadeTo in
               // AnimateSplash.
               _logoImage = new SDPImage(0)
               {
                    Source = "Full_Logo_White.png",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    Opacity = 0
               };

               _mainGrid = new SDPGrid(0)
               {
                    BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
               };

               // The rows are star, auto, star, star, so the logo's auto row gets one share of the
               // free height above it and two below. For example, a 900-unit-tall page with a
               // 100-unit logo leaves 800 units, split into about 266.7 per star row. The logo's
               // top edge then sits near 266.7 instead of the exact vertical centre.
               _mainGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Star),
               });

               _mainGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Auto),
               });

               _mainGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Star),
               });

               _mainGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Star),
               });

               // The star, auto, star columns leave equal space on both sides of the auto column,
               // which centres the logo horizontally.
               _mainGrid.ColumnDefinitions.Add(new ColumnDefinition()
               {
                    Width = new GridLength(1, GridUnitType.Star),
               });

               _mainGrid.ColumnDefinitions.Add(new ColumnDefinition()
               {
                    Width = new GridLength(2, GridUnitType.Auto),
               });

               _mainGrid.ColumnDefinitions.Add(new ColumnDefinition()
               {
                    Width = new GridLength(1, GridUnitType.Star),
               });


               _mainGrid.Children.Add(_logoImage, 1, 1);

               Content = _mainGrid;
          }

          /// <summary>
          /// Both branches run the same steps with different durations, each awaited in turn. The
          /// logo shrinks almost instantly to 0.6, fades in, grows to 0.9 and fades out. iOS takes
          /// 10+800+1400+800+300 = 3310 ms in total; other platforms take 10+800+2000+1000+800 =
          /// 4610 ms.
          /// </summary>
          async void AnimateSplash()
          {
               if (Device.RuntimePlatform == Device.iOS)
               {

                   
                    await _logoImage.ScaleTo(.6, 10);
                    await _logoImage.FadeTo(1, 800);
                    await _logoImage.ScaleTo(.9, 1400, Easing.CubicOut);
                    await _logoImage.FadeTo(0, 800);

                    // Nothing in this class changes the grid's rotation, so rotating to 0 only
                    // works as a 300 ms pause before the next step.
                    await _mainGrid.RotateTo(0, 300);


                    // Only the iOS branch broadcasts this message. Subscribers to "AssignInsets"
                    // with a string sender receive it once the logo has faded out.
                    MessagingCenter.Send<string>("", "AssignInsets");
               }
               else
               {
                    await _logoImage.ScaleTo(.6, 10);
                    await _logoImage.FadeTo(1, 800);
                    await _logoImage.ScaleTo(.9, 2000, Easing.CubicOut);
                    await _logoImage.FadeTo(0, 1000);
                    await _mainGrid.RotateTo(0, 800);
               }

               // The stored flag defaults to false, so a first launch, or any launch before "I
               // Accept" was tapped, goes to the agreement page. Both pushes pass false, so the
               // next page appears without a transition animation.
               if (PreferencesHelper.Get(PreferenceKeys.TermsHasBeenRead.ToString(), false) == true)
               {
                    await Navigation.PushAsync(new SDPLoginPage(), false);
               }
               else
               {
                    await Navigation.PushAsync(new TermsAndConditionsScreen(), false);
               }
          }
     }

     /// <summary>
     /// Agreement page: a dark-blue body holds a white card with a title, a divider, the scrolling
     /// text, a second divider and an "I Accept" button.
     /// </summary>
     public class TermsAndConditionsScreen : SDPContentPage
     {
          SDPGrid _mainGrid;
          SDPGrid _bodyGrid;

          public TermsAndConditionsScreen()
          {
               NavigationPage.SetHasNavigationBar(this, false);
               CreateUI();
          }

          /// <summary>
          /// This runs every time the page becomes visible, not just the first time. Returning to
          /// the page therefore sets the back button to close the app again.
          /// </summary>
          protected override void OnAppearing()
          {
               base.OnAppearing();
               App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.CloseApp;
          }

          /// <summary>
          /// _mainGrid must exist before CreateBody, because CreateBody adds _bodyGrid into it. The
          /// grid is passed to AddMainGrid only after it is filled.
          /// </summary>
          void CreateUI()
          {
               CreateBackground();

               _mainGrid = new SDPGrid(0)
               {
                    ColumnSpacing = 0,
                    RowSpacing = 0
               };

               _mainGrid.ColumnDefinitions.Add(new ColumnDefinition()
               {
                    Width = new GridLength(1, GridUnitType.Star),
               });

               _mainGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Star),
               });

               CreateBody();

               AddMainGrid(_mainGrid);
          }

          void CreateBackground()
          {
               SetTopInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
               SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
          }



          void CreateBody()
          {
               // Sizes on this page are fractions of the screen width. With a width of 400, this
               // vertical padding is 8 units.
               _bodyGrid = new SDPGrid(0)
               {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, (App.PageManager.ScreenWidth * .02)),
                    BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
               };

               _bodyGrid.ColumnDefinitions.Add(new ColumnDefinition()
               {
                    Width = new GridLength(1, GridUnitType.Star),
               });

               _bodyGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Star),
               });


               // For a screen width of 400, the card gets 8 units of horizontal margin, 20 units
               // of vertical margin and 12 units of inner padding.
               SDPFrame termsFrame = new SDPFrame(0, ObjectIdentifierTypes.None, string.Empty)
               {
                    HasShadow = false,
                    BorderColor = SDPColorMaker.GetTransparentColor(),
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(App.PageManager.ScreenWidth * .02, (App.PageManager.ScreenWidth * .05)),
                    Padding = new Thickness(App.PageManager.ScreenWidth * .03),
                    CornerRadius = 4,
               };

               SDPGrid termsContentGrid = new SDPGrid(0)
               {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = (App.PageManager.ScreenWidth * .02),
               };

               termsContentGrid.ColumnDefinitions.Add(new ColumnDefinition()
               {
                    Width = new GridLength(1, GridUnitType.Star)
               });

               // Rows hold: 0 title, 1 a 1-unit divider, 2 nothing, 3 the scrolling text, 4 a
               // second 1-unit divider, 5 the accept button. Row 2 has no child, so it has no
               // height, but the row spacing on both sides of it still applies.
               termsContentGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Auto)
               });

               termsContentGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Absolute)
               });

               termsContentGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Auto)
               });

               termsContentGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Auto)
               });

               termsContentGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Absolute)
               });

               termsContentGrid.RowDefinitions.Add(new RowDefinition()
               {
                    Height = new GridLength(1, GridUnitType.Auto)
               });

               SDPLabel termsLabel = new SDPLabel(0, ObjectIdentifierTypes.None, string.Empty)
               {
                    Text = "User Agreement",
                    TextColor = SDPColorMaker.GetBlackColor(),
                    FontSize = SDPLabel.Medium(),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
               };

               termsContentGrid.Children.Add(termsLabel, 0, 0);

               // With no height set, the BoxView fills the 1-unit absolute row and appears as a
               // thin rule.
               BoxView firstLine = new BoxView()
               {
                    BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
                    Margin = new Thickness(0, 0, 0, 0),
               };

               termsContentGrid.Children.Add(firstLine, 0, 1);



               // The font is slightly smaller than Normal(), by one third of 1% of the screen
               // width. With a width of 400, that is about 1.33 units smaller.
               SDPLabel privacyLabel = new SDPLabel(0, ObjectIdentifierTypes.None, string.Empty)
               {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(5),

                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = "I understand that this TALMEMEX Driver app is completely voluntary and the use of this application does not constitute working and any time spent using/reviewing content on the application will not be compensated.\n\nI understand that only authorized TALMEMEX Associates who are currently employed are able to use this application and I will not share the contents of this app with any other non-authorized users.  This application and the information within the application are the property of TALMEMEX.\n\nI understand that I will be using this application at my own risk and that errors can occur.\n\nThis application is not to be used while driving.\n\nIf you choose to use the link to Google maps, you are bound by Google’s terms and conditions.\n\nData charges may apply for using this application and are the responsibility of the associate.",
                    FontSize = SDPLabel.Normal() - (App.PageManager.ScreenWidth * .01)/3
               };

               var newScroll = new ScrollView()
               {
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Margin = new Thickness(0),
                    Orientation = ScrollOrientation.Vertical,
                    Content = privacyLabel
               };

               termsContentGrid.Children.Add(newScroll, 0, 3);

               BoxView secondLine = new BoxView()
               {
                    BackgroundColor = SDPColorMaker.GetDarkGreyColor(),
                    Margin = new Thickness(0, 0, 0, 0),
               };

               termsContentGrid.Children.Add(secondLine, 0, 4);

            SDPLabel accept = new SDPLabel(0, ObjectIdentifierTypes.None, string.Empty)
            {
                 Padding = new Thickness(5),
                 Margin = new Thickness(5),
                 Text = "I Accept",
                 CharacterSpacing = 1.5,
                 TextColor = SDPColorMaker.GetWhiteColor(),
                 FontSize = SDPLabel.Normal(),
                 FontAttributes = FontAttributes.Bold,
                 HorizontalTextAlignment = TextAlignment.Center
            };

            // The button is a Frame wrapping a label, so taps reach it through the gesture
            // recognizer below rather than a Clicked event.
            SDPFrame acceptButton = new SDPFrame(0, ObjectIdentifierTypes.None, string.Empty)
            {
                 HasShadow = false,
                 BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                 BorderColor = SDPColorMaker.GetWhiteColor(),
                 CornerRadius = 4,
                 Content = accept,
                 Margin = new Thickness(App.PageManager.ScreenWidth * .03,0),
                 Padding = new Thickness(App.PageManager.ScreenWidth * .02),
            };

               TapGestureRecognizer okTapRecognizer = new TapGestureRecognizer();
               // The flag is saved before navigating, so the next SplashScreen run goes straight
               // to the login page even if this push is interrupted.
               okTapRecognizer.Tapped += async (sender, e) =>
               {
                    PreferencesHelper.Set(PreferenceKeys.TermsHasBeenRead.ToString(), true);
                    NavigationPage.SetHasNavigationBar(this, false);

                    await Navigation.PushAsync(new SDPLoginPage(), false);
               };

               acceptButton.GestureRecognizers.Add(okTapRecognizer);

               termsContentGrid.Children.Add(acceptButton, 0, 5);

               termsFrame.Content = termsContentGrid;

               _bodyGrid.Children.Add(termsFrame, 0, 0);

               _mainGrid.Children.Add(_bodyGrid, 0, 0);
          }
     }
}
