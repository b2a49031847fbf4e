/*
 * Lets a driver take a photo or pick one from the gallery, preview it, and upload it for one note
 * section of a location. The constructor builds the whole view once. TakePhoto and ChoosePhoto
 * both pass their MediaFile to ShowPhoto, which stores the bytes in _fileData and the name in
 * _fileName and reveals the Save button. SavePhoto packs those bytes with the location, its stop
 * when known, the artifact type and the user into an ECMImageCreateModel, then sends it through
 * SDPAPI.AddDriverImage. On success it sets App.PageManager.ReloadImages and pops the page; Save
 * can only be tapped once _fileData holds a photo.
 */
using System;
using System.IO;
using evlabex._Helpers;
using evlabex._CustomViewElements;
using Xamarin.Forms;
using evlabex._Scenes.Common;
using evlabex._Logic;
using Microsoft.AppCenter.Analytics;
using evlabex._Models;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace evlabex._Scenes.Locations {
    /// <summary>
    /// Opened from the camera icon of a note section: the driver takes or chooses one photo and
    /// saves it to that section of the location.
    /// </summary>
    public class SDPAddImagesModalPage : SDPContentPage {
        /// <summary>
        /// _mainGrid, _topGrid and _bodyStack are built once by CreateUI. _photoImage and
        /// _saveButton are kept as fields so ShowPhoto can reveal them later.
        /// </summary>
        SDPGrid _mainGrid, _topGrid;
        StackLayout _bodyStack;
        Image _photoImage;
        SDPFrame _saveButton;
        SDPLocation _location;
        string _title;
        /// <summary>
        /// Passed unchanged into the upload model, so the image lands in the section the page was
        /// opened for.
        /// </summary>
        byte _driverArtifactTypeId;
        /// <summary>
        /// Holds the bytes of the last photo shown, for both the preview and the upload, until a
        /// newer photo replaces it.
        /// </summary>
        byte [] _fileData;
        string _fileName;

        /// <summary>
        /// title is shown in the top bar. location supplies the center, BillTo, ShipTo and the
        /// optional stop for both the file name and the upload.
        /// </summary>
        public SDPAddImagesModalPage (SDPLocation location, string title, byte driverArtifactTypeId)
        {
            _location = location;
            _title = title;
            _driverArtifactTypeId = driverArtifactTypeId;
            // The page draws its own top bar with a back icon, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar (this, false);
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;
            // Built once here rather than in OnAppearing, so a chosen photo is kept when the page
            // appears again after the camera or gallery closes.
            CreateUI ();
            Analytics.TrackEvent ("Add Photo Page");
        }

        /// <summary>
        /// Order matters: the grid and its rows must exist before CreateTopBar and CreateBody add
        /// children to rows 0 and 1.
        /// </summary>
        private void CreateUI ()
        {
            SetBottomInsetAreaBackgroundColor (SDPColorMaker.GetWhiteColor ());
            // Two rows: an Auto row that sizes to the 50-unit top bar, and a Star row that gives
            // the scrolling body the rest of the height.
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

        private void CreateTopBar ()
        {
            _topGrid = new SDPGrid (0) {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The two columns are in a 1:3 ratio, so on a 400-unit-wide screen the back icon's
            // column is 100 wide and the title's is 300.
            _topGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
            _topGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (3, GridUnitType.Star) });
            _topGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (50, GridUnitType.Absolute) });

            // The left margin is 3% of the screen width, which is 12 units on a 400-wide screen.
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
            // Tapping pops the page without uploading and without setting ReloadImages.
            backIconTgr.Tapped += (object sender, System.EventArgs e) => {
                GoBack ();
            };
            backIcon.GestureRecognizers.Add (backIconTgr);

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

            _topGrid.Children.Add (backIcon, 0, 0);
            _topGrid.Children.Add (titleLabel, 1, 0);

            _mainGrid.Children.Add (_topGrid, 0, 0);
        }

        private void CreateBody ()
        {
            SDPFrame takePhotoButton = CreateButton ("\uF030", "Take Photo", TakePhoto);
            SDPFrame choosePhotoButton = CreateButton ("\uF302", "Choose Photo", ChoosePhoto);
            // Save stays hidden until there is a photo to send.
            _saveButton = CreateButton ("\uF0C7", "Save", SavePhoto);
            _saveButton.IsVisible = false;

            StackLayout photoButtonStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Padding = new Thickness (0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                            takePhotoButton,
                            choosePhotoButton
                        }
            };

            // Hidden until ShowPhoto gives it a source. AspectFit scales the whole photo to the
            // requested width without cropping.
            _photoImage = new Image {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                WidthRequest = App.PageManager.ScreenWidth - 10,
                IsVisible = false
            };

            _bodyStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness (App.PageManager.ScreenWidth * 0.02),
                Children = {
                            photoButtonStack,
                            _photoImage,
                            _saveButton
                        }
            };

            // The ScrollView lets a tall photo and the Save button below it scroll into view.
            ScrollView scrollView = new ScrollView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetWhiteColor (),
                Content = _bodyStack
            };

            _mainGrid.Children.Add (scrollView, 0, 1);
        }

        /// <summary>
        /// Builds a dark blue rounded frame holding an icon label and a text label, centered side
        /// by side. The tap recognizer sits on the frame, so a tap anywhere on the button runs
        /// tapped.
        /// </summary>
        private SDPFrame CreateButton (string icon, string text, Action tapped)
        {
            SDPLabel iconLabel = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = icon,
                TextColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = SDPLabel.Large ()
            };
            iconLabel.SetFontAwesomeFont (SDPLabel.FontAwesome.Solid);
            SDPLabel textLabel = new SDPLabel (0, ObjectIdentifierTypes.None) {
                Text = text,
                CharacterSpacing = 1.5,
                TextColor = SDPColorMaker.GetWhiteColor (),
                FontSize = SDPLabel.Normal (),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            SDPFrame button = new SDPFrame (0, ObjectIdentifierTypes.None) {
                HasShadow = false,
                BorderColor = SDPColorMaker.GetWhiteColor (),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue (),
                CornerRadius = 5,
                HeightRequest = 40,
                Padding = new Thickness (0),
                Content = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = { iconLabel, textLabel }
                }
            };
            TapGestureRecognizer buttonTgr = new TapGestureRecognizer ();
            buttonTgr.Tapped += (object sender, System.EventArgs e) => {
                tapped ();
            };
            button.GestureRecognizers.Add (buttonTgr);
            return button;
        }

        private async void TakePhoto ()
        {
            Analytics.TrackEvent ("Add Photo Page: Take Photo Tapped");
            // Initialize must finish before the availability flags are read.
            await CrossMedia.Current.Initialize ();
            // Both a camera and photo-taking support are needed. Otherwise the user is told, and
            // the current preview and data stay as they were.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) {
                await MakeAlert ("No Camera", "No camera is available on this device.");
                return;
            }
            // The photo is saved in DriverImages as BillTo_ShipTo_timestamp.jpg, with the
            // timestamp written as yyyyMMddHHmmss. A numeric ShipTo is padded to three digits, so
            // BillTo 1234 and ShipTo 7 give a name starting 1234_007_. Medium size and quality 92
            // reduce the upload.
            MediaFile file = await CrossMedia.Current.TakePhotoAsync (new StoreCameraMediaOptions {
                Directory = "DriverImages",
                Name = $"{_location.BillTo}_{_location.ShipTo:000}_{DateTime.Now:yyyyMMddHHmmss}.jpg",
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 92
            });
            // A cancelled camera yields null, which ShowPhoto ignores.
            ShowPhoto (file);
        }

        private async void ChoosePhoto ()
        {
            Analytics.TrackEvent ("Add Photo Page: Choose Photo Tapped");
            await CrossMedia.Current.Initialize ();
            if (!CrossMedia.Current.IsPickPhotoSupported) {
                await MakeAlert ("Photos Not Supported", "Choosing a photo is not supported on this device.");
                return;
            }
            // Uses the same size and quality as a taken photo, so both paths produce comparable
            // uploads.
            MediaFile file = await CrossMedia.Current.PickPhotoAsync (new PickMediaOptions {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 92
            });
            ShowPhoto (file);
        }

        /// <summary>
        /// A null file means the user cancelled the camera or gallery; the page is left as it was.
        /// </summary>
        private void ShowPhoto (MediaFile file)
        {
            if (file == null) {
                return;
            }
            // The stream is read fully into memory so the file and its stream can be disposed
            // right here.
            using (file)
            using (Stream stream = file.GetStream ())
            using (MemoryStream memoryStream = new MemoryStream ()) {
                stream.CopyTo (memoryStream);
                _fileData = memoryStream.ToArray ();
            }
            // Only the file name, without its folder, goes into the upload model.
            _fileName = Path.GetFileName (file.Path);
            // The preview factory captures this local array rather than the field, and opens a
            // fresh MemoryStream on each call. The image can therefore reload after the original
            // stream is closed, and a later photo does not change this source.
            byte [] imageData = _fileData;
            _photoImage.Source = ImageSource.FromStream (() => new MemoryStream (imageData));
            _photoImage.IsVisible = true;
            // A new photo replaces the previous one in both the preview and _fileData, so Save
            // uploads only the latest.
            _saveButton.IsVisible = true;
        }

        private async void SavePhoto ()
        {
            // The event is logged on the tap, before the upload's outcome is known.
            Analytics.TrackEvent ("Photo Added");
            // Both callbacks close the HUD opened before the request. On failure the page stays
            // open with the photo, so Save can be tapped again.
            Action onFail = async () => {
                HideHUD ();
                await MakeAlert ("Error Saving Photo", "There was an error while saving the photo. Please try again");
            };
            Action onSuccess = async () => {
                HideHUD ();
                // The section this page was opened from is redrawn when the details page appears
                // again.
                App.PageManager.ReloadImages = true;
                await Navigation.PopAsync ();
            };

            // Drivers are recorded by their user ID, other users as "LastName, FirstName";
            // CreatedBy is always "LastName, FirstName".
            var userName = App.CredentialManager.CurrentUser.IsDriver ? App.CredentialManager.CurrentUser.ID : App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;
            var createdBy = App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;

            // The stop is only known when the location came with one (stop details, or a location
            // whose next route stop was loaded).
            ECMImageCreateModel imageModel = new ECMImageCreateModel {
                FileData = _fileData,
                TalmemexCenterNo = int.Parse (_location.TalmemexCenterNo),
                BillTo = _location.BillTo,
                ShipTo = _location.ShipTo,
                StopNumber = _location.Stop != null ? _location.Stop.StopNumber : 0,
                RoutePlanId = _location.Stop != null ? _location.Stop.RoutePlanId : 0,
                FileName = _fileName,
                DriverArtifactTypeId = _driverArtifactTypeId,
                UserName = userName,
                CreatedBy = createdBy
            };

            // The HUD stays up until onSuccess or onFail runs. Exceptions go to the page's
            // HandleException together with the action argument that AddDriverImage supplies.
            ShowHUD (false);
            await SDPAPI.AddDriverImage (imageModel, onSuccess, onFail, async (ex, act) => await HandleException (ex, act));
        }

        /// <summary>
        /// Unlike onSuccess, this does not set ReloadImages, so the details page is not asked to
        /// redraw.
        /// </summary>
        private void GoBack ()
        {
            Navigation.PopAsync ();
        }
    }
}
