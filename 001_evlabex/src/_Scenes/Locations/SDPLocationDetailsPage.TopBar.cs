/*
 * Builds the dark-blue header bar of the customer details page. A one-row, three-column grid goes
 * into the first cell of _mainGrid, with a tappable icon label on the left and a bold title in the
 * middle. _mainGrid must already exist when this runs.
 */
using Xamarin.Forms;

using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Scenes.Common;
using evlabex._Logic;

using ObjectIdentifierTypes = evlabex._Logic.ObjectIdentifierTypes;

namespace evlabex._Scenes.Locations
{
    public partial class SDPLocationDetailsPage : SDPContentPage
    {
        private void CreateTopBar()
        {
            _topGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The two star columns split the leftover width equally around the Auto middle column,
            // so the title stays centred however wide the icon is.
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            _topGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            _topGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // A single fixed 50-unit row holds both children, so the bar's height does not depend
            // on its contents.
            _topGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(50, GridUnitType.Absolute)
            });

            _mainGrid.Children.Add(_topGrid, 0, 0);

            // The left margin scales with the screen: on a 360-unit-wide screen it is 360 × 0.03 =
            // 10.8 units.
            SDPLabel backButtonLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Text = "\uF060",
                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, 0, 0),
                FontSize = SDPLabel.ExtraLarge()
            };

            // The escaped character in Text only shows as an icon once the Font Awesome solid font
            // is applied.
            backButtonLabel.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            var tapGestureRecognizer = new TapGestureRecognizer();

            // Passes the tap's sender and arguments straight to BackButton_Tapped.
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                BackButton_Tapped(sender, e);
            };

            backButtonLabel.GestureRecognizers.Add(tapGestureRecognizer);

            // Column 0 is the left star column, and HorizontalOptions Start keeps the icon against
            // its left edge.
            _topGrid.Children.Add(backButtonLabel, 0, 0);
 
            SDPLabel titleLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Text = "Customer Details",
                FontSize = SDPLabel.ExtraLarge(),
                CharacterSpacing = 1.5,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };

            // Column 1 is the Auto column, so its width is the title's measured width.
            _topGrid.Children.Add(titleLabel, 1, 0);
        }
    }
}
