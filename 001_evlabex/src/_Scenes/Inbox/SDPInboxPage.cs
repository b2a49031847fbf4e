/*
 * Shows a tab that lists the current user's inbox notifications. It fetches the items dated from
 * seven days ago to one day ahead and draws each as a card with a title, body and time. Items not
 * yet acknowledged also get an Acknowledge button. The constructor builds the header and an
 * initially empty body, then starts the fetch. Each successful fetch replaces _inboxItems,
 * rebuilds the whole body from it and recounts the tab badge; pull-to-refresh runs the same fetch.
 * Views are built with the loop index i and read back through Index, which ties a tapped card or
 * button to its entry in _inboxItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using evlabex._API;
using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using Xamarin.Forms;

namespace evlabex._Scenes.Inbox
{
    /// <summary>
    /// A tab page hosted in an SDPTabbedView at a given tab index. Its badge shows how many listed
    /// items are unacknowledged.
    /// </summary>
    public class SDPInboxPage : SDPTabbedContentView
    {
        #region View Elements
        /// <summary>
        /// Two rows: the header sits in auto-height row 0, and the current body grid sits in
        /// star-height row 1.
        /// </summary>
        SDPGrid _mainGrid;
        SDPGrid _topGrid;
        /// <summary>
        /// A new body grid is built after every successful load, so this field always points at the
        /// one currently shown. The old grid must be removed from _mainGrid before the field is
        /// overwritten.
        /// </summary>
        SDPGrid _bodyGrid;
        SDPLabel _titleLabel;
        #endregion

        #region View Models
        /// <summary>
        /// Starts empty, so the first body drawn by CreateUI shows the "No Notifications Found"
        /// card until the fetch returns. The fetch replaces the whole list. Row positions built
        /// from it must stay in step, because taps index straight into it.
        /// </summary>
        List<SDPInboxItem> _inboxItems = new List<SDPInboxItem>();
        #endregion

        #region Init
        /// <summary>
        /// CreateUI must run before RetrieveInboxItems, because the load's success path removes and
        /// replaces _bodyGrid inside _mainGrid, which only exists after CreateUI.
        /// </summary>
        public SDPInboxPage(SDPTabbedView ParentTabbedView, int tabIndex)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetParentTabbedView(ParentTabbedView, tabIndex);
            CreateUI();
            RetrieveInboxItems();
        }
        #endregion

        #region UI
        void CreateUI()
        {
            CreateBackground();

            // Zero row and column spacing lets the header and body sit flush against each other.
            _mainGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Order matters here: CreateTopGrid adds itself straight into _mainGrid, so _mainGrid
            // must be assigned first. The body is created before AddBodyGrid places it in row 1.
            CreateTopGrid();
            CreateInboxBody();
            AddBodyGrid();
            AddMainGrid(_mainGrid);
        }

        /// <summary>
        /// Removing first makes this repeatable: calling it again with the same grid will not add a
        /// second copy, and removing a grid that is not yet a child does nothing.
        /// </summary>
        void AddBodyGrid()
        {
            _mainGrid.Children.Remove(_bodyGrid);
            _mainGrid.Children.Add(_bodyGrid, 0, 1);
        }

        void CreateTopGrid()
        {
            _topGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The 1:2:1 star widths give the middle column half the width. The title sits in that
            // column, and the logo sits in the left column. For example, a 400-wide header splits
            // into 100, 200 and 100.
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            _topGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // The header's single row has a fixed height of 50, whatever the screen size.
            _topGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });

            _mainGrid.Children.Add(_topGrid, 0, 0);

            _titleLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Text = "Inbox",
                CharacterSpacing = 1.5,
                FontSize = SDPLabel.ExtraLarge(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            _topGrid.Children.Add(_titleLabel, 1, 0);

            // The margin is 3% of screen width on every side, so on a 375-wide screen the logo is
            // inset by 11.25.
            SDPImage TalmemexLogo = new SDPImage(0)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
                Source = "White_Logo.png",
                Aspect = Aspect.AspectFit
            };
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // The switch to the first tab is passed to FlashImage as its callback, so when it
            // happens relative to the flash is left to that helper.
            tap.Tapped += async delegate
            {
                await TalmemexLogo.FlashImage(delegate
                {
                    ParentTabbedView.DidSelectTabAtIndex(0);
                });
            };
            TalmemexLogo.GestureRecognizers.Add(tap);
            _topGrid.Children.Add(TalmemexLogo, 0, 0);
        }

        /// <summary>
        /// Builds a fresh body from the current _inboxItems on every call. The nesting is body
        /// grid, then pull-to-refresh layout, then scroll view, then the list grid. The list is
        /// never updated in place; a reload replaces this whole tree.
        /// </summary>
        void CreateInboxBody()
        {
            _bodyGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };

            _bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            _bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // The list grid is built once, here. New data only appears through another call to
            // CreateInboxBody.
            ScrollView scrollview = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Content = CreateInboxListGrid()
            };

            PullToRefreshLayout refreshView = new PullToRefreshLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = scrollview,
                RefreshColor = SDPColorMaker.GetThemeDarkBlue(),
                IsPullToRefreshEnabled = true
            };

            // The command only turns IsRefreshing on, and it ignores pulls while a refresh is
            // already running. Setting the property is what raises the change that starts the load
            // below.
            refreshView.RefreshCommand = new Command(() => {
                if(refreshView.IsRefreshing)
                {
                    return;
                }
                refreshView.IsRefreshing = true;
            });

            // This handler runs on every property change of the refresh layout and loads when
            // IsRefreshing turns true. Both callbacks set IsRefreshing back to false, so the spinner
            // stops whether the load succeeds or fails.
            refreshView.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(PullToRefreshLayout.IsRefreshing) && (sender as PullToRefreshLayout).IsRefreshing)
                {
                    Action refreshSuccessAction = delegate
                    {
                        refreshView.IsRefreshing = false;
                    };
                    Action refreshFailureAction = delegate
                    {
                        refreshView.IsRefreshing = false;
                    };
                    // Passing true makes RetrieveInboxItems call ShowHUD(false) instead of the
                    // ShowHUD(true) used by the constructor's load.
                    RetrieveInboxItems(refreshSuccessAction, refreshFailureAction, true);
                }
            };

            _bodyGrid.Children.Add(refreshView, 0, 0);
        }

        /// <summary>
        /// Builds one star column with an auto-height row per item. The "No Notifications Found"
        /// card is added if there are no items, and the last-refreshed footer is always added.
        /// Spacing and padding are 3% of screen width.
        /// </summary>
        SDPGrid CreateInboxListGrid()
        {
            SDPGrid inboxGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = App.PageManager.ScreenWidth * 0.03,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };

            inboxGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            for (int i = 0; i < _inboxItems.Count; i++)
            {
                SDPInboxItem inboxItem = _inboxItems[i];

                // The card's layout grid. Row 0 holds the text. For unacknowledged items, four
                // more rows follow: spacing, divider, spacing, and buttons.
                SDPGrid overallGrid = new SDPGrid(i)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = 0,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                    Margin = new Thickness(0),
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03)
                };

                overallGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                // A single auto-height row that wraps the text stack.
                SDPGrid innerMostGrid = new SDPGrid(i)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = 0,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03
                };

                innerMostGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                innerMostGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                // The title, body and time are stacked in three auto-height rows that are 4 apart.
                SDPGrid innerGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = 4,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

                innerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                // Long titles stop at two lines and end in an ellipsis.
                SDPLabel titleLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
                {
                    Text = inboxItem.Title,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    FontSize = SDPLabel.Normal(),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                };

                // The body is capped at four lines, with no explicit line-break mode set.
                SDPLabel bodyLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
                {
                    Text = inboxItem.Body,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    FontSize = SDPLabel.Normal(),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    MaxLines = 4
                };

                // The time text comes from the item's LastUpdatedDate through SDPStringSugar.
                SDPLabel notificationTimeLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
                {
                    Text = SDPStringSugar.GetTimeLabelText(inboxItem.LastUpdatedDate),
                    TextColor = SDPColorMaker.GetDarkGreyColor(),
                    FontSize = SDPLabel.Small(),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };

                innerGrid.AddRowAndView(titleLabel, 1, GridUnitType.Auto);
                innerGrid.AddRowAndView(bodyLabel, 1, GridUnitType.Auto);
                innerGrid.AddRowAndView(notificationTimeLabel, 1, GridUnitType.Auto);
                innerMostGrid.Children.Add(innerGrid, 0, 0);

                // This puts the text stack in the card's first row, before any acknowledge rows
                // are defined.
                overallGrid.AddRowAndView(innerMostGrid, 1, GridUnitType.Auto);

                #region Create acknowledge grid
                // Acknowledged items get no divider or button, so their cards contain only the
                // text row.
                if (!inboxItem.Acknowledged)
                {
                    // buttons and dividers grid
                    BoxView dividerView = new BoxView
                    {
                        BackgroundColor = SDPColorMaker.GetBlackColor(),
                        Margin = new Thickness(0, 0, 0, 0),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    // Built with the loop index i. Its Index is what the acknowledge tap uses to
                    // find the item, so it must match the item's position in _inboxItems.
                    SDPGrid buttonsGrid = new SDPGrid(i)
                    {
                        BackgroundColor = SDPColorMaker.GetTransparentColor(),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(0, 0, 0, 0),
                        ColumnSpacing = App.PageManager.ScreenWidth * 0.03
                    };

                    // Two equal columns. The button goes in column 1, so it fills the right half
                    // and the left half stays empty.
                    buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    buttonsGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                    SDPLabel ButtonLabel = new SDPLabel(i, ObjectIdentifierTypes.None, "")
                    {
                        Margin = new Thickness(App.PageManager.ScreenWidth * .05 / 2.0, App.PageManager.ScreenWidth * .01),
                        Text = "Acknowledge",
                        CharacterSpacing = 1.5,
                        TextColor = SDPColorMaker.GetWhiteColor(),
                        FontSize = SDPLabel.Normal(),
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    SDPFrame AcknowledgeButton = new SDPFrame(0, ObjectIdentifierTypes.None, "")
                    {
                        HasShadow = false,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                        BorderColor = SDPColorMaker.GetWhiteColor(),
                        CornerRadius = 4,
                        Content = ButtonLabel,
                        Padding = new Thickness(0, 0, 0, 0),
                        Margin = new Thickness(App.PageManager.ScreenWidth * 0.02, App.PageManager.ScreenWidth * 0.02)
                    };
                    buttonsGrid.Children.Add(AcknowledgeButton, 1, 0);

                    // These rows are kept as variables so the success animation can shrink them
                    // later. The button row is 60 minus the spacing, so spacing plus button totals
                    // 60. For a 400-wide screen that is 12 plus 48.
                    RowDefinition SpacingOne = new RowDefinition() { Height = new GridLength(App.PageManager.ScreenWidth * 0.03, GridUnitType.Absolute) };
                    RowDefinition dividerRow = new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) };
                    RowDefinition SpacingTwo = new RowDefinition() { Height = new GridLength(App.PageManager.ScreenWidth * 0.03, GridUnitType.Absolute) };
                    RowDefinition buttonRow = new RowDefinition() { Height = new GridLength(60 - App.PageManager.ScreenWidth * 0.03, GridUnitType.Absolute) };

                    overallGrid.RowDefinitions.Add(SpacingOne);
                    overallGrid.RowDefinitions.Add(dividerRow);
                    overallGrid.RowDefinitions.Add(SpacingTwo);
                    overallGrid.RowDefinitions.Add(buttonRow);

                    // The divider goes in row 2 and the buttons in row 4. These are the divider
                    // and button rows only when the text occupies row 0 and the four rows above
                    // follow it in the order they were added.
                    overallGrid.Children.Add(dividerView, 0, 2);
                    overallGrid.Children.Add(buttonsGrid, 0, 4);
                    TapGestureRecognizer buttonTap = new TapGestureRecognizer();

                    // Each tap flashes the button, shows the HUD and sends the acknowledgement. On
                    // success the four rows shrink to zero and the divider and buttons fade out.
                    // The local item's Acknowledged flag is left unchanged, so the list only shows
                    // the new state after the next successful load.
                    buttonTap.Tapped += delegate 
                    {
                        AcknowledgeButton.FlashFrame();
                        Action successAction = delegate
                        {
                            // DecrementBadgeNumber lowers the badge for this one item without
                            // recounting the list.
                            HideHUD();
                            DecrementBadgeNumber();
                            // Each animation runs a row from its current height to 0 with
                            // CubicInOut easing. Clamp keeps every interpolated height at zero or
                            // above.
                            Animation dividerRowUpdate = new Animation(delegate (double d)
                            {
                                dividerRow.Height = new GridLength(Clamp(d, 0, double.MaxValue), GridUnitType.Absolute);
                            }, dividerRow.Height.Value, 0, Easing.CubicInOut);
                            Animation buttonRowUpdate = new Animation(delegate (double d)
                            {
                                buttonRow.Height = new GridLength(Clamp(d, 0, double.MaxValue), GridUnitType.Absolute);
                            }, buttonRow.Height.Value, 0, Easing.CubicInOut);
                            Animation spacingOneUpdate = new Animation(delegate (double d)
                            {
                                SpacingOne.Height = new GridLength(Clamp(d, 0, double.MaxValue), GridUnitType.Absolute);
                            }, SpacingOne.Height.Value, 0, Easing.CubicInOut);
                            Animation spacingTwoUpdate = new Animation(delegate (double d)
                            {
                                SpacingTwo.Height = new GridLength(Clamp(d, 0, double.MaxValue), GridUnitType.Absolute);
                            }, SpacingTwo.Height.Value, 0, Easing.CubicInOut);
                            // Each animation has its own name, so all four run at once on this
                            // page. They share a 16 ms rate and a 500 ms length, so the rows
                            // collapse in step with the 500 ms fades below.
                            dividerRowUpdate.Commit(this, "dividerHide", 16, 500);
                            buttonRowUpdate.Commit(this, "buttonHide", 16, 500);
                            spacingOneUpdate.Commit(this, "spacingOneHide", 16, 500);
                            spacingTwoUpdate.Commit(this, "spacingTwoHide", 16, 500);
                            buttonsGrid.FadeTo(0, 500);
                            dividerView.FadeTo(0, 500);
                        };
                        // On failure the button stays in place and the user is told to try again.
                        Action failureAction = async delegate
                        {
                            HideHUD();
                            await MakeAlert("Error Acknowledging Notification", "There was an error while acknowledging the notification. Please try again");
                        };
                        // The item is found through the button grid's Index, which was built with
                        // this item's loop index.
                        DidAcknowledgeNotificationAtIndex(buttonsGrid.Index, successAction, failureAction);
                    };
                    AcknowledgeButton.GestureRecognizers.Add(buttonTap);
                }
                #endregion

                // A white card with no corners or shadow. It is built with i, and the tap below
                // reads that value back through Index.
                SDPFrame overallFrame = new SDPFrame(i, ObjectIdentifierTypes.None, "")
                {
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Content = overallGrid,
                    CornerRadius = 0,
                    HasShadow = false,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };

                // The tap is attached only to the text stack, not to the whole card. Pressing
                // Acknowledge therefore does not also open the item.
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += delegate 
                {
                    DidSelectItemAtIndex(overallFrame.Index);
                };
                innerGrid.GestureRecognizers.Add(tap);
                inboxGrid.AddRowAndView(overallFrame, 1, GridUnitType.Auto);
            }

            // With no items, this placeholder card is added instead, and the footer still follows
            // it.
            if (_inboxItems.Count == 0)
            {
                SDPGrid noItemsGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = 0
                };

                SDPFrame noItemsFrame = new SDPFrame(0, ObjectIdentifierTypes.None, "")
                {
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Content = noItemsGrid,
                    CornerRadius = 0,
                    HasShadow = false
                };

                noItemsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                SDPLabel noItemsLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
                {
                    Margin = new Thickness(0),
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = "No Notifications Found",
                    FontSize = SDPLabel.Large(),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.None
                };  

                noItemsGrid.AddRowAndView(noItemsLabel, 1, GridUnitType.Star);

                inboxGrid.AddRowAndView(noItemsFrame, 1, GridUnitType.Auto);
            }

            // Shows the local time when this list was built, as month/day/two-digit year and
            // 24-hour time. The body is rebuilt after each successful load, so this marks the last
            // load that succeeded, or page creation.
            SDPLabel refreshedLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Margin = new Thickness(0),
                TextColor = SDPColorMaker.GetDarkGreyColor(),
                Text = $"Last refreshed {DateTime.Now.ToString("MM/dd/yy HH:mm")}",
                FontSize = SDPLabel.Small(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.None
            };

            inboxGrid.AddRowAndView(refreshedLabel, 1, GridUnitType.Auto);

            return inboxGrid;
        }

        void CreateBackground()
        {
            
        }

        /// <summary>
        /// Counts the unacknowledged items, stores the count in InitialBadgeCount and shows it on
        /// the badge. For example, five items with two acknowledged give 3. It runs after each
        /// load, so it overwrites any earlier decrements.
        /// </summary>
        void SetBadgeCount()
        {
            int count = 0;
            for (int i = 0; i < _inboxItems.Count; i++)
            {
                if (!_inboxItems[i].Acknowledged)
                {
                    count++;
                }
            }
            InitialBadgeCount = count;
            SetBadgeNumber(count);
        }
        #endregion

        #region Did Select
        /// <summary>
        /// Both tag values must be integer strings, because int.Parse throws otherwise. They are
        /// passed with true to the push notification manager, and then the parent tabbed view is
        /// asked to react to the push response.
        /// </summary>
        void DidSelectItemAtIndex(int Index)
        {
            SDPInboxItem inboxItem = _inboxItems[Index];
            App.PushNotificationManager.SetupPushResponse(true, int.Parse(inboxItem.Tag.RouteId), int.Parse(inboxItem.Tag.StopNumber));
            ParentTabbedView.ReactToPushResponse();
        }

        /// <summary>
        /// Sends the item's PushNotificationMessageUserEntityId. The caller's success and failure
        /// actions are passed on unchanged, and any AppException goes to HandleException together
        /// with the action supplied with it.
        /// </summary>
        void DidAcknowledgeNotificationAtIndex(int Index, Action success, Action failure)
        {
            ShowHUD(true);
            SDPAPI.AcknowledgeInboxItem(_inboxItems[Index].PushNotificationMessageUserEntityId, success, failure, async delegate (AppException ex, Action act) 
            {
                await HandleException(ex, act);
            });
        }
        #endregion

        #region API
        /// <summary>
        /// Starts the fetch and returns without awaiting it; the callbacks do the rest. The
        /// optional actions belong to the caller, such as the refresh spinner, and run before this
        /// page's own handling.
        /// </summary>
        void RetrieveInboxItems(Action successAction = null, Action failureAction = null, bool FromRefreshRequest = false)
        {
            // The caller's action runs first. Then the old body is swapped for a new one built
            // from the fresh list, the badge is recounted and the HUD is hidden.
            Action totalSuccessAction = delegate 
            {
                if(successAction != null)
                {
                    successAction();
                }
                // The old body must be removed before CreateInboxBody overwrites _bodyGrid, since
                // afterwards nothing refers to it. AddBodyGrid's own Remove would then only see
                // the new grid.
                _mainGrid.Children.Remove(_bodyGrid);
                CreateInboxBody();
                AddBodyGrid();
                SetBadgeCount();
                HideHUD();
            };

            // On failure the existing list and body are kept as they were; only the HUD and an
            // alert change.
            Action totalFailureAction = async delegate
            {
                if(failureAction != null)
                {
                    failureAction();
                }
                HideHUD();
                await MakeAlert("Error Loading your Inbox", "There was an error while loading the inbox. Please try again");
            };

            // The fetched list replaces _inboxItems before the rebuild, so the new body and the
            // badge are both built from it.
            Action<List<SDPInboxItem>> dataAction = delegate (List<SDPInboxItem> inboxItems)
            {
                _inboxItems = inboxItems;
                totalSuccessAction();
            };

            // The constructor's load calls ShowHUD(true). A refresh calls ShowHUD(false), because
            // the pull-to-refresh spinner is already showing.
            ShowHUD(!FromRefreshRequest);

            SDPUserProfile user = App.CredentialManager.CurrentUser;
            // The window is local time, from seven days before now to one day after.
            DateTime start = DateTime.Now.AddDays(-7);
            DateTime end = DateTime.Now.AddDays(1);
            SDPAPI.GetInboxItemsForUser(user, start, end, dataAction, totalFailureAction, async delegate (AppException ex, Action act) 
            {
                await HandleException(ex, act);
            }).ConfigureAwait(false);
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Records an analytics event named for the page each time this tab becomes active.
        /// </summary>
        protected internal override void PrepareToBeActiveTab()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Inbox Page");
        }

        protected internal override void PrepareToBeInactiveTab()
        {

        }
        #endregion

        #region Technical Help
        /// <summary>
        /// Limits value to the range minValue to maxValue; for example, Clamp(-0.3, 0,
        /// double.MaxValue) returns 0.
        /// </summary>
        double Clamp(double value, double minValue, double maxValue)
        {
            if(value < minValue)
            {
                return minValue;
            }
            else if(value > maxValue)
            {
                return maxValue;
            }
            else
            {
                return value;
            }
        }
        #endregion
    }
}
