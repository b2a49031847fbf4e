/*
 * Displays one driver photo full screen beneath a dark-blue top bar, with Previous and Next
 * buttons that step through the photos in a list supplied by the caller, and a delete icon that
 * removes the photo being shown. The constructor stores the selected GUID and the list, and
 * OnAppearing builds the layout and then loads the selected photo. ScrollImage moves the Selected
 * flag within the list and calls GetBigDriverImage. That method shows an image already fetched or
 * requests it from SDPAPI, and SetScrollButtons then updates the counter text and dims the buttons
 * at either end. Fetched photos stay as hidden children of _imageStack, keyed by GUID in
 * AutomationId, until GoBack clears them.
 */
using System;
using System.Windows.Input;
using evlabex._Helpers;
using evlabex._CustomViewElements;
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using evlabex._Scenes.Common;
using System.Linq;
using System.Collections.Generic;
using evlabex._Logic;
using Microsoft.AppCenter.Analytics;
using evlabex._Models;

namespace evlabex._Scenes.Locations {
    /// <summary>
    /// The page holds two pieces of selection state that must agree: _selectedImage, the GUID being
    /// shown, and the one ECMImageScroll in the shared list whose Selected flag is set. ScrollImage
    /// updates both together, while DeleteImage and GetBigDriverImage read _selectedImage.
    /// </summary>
    public class SDPBigImageModalPage : SDPContentPage {
        /// <summary>
        /// Serves as an in-page cache: each fetched photo becomes one CachedImage child whose
        /// AutomationId is its GUID, and only the selected one is visible. CreateBody replaces the
        /// instance created here with a new, empty stack, so every build of the UI starts with no
        /// cached images.
        /// </summary>
        StackLayout _imageStack = new StackLayout ();
        SDPGrid _mainGrid, _topGrid, _bodyGrid;
        SDPLabel _imageIndexLabel;
        SDPFrame _previousImageButton, _nextImageButton;
        StackLayout prevNextStack;
        Frame prevNextFrame;
        /// <summary>
        /// GUID of the photo being shown. It is set by the constructor and by ScrollImage, and
        /// passed to the API for both fetch and delete.
        /// </summary>
        string _selectedImage;
        /// <summary>
        /// Refers to the most recently created image; each fetch makes a new one. The lookup in
        /// GetBigDriverImage searches the stack children, not this field.
        /// </summary>
        CachedImage bigImage;
        /// <summary>
        /// Text pieces of the counter label, written only by SetScrollButtons; the current index is
        /// stored one-based for display.
        /// </summary>
        string _currentImageIndex, _totalImages;
        DriverArtifactTypes _driverArtifactTypeId;
        string _title;
        ScrollView _MainScrollingView;
        /// <summary>
        /// The same list object the caller passed in, so Selected flags changed here are visible to
        /// the caller. Each item's Index is compared with positions 0 to Count - 1, and exactly one
        /// item is expected to be Selected.
        /// </summary>
        List<ECMImageScroll> _ecmImageScrollList;

        public SDPBigImageModalPage (string bigImageId, DriverArtifactTypes driverArtifactTypeId, List<ECMImageScroll> ecmImageScrollList)
        {
            // The command runs the same load as OnAppearing, showing or fetching whatever
            // _selectedImage names at the moment it runs.
            LoadBigImageCommand = new Command (GetBigDriverImage);
            _selectedImage = bigImageId;
            _driverArtifactTypeId = driverArtifactTypeId;
            NavigationPage.SetHasNavigationBar (this, false);
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;
            // The title is fixed at construction from the artifact type; a type with no case in
            // GetDriverArtifactTypesName leaves the title label empty.
            _title = GetDriverArtifactTypesName (driverArtifactTypeId);
            _ecmImageScrollList = ecmImageScrollList;
        }

        public ICommand LoadBigImageCommand { get; private set; }

        /// <summary>
        /// Builds the whole layout as a one-column main grid. Its Auto row 0 sizes to the 50-unit
        /// top bar, and its Star row 1 gives the body all remaining height. CreateTopBar runs
        /// before CreateBody because CreateBody raises _topGrid above the body, which needs the bar
        /// already added.
        /// </summary>
        private void CreateUI ()
        {
            CreateBackground ();
            _mainGrid = new SDPGrid (0) {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            _mainGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) });
            CreateTopBar ();
            CreateBody ();

