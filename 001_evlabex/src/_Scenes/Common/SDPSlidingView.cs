/*
 * Provides a view that slides caller-supplied content in from the right over 80% of the screen
 * width. A nearly transparent strip covers the remaining left part and toggles the view when
 * tapped. ShowView raises the view in the parent layout and translates it back to its resting
 * place, and HideView pushes it right by a full screen width. The Instant variants do the same
 * with 1 ms animations.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using evlabex._CustomViewElements;
using evlabex._Helpers;

namespace evlabex._Scenes.Common
{
    public class SDPSlidingView : ContentView
    {
        public bool IsShown { get; private set; }

        private readonly RelativeLayout _mainRelativeLayout;
        private readonly RelativeLayout _parentLayout;

        /// <summary>
        /// 0.8 gives the content 80% of the screen width and the tap strip the rest: on a 375-wide
        /// screen the strip is 75 wide, and the content starts at x 75 with a width of 300.
        /// </summary>
        private readonly float _desiredWidthProportion = 0.8f;
        private SDPFrame _dismissBar;

        public SDPSlidingView(RelativeLayout parentMainLayout)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = SDPColorMaker.GetTransparentColor();
            IsShown = false;

            _parentLayout = parentMainLayout;

            // WidthRequest copies the parent's width once, at construction, and does not follow
            // later size changes.
            _mainRelativeLayout = new RelativeLayout() { BackgroundColor = SDPColorMaker.GetTransparentColor(), WidthRequest = parentMainLayout.Width };

            AddDismissBar();

            Content = _mainRelativeLayout;
        }

        private void AddDismissBar()
        {
            // The strip starts almost invisible; ShowView fades it to 0.1 and HideView fades it to
            // 0.
            _dismissBar = new SDPFrame()
            {
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Opacity = 0.01
            };

            _mainRelativeLayout.Children.Add(
                _dismissBar,
                null,
                null,
                Constraint.RelativeToParent((p) => App.PageManager.ScreenWidth * (1f - _desiredWidthProportion)),
                Constraint.RelativeToParent((p) => _parentLayout.Height)
            );

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => DismissBar_Tapped(sender, e);
            _dismissBar.GestureRecognizers.Add(tapGestureRecognizer);
        }

        public void AddSlidingContentView(View slidingContentView)
        {
            _mainRelativeLayout.Children.Add(
                slidingContentView,
                Constraint.RelativeToParent((p) => App.PageManager.ScreenWidth * (1f - _desiredWidthProportion)),
                null,
                Constraint.RelativeToParent((p) => App.PageManager.ScreenWidth * _desiredWidthProportion),
                Constraint.RelativeToParent((p) => p.Height)
            );
        }

        /// <summary>
        /// async void because it is a tap event handler; the tap shows the view when it is hidden
        /// and hides it when it is shown.
        /// </summary>
        private async void DismissBar_Tapped(object sender, EventArgs e)
        {
            if (!IsShown)
            {
                await ShowView();
            }
            else
            {
                await HideView();
            }
        }

        public async Task ShowView()
        {
            // IsShown flips before the animations, so a tap during the slide-in toggles the view
            // back to hidden.
            IsShown = true;

            _parentLayout.RaiseChild(this);
            _mainRelativeLayout.RaiseChild(_dismissBar);
            await this.TranslateTo(0, 0, 500, Easing.CubicIn);
            await _dismissBar.FadeTo(0.1, 50, Easing.CubicIn);
        }

        public async Task HideView()
        {
            IsShown = false;

            // Slides right by a full screen width to move the view off screen; unlike ShowView,
            // nothing is lowered in the parent.
            await this.TranslateTo(App.PageManager.ScreenWidth, 0, 200, Easing.CubicOut);
            await _dismissBar.FadeTo(0, 50, Easing.CubicOut);
        }

        public async Task ShowViewInstant()
        {
            // Unlike ShowView, this does nothing when the view is already shown and does not raise
            // the view in the parent layout.
            if (!IsShown)
            {
                IsShown = true;

                _mainRelativeLayout.RaiseChild(_dismissBar);
                await this.TranslateTo(0, 0, 1, Easing.CubicIn);
                await _dismissBar.FadeTo(0.1, 1, Easing.CubicIn);
            }
        }

        public async Task HideViewInstant()
        {
            IsShown = false;
            await this.TranslateTo(App.PageManager.ScreenWidth, 0, 1, Easing.CubicOut);
            await _dismissBar.FadeTo(0, 1, Easing.CubicOut);
        }
    }
}
