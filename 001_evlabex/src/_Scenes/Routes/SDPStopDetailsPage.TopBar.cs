/*
 * Builds the dark blue, 50-unit-high title bar of the stop details page and places it in row 0 of
 * _mainGrid. _mainGrid must therefore exist before CreateTopBar runs. The bar holds a back icon
 * whose tap goes to BackButton_Tapped, a bold "Stop Details" title centered in the middle column,
 * and a right-column icon label that starts hidden.
 */
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Scenes.Common;
using Xamarin.Forms;
namespace evlabex._Scenes.Routes
{

    //---------------------------
    //  [📛 GLOBAL - Stop Details Page 📛]
    //---------------------------

    /// <summary>
    /// [19.10.2023- first created] 
    /// 
    /// Stop Details Page
    /// </summary>
    public partial class SDPStopDetailsPage : SDPContentPage
    {
        #region ==================== 🏅 PRIVATE VOIDS SECTION 🏅 ====================
        #region == 󰙅 CreateTopBar() ==
        /// <summary>
        /// [19.10.2023- first created] 
        /// 
        /// Create Page Top Bar
        /// </summary>
        private void CreateTopBar()
        {
            //󰛧 => Top Bar
            SDPGrid topBar = new(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Star, Auto, Star: the middle column takes the title's own width, and the two equal
            // star columns split what is left. This keeps the title centered whatever the side
            // icons measure; on a 400-wide screen, a 160-wide title leaves 120 for each side.
            topBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            topBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The fixed 50-unit row sets the height of the whole bar.
            topBar.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            #region == Back Button ==
            //󰛧 => BackButton
            SDPLabel backButton = new(index: 0,
                                      type: ObjectIdentifierTypes.None,
                                      identifier: "")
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
                FontSize = SDPLabel.ExtraLarge(),
            };
            //󱞩 Add Font Awesome Font
            backButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            {
                //󱞩 Add Tap Gesture Recognizer To Back Button
                TapGestureRecognizer backButton_ges = new();
                // The tap's sender and arguments are passed straight to BackButton_Tapped, which
                // decides what leaving the page does.
                backButton_ges.Tapped += (sender, e) =>
                { BackButton_Tapped(sender, e); };
                // The recognizer is on the 25-unit label itself, so only taps on the icon area
                // trigger it, not the whole left column.
                backButton.GestureRecognizers.Add(backButton_ges);

            }
            #endregion
            #region == Details Header Label ==
            //󰛧 => Details Header Label
            SDPLabel label = new(index: 0,
                                 type: ObjectIdentifierTypes.None,
                                 identifier: "")
            {
                Text = "Stop Details",
                CharacterSpacing = 1.5,
                FontSize = SDPLabel.ExtraLarge(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
            };
            #endregion
            #region == Done Button ==
            //󰛧 => DoneButton
            SDPLabel doneButton = new(index: 0,
                                      type: ObjectIdentifierTypes.None,
                                      identifier: "")
            {
                Text = "\uF54E",
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03, 0),
                FontSize = SDPLabel.ExtraLarge(),
                IsVisible = false
            };
            #endregion
            //󰛧 => Add To Top Bar
            topBar.Children.Add(backButton, 0, 0);
            // Columns 0, 1 and 2 match the labels' Start, Center and End options. Each side icon
            // is also inset 3% of the screen width from its edge, 12 units on a 400-wide screen.
            topBar.Children.Add(label, 1, 0);
            // The right label has no tap recognizer here; only its visibility and position are
            // set.
            topBar.Children.Add(doneButton, 2, 0);
            //󰛧 => Add topBar To MainGrid
            _mainGrid.Children.Add(topBar, 0, 0);
        }
        #endregion

        #endregion
    }
}