            AddMainGrid (_mainGrid);
        }

        private void CreateBackground ()
        {
            SetBottomInsetAreaBackgroundColor (SDPColorMaker.GetWhiteColor ());
        }

        /// <summary>
        /// Three star columns in a 1:2:1 ratio split the bar width before spacing. On a 400-wide
        /// screen, the back and delete columns get about 100 each and the title about 200. The
        /// single row is fixed at 50 units.
        /// </summary>
        private void CreateTopBar ()
        {
            _topGrid = new SDPGrid (0) {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _topGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
            _topGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (2, GridUnitType.Star) });
            _topGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
            _topGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (50, GridUnitType.Absolute) });

            _mainGrid.Children.Add (_topGrid, 0, 0);

            // The glyph is drawn with the FontAwesome solid face set just below; without
            // SetFontAwesomeFont the code point would render in the default font. The left margin
            // is 3% of screen width, e.g. 12 on a 400-wide screen.
            SDPLabel backIcon = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = "\uF060",
                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness (App.PageManager.ScreenWidth * 0.03, 0, 0, 0),
                FontSize = SDPLabel.ExtraLarge ()
            };
            backIcon.SetFontAwesomeFont (SDPLabel.FontAwesome.Solid);
            TapGestureRecognizer backIconTgr = new TapGestureRecognizer ();
            // A back tap goes through GoBack, so the cached images are cleared before the page is
            // popped.
            backIconTgr.Tapped += (object sender, System.EventArgs e) => {
                GoBack ();
            };
            backIcon.GestureRecognizers.Add (backIconTgr);

            // The title sits in the wide middle column, with padding of 2% of screen width on
            // every side.
            SDPLabel titleLabel = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = _title,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = SDPLabel.Normal (),
                TextColor = SDPColorMaker.GetWhiteColor (),
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness (App.PageManager.ScreenWidth * 0.02),
                Margin = new Thickness (0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };

            // Right-aligned in the third column, with a horizontal margin of 3% of screen width on
            // both sides.
            SDPLabel deleteIcon = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = "\uF2ED",
                HeightRequest = 25,
                WidthRequest = 25,
                TextColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness (App.PageManager.ScreenWidth * 0.03, 0),
                FontSize = SDPLabel.ExtraLarge ()
            };
            deleteIcon.SetFontAwesomeFont (SDPLabel.FontAwesome.Solid);
            TapGestureRecognizer deleteIconTgr = new TapGestureRecognizer ();
            // The handler reads _selectedImage when tapped, not when the bar was built, so after
            // Previous or Next it deletes the photo currently on screen.
            deleteIconTgr.Tapped += (object sender, System.EventArgs e) => {
                DeleteImage (_selectedImage);
            };
            deleteIcon.GestureRecognizers.Add (deleteIconTgr);

            _topGrid.Children.Add (backIcon, 0, 0);
            _topGrid.Children.Add (titleLabel, 1, 0);
            _topGrid.Children.Add (deleteIcon, 2, 0);

            _mainGrid.Children.Add (_topGrid, 0, 0);
        }

        /// <summary>
        /// Body grid rows, top to bottom, are a 1-unit white divider, the Previous/Next panel, the
        /// scrolling image area and the footer hint. A final Star row takes the leftover height so
        /// the Auto rows keep their natural sizes.
        /// </summary>
        private void CreateBody ()
        {
            _bodyGrid = new SDPGrid (0) {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey (),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            BoxView topLine = new BoxView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetWhiteColor (),
                Margin = new Thickness (0)
            };

            _bodyGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Absolute) });
            _bodyGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
            _bodyGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
            _bodyGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) });
            _bodyGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) });

            _bodyGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });

            #region _previousImageButton
            SDPLabel previousIcon = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = "\uF137",
                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness (App.PageManager.ScreenWidth * 0.01, 0),
                FontSize = SDPLabel.ExtraLarge ()
            };
            previousIcon.SetFontAwesomeFont (SDPLabel.FontAwesome.Solid);
            // The leading space separates the text from the icon placed before it. The Next label
            // has a trailing space instead, because its icon comes after the text.
            SDPLabel previousLabel = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = $" Previous",
                CharacterSpacing = 1.5,
                TextColor = SDPColorMaker.GetWhiteColor (),
                FontSize = SDPLabel.Normal (),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            StackLayout previousStackLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness (0, 10),
                Orientation = StackOrientation.Horizontal
            };
            previousStackLayout.Children.Add (previousIcon);
            previousStackLayout.Children.Add (previousLabel);
            // Each button is half the screen width minus 10, e.g. 190 on a 400-wide screen, so
            // both buttons plus the 5-unit spacing of their row fit side by side.
            _previousImageButton = new SDPFrame (0, ObjectIdentifierTypes.None) {
                HasShadow = false,
                BorderColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                CornerRadius = 5,
                HeightRequest = 40,
                WidthRequest = App.PageManager.ScreenWidth / 2 - 10,
                MinimumHeightRequest = 40,
                MinimumWidthRequest = App.PageManager.ScreenWidth / 2 - 10,
                Content = previousStackLayout,
                Padding = new Thickness (0)
            };
            #endregion

            #region _nextImageButton
            SDPLabel nextIcon = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = "\uF138",
                HeightRequest = 28,
                WidthRequest = 28,
                TextColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness (App.PageManager.ScreenWidth * 0.01, 0),
                FontSize = SDPLabel.ExtraLarge ()
            };
            nextIcon.SetFontAwesomeFont (SDPLabel.FontAwesome.Solid);
            SDPLabel nextLabel = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = $"Next ",
                CharacterSpacing = 1.5,
                TextColor = SDPColorMaker.GetWhiteColor (),
                FontSize = SDPLabel.Normal (),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            StackLayout nextStackLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness (0, 10),
                Orientation = StackOrientation.Horizontal
            };
            // The label is added before the icon so the arrow sits on the outer right edge,
            // mirroring the Previous button.
            nextStackLayout.Children.Add (nextLabel);
            nextStackLayout.Children.Add (nextIcon);
            _nextImageButton = new SDPFrame (0, ObjectIdentifierTypes.None) {
                HasShadow = false,
                BorderColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                CornerRadius = 5,
                HeightRequest = 40,
                WidthRequest = App.PageManager.ScreenWidth / 2 - 10,
                MinimumHeightRequest = 40,
                MinimumWidthRequest = App.PageManager.ScreenWidth / 2 - 10,
                Content = nextStackLayout,
                Padding = new Thickness (0)
            };

            StackLayout prevNextBtnStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HeightRequest = 60,
                MinimumHeightRequest = 60,
                Margin = new Thickness (0, 5, 0, 0),
                Padding = new Thickness (0, 5),
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                            _previousImageButton,
                            _nextImageButton
                        }
            };
            #endregion

            // Starts as a single space and gets its real text from SetScrollButtons after the
            // first load.
            _imageIndexLabel = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = $" ",
                TextColor = SDPColorMaker.GetWhiteColor (),
                FontSize = SDPLabel.Medium (),
                Padding = new Thickness (0, 0, 0, 0),
                Margin = new Thickness (0, 5, 0, 5),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };


            prevNextStack = new StackLayout {
                Margin = new Thickness (0),
                Orientation = StackOrientation.Vertical,
                TranslationY = 0,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children = {
                            prevNextBtnStack,
                            _imageIndexLabel
                        }
            };
            // Starts shifted 100 units up and is slid down to its place by the TranslateTo at the
            // end of CreateBody.
            prevNextFrame = new Frame {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                TranslationY = -100,
                IsClippedToBounds = false,
                Padding = 0,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 5,
                Content = prevNextStack
            };

            // Taps are attached to the whole frames rather than the labels, so tapping anywhere on
            // a button scrolls. Dimmed buttons keep their recognizers, and the bounds checks in
            // ScrollImage make a tap at either end do nothing.
            TapGestureRecognizer previousTgr = new TapGestureRecognizer ();
            previousTgr.Tapped += (object sender, System.EventArgs args) => ScrollImage (Direction.Backward);
            TapGestureRecognizer nextTgr = new TapGestureRecognizer ();
            nextTgr.Tapped += (object sender, System.EventArgs args) => ScrollImage (Direction.Forward);
            _nextImageButton.GestureRecognizers.Add (nextTgr);
            _previousImageButton.GestureRecognizers.Add (previousTgr);

            _imageStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness (App.PageManager.ScreenWidth * 0.02),
                Margin = new Thickness (0, App.PageManager.ScreenWidth * 0.03),
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = SDPColorMaker.GetTranslucentWhiteColor ()
            };

            // Only the image stack scrolls; the top bar, the Previous/Next panel and the footer
            // stay fixed in their grid rows.
            _MainScrollingView = new ScrollView {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness (0),
                Margin = new Thickness (0),
                BackgroundColor = SDPColorMaker.GetWhiteColor (),
                Content = _imageStack
            };

            SDPLabel label = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = "Pinch to Zoom",
                Margin = new Thickness (0, App.PageManager.ScreenWidth * 0.03),
                Padding = new Thickness (0, 5),
                BackgroundColor = SDPColorMaker.GetTransparentColor (),
                TextColor = SDPColorMaker.GetDarkGreyColor (),
                FontSize = SDPLabel.Small (),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.None
            };

            StackLayout footerStack = new StackLayout {
                Children = {
                        label
                        }
            };

            // Children are placed by row: the scroll view in row 2, the footer in row 3, the
            // divider in row 0, and the Previous/Next frame in row 1, added last of the body
            // children.
            _bodyGrid.Children.Add (_MainScrollingView, 0, 2);
            _bodyGrid.Children.Add (footerStack, 0, 3);
            _bodyGrid.Children.Add (topLine, 0, 0);
            _mainGrid.Children.Add (_bodyGrid, 0, 1);
            _bodyGrid.Children.Add (prevNextFrame, 0, 1);

            _imageStack.FadeTo (1, 450, Easing.SinOut);

            // Raising _topGrid keeps the top bar drawn above the body. The Previous/Next frame,
            // which starts 100 units up, therefore slides out from under the bar rather than over
            // it.
            _mainGrid.RaiseChild (_topGrid);
            // Moves the frame from -100 to its rest position over 350 ms. The animation is not
            // awaited, so CreateUI returns and loading begins while it runs.
            prevNextFrame.TranslateTo (0, 0, 350, Easing.SinIn);
        }

        /// <summary>
        /// Moves the selection one step in the given direction and loads the new photo; at either
        /// end the index is unchanged and nothing happens. With 3 photos and Index 2 selected,
        /// Forward leaves newIndex at 2. Backward gives 1, clears item 2's flag, sets item 1's,
        /// takes item 1's ArtifactGUID and loads it.
        /// </summary>
        private void ScrollImage (Direction direction)
        {
            // Expects exactly one item with Selected set. SingleOrDefault throws when more than
            // one is set, and with none the null result makes reading Index throw.
            var currentIndex = _ecmImageScrollList.Where (c => c.Selected).SingleOrDefault ().Index;

            var newIndex = currentIndex;
            if (currentIndex < _ecmImageScrollList.Count - 1 && direction == Direction.Forward) {
                newIndex = currentIndex + 1;
            }
            else if (currentIndex > 0 && direction == Direction.Backward) {
                newIndex = currentIndex - 1;
            }

            if (currentIndex != newIndex) {
                // Assigning Selected on the returned item changes the object held in the shared
                // list, so the caller sees the new selection. The old flag is cleared before the
                // new one is set, so exactly one item stays selected.
                _ecmImageScrollList.Where (e => e.Index == currentIndex).SingleOrDefault ().Selected = false;
                _ecmImageScrollList.Where (e => e.Index == newIndex).SingleOrDefault ().Selected = true;
                _selectedImage = _ecmImageScrollList.Where (e => e.Index == newIndex).SingleOrDefault ().ArtifactGUID;
                GetBigDriverImage ();
            }
        }

        /// <summary>
        /// Updates the counter and button opacity from the current selection. Dimming is a 350 ms
        /// fade to 0.4, while restoring sets opacity to 1.0 at once. Index 0 of 3 shows "Viewing 1
        /// of 3 Photos" with Previous dimmed. Index 2 of 3 shows "Viewing 3 of 3 Photos" with Next
        /// dimmed.
        /// </summary>
        private void SetScrollButtons ()
        {
            // A single photo dims both buttons and returns early, so the selection lookup below is
            // never reached in that case.
            if (_ecmImageScrollList.Count == 1) {
                _nextImageButton.FadeTo (0.4, 350, Easing.CubicInOut);
                _previousImageButton.FadeTo (0.4, 350, Easing.CubicInOut);
                _imageIndexLabel.Text = $"Viewing 1 of 1 Photos";
                return;
            }

            var currentIndex = _ecmImageScrollList.Where (c => c.Selected).SingleOrDefault ().Index;
            _currentImageIndex = (currentIndex + 1).ToString ();
            _totalImages = _ecmImageScrollList.Count.ToString ();
            _imageIndexLabel.Text = $"Viewing {_currentImageIndex} of {_totalImages} Photos";
            // Each branch restores the button on the other side to full opacity, because it may
            // have been dimmed while the selection was at the opposite end. With 2 photos, moving
            // from Index 1 to 0 restores Next and dims Previous.
            if (currentIndex == _ecmImageScrollList.Count - 1) {
                _previousImageButton.Opacity = 1.0;
                _nextImageButton.FadeTo (0.4, 350, Easing.CubicInOut);
            }
            else if (currentIndex == 0) {
                _nextImageButton.Opacity = 1.0;
                _previousImageButton.FadeTo (0.4, 350, Easing.CubicInOut);
            }
            else {
                _nextImageButton.Opacity = 1.0;
                _previousImageButton.Opacity = 1.0;
            }
        }

        /// <summary>
        /// Shows the photo named by _selectedImage by hiding every child of _imageStack, then
        /// showing the child whose AutomationId matches, or fetching it when none does.
        /// SetScrollButtons runs immediately in both cases, so the counter and buttons update
        /// before a fetched image arrives.
        /// </summary>
        void GetBigDriverImage ()
        {
            // Local helper so the error callback passed to the API can await the alert. The exception
            // path ends here too, so the HUD of the request is hidden on every failure.
            async Task onError ()
            {
                HideHUD ();
                await MakeAlert ("Error Loading Image", "There was an error while loading the photo. Please try again");
            }

            // Hiding every child first means that afterwards at most the matching one is visible,
            // whichever photo was shown before.
            foreach (View image in _imageStack.Children) {
                image.IsVisible = false;
            }

            // The lookup expects at most one child per GUID, since SingleOrDefault throws if two
            // share it. An empty stack skips the search and counts as a miss.
            View view = _imageStack.Children.Count > 0 ? _imageStack.Children.Where (i => i.AutomationId == _selectedImage).SingleOrDefault () : null;
            if (view == null) {
                // Cache miss: the photo is fetched. Its GUID is kept for the image, since the
                // selection may have moved on when it arrives. A null result adds no image.
                var imageGuid = _selectedImage;
                // The success callback receives the image record, whose FileData bytes back the
                // new image. The call's result is not awaited, and ShowHUD runs after the request
                // is started.
                SDPAPI.GetDriverImage ((driverImage) => {
                    if (driverImage == null) {
                        HideHUD ();
                        return;
                    }
                    byte [] imageData = driverImage.FileData;
                    // Width is the screen width minus 10, e.g. 390 on a 400-wide screen. AspectFit
                    // with DownsampleToViewSize scales the photo to fit that width without
                    // cropping.
                    bigImage = new CachedImage {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Aspect = Aspect.AspectFit,
                        WidthRequest = App.PageManager.ScreenWidth - 10,
                        DownsampleToViewSize = true,
                        RetryCount = 5,
                        CacheDuration = TimeSpan.FromDays (30),
                        LoadingPlaceholder = "loading.png",
                        ErrorPlaceholder = "error.png",
                        FadeAnimationEnabled = false,
                        BitmapOptimizations = false,
                        AutomationId = imageGuid,
                        IsVisible = imageGuid == _selectedImage
                    };
                    // FromStream takes a factory, so each time the source is opened a new
                    // MemoryStream is made over the same byte array. A single stream would be
                    // spent after its first read.
                    bigImage.Source = ImageSource.FromStream (() => new System.IO.MemoryStream (imageData));


                    // A new image is visible only while it is still the selected photo. The earlier
                    // hide loop has already run, so only this image shows.
                    _imageStack.Children.Add (bigImage);
                    HideHUD ();
                }, async () => await onError (), async (ex, act) => await HandleException(ex, act), imageGuid);
                ShowHUD (false);
            }
            else {
                // Cache hit: no request is made and no HUD is shown; the existing image is just
                // made visible again.
                view.IsVisible = true;
            }
            SetScrollButtons ();

        }

        /// <summary>
        /// Asks for confirmation, then sends the delete for the given GUID. On success it sets
        /// App.PageManager.ReloadImages and leaves through GoBack. On failure it hides the HUD and
        /// shows an error while staying on the page. Being async void, it cannot be awaited by the
        /// tap handler that calls it.
        /// </summary>
        private async void DeleteImage (string selectedImage)
        {
            // DisplayAlert returns true only for the accept button, here "Delete". Cancel returns
            // false and ends the method without any request.
            if (await DisplayAlert ("File Will Be Deleted", "Are you sure you want to delete photo?", "Delete", "Cancel")) {
                // Tracked once confirmed, so a cancelled delete is not counted.
                Analytics.TrackEvent("Photo Deleted");
                Action onFail = async () => {
                    HideHUD ();
                    await MakeAlert ("Error Deleting Photo", "There was an error while deleting the photo. Please try again");
                };
                Action onSuccess = async () => {
                    HideHUD ();
                    await MakeAlert ("", "Photo Successfully Deleted");
                    // The flag is set before GoBack pops this page, so it is already true when the
                    // previous page appears again.
                    App.PageManager.ReloadImages = true;
                    GoBack ();
                };
                // The HUD shown here is hidden in both onSuccess and onFail.
                ShowHUD (false);
                // Drivers are identified by ID and anyone else by "LastName, FirstName"; e.g.
                // LastName "L" and FirstName "F" give "L, F".
                var userName = App.CredentialManager.CurrentUser.IsDriver ? App.CredentialManager.CurrentUser.ID : App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;
                // createdBy is always the "LastName, FirstName" string built from the current
                // user, for drivers too.
                var createdBy = App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;
                await SDPAPI.DeleteDriverImage(onSuccess, onFail, async (ex, act) => await HandleException(ex, act), selectedImage, userName, createdBy);
            }
        }

        /// <summary>
        /// Maps the artifact type to the top-bar title. Any value without a case returns an empty
        /// string, which leaves the title blank.
        /// </summary>
        private string GetDriverArtifactTypesName (DriverArtifactTypes artifactTypeID)
        {
            switch (artifactTypeID) {
            case DriverArtifactTypes.LotEntryParking:
                return "Lot Entry/Parking";
            case DriverArtifactTypes.DriverDeliverySuggestion:
                return "Driver Delivery Suggestions";
            case DriverArtifactTypes.Safety:
                return "Safety";
            case DriverArtifactTypes.Other:
                return "Other";
            default:
                return "";
            }
        }

        /// <summary>
        /// Clearing the stack first removes every cached image view before the page is popped.
        /// PopAsync is started but not awaited.
        /// </summary>
        private void GoBack ()
        {
            _imageStack.Children.Clear ();
            Navigation.PopAsync ();
        }

        /// <summary>
        /// Layout and load run on each appearance, and CreateBody replaces _imageStack, so images
        /// cached during an earlier appearance are not reused. CreateUI must come first because
        /// GetBigDriverImage and SetScrollButtons use the stack, buttons and counter label it
        /// creates.
        /// </summary>
        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            CreateUI ();
            GetBigDriverImage ();
        }

        /// <summary>
        /// Step direction for ScrollImage, chosen by which button frame was tapped.
        /// </summary>
        public enum Direction : byte
        {
            Forward, Backward
        }
    }
}
