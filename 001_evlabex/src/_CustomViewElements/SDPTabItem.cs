/*
 * Builds one tab for a custom tab bar. It is a RelativeLayout holding a grid with a thin grey
 * line, a Font Awesome icon and a one-line title, plus a round red badge overlaid right of center
 * near the top. The badge count lives in BadgeCount. Every badge method changes the count and then
 * calls CreateBadgeLabel, which creates the badge views on first use and afterwards only updates
 * the number and fades the badge in or out. MakeSelected recolors the icon and title.
 */
using System;
using Xamarin.Forms;
using evlabex._Helpers;
using evlabex._Logic;

namespace evlabex._CustomViewElements
{
    public class SDPTabItem : RelativeLayout
    {
        public SDPLabel IconLabel;
        public SDPLabel TitleLabel;

        /// <summary>
        /// Starts at -1, but the constructor always overwrites it with the caller's index.
        /// </summary>
        public int Index = -1;
        private int BadgeCount;
        private SDPLabel BadgeLabel;
        private SDPFrame BadgeBackground;
        public bool IsActive;

        public SDPTabItem(int index, string title, string icon, int badgeCount)
        {
            Index = index;
            BadgeCount = badgeCount;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            var holderGrid = new SDPGrid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = SDPColorMaker.GetWhiteColor(),
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            // Row 0 is 1 unit high for the grey line, row 1 takes the remaining space for the
            // icon, and row 2 sizes itself to the title.
            holderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            holderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            holderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            holderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            IconLabel = new SDPLabel(index, ObjectIdentifierTypes.None)
            {
                Text = icon,
                TextColor = SDPColorMaker.GetWhiteColor(),
                FontSize = SDPLabel.ExtraLarge(),
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // This is called after FontSize is set because, off iOS, it subtracts 2 from the
            // current size, so the icon ends at 22 rather than 24.
            IconLabel.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

            TitleLabel = new SDPLabel(index, ObjectIdentifierTypes.None)
            {
                Text = title,
                TextColor = SDPColorMaker.GetWhiteColor(),
                FontSize = SDPLabel.Small(),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            var bottomBorder = new BoxView
            {
                BackgroundColor = SDPColorMaker.GetLightGreyColor(),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            holderGrid.Children.Add(bottomBorder, 0, 0);
            holderGrid.Children.Add(IconLabel, 0, 1);
            holderGrid.Children.Add(TitleLabel, 0, 2);

            // The grid's size tracks this layout's own Width and Height, so it fills the whole
            // tab.
            Children.Add(holderGrid, null, null, Constraint.RelativeToParent(p => { return Width; }), Constraint.RelativeToParent(p => { return Height; }));

            CreateBadgeLabel();
        }

        private void CreateBadgeLabel()
        {
            // Each view is created only once; later calls reuse it and only refresh its text and
            // visibility.
            if (BadgeLabel == null)
            {
                BadgeLabel = new SDPLabel
                {
                    Text = BadgeCount.ToString(),
                    TextColor = SDPColorMaker.GetWhiteColor(),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = SDPLabel.Small()
                };
            }

            if (BadgeBackground == null)
            {
                // An 18 by 18 frame with a corner radius of 9 draws a circle.
                BadgeBackground = new SDPFrame(0, ObjectIdentifierTypes.None)
                {
                    HeightRequest = 18,
                    WidthRequest = 18,
                    CornerRadius = 9,
                    BackgroundColor = SDPColorMaker.GetNotificationRedColor(),
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Content = BadgeLabel,
                    IsClippedToBounds = false
                };

                // Added after the grid so it draws above it; x is 55% of the tab width, which is
                // 44 on an 80-wide tab, and y is 3.
                Children.Add(BadgeBackground,
                    Constraint.RelativeToParent(p => { return Width * 0.55; }),
                    Constraint.RelativeToParent(p => { return 3; }),
                    Constraint.RelativeToParent(p => { return 18; }),
                    Constraint.RelativeToParent(p => { return 18; }));
            }

            // A count of zero or below fades the badge out over 250 ms without changing its text;
            // the fades are not awaited, so this returns at once.
            if (BadgeCount > 0)
            {
                BadgeLabel.Text = BadgeCount.ToString();
                BadgeBackground.FadeTo(1, 250);
            }
            else
                BadgeBackground.FadeTo(0, 250);
        }

        /// <summary>
        /// Any value is accepted; zero or a negative number hides the badge.
        /// </summary>
        public void SetBadgeNumber(int BadgeNumber)
        {
            BadgeCount = BadgeNumber;
            CreateBadgeLabel();
        }

        public void DecrementBadgeNumber()
        {
            // At zero this does nothing, so the count never drops below zero through this method.
            if (BadgeCount >= 1)
            {
                BadgeCount--;

                CreateBadgeLabel();
            }
        }

        public void IncrementBadgeNumber()
        {
            BadgeCount++;

            CreateBadgeLabel();
        }

        public void ClearBadgeNumber()
        {
            BadgeCount = 0;

            CreateBadgeLabel();
        }

        public void MakeSelected(bool shouldSelect)
        {
            // The constructor leaves both labels white; they take the selected or unselected color
            // only after this is called.
            IsActive = shouldSelect;

            if (shouldSelect)
            {
                TitleLabel.TextColor = SDPColorMaker.GetThemeDarkBlue();
                IconLabel.TextColor = SDPColorMaker.GetThemeDarkBlue();
            }
            else
            {
                TitleLabel.TextColor = SDPColorMaker.GetLightGreyColor();
                IconLabel.TextColor = SDPColorMaker.GetLightGreyColor();
            }
        }
    }

} // namespace evlabex._CustomViewElements
