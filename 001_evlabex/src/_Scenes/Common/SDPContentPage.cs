/*
 * Builds a base page whose content is a RelativeLayout holding a dark top strip and a white bottom
 * strip, each sized to the device safe-area insets from App.PageManager. A caller-supplied main
 * grid is fitted between the strips. The page also has two full-page overlays built on first use:
 * a spinner HUD and a spinner with a Cancel button. Each overlay is added once, faded to zero and
 * disabled, then shown by raising it to the front and fading it in, and hidden by fading it out
 * and lowering it. Both overlays share one hudShown flag. Exceptions are turned into alert text,
 * and a callback runs after the alert closes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;

namespace evlabex._Scenes.Common
{
    public class SDPContentPage : ContentPage
    {
        public RelativeLayout MainLayout;
        /// <summary>
        /// Starts as an empty action, so a tap on Cancel before ShowCancelHUD sets one does
        /// nothing; the tap handler reads the field at tap time.
        /// </summary>
        private Action _cancelAction = () => { };
        public SDPFrame TopInset;
        public SDPFrame BottomInset;

        private Grid HUDLayout;
        private Grid CancelHUDLayout;
        /// <summary>
        /// Set by both overlays' show paths and cleared by HideHUD and by each Create method, so it
        /// tracks whichever overlay was last shown or hidden, not each one separately.
        /// </summary>
        public bool hudShown;
        public bool inTrainingMode = false;

        public SDPContentPage()
        {
            // The layout is not padded: the bars fill the safe-area insets and the main grid is
            // placed between them, all from the insets read each layout pass.
            MainLayout = new RelativeLayout();

            Content = MainLayout;

            AddTopBar();
            AddBottomBar();
        }

        private void AddTopBar()
        {
            TopInset = new SDPFrame()
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                HasShadow = false,
                BorderColor = SDPColorMaker.GetTransparentColor(),
                CornerRadius = 0
            };

            // Null x and y pin the strip to the top-left corner; the height lambda ignores the
            // parent and reads the current top inset on each layout pass.
            MainLayout.Children.Add(
                TopInset,
                  null,
                  null,
                  Constraint.RelativeToParent((RelativeLayout p) => p.Width),
                  Constraint.RelativeToParent((RelativeLayout p) => App.PageManager.SafeAreaInsets.Top)
            );
        }

        private void AddBottomBar()
        {
            BottomInset = new SDPFrame()
            {
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                HasShadow = false,
                BorderColor = SDPColorMaker.GetTransparentColor(),
                CornerRadius = 0
            };

            MainLayout.Children.Add(
                BottomInset,
                null,
                Constraint.RelativeToParent((RelativeLayout p) => p.Height - App.PageManager.SafeAreaInsets.Bottom),
                Constraint.RelativeToParent((RelativeLayout p) => p.Width),
                Constraint.RelativeToParent((RelativeLayout p) => App.PageManager.SafeAreaInsets.Bottom)
            );
        }

        public void AddMainGrid(SDPGrid mainGrid)
        {
           // Fits the grid inside all four insets: with a 375 by 812 parent, insets top 44, bottom
           // 34, left and right 0, the grid sits at (0, 44) and is 375 by 734.
           MainLayout.Children.Add(
               mainGrid,
               Constraint.RelativeToParent((RelativeLayout p) => App.PageManager.SafeAreaInsets.Left),
                Constraint.RelativeToParent((RelativeLayout p) => App.PageManager.SafeAreaInsets.Top),
                Constraint.RelativeToParent((RelativeLayout p) => p.Width - (App.PageManager.SafeAreaInsets.Left + App.PageManager.SafeAreaInsets.Right)),
                Constraint.RelativeToParent((RelativeLayout p) => p.Height - (App.PageManager.SafeAreaInsets.Top + App.PageManager.SafeAreaInsets.Bottom))
            );
        }

        public void SetTopInsetAreaBackgroundColor(Color color)
        {
            TopInset.BackgroundColor = color;
        }

        public void SetBottomInsetAreaBackgroundColor(Color color)
        {
            BottomInset.BackgroundColor = color;
        }

        public void ShowHUD(bool ExposeNavBar = false)
        {
            // Creating the HUD clears hudShown, so a first call goes on to show the spinner even
            // if the flag was set before.
            if (HUDLayout == null)
            {
                CreateHUD();
            }

            // Because the flag is shared, this also returns while the cancel overlay is up, and
            // the spinner stays hidden.
            if (hudShown)
            {
                return;
            }

            if (ExposeNavBar)
            {
                // A zero-length translate moves the overlay at once, down by the top inset plus
                // 50, leaving the strip above it uncovered; HideHUD moves it back.
                HUDLayout.TranslateTo(0, App.PageManager.SafeAreaInsets.Top + 50, 0);
            }

            hudShown = true;

            // Raising puts the overlay above the main grid and the bars so it takes the touches;
            // the fade is not awaited, so the method returns while the 250 ms animation runs.
            MainLayout.RaiseChild(HUDLayout);
            HUDLayout.IsEnabled = true;
            HUDLayout.FadeTo(1, 250, Easing.CubicIn);
        }

        public void HideHUD()
        {
            if (HUDLayout == null)
            {
                CreateHUD();
            }

            if (!hudShown)
            {
                return;
            }

            // Undoes any ExposeNavBar offset, so the next plain ShowHUD covers the whole page.
            HUDLayout.TranslateTo(0, 0, 0);

            hudShown = false;
            HUDLayout.FadeTo(0, 250, Easing.CubicOut);
            HUDLayout.IsEnabled = false;
            MainLayout.LowerChild(HUDLayout);


            // The cancel overlay is dismissed here too, so HideHUD closes whichever overlay is up;
            // this is skipped until ShowCancelHUD has built it.
            if (CancelHUDLayout != null)
            {
                CancelHUDLayout.FadeTo(0, 250, Easing.CubicOut);
                CancelHUDLayout.IsEnabled = false;
                MainLayout.LowerChild(CancelHUDLayout);
            }
        }

        public void ShowCancelHUD(Action cancelAction)
        {
            // HideHUD builds the spinner HUD if needed and leaves hudShown false, so the cancel
            // overlay replaces any overlay already up instead of being skipped.
            HideHUD();

            // Replaces any earlier action; a null is tolerated because the tap handler uses a
            // null-conditional call.
            _cancelAction = cancelAction;

            if (CancelHUDLayout == null)
            {
                CreateCancelHUD();
            }

            if (hudShown)
            {
                return;
            }

            hudShown = true;

            MainLayout.RaiseChild(CancelHUDLayout);
            CancelHUDLayout.IsEnabled = true;
            CancelHUDLayout.FadeTo(1, 250, Easing.CubicIn);
        }

        private void CreateCancelHUD()
        {
            // RowSpacing is 3% of screen width, e.g. 11.25 on a 375-wide screen.
            CancelHUDLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetHudBackgroundColor(),

                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = App.PageManager.ScreenWidth * 0.03
            };

            var ActivityIndicator = new ActivityIndicator()
            {
                Color = SDPColorMaker.GetThemeDarkBlue(),
                Scale = 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true
            };

            var CancelLabel = new SDPLabel()
            {
                Margin = new Thickness(0),
                Text = "Cancel",
                TextColor = SDPColorMaker.GetWhiteColor(),
                FontSize = SDPLabel.Normal(),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            SDPFrame CancelBtn = new SDPFrame()
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                BorderColor = SDPColorMaker.GetWhiteColor(),
                CornerRadius = 4,
                Content = CancelLabel,
                Padding = new Thickness(0),
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.15,0)
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The tap only runs the stored action and does not hide the overlay, so HideHUD must
            // be called separately.
            tapGestureRecognizer.Tapped += (sender, eventargs) => {
                _cancelAction?.Invoke();
            };
            CancelBtn.GestureRecognizers.Add(tapGestureRecognizer);

            CancelHUDLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // The two star rows split the height left after the fixed row 3:1; the spinner goes in
            // the top row and the button in the fixed middle row.
            CancelHUDLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            // Subtracting the spacing keeps the button row and one gap at 60 together: on a
            // 375-wide screen the spacing is 11.25 and the row is 48.75.
            CancelHUDLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60 - (App.PageManager.ScreenWidth * 0.03), GridUnitType.Absolute) });
            CancelHUDLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            CancelHUDLayout.Children.Add(ActivityIndicator, 0, 0);
            CancelHUDLayout.Children.Add(CancelBtn, 0, 1);

            MainLayout.Children.Add(
                    CancelHUDLayout,
                    null,
                    null,
                    Constraint.RelativeToParent((RelativeLayout p) => p.Width),
                    Constraint.RelativeToParent((RelativeLayout p) => p.Height)
                );

            // A 1 ms fade to zero plus disabling keep the new full-page overlay invisible and
            // inert until ShowCancelHUD raises it and fades it in.
            CancelHUDLayout.FadeTo(0, 1);
            CancelHUDLayout.IsEnabled = false;
            hudShown = false;
        }

        private void CreateHUD()
        {
            HUDLayout = new Grid()
            {
                BackgroundColor = SDPColorMaker.GetHudBackgroundColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var ActivityIndicator = new ActivityIndicator()
            {
                Color = SDPColorMaker.GetWhiteColor(),
                Scale = 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true
            };

            HUDLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            HUDLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            HUDLayout.Children.Add(ActivityIndicator, 0, 0);

            MainLayout.Children.Add(
                    HUDLayout,
                    null,
                    null,
                    Constraint.RelativeToParent((RelativeLayout p) => p.Width),
                    Constraint.RelativeToParent((RelativeLayout p) => p.Height)
                );

            // As with the cancel overlay, the HUD stays invisible and disabled until ShowHUD; it
            // is sized to the whole parent, insets included.
            HUDLayout.FadeTo(0, 1);
            HUDLayout.IsEnabled = false;
            hudShown = false;
        }

        /// <summary>
        /// Picks the alert text by exception type, and the first matching check wins; any other
        /// type shows the exception's own message. A null exception falls through to that last
        /// branch and throws on e.Message. failureCallback may be null and runs only after the user
        /// closes the alert.
        /// </summary>
        public async Task HandleException(Exception e, Action failureCallback)
        {
            string title, description = "";

            if (e is NotLoggedInException)
            {
                title = "Unable to Authenticate";
                description = "We are having trouble authenticating your mobile app with our server. If this problem continues, try restarting the app, or contacting your administrator.";
            }
            else if (e is NoNetworkConnectionException)
            {
                title = "Not Connected";
                description = "No network connection found. App is offline.";
            }
            else if (e is CallException)
            {
                title = "Something Went Wrong";
                description = "Something went wrong while contacting the network. If this issue persists, you may need to restart the application.";
            }
            else
            {
                title = "Something Went Wrong";
                description = e.Message;
            }

            await MakeAlert(title, description);

            if (failureCallback != null)
                failureCallback();
        }

        /// <summary>
        /// Awaits a single-button OK alert, then runs completeAction if one is given, so the action
        /// runs with the alert already dismissed.
        /// </summary>
        public async Task MakeAlert(string title, string description, Action completeAction = null)
        {
            await DisplayAlert(title, description, "OK");

            if (completeAction != null)
                completeAction();
        }
    }
}
