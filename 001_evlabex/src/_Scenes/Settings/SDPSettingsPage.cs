/*
 * Builds and runs the Settings tab: user and default-center details, a tooltip switch,
 * push-notification preference switches, a completed-routes switch, a roadside-assistance center
 * picker with a tappable phone number, and terms and privacy links. Initialize loads the roadside
 * phone numbers and the user's notification preferences, then CreateUI builds the header and the
 * scrolling body on worker tasks and places them together. The fields are shared state between
 * construction and the event handlers: _switches and _preferences are parallel lists indexed by
 * each switch's Index, and _centerPhoneNumber and _phoneNumberLabel are rewritten whenever the
 * roadside center changes. Changing the default center also moves the roadside picker, which
 * triggers a fresh phone lookup. A training event from the parent tab view starts a chain of three
 * tooltip popups that marks training progress slots 13, 14 and 15.
 */
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;
using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Login;
using evlabex._Scenes.Training;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace evlabex._Scenes.Settings
{
    /// <summary>
    /// One tab inside an SDPTabbedView; the parent is set in the constructor and is used for
    /// alerts, tab switching and the training event.
    /// </summary>
    public class SDPSettingsPage : SDPTabbedContentView
    {
        /// <summary>
        /// Notification preferences from the server, narrowed for non-drivers while the body is
        /// built; position i must match _switches[i] for saves to target the right preference.
        /// </summary>
        List<SDPUserPreference> _preferences = new List<SDPUserPreference>();
        /// <summary>
        /// Roadside numbers for the selected center, holding only entries with PhoneTypeID 2 (or
        /// the single fallback entry); a number is shown only when exactly one entry remains.
        /// </summary>
        List<SDPCenterPhoneNumber> _centerPhoneNumberList = new List<SDPCenterPhoneNumber>();
        /// <summary>
        /// One switch per preference row, appended in the same order as _preferences, so a switch's
        /// Index is also its position in both lists.
        /// </summary>
        List<SDPSwitch> _switches = new List<SDPSwitch>();
        /// <summary>
        /// Centers offered by both pickers; the pickers look centers up by display name, so with
        /// duplicate names the first match wins.
        /// </summary>
        List<SDPCenter> _centerList = new List<SDPCenter>();
        /// <summary>
        /// Shows the formatted roadside number or "N/A"; CallRoadsideAssistance reads its text to
        /// decide whether a call can be made.
        /// </summary>
        SDPLabel _phoneNumberLabel;
        /// <summary>
        /// Exists only for non-drivers; drivers get a read-only label instead, so this field stays
        /// null for them.
        /// </summary>
        SDPPicker _defaultCenterPicker;
        /// <summary>
        /// Roadside center picker; its selection drives the phone lookup and is also moved by a
        /// confirmed default-center change.
        /// </summary>
        Picker _centerPicker;
        /// <summary>
        /// Number that CallRoadsideAssistance dials; it is kept in step with _phoneNumberLabel,
        /// holding the formatted number or an empty string.
        /// </summary>
        SDPCenterPhoneNumber _centerPhoneNumber;
        /// <summary>
        /// Center number string sent to the phone lookup; it starts as the default center for
        /// drivers and the saved center for everyone else.
        /// </summary>
        private string _selectedPhoneCenter;
        /// <summary>
        /// Kept so the close handler can be attached after the popup is pushed; the next two fields
        /// serve the next two training steps in the same way.
        /// </summary>
        SDPTrainingPopUpPage _SettingsTrainingModalFourteen;
        SDPTrainingPopUpPage _SettingsTrainingModalFifteen;
        SDPTrainingPopUpPage _SettingsTrainingModalSixteen;

        /// <summary>
        /// Returns before the page content exists, because Initialize is async void and its awaited
        /// network calls finish later.
        /// </summary>
        public SDPSettingsPage(SDPTabbedView ParentTabbedView, int tabIndex)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Must run before Initialize, which uses ParentTabbedView for error alerts and for
            // subscribing to the training event.
            SetParentTabbedView(ParentTabbedView, tabIndex);
            Initialize();
        }

        /// <summary>
        /// Loads data, then builds the UI, then hooks the training event, in that order. Because
        /// this is async void, an exception after the first await is not seen by the constructor.
        /// </summary>
        private async void Initialize()
        {
            // Drivers look up roadside numbers for their fixed default center; other users use the
            // center they last saved, which the default-center picker can change.
            if (App.CredentialManager.CurrentUser.IsDriver)
            {
                _selectedPhoneCenter = App.CredentialManager.CurrentUser.DefaultCenter;
            }
            else
            {
                _selectedPhoneCenter = App.CredentialManager.CurrentUser.SavedCenter;
            }

            // Returns null when the lookup fails or has no model, and shows no alert in either
            // case.
            var getCenterPhoneNumber = await GetCenterRoadAssistancePhoneNumber(_selectedPhoneCenter);

            // A null result falls to the else branch; a non-null result is filtered, so for
            // example three numbers with two of PhoneTypeID 2 leave a list of two, which later
            // shows "N/A".
            if (_centerPhoneNumberList != null && getCenterPhoneNumber != null)
            {
                _centerPhoneNumberList = getCenterPhoneNumber.Where(c => c.PhoneTypeID == 2).ToList();
            }
            else
            {
                // Fallback list of one entry, so the count-of-one branch below formats this
                // literal number; int.Parse requires _selectedPhoneCenter to hold digits.
                _centerPhoneNumberList = new List<SDPCenterPhoneNumber>();
                _centerPhoneNumberList.Add(new SDPCenterPhoneNumber
                {
                    PhoneNumber = "0000000000",
                    PhoneTypeID = 2,
                    TalmemexCenterNo = int.Parse(_selectedPhoneCenter),
                });
            }

            // Read before CreateUI, which finds the starting index of both pickers in this list.
            _centerList = App.CredentialManager.CurrentUserCenterList;

            // A fresh object each time the page is built, filled below with the formatted number
            // or an empty string.
            _centerPhoneNumber = SDPCenterPhoneNumber.GetBlankPhone();
            // Only one matching number counts as usable; zero or several matches clear it so no
            // call is offered.
            if (_centerPhoneNumberList.Count == 1)
            {
                _centerPhoneNumber.PhoneNumber = _centerPhoneNumberList[0].PhoneNumber.PhoneNumberFormatter();
            }
            else
            {
                _centerPhoneNumber.PhoneNumber = "";
            }

            // GetUserPreference has already shown any error alerts, so a null here only needs an
            // empty list.
            var getPreferences = await GetUserPreference();

            if (getPreferences == null)
            {
                _preferences = new List<SDPUserPreference>();
            }
            else
            {
                _preferences = getPreferences;
            }
            
            // With an empty preference list the notification card still appears, holding only its
            // header.
            await CreateUI();

            // Subscribed only after the UI exists, so a tooltip popup is never shown over an
            // unbuilt page.
            ParentTabbedView.Push14EventHandler += (sender, obj) =>
            {

                // Slot 13 is set to true inside PushModalFourteen, so raising the event again
                // after the first run shows nothing until the tooltip switch resets every slot.
                if (App.CredentialManager.CurrentUser.InTrainingMode && !SDPTrainingVM.TrainingProgressArray[13])
                {
                    PushModalFourteen();
                }
            };
        }

        /// <summary>
        /// Lays out a one-column grid with an auto-height header row and a star body row that takes
        /// the remaining height.
        /// </summary>
        async Task CreateUI()
        {
            // Called first but adds nothing, because CreateBackground has an empty body.
            CreateBackground();

            var mainGrid = new SDPGrid(0)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
            };
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Both builders run on thread-pool tasks and are awaited together, so neither grid is
            // placed until both have finished.
            var topGrid = Task.Run(() => CreateTopGrid());
            var bodyGrid = Task.Run(() => CreatePreferencesBody());
            await Task.WhenAll(topGrid, bodyGrid);

            // Result is read only after WhenAll, so it does not block; the header goes in row 0
            // and the body in row 1.
            mainGrid.Children.Add(topGrid.Result, 0, 0);
            mainGrid.Children.Add(bodyGrid.Result, 0, 1);

            // AddMainGrid is inherited from SDPTabbedContentView and is what puts this grid on
            // screen.
            AddMainGrid(mainGrid);
        }

        /// <summary>
        /// Three-column header bar: logo on the left, title in the middle, logout on the right.
        /// </summary>
        private SDPGrid CreateTopGrid()
        {
            var settingsLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = "Settings",
                CharacterSpacing = 1.5,
                FontSize = SDPLabel.ExtraLarge(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
            };

            var logoImage = new SDPImage(0)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
                Source = "White_Logo.png",
                Aspect = Aspect.AspectFit,
            };
            var logoTap = new TapGestureRecognizer();
            // Tapping the logo flashes it and switches to tab 0.
            logoTap.Tapped += (sender, e) => Logo_Tapped(sender, e);
            logoImage.GestureRecognizers.Add(logoTap);

            // The text is a single glyph drawn with the solid icon font set just below, not
            // readable text.
            var logoutButton = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = "\uf2f5",
                FontSize = SDPLabel.ExtraLarge(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            logoutButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
            // Mirrors the glyph horizontally so it faces the other way.
            logoutButton.RotationY = 180;

            var logoutLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = "Logout",
                FontSize = SDPLabel.Normal(),
                TextColor = SDPColorMaker.GetWhiteColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };

            var logoutBorder = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03, 0),
                Children =
                {
                    logoutButton,
                    logoutLabel
                }
            };
            // One recognizer shared by the icon and the word, so a tap on either starts the logout
            // prompt.
            var logoutTap = new TapGestureRecognizer();
            logoutTap.Tapped += (sender, e) => LogoutButton_Tapped(sender, e);
            logoutLabel.GestureRecognizers.Add(logoutTap);
            logoutButton.GestureRecognizers.Add(logoutTap);

            var topGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Star, auto and star columns keep the title centered whatever the widths of the logo
            // and the logout group.
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The header is fixed at 50 units high regardless of font size.
            topGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            topGrid.Children.Add(settingsLabel, 1, 0);
            topGrid.Children.Add(logoImage, 0, 0);
            topGrid.Children.Add(logoutBorder, 2, 0);

            return topGrid;
        }

        /// <summary>
        /// Builds the scrolling body as five white cards stacked in bodyContentGrid: user
        /// information, notifications, routes, roadside assistance, and the terms/privacy links.
        /// </summary>
        private SDPGrid CreatePreferencesBody()
        {
            // -------------------------- All of Body -----------------
            var bodyGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, 0),
            };
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Holds the five cards in rows added in order; its RowSpacing sets the gap between
            // cards.
            var bodyContentGrid = new SDPGrid(0)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = App.PageManager.ScreenWidth * 0.03,
                ColumnSpacing = 0,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            bodyContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // FindIndex returns -1 when no center matches; both pickers start at the saved index
            // when found, otherwise at the default index, and with both -1 they start with no
            // selection.
            var defaultCenterIndex = _centerList.FindIndex(c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.DefaultCenter);
            var savedCenterIndex = _centerList.FindIndex(c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.SavedCenter);

            #region SECTION ONE

            {
                var sectionOneGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = App.PageManager.ScreenWidth * 0.03,
                    ColumnSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                };
                sectionOneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Each section is a flat, shadowless white frame wrapping a transparent grid, so
                // the grey body shows between cards.
                var cardFrame = new Frame()
                {
                    Content = sectionOneGrid,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03)
                };

                var defaultCenterContainer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };

                // Main section and infomation for section 1
                var headerStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Children =
                    {
                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            // Icon glyph for the section header, drawn with the solid icon font
                            // applied by SetFontAwesomeFont.
                            Text = "\uf007",
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontSize = SDPLabel.Large(),
                            HorizontalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0),
                        }.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid),
                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = $" User Information",
                            FontSize = SDPLabel.Medium(),
                            LineBreakMode = LineBreakMode.WordWrap,
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start
                        },
                    }
                };
                // Rows are appended in order: header, full name, default center, tooltip switch.
                sectionOneGrid.AddRowAndView(headerStackLayout, 1, GridUnitType.Auto);

                // Full name
                var nameLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = App.CredentialManager.CurrentUser.FullName,
                    FontSize = SDPLabel.Normal(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 2,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                };
                sectionOneGrid.AddRowAndView(nameLabel, 1, GridUnitType.Auto);

                //CenterPicker with Phone number

                if (!App.CredentialManager.CurrentUser.IsDriver)
                {
                    // Non-drivers can pick a default center here; the same starting-index rule as
                    // the roadside picker applies.
                    _defaultCenterPicker = new SDPPicker()
                    {
                        ItemsSource = _centerList,
                        Visual = VisualMarker.Material, // for fixing the line that appears on ios on default styling
                        ItemDisplayBinding = new Binding("CenterName"),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        FontSize = SDPLabel.Normal(),
                        TextColor = SDPColorMaker.GetBlackColor(),
                        Title = "Default Center",
                        WidthRequest = 340,
                        Margin = new Thickness(App.PageManager.ScreenWidth * 0.02, 0),
                        SelectedIndex = savedCenterIndex == -1 ? defaultCenterIndex : savedCenterIndex,
                    };
                    // A lambda forwards to the handler, which asks for confirmation and reverts
                    // the selection on Cancel.
                    _defaultCenterPicker.SelectedIndexChanged += (sender, e) => DefaultCenterPicker_SelectedIndexChanged(sender, e);
                    // On iOS, SelectedIndexChanged is raised only when the user finishes with the
                    // picker rather than on every scroll step, so the confirmation prompt appears
                    // once.
                    iOSSpecific.Picker.SetUpdateMode(_defaultCenterPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
                    defaultCenterContainer.Children.Add(_defaultCenterPicker);
                }
                else
                {
                    // Drivers see their default center as plain text and cannot change it here.
                    var defaultCenterText = new SDPLabel(0, ObjectIdentifierTypes.None)
                    {
                        Text = $"Default Center: {App.CredentialManager.CurrentUserDefaultCenter.CenterName}",
                        FontSize = SDPLabel.Normal(),
                        LineBreakMode = LineBreakMode.TailTruncation,
                        TextColor = SDPColorMaker.GetBlackColor(),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    defaultCenterContainer.Children.Add(defaultCenterText);
                }
                // Holds either the picker or the driver label, whichever branch ran.
                sectionOneGrid.AddRowAndView(defaultCenterContainer, 1, GridUnitType.Auto);

                // Tooltip Select Row
                var tooltipSelectionGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                    RowSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };
                // A 1:2 column split keeps the label narrow and gives the switch the wider column,
                // matching the preference rows.
                tooltipSelectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                tooltipSelectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                tooltipSelectionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // Tooltip label
                var tooltipSelectionLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "Hide Tooltips",
                    FontSize = SDPLabel.Normal(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 3,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };
                // toggle for enabling/disabling tooltips
                var tooltipSelectionSwitcher = new SDPSwitch(0)
                {
                    // If true, training mode is off, if false; training mode is on. - IsToggled: tooltips are hidden - !IsToggled: tooltips are shown
                    IsToggled = !App.CredentialManager.CurrentUser.InTrainingMode,
                    Margin = new Thickness(0),
                    OnColor = SDPColorMaker.GetThemeDarkBlue(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                };
                // The handler reads IsToggled after the change, so toggled on means tooltips are
                // hidden.
                tooltipSelectionSwitcher.Toggled += (sender, e) => MyTutorialPreference_Toggled(sender, e);

                tooltipSelectionGrid.Children.Add(tooltipSelectionLabel, 0, 0);
                tooltipSelectionGrid.Children.Add(tooltipSelectionSwitcher, 1, 0);

                var tutorialContainer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Children =
                    {
                        tooltipSelectionGrid,
                    }
                };

                // tooltipSelectionGrid is added to the card directly, which is why
                // tutorialContainer never appears on screen.
                sectionOneGrid.AddRowAndView(tooltipSelectionGrid, 1, GridUnitType.Auto);


                // Adds the finished user-information card as the first body row.
                bodyContentGrid.AddRowAndView(cardFrame, 1, GridUnitType.Auto);
            }

            #endregion

            #region SECTION TWO

            {
                // Card for push-notification preferences, one switch row per remaining preference.
                var notifictionTouchGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = App.PageManager.ScreenWidth * 0.03,
                    ColumnSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                }; 
                notifictionTouchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var cardFrame = new Frame()
                {
                    Content = notifictionTouchGrid,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03),
                };

                var headerStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Children =
                    {

                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = "\uf0f3",
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontSize = SDPLabel.Large(),
                            HorizontalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0),
                        }.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid),
                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = $" Notification Settings",
                            FontSize = SDPLabel.Medium(),
                            LineBreakMode = LineBreakMode.WordWrap,
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start
                        },
                    }
                };
                notifictionTouchGrid.AddRowAndView(headerStackLayout, 1, GridUnitType.Auto);
                // Cleared before rows are built so switch indices start at 0 and stay aligned with
                // _preferences if the body is ever built again.
                _switches.Clear();

                // For non-drivers the driver-route auto-subscription preference is dropped from
                // _preferences itself, so later indices refer to the shortened list.
                if (!App.CredentialManager.CurrentUser.IsDriver)
                {
                    _preferences = _preferences.Where(p => p.PushNotificationUserPreferenceTypeId != PushNotificationUserPreferenceTypes.AutomaticSubscriptionToRoutesAssignedToDriver).ToList();
                }
                // Passing i as the switch index ties each switch to _preferences[i] and
                // _switches[i].
                for (int i = 0; i < _preferences.Count; i++)
                {
                    var preference = _preferences[i];

                    // custom UI for each preference
                    CreateAndAddPreferenceRow(preference, i, notifictionTouchGrid);
                }

                // Adds the notification card below the user-information card.
                bodyContentGrid.AddRowAndView(cardFrame, 1, GridUnitType.Auto);
            }

            #endregion

            #region SECTION THREE
            {
                // Routes card: its header opens the subscriptions popup and its row holds the
                // show-completed-routes switch.
                var routesTouchGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = App.PageManager.ScreenWidth * 0.03,
                    ColumnSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                };
                routesTouchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var cardFrame = new Frame()
                {
                    Content = routesTouchGrid,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03)
                };

                var headerStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Children =
                    {

                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = "\uf0d1",
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontSize = SDPLabel.Large(),
                            HorizontalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0),
                        }.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid),
                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = $" Routes Settings",
                            FontSize = SDPLabel.Medium(),
                            LineBreakMode = LineBreakMode.WordWrap,
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start
                        },
                    }
                };
                routesTouchGrid.AddRowAndView(headerStackLayout, 1, GridUnitType.Auto);
                // Only the header row responds to taps; tapping the switch row does not open the
                // popup.
                var routeSubscriptionsTouch = new TapGestureRecognizer();
                routeSubscriptionsTouch.Tapped += (sender, e) => OpenRouteSubscriptionsModal();
                headerStackLayout.GestureRecognizers.Add(routeSubscriptionsTouch);

                var myRoutesGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                    RowSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };
                myRoutesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                myRoutesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                myRoutesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


                var showCompletedRoutesLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "Show Completed Routes",
                    FontSize = SDPLabel.Normal(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 3,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };

                // Reads the stored flag with a default of false, so a user who has never changed
                // it sees the switch off.
                var showCompletedRoutesSwitch = new SDPSwitch(0)
                {
                    IsToggled = PreferencesHelper.Get(PreferenceKeys.ShowCompletedRoutes.ToString(), false),
                    Margin = new Thickness(0),
                    OnColor = SDPColorMaker.GetThemeDarkBlue(),
                    HorizontalOptions = LayoutOptions.Center, //Centers the cell horizontally
                    VerticalOptions = LayoutOptions.Center,
                };

                myRoutesGrid.Children.Add(showCompletedRoutesLabel, 0, 0);
                myRoutesGrid.Children.Add(showCompletedRoutesSwitch, 1, 0);

                routesTouchGrid.AddRowAndView(myRoutesGrid, 1, GridUnitType.Auto);
                
                // Attached after IsToggled is set, so the initial value does not write the
                // preference back.
                showCompletedRoutesSwitch.Toggled += (sender, e) => MyRoutesPreference_Toggled(sender, e);

                // Adds the routes card as the third body row.
                bodyContentGrid.AddRowAndView(cardFrame, 1, GridUnitType.Auto);

            }


            #endregion

            #region SECTION FOUR - ROAD SIDE ASSITANCE

            {
                // Roadside card: a center picker and a tappable phone line, in a 4:1 star column
                // plus an auto column.
                var centerRoadSideAssitanceTouchGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                    RowSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };
                centerRoadSideAssitanceTouchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                centerRoadSideAssitanceTouchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                centerRoadSideAssitanceTouchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                var cardFrame = new Frame()
                {
                    Content = centerRoadSideAssitanceTouchGrid,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03),
                };

                var headerStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.02),
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    Children =
                    {
                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = "\uf071",
                            TextColor = SDPColorMaker.GetOrangeColor(),
                            FontSize = SDPLabel.ExtraLarge(),
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Margin = new Thickness(0),
                        }.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid),
                        new SDPLabel(0, ObjectIdentifierTypes.None)
                        {
                            Text = $" Roadside Assistance",
                            FontSize = SDPLabel.Medium(),
                            LineBreakMode = LineBreakMode.WordWrap,
                            MaxLines = 2,
                            TextColor = SDPColorMaker.GetThemeDarkBlue(),
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start
                        },
                    }
                };
                // The header is passed 0 where the other card rows pass 1.
                centerRoadSideAssitanceTouchGrid.AddRowAndView(headerStackLayout, 0, GridUnitType.Auto);


                var centerPickerLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "Center: ",
                    FontSize = SDPLabel.Normal(),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                };
                // Center List
                _centerPicker = new SDPPicker()
                {
                    ItemsSource = _centerList,
                    ItemDisplayBinding = new Binding("CenterName"),
                    Visual = VisualMarker.Material, // for fixing the line that appears on ios on default styling
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = SDPLabel.Normal(),
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Title = "Center",
                    WidthRequest = 180,
                    Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.02),
                    SelectedIndex = savedCenterIndex == -1 ? defaultCenterIndex : savedCenterIndex,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                };
                // Changing this picker fetches the new center's numbers and updates the label and
                // the number to dial.
                _centerPicker.SelectedIndexChanged += (sender, e) => CenterPicker_SelectedIndexChanged(sender, e);
                // As with the default picker, on iOS the change is reported only when the picker
                // closes, so the lookup runs once per choice.
                iOSSpecific.Picker.SetUpdateMode(_centerPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);

                var phoneNumberCenterContainer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.02),
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    Children =
                    {
                        _centerPicker,
                    }
                };

                // Picker row comes first, then the phone row added below.
                centerRoadSideAssitanceTouchGrid.AddRowAndView(phoneNumberCenterContainer, 1, GridUnitType.Auto);
                var phoneNumberLabelText = string.Empty;
                // Same one-match rule as Initialize; otherwise the label shows "N/A", which also
                // stops calls.
                if (_centerPhoneNumberList.Count == 1)
                {
                    phoneNumberLabelText = _centerPhoneNumberList[0].PhoneNumber.PhoneNumberFormatter();
                }
                else
                {
                    phoneNumberLabelText = "N/A";
                }

                var phoneCaptionLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = $"Phone:     ",
                    FontSize = SDPLabel.Normal(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 2,
                    TextColor = SDPColorMaker.GetBlackColor(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0),
                };

                // Kept in a field so CenterPicker_SelectedIndexChanged can replace its text later.
                _phoneNumberLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    TextColor = SDPColorMaker.GetThemeDarkBlue(),
                    Text = phoneNumberLabelText,
                    FontSize = SDPLabel.Medium(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines= 2,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                };

                // Caller touch event
                var callTouch = new TapGestureRecognizer();
                // The tap is attached to the whole phone row, caption included, not just the
                // number.
                callTouch.Tapped += (sender, e) => CallRoadsideAssistance();

                var phoneNumberStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                };
                // Tapping is always possible; CallRoadsideAssistance itself returns early when the
                // label shows "N/A".
                phoneNumberStackLayout.GestureRecognizers.Add(callTouch);
                phoneNumberStackLayout.Children.Add(phoneCaptionLabel);
                phoneNumberStackLayout.Children.Add(_phoneNumberLabel);

                centerRoadSideAssitanceTouchGrid.AddRowAndView(phoneNumberStackLayout, 1, GridUnitType.Auto);

                bodyContentGrid.AddRowAndView(cardFrame, 1, GridUnitType.Auto);
            }
            #endregion

            #region SECTION FIVE
            {
                // Terms and privacy each get their own card, laid out as a 4:1 label and chevron
                // grid.
                var termsAndConditionsGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                    RowSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };
                termsAndConditionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                termsAndConditionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                termsAndConditionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                termsAndConditionsGrid.Children.Add(new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "Terms and Conditions",
                    FontSize = SDPLabel.Medium(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 3,
                    TextColor = SDPColorMaker.GetThemeDarkBlue(),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                }, 0, 0);

                termsAndConditionsGrid.Children.Add(new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "\uf054",
                    TextColor = SDPColorMaker.GetLightGreyColor(),
                    FontSize = SDPLabel.Large(),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0),
                }.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid), 1, 0);

                // Touch event for terms and conditions, sets to the click frame and the terms label itself
                var termsTouch = new TapGestureRecognizer();
                // Attached to the grid and to both children, so a tap on the label, the chevron or
                // the space between them opens the terms.
                termsTouch.Tapped += (sender, e) => TermsAndConditions_Tapped(sender, e);
                termsAndConditionsGrid.GestureRecognizers.Add(termsTouch);
                // Children[0] and [1] are the title label and chevron, in the order they were
                // added above.
                termsAndConditionsGrid.Children[0].GestureRecognizers.Add(termsTouch);
                termsAndConditionsGrid.Children[1].GestureRecognizers.Add(termsTouch);

                var termsCardFrame = new Frame()
                {
                    Content = termsAndConditionsGrid,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03)
                };
                // Terms card goes before the privacy card.
                bodyContentGrid.AddRowAndView(termsCardFrame, 1, GridUnitType.Auto);

                var privacyPolicyGrid = new SDPGrid(0)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                    RowSpacing = 0,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };
                privacyPolicyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                privacyPolicyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                privacyPolicyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                privacyPolicyGrid.Children.Add(new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "Privacy Policy",
                    FontSize = SDPLabel.Medium(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 3,
                    TextColor = SDPColorMaker.GetThemeDarkBlue(),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                }, 0, 0);

                privacyPolicyGrid.Children.Add(new SDPLabel(0, ObjectIdentifierTypes.None)
                {
                    Text = "\uf054",
                    TextColor = SDPColorMaker.GetLightGreyColor(),
                    FontSize = SDPLabel.Large(),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(0),
                }.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid), 1, 0);

                // Touch event for privacy policy, sets to the click frame and the privacy label itself
                var privacyTouch = new TapGestureRecognizer();
                // The same three-way attachment as the terms card, so the whole privacy row
                // responds.
                privacyTouch.Tapped += (sender, e) => PrivacyPolicy_Tapped(sender, e);
                privacyPolicyGrid.GestureRecognizers.Add(privacyTouch);
                privacyPolicyGrid.Children[0].GestureRecognizers.Add(privacyTouch);
                privacyPolicyGrid.Children[1].GestureRecognizers.Add(privacyTouch);

                var privacyCardFrame = new Frame()
                {
                    Content = privacyPolicyGrid,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    HasShadow = false,
                    CornerRadius = 0,
                    Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03)
                };
                // Last body row.
                bodyContentGrid.AddRowAndView(privacyCardFrame, 1, GridUnitType.Auto);
            }

            #endregion

            // Only the card stack scrolls; the header row above stays fixed.
            var bodyScroll = new ScrollView();
            bodyScroll.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The vertical scroll bar is never drawn, though the content still scrolls.
            bodyScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            bodyScroll.BackgroundColor = SDPColorMaker.GetTransparentColor();
            
            bodyScroll.Content = bodyContentGrid;

            bodyGrid.Children.Add(bodyScroll, 0, 0);

            // Returned to CreateUI, which places it in the star-height row under the header.
            return bodyGrid;
        }

        /// <summary>
        /// Adds a name label and a switch for one preference; index must equal the preference's
        /// position in _preferences, since PreferenceSwitch_Toggled uses the switch's Index to find
        /// both the switch and the preference.
        /// </summary>
        private void CreateAndAddPreferenceRow(SDPUserPreference preference, int index, SDPGrid preferenceGrid)
        {
            var preferenceRow = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = App.PageManager.ScreenWidth * 0.03,
                RowSpacing = 0,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            preferenceRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            preferenceRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            preferenceRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var preferenceNameLabel = new SDPLabel(0, ObjectIdentifierTypes.None)
            {
                Text = preference.GetNameForPreference(),
                FontSize = SDPLabel.Normal(),
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 3,
                TextColor = SDPColorMaker.GetBlackColor(),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
            };
            // The SDPSwitch constructor argument becomes the switch's Index, later read in
            // PreferenceSwitch_Toggled.
            var preferenceSwitch = new SDPSwitch(index)
            {
                IsToggled = preference.PushNotificationUserPreferenceFlag,
                Margin = new Thickness(0),
                OnColor = SDPColorMaker.GetThemeDarkBlue(),
                HorizontalOptions = LayoutOptions.Center, //Centers the cell horizontally
                VerticalOptions = LayoutOptions.Center,
            };

            preferenceRow.Children.Add(preferenceNameLabel, 0, 0);
            preferenceRow.Children.Add(preferenceSwitch, 1, 0);

            preferenceGrid.AddRowAndView(preferenceRow, 1, GridUnitType.Auto);

            // Appended in call order, which keeps _switches[i] matching _preferences[i].
            _switches.Add(preferenceSwitch);
            // Subscribed after IsToggled is set, so building the row does not trigger a save.
            preferenceSwitch.Toggled += (sender, e) => PreferenceSwitch_Toggled(sender, e);
        }

        /// <summary>
        /// Empty; CreateUI calls it, but it adds nothing to the page.
        /// </summary>
        private void CreateBackground()
        {
        }

        private async void Logo_Tapped(object sender, EventArgs e)
        {
            // The flash is awaited, so the tab change happens after the animation finishes.
            await ((SDPImage)sender).FlashImage();
            // Switches the parent tab view to its first tab.
            ParentTabbedView.DidSelectTabAtIndex(0);
        }

        /// <summary>
        /// Asks for confirmation; on OK it logs out and replaces the whole navigation stack with a
        /// fresh login page.
        /// </summary>
        private async void LogoutButton_Tapped(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Settings Page: Logout Button Tapped");
            // DisplayAlert with two buttons returns true for OK and false for Cancel.
            var confirm = await ParentTabbedView.DisplayAlert("Logging Out", "You will now be logged out.", "OK", "Cancel");
            if (confirm)
            {
                // Only non-drivers have HasLoggedInBefore cleared before the logout.
                if (!App.CredentialManager.CurrentUser.IsDriver)
                {
                    App.CredentialManager.CurrentUser.HasLoggedInBefore = false;
                }
                // The logout call runs before the main page is replaced, so the new login page
                // starts with no current user.
                App.CredentialManager.Logout();
            }
            else
            {
                // On Cancel nothing is tracked and the page stays as it is.
                return;
            }
            Analytics.TrackEvent("Successful Logout");
            // Replacing MainPage discards this tab view and every page above it.
            Application.Current.MainPage = new NavigationPage(new SDPLoginPage());
        }

        /// <summary>
        /// IsToggled is read after the change: on hides tooltips and ends training, off restarts
        /// training from the beginning.
        /// </summary>
        private void MyTutorialPreference_Toggled(object sender, EventArgs e)
        {
            // Marks training complete, so later training checks see it as finished.
            if (((SDPSwitch)sender).IsToggled)
            {
                App.CredentialManager.CurrentUser.InTrainingMode = false;
                SDPTrainingVM.TrainingIsComplete = true;
                Analytics.TrackEvent("ToolTips Toggled Off");
            }
            else // false
            {
                // Turning tooltips back on also clears every progress slot below, so each tooltip,
                // including this page's three, can show again.
                App.CredentialManager.CurrentUser.InTrainingMode = true;
                Analytics.TrackEvent("ToolTips Toggled On");
                // The array may not exist yet, and the loop is skipped in that case.
                if (SDPTrainingVM.TrainingProgressArray != null)
                {
                    for (var i = 0; i < SDPTrainingVM.TrainingProgressArray.Length; i++)
                    {
                        SDPTrainingVM.TrainingProgressArray[i] = false;
                    }
                }

                // Set after the progress slots are cleared, so training restarts with none marked
                // done.
                SDPTrainingVM.TrainingIsComplete = false;
            }
        }

        private void MyRoutesPreference_Toggled(object sender, EventArgs e)
        {
            var showCompletedRouteSwitch = (SDPSwitch)sender;
            // Stored under the enum name, the same key read when the switch is created.
            PreferencesHelper.Set(PreferenceKeys.ShowCompletedRoutes.ToString(), showCompletedRouteSwitch.IsToggled);
        }

        private async void OpenRouteSubscriptionsModal()
        {
            var subscriptionsModalPage = new SDPSubscriptionsPopUpPage();
            // The popup is pushed with animation before the close handler is attached.
            await PopupNavigation.Instance.PushAsync(subscriptionsModalPage, true);
            // Closing pops the top popup, assumed to be this one.
            subscriptionsModalPage.CloseModalEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
        }

        /// <summary>
        /// Saves the state of one switch to the server; the switch Index picks both the new flag
        /// and the preference to update.
        /// </summary>
        private async void PreferenceSwitch_Toggled(object sender, EventArgs e)
        {
            // Valid only while _switches and _preferences keep the same order they had when the
            // rows were built.
            var trueIndex = ((SDPSwitch)sender).Index;

            // If hudShown is set, the toggle is not saved and the switch keeps its new position on
            // screen.
            if (hudShown)
            {
                return;
            }

            // Sends the switch's current IsToggled together with the stored preference id and
            // type, cast to int.
            var result = await App.PushNotificationManager.SaveUserPreference(new SDPPOSTSavePreferenceModel
            {
                PushNotificationUserPreferenceFlag = _switches[trueIndex].IsToggled,
                PushNotificationUserPreferenceId = _preferences[trueIndex].PushNotificationUserPreferenceId,
                PushNotificationUserPreferenceTypeId = (int)_preferences[trueIndex].PushNotificationUserPreferenceTypeId,
            });

            // On failure the switch is not reverted, so it can show a state the server did not
            // accept.
            if (!result.Successful)
            {
                // An exception gets its own alert first, then the title and text alert follows, so
                // the user can see two alerts.
                if (result.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(ParentTabbedView, result.Exception);
                }

                await MakeAlert(result.ErrorTitle, result.ErrorText);
            }
        }

        /// <summary>
        /// Opens the fixed terms address in the system-preferred browser, or shows an alert if that
        /// throws.
        /// </summary>
        private async void TermsAndConditions_Tapped(object sender, EventArgs e)
        {
            var url = "https://www.carrier.example/Terms.html";
            try
            {
                // SystemPreferred uses an in-app browser where the platform offers one;
                // TitleMode.Show displays the page title.
                await Browser.OpenAsync(url, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                });
            }
            catch
            {
                // Catches any exception from OpenAsync and shows a generic message with an empty
                // title.
                await MakeAlert("", "Something went wrong when trying to open a browser");
            }

            // Tracked after the attempt, whether or not the browser opened.
            Analytics.TrackEvent("Settings Page: Terms and Conditions Tapped");
        }

        /// <summary>
        /// Same flow as the terms handler, with the privacy policy address and its own analytics
        /// event.
        /// </summary>
        private async void PrivacyPolicy_Tapped(object sender, EventArgs e)
        {
            var url = "https://www.foodservice.example/Privacy-Policy.html";
            try
            {
                await Browser.OpenAsync(url, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                });
            }
            catch
            {
                await MakeAlert("", "Something went wrong when trying to open a browser");
            }

            Analytics.TrackEvent("Settings Page: Privacy Policy Tapped");
        }

        /// <summary>
        /// Confirms a new default center; on Confirm it saves the center and moves the roadside
        /// picker too, and on Cancel it restores the previous index.
        /// </summary>
        private async void DefaultCenterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Settings Page: Default Center Changed");
            var defaultCenterPicker = (SDPPicker)sender;
            // Reads the name from the picker's Items, whose display strings come from
            // ItemDisplayBinding, and later maps it back to a center by name.
            var selectedCenterName = defaultCenterPicker.Items[_defaultCenterPicker.SelectedIndex];
            // The pick is compared with the default center the picker started from, the saved one
            // if listed (the roadside picker may show another one). Reverting on Cancel re-enters
            // this handler with that center, which is why no second prompt appears.
            var savedCenterIndex = _centerList.FindIndex(c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.SavedCenter);
            // Same fallback as the starting index: saved center first, then the default center.
            if (savedCenterIndex == -1)
                savedCenterIndex = _centerList.FindIndex(c => c.TalmemexCenterNo == App.CredentialManager.CurrentUser.DefaultCenter);
            // Example: saved center at index 1 and the user picks 3 gives a prompt; restoring 1 on
            // Cancel gives 1 == 1, so no prompt.
            if (savedCenterIndex != _defaultCenterPicker.SelectedIndex)
            {
                // The selected center's name is the alert title; the message is empty.
                var confirm = await ParentTabbedView.DisplayAlert($"{selectedCenterName} will now be your default Center.", "", "Confirm", "Cancel");
                if (confirm)
                {
                    // Matches by display name, so with duplicate names the first center in
                    // _centerList is saved.
                    App.CredentialManager.CurrentUser.SavedCenter = _centerList.FirstOrDefault(c => c.CenterName == selectedCenterName).TalmemexCenterNo;
                    // Setting the roadside picker raises its SelectedIndexChanged, which fetches
                    // and shows the new center's roadside number.
                    _centerPicker.SelectedIndex = _defaultCenterPicker.SelectedIndex;
                }
                else
                {
                    // Setting the index raises this handler again; the saved index now matches, so
                    // it returns without prompting.
                    _defaultCenterPicker.SelectedIndex = savedCenterIndex;
                }
            }
        }

        /// <summary>
        /// Refetches the roadside numbers for the newly chosen center and refreshes both the label
        /// and the number to dial.
        /// </summary>
        private async void CenterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // -1 means no selection, so there is nothing to look up.
            if (_centerPicker.SelectedIndex == -1)
            {
                return;
            }

            // Provisional value; the empty-list branch below returns before it is used.
            _selectedPhoneCenter = "0";
            // With no centers the handler returns and the previous number and label stay as they
            // were.
            if (_centerList.Any())
            {
                // The displayed name is matched back to a center, and its number becomes the new
                // lookup key.
                _selectedPhoneCenter = _centerList.FirstOrDefault(c => c.CenterName == _centerPicker.Items[_centerPicker.SelectedIndex]).TalmemexCenterNo;
            }
            else
            {
                return;
            }
            // A failed lookup returns null quietly, so the fallback branch runs without any alert.
            var getCenterPhoneNumber = await GetCenterRoadAssistancePhoneNumber(_selectedPhoneCenter);

            // Same PhoneTypeID filter as Initialize, so both code paths agree on which numbers
            // count.
            if (_centerPhoneNumberList != null && getCenterPhoneNumber != null)
            {
                _centerPhoneNumberList = getCenterPhoneNumber.Where(c => c.PhoneTypeID == 2).ToList();
            }
            else
            {
                // Builds the same single-entry fallback as Initialize; int.Parse needs the center
                // number to be all digits.
                _centerPhoneNumberList = new List<SDPCenterPhoneNumber>();
                _centerPhoneNumberList.Add(new SDPCenterPhoneNumber
                {
                    PhoneNumber = "0000000000",
                    PhoneTypeID = 2,
                    TalmemexCenterNo =int.Parse(_selectedPhoneCenter),
                });
            }

            // Label and dial number are updated together so a tap always dials what is displayed.
            if (_centerPhoneNumberList.Count == 1)
            {
                _phoneNumberLabel.Text = _centerPhoneNumberList[0].PhoneNumber.PhoneNumberFormatter();
                _centerPhoneNumber.PhoneNumber = _centerPhoneNumberList[0].PhoneNumber.PhoneNumberFormatter();
            }
            else
            {
                // "N/A" doubles as the signal CallRoadsideAssistance uses to refuse a call.
                _phoneNumberLabel.Text = "N/A";
                _centerPhoneNumber.PhoneNumber = "";
            }
        }

        /// <summary>
        /// Fetches preferences for the current user's NotificationID and returns the list, or null
        /// on failure or when there is no model.
        /// </summary>
        private async Task<List<SDPUserPreference>> GetUserPreference()
        {
            var getPreferences = await App.PushNotificationManager.GetUserPreferences(App.CredentialManager.CurrentUser.NotificationID);
            // A successful call with a null model also gives null, and Initialize turns that into
            // an empty list.
            if (getPreferences.Successful)
            {
                if (getPreferences.Model != null)
                {
                    return getPreferences.Model;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // On failure an exception alert comes first, then a second alert with the returned
                // title and text.
                if (getPreferences.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(ParentTabbedView, getPreferences.Exception);
                }

                await MakeAlert(getPreferences.ErrorTitle, getPreferences.ErrorText);
                return null;
            }
        }

        /// <summary>
        /// Returns the center's phone list, or null on any failure; unlike GetUserPreference it
        /// shows no alerts.
        /// </summary>
        private async Task<List<SDPCenterPhoneNumber>> GetCenterRoadAssistancePhoneNumber(string centerNumber)
        {

            // The center number is passed as a string, just as held in _selectedPhoneCenter.
            var getPhoneNumber = await App.LookupManager.GetCenterPhoneTypeByCenterNumber(centerNumber);
            if (getPhoneNumber.Successful)
            {
                if (getPhoneNumber.Model != null)
                {
                    return getPhoneNumber.Model;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Callers cannot tell a failed request from a missing model, since both give null.
                return null;
            }
        }

        /// <summary>
        /// Dials the roadside number; Android asks for confirmation first, other platforms go
        /// straight to the dialer.
        /// </summary>
        private async void CallRoadsideAssistance()
        {
            Analytics.TrackEvent("Settings Page: Roadside Assitance Number Call Attempted");
            // Returns early when no single number was found, which is the case whenever the label
            // reads "N/A".
            if (_centerPhoneNumber.PhoneNumber == " " || _phoneNumberLabel.Text == "N/A")
            {
                return;
            }
            // Only Android gets a Yes/No prompt; on other platforms the call proceeds without one.
            if (Device.RuntimePlatform == Device.Android)
            {
                var confirm = await ParentTabbedView.DisplayAlert($"Call {_centerPhoneNumber.PhoneNumber.PhoneNumberFormatter()}?", "", "Yes", "No");
                if (confirm)
                {
                    // CanOpenAsync checks that a handler exists for the tel: URI, so on a device
                    // without a dialer nothing happens.
                    if (await Launcher.CanOpenAsync("tel:" + _centerPhoneNumber.PhoneNumber))
                    {
                        await Launcher.OpenAsync("tel:" + _centerPhoneNumber.PhoneNumber);
                    }
                }
            }
            else
            {
                // Same check-then-open as the Android branch, without the prompt.
                if (await Launcher.CanOpenAsync("tel:" + _centerPhoneNumber.PhoneNumber))
                {
                    await Launcher.OpenAsync("tel:" + _centerPhoneNumber.PhoneNumber);
                }
            }
        }

        /// <summary>
        /// First of three chained tooltip steps: each marks its progress slot, shows its popup, and
        /// when it is closed pushes the next.
        /// </summary>
        private async void PushModalFourteen()
        {
            // Marked before the popup is shown, so the Push14 check blocks a second run while this
            // one is still open.
            SDPTrainingVM.TrainingProgressArray[13] = true;

            // The first argument is the same slot index just marked; the other two arguments are
            // passed as given.
            _SettingsTrainingModalFourteen = new SDPTrainingPopUpPage(13, 1, true);
            await PopupNavigation.Instance.PushAsync(_SettingsTrainingModalFourteen, true);
            // The close handler is attached after PushAsync finishes, so it is on the popup before
            // the user can close it.
            _SettingsTrainingModalFourteen.CloseToolTipEventHandler += async (sender, obj) =>
            {
                // PopAsync is awaited, so the next step is pushed after the popup's own pop, which
                // would otherwise take the next step off the stack.
                await PopupNavigation.Instance.PopAsync(true);
                PushModalFifteen();
            };
        }

        /// <summary>
        /// Second step: marks slot 14, shows its popup, and chains to the sixteenth step when that
        /// popup is closed.
        /// </summary>
        private async void PushModalFifteen()
        {
            SDPTrainingVM.TrainingProgressArray[14] = true;

            _SettingsTrainingModalFifteen = new SDPTrainingPopUpPage(14, 1, true);
            await PopupNavigation.Instance.PushAsync(_SettingsTrainingModalFifteen, true);
            _SettingsTrainingModalFifteen.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                PushModalSixteen();
            };
        }

        /// <summary>
        /// Last step: marks slot 15 and, when its popup is closed, pops it and reports tooltip 15
        /// as complete.
        /// </summary>
        private async void PushModalSixteen()
        {
            SDPTrainingVM.TrainingProgressArray[15] = true;

            _SettingsTrainingModalSixteen = new SDPTrainingPopUpPage(15, 1, true);
            await PopupNavigation.Instance.PushAsync(_SettingsTrainingModalSixteen, true);
            _SettingsTrainingModalSixteen.CloseToolTipEventHandler += (sender, obj) =>
            {
                // The pop is not awaited here, so ToolTipComplete runs while the pop is still in
                // progress.
                PopupNavigation.Instance.PopAsync(true);
                // Nothing is pushed after this step, so ToolTipComplete(15) ends the chain.
                SDPTrainingVM.ToolTipComplete(15);
            };
        }
        #region Public Helper Functions
        /// <summary>
        /// Called by the tab view each time this tab becomes active; it only logs an analytics
        /// event.
        /// </summary>
        protected internal override void PrepareToBeActiveTab()
        {
            Analytics.TrackEvent("Settings Page");
        }

        /// <summary>
        /// Intentionally empty; leaving the tab keeps every control and field as it was.
        /// </summary>
        protected internal override void PrepareToBeInactiveTab()
        {
        }
        #endregion
    }
}
