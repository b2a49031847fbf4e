/*
 * Base view for one tab's content inside SDPTabbedView; it links back to that parent to forward
 * badge changes, inset colors, alerts and exception handling. It also owns two full-size overlays
 * that are built on first use: a plain spinner HUD and a spinner with a Cancel button that runs a
 * supplied action. Both overlays share the single hudShown flag, and HideHUD closes either one.
 * SetParentTabbedView must run first: the badge methods do nothing until it has, and the other
 * forwards dereference the parent.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;

namespace evlabex._Scenes.Common
{
    public class SDPTabbedContentView : RelativeLayout
    {
        Grid HUDLayout;
        ActivityIndicator HUD;
        /// <summary>
        /// True while either overlay is showing; ShowHUD and ShowCancelHUD return early while it is
        /// set.
        /// </summary>
        public bool hudShown;
        public bool inTrainingMode;
        Grid CancelHUDLayout;


        #region ParentInfo
        public SDPTabbedView ParentTabbedView;
        /// <summary>
        /// -1 marks a view not yet attached to a tab, and the badge methods check for it before
        /// forwarding.
        /// </summary>
        public int TabbedViewIndex = -1;
        #endregion

        /// <summary>
        /// Read by SDPTabbedView while it builds the tab bar, so it must be set before
        /// AssignTabsAndBuildUI to appear as the tab's first badge.
        /// </summary>
        public int InitialBadgeCount = 0;

        /// <summary>
        /// Starts as a no-op and is replaced on each ShowCancelHUD call; the Cancel button runs
        /// whatever is stored here at tap time.
        /// </summary>
        Action CancelAction = () => {
            //do nothing by default

        };

        public SDPTabbedContentView()
        {
        }

        /// <summary>
        /// Called by SDPTabbedView.CreateUI with the view's position in its item list, which is
        /// also the index of its bottom tab.
        /// </summary>
        public void SetParentTabbedView(SDPTabbedView parentView, int tabIndex)
        {
            ParentTabbedView = parentView;
            TabbedViewIndex = tabIndex;
        }

        /// <summary>
        /// Throws NullReferenceException when no parent is set, as do the bottom-inset,
        /// HandleException and MakeAlert forwards.
        /// </summary>
        public void SetTopInsetAreaBackgroundColor(Color color)
        {
            this.ParentTabbedView.SetTopInsetAreaBackgroundColor(color);
        }
        public void SetBottomInsetAreaBackgroundColor(Color color)
        {
            this.ParentTabbedView.SetBottomInsetAreaBackgroundColor(color);
        }

        /// <summary>
        /// The size constraints ignore the parent argument and return this view's own Width and
        /// Height.
        /// </summary>
        public void AddMainGrid(SDPGrid mainGrid)
        {
            Children.Add(mainGrid, null, null, Constraint.RelativeToParent((p) =>
            { return Width; }), Constraint.RelativeToParent((p) =>
            { return Height; }));
        }

        /// <summary>
        /// Empty hooks for subclasses; SDPTabbedView calls them on every tab switch and calls
        /// PrepareToBeActiveTab again for the active tab each time the page appears.
        /// </summary>
        protected internal virtual void PrepareToBeInactiveTab()
        {
            
        }
        protected internal virtual void PrepareToBeActiveTab()
        {
            
        }

        public void SetBadgeNumber(int BadgeNumber){
            if (ParentTabbedView != null && TabbedViewIndex != -1)
            {
                ParentTabbedView.SetBadgeNumber(TabbedViewIndex, BadgeNumber);
            }
        }

        public void DecrementBadgeNumber()
        {
            if (ParentTabbedView != null && TabbedViewIndex != -1)
            {
                ParentTabbedView.DecrementBadgeNumber(TabbedViewIndex);
            }
        }

        public void IncrementBadgeNumber()
        {
            if (ParentTabbedView != null && TabbedViewIndex != -1)
            {
                ParentTabbedView.IncrementBadgeNumber(TabbedViewIndex);
            }
        }

        public void ClearBadgeNumber()
        {
            if (ParentTabbedView != null && TabbedViewIndex != -1)
            {
                ParentTabbedView.ClearBadgeNumber(TabbedViewIndex);
            }
        }

        #region HUDS
        /// <summary>
        /// The overlay is built before the hudShown check, so a call made while it is already shown
        /// returns without changing spinner visibility.
        /// </summary>
        public void ShowHUD(bool includeCenterSpinner = true)
        {
            if (HUDLayout == null){
                CreateHUD();
            }
            if (hudShown){
                return;
            }
            HUD.IsVisible = includeCenterSpinner;

            hudShown = true;
            // Raising and enabling the overlay puts it over the tab content; the 250 ms fade is
            // not awaited, so the method returns while it is still running.
            this.RaiseChild(HUDLayout);
            HUDLayout.IsEnabled = true;
            HUDLayout.FadeTo(1.0d, 250, Easing.CubicIn);

        }
        public void HideHUD()
        {
            // Builds the plain HUD on first use, so a HideHUD before any ShowHUD still leaves it
            // created and hidden.
            if (HUDLayout == null)
            {
                CreateHUD();
            }
            if (!hudShown)
            {
                return;
            }

            // Resets any offset instantly.
            HUDLayout.TranslateTo(0, 0, 0, null);

            // IsEnabled and LowerChild take effect at once, while the 250 ms fade-out is still
            // running.
            hudShown = false;
            HUDLayout.FadeTo(0.0d, 250, Easing.CubicOut);
            HUDLayout.IsEnabled = false;
            this.LowerChild(HUDLayout);

            // Because the two overlays share hudShown, one call closes both; the cancel overlay is
            // touched only once it has been built.
            if(CancelHUDLayout != null) {
                CancelHUDLayout.FadeTo(0.0d, 250, Easing.CubicOut);
                CancelHUDLayout.IsEnabled = false;
                this.LowerChild(CancelHUDLayout);
            }

        }

        /// <summary>
        /// HideHUD clears hudShown and hides any plain HUD, so the hudShown check that follows
        /// passes and the cancel overlay takes over.
        /// </summary>
        public void ShowCancelHUD(Action cancelAction) {
            HideHUD();
            CancelAction = cancelAction;
            if (CancelHUDLayout == null){
                CreateCancelHUD();
            }
            if (hudShown){
                return;
            }

            hudShown = true;
            this.RaiseChild(CancelHUDLayout);
            CancelHUDLayout.IsEnabled = true;
            CancelHUDLayout.FadeTo(1.0d, 250, Easing.CubicIn);
        }

        /// <summary>
        /// Three rows: a 3-star spinner row, a fixed Cancel row and a 1-star row, separated by 3%
        /// of screen width. With a screen width of 400 the spacing is 12, the button row is 60 - 12
        /// = 48 high, and the button is inset 60 on each side.
        /// </summary>
        void CreateCancelHUD() {
            CancelHUDLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = App.PageManager.ScreenWidth * 0.03
            };

            var spinner = new ActivityIndicator
            {
                Color = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Scale = 2
            };

            var cancelLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Margin = new Thickness(0),
                Text = "Cancel",
                TextColor = SDPColorMaker.GetWhiteColor(),
                FontSize = SDPLabel.Medium(),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };


            var cancelFrame = new SDPFrame(0, ObjectIdentifierTypes.None, "")
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                CornerRadius = 4f,
                Content = cancelLabel,
                Padding = new Thickness(0),
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.15,0)
            };

            TapGestureRecognizer cancelTapGesture = new TapGestureRecognizer();
            cancelTapGesture.Tapped += (sender, eventargs) =>
            {
                this.RunCancelAction();
            };
            cancelFrame.GestureRecognizers.Add(cancelTapGesture);

            CancelHUDLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            CancelHUDLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            CancelHUDLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60 - App.PageManager.ScreenWidth * 0.03, GridUnitType.Absolute) });
            CancelHUDLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            CancelHUDLayout.Children.Add(spinner, 0, 0);
            CancelHUDLayout.Children.Add(cancelFrame, 0, 1);

            Children.Add(CancelHUDLayout, null, null, Constraint.RelativeToParent((p) =>
            { return p.Width; }), Constraint.RelativeToParent((p) =>
            { return p.Height; }));

            // A 1 ms fade to zero plus disabling leaves the overlay in place but hidden until
            // ShowCancelHUD fades it in.
            CancelHUDLayout.FadeTo(0.0d, 1);
            CancelHUDLayout.IsEnabled = false;
            hudShown = false;
        }


        /// <summary>
        /// Single-cell grid with a centered spinner at double scale, sized to the whole view and
        /// kept hidden and disabled until ShowHUD.
        /// </summary>
        void CreateHUD()
        {
            HUDLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            HUD = new ActivityIndicator
            {
                Color = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Scale = 2
            };
            HUDLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            HUDLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            HUDLayout.Children.Add(HUD, 0, 0);

            Children.Add(HUDLayout, null, null, Constraint.RelativeToParent((p) =>
            { return p.Width; }), Constraint.RelativeToParent((p) =>
            { return p.Height; }));

            HUDLayout.FadeTo(0.0d, 1);
            HUDLayout.IsEnabled = false;
            hudShown = false;
        }

        void RunCancelAction()
        {
            // The check covers ShowCancelHUD being passed null, which replaces the default no-op.
            if (CancelAction != null){
                CancelAction.Invoke();
            }
        }


        #endregion


        public async System.Threading.Tasks.Task HandleException(Exception e, System.Action FailureAction)
        {
            await ParentTabbedView.HandleException( e,  FailureAction);
        }

        public async System.Threading.Tasks.Task MakeAlert(String title, String description, System.Action completeAction = null)
        {
            await ParentTabbedView.MakeAlert(title,description,completeAction);
        }
    }
}
