/*
 * Shows one stop's details and four note-and-photo sections: LotEntryParking,
 * DriverDeliverySuggestion, Safety and Other, held in the A, B, C and D fields. The constructor
 * captures the stop's ids, decides whether comments are visible, and starts Initialize without
 * waiting for it. Initialize fetches the next route, the next route stop and the artifact list,
 * builds the UI, then draws thumbnails. App.PageManager.ReloadImages and
 * _reloadDriverArtifactTypeId are shared state: the flag is set in the constructor and on
 * cancelling a note edit, and cleared after each redraw, while the field picks which section is
 * redrawn. EditDriverComment and CancelDriverComment must run in pairs, because they shift the
 * content grid by opposite offsets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;

using evlabex._Models;
using evlabex._Logic;
using evlabex._Helpers;
using evlabex._CustomViewElements;
using evlabex._Scenes.Common;
using evlabex._Scenes.Locations;
using evlabex._Scenes.Training;

namespace evlabex._Scenes.Routes
{
    public partial class SDPStopDetailsPage : SDPContentPage
    {
        #region Properties

            /// <summary>
            /// Moved up by 100 in EditDriverComment and back down by 100 in CancelDriverComment, so
            /// its offset is restored only when each edit is followed by a cancel; two edits in a
            /// row leave it at -200.
            /// </summary>
            private SDPGrid _contentGrid = new SDPGrid(0);
            private readonly SDPLocation _location;
            private readonly SDPRoute _parentRoute;
            /// <summary>
            /// Set by Initialize: fetched when the stop's RouteId is above zero, otherwise a new
            /// empty SDPRoute.
            /// </summary>
            private SDPRoute _nextRouteToCurrentLocation;
            /// <summary>
            /// Set by Initialize, and fetched with (0, 0) whenever no next route was found.
            /// </summary>
            private SDPStop _nextRouteStopToCurrentLocation;

            /// <summary>
            /// Parsed from the stop's TalmemexCenterNumber text with int.Parse, so that text must
            /// hold a plain integer or construction throws.
            /// </summary>
            private readonly int _centerNumber;
            private readonly int _billTo;
            private readonly int _shipTo;

            /// <summary>
            /// True for every non-driver user, and for a driver only when they are the route's
            /// assigned driver or helper.
            /// </summary>
            private readonly bool _driverCommentsVisible;
            
            private SDPGrid _mainGrid;
            private SDPTabbedView _parentTabbedView;
            private PullToRefreshLayout _refreshView;

            /// <summary>
            /// Artifacts and their notes for this center, bill-to and ship-to; CancelDriverComment
            /// restores editor text from it and then fetches it again.
            /// </summary>
            private List<SDPArtifact> _artifactList;
            /// <summary>
            /// Thumbnail stacks A to D hold the LotEntryParking, DriverDeliverySuggestion, Safety
            /// and Other sections, in that order, matching the switches in
            /// DrawDriverArtifactThumbnails.
            /// </summary>
            private StackLayout _imageList_A;
            private StackLayout _imageList_B;
            private StackLayout _imageList_C;
            private StackLayout _imageList_D;
        
            /// <summary>
            /// Per-section lists with one ECMImageScroll entry per drawn thumbnail, in drawing
            /// order; ClearImages replaces a section's list before it is redrawn, and each
            /// thumbnail holds a reference to its section's list.
            /// </summary>
            private List<ECMImageScroll> _imageListScroll_A;
            private List<ECMImageScroll> _imageListScroll_B;
            private List<ECMImageScroll> _imageListScroll_C;
            private List<ECMImageScroll> _imageListScroll_D;
        
            /// <summary>
            /// Hidden as soon as their section's draw task has been started.
            /// </summary>
            private SDPLabel aLoadingLabel;
            private SDPLabel bLoadingLabel;
            private SDPLabel cLoadingLabel;
            private SDPLabel dLoadingLabel;
        
            /// <summary>
            /// Section titles; GoToCameraPage passes the matching label's text as the gallery
            /// title.
            /// </summary>
            private SDPLabel aLabel;
            private SDPLabel bLabel;
            private SDPLabel cLabel;
            private SDPLabel dLabel;

            private StackLayout aStack;
            private StackLayout bStack;
            private StackLayout cStack;
            private StackLayout dStack;

            /// <summary>
            /// Save and cancel stacks, faded in when a note edit starts and faded out when it is
            /// cancelled.
            /// </summary>
            private StackLayout aButtonStack;
            private StackLayout bButtonStack;
            private StackLayout cButtonStack;
            private StackLayout dButtonStack;
        
            /// <summary>
            /// Hidden while that section's note is being edited and shown again on cancel.
            /// </summary>
            private SDPLabel aLastUpdatedLabel;
            private SDPLabel bLastUpdatedLabel;
            private SDPLabel cLastUpdatedLabel;
            private SDPLabel dLastUpdatedLabel;

            /// <summary>
            /// All four are hidden together while any note is being edited and shown again once the
            /// cancel has finished its redraw.
            /// </summary>
            private StackLayout aTopButtonStack;
            private StackLayout bTopButtonStack;
            private StackLayout cTopButtonStack;
            private StackLayout dTopButtonStack;
        
            /// <summary>
            /// Read-only except between EditDriverComment and CancelDriverComment for their
            /// section; on cancel their text is reset to the saved note, URI-unescaped.
            /// </summary>
            private Editor aEditor;
            private Editor bEditor;
            private Editor cEditor;
            private Editor dEditor;

            private SDPTrainingPopUpPage _locationDetailsTrainingModalTen;
            private SDPTrainingPopUpPage _locationDetailsTrainingModalEleven;
            private SDPTrainingPopUpPage _locationDetailsTrainingModalTwelve;

            /// <summary>
            /// The add-images page pushed most recently; replaced on each GoToCameraPage call.
            /// </summary>
            SDPAddImagesModalPage cameraPage;
            /// <summary>
            /// Section that AddThumbnailsToPage clears and redraws. It keeps the enum's default
            /// value until GoToBigImagePage or GoToCameraPage sets it, and a value that is neither
            /// All nor one of the four sections leaves every section untouched.
            /// </summary>
            DriverArtifactTypes _reloadDriverArtifactTypeId;

            /// <summary>
            /// Set by CreateUI once the controls exist; OnAppearing and Initialize redraw
            /// thumbnails only after that.
            /// </summary>
            bool _PageLoaded;
        #endregion

        public SDPStopDetailsPage(SDPLocation location, SDPRoute parentRoute, SDPTabbedView tabbedView)
        {
            // Hides the navigation bar and makes back pop this page. ReloadImages is set so that
            // the first draw after CreateUI is not skipped.
            NavigationPage.SetHasNavigationBar(this, false);
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;
            App.PageManager.ReloadImages = true;

            _parentTabbedView = tabbedView;
            _location = location;
            _billTo = _location.Stop.BillTo;
            _shipTo = _location.Stop.ShipTo;
            _centerNumber = int.Parse(_location.Stop.TalmemexCenterNumber);
            _parentRoute = parentRoute;

            // Driver users see comments only on routes where they are the assigned driver or
            // helper; any other user always sees them.
            if (App.CredentialManager.CurrentUser.IsDriver)
            {
                if (App.CredentialManager.CurrentUser.ID == _parentRoute.AssignedDriverEmployeeId ||
                    App.CredentialManager.CurrentUser.ID == _parentRoute.AssignedHelperEmployeeId)
                {
                    _driverCommentsVisible = true;
                }
                else
                {
                    _driverCommentsVisible = false;
                }
            }
            else
            {
                _driverCommentsVisible = true;
            }
            

            // Initialize is async void, so the constructor returns, and the page can appear,
            // before the data loads and the UI is built.
            Initialize();

            Analytics.TrackEvent("Stop Details Page");
        }

        #region Overrides

            /// <summary>
            /// async void override, so the framework does not wait for the redraw. While Initialize
            /// is still awaiting, _PageLoaded is false and this does nothing, and Initialize then
            /// does the first draw itself. Later appearances redraw only when ReloadImages has been
            /// set true again, since AddThumbnailsToPage clears it.
            /// </summary>
            protected override async void OnAppearing()
            {
                base.OnAppearing();

                if (_PageLoaded)
                {
                    if (App.PageManager.ReloadImages)
                    {
                        await AddThumbnailsToPage();
                    }
                }

            }

            /// <summary>
            /// Only calls the base; nothing is released when the page is hidden.
            /// </summary>
            protected override void OnDisappearing()
            {
                base.OnDisappearing();
            }
        #endregion

        #region Controller Methods
            /// <summary>
            /// Loads data in a fixed order before drawing: next route, then next route stop, then
            /// artifacts, then the UI. Example: a stop with RouteId 12 whose next route is found
            /// queries the next stop with its RoutePlanId and center number. With RouteId 0, or
            /// with no route found, the stop query gets (0, 0).
            /// </summary>
            private async void Initialize()
            {
                // The HUD covers the awaited fetches and is hidden before CreateUI runs.
                ShowHUD(false);
                if (_location.Stop.RouteId > 0)
                {
                    _nextRouteToCurrentLocation = await GetNextRouteToCurrentLocation(_location.Stop.RouteId, int.Parse(_location.Stop.TalmemexCenterNumber));

                    if (_nextRouteToCurrentLocation != null)
                    {
                        _nextRouteStopToCurrentLocation = await GetNextRouteStopToCurrentLocation(_location.Stop.RoutePlanId, int.Parse(_location.Stop.TalmemexCenterNumber));
                    }
                    else
                    {
                        _nextRouteStopToCurrentLocation = await GetNextRouteStopToCurrentLocation(0, 0);
                    }

                }
                else {
                    _nextRouteToCurrentLocation = new SDPRoute();
                    _nextRouteStopToCurrentLocation = await GetNextRouteStopToCurrentLocation(0, 0);
                }

                _artifactList = await GetDriverArtifactsForCurrentLocation(int.Parse(_location.Stop.TalmemexCenterNumber), _billTo, _shipTo);

                HideHUD();
                
                // CreateUI sets _PageLoaded, so the _PageLoaded check below is true at this point.
                CreateUI();

                // _refreshView is dereferenced here, so it has to be assigned by the time CreateUI
                // returns.
                _refreshView.IsPullToRefreshEnabled = true;
                _refreshView.IsRefreshing = false;

                // This is the first thumbnail draw, unless ReloadImages was cleared after the
                // constructor set it.
                if (_PageLoaded)
                {
                    if (App.PageManager.ReloadImages)
                    {
                        await AddThumbnailsToPage();
                    }
                }

                // Pushes the first training modal only in training mode, and only while slot 9 of
                // the training progress array is still false.
                if (App.CredentialManager.CurrentUser.InTrainingMode && !SDPTrainingVM.TrainingProgressArray[9])
                {
                    await PushModalTen();
                }
            }
        #endregion

        #region Artifact Image Methods
            /// <summary>
            /// Defaults to All. For each matching section it removes the thumbnail views if the
            /// stack exists and gives the section a new empty scroll list, so redrawn entries start
            /// again at index 0; sections that don't match keep both.
            /// </summary>
            private void ClearImages(DriverArtifactTypes driverArtifactTypes = DriverArtifactTypes.All)
            {
                if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.LotEntryParking)
                {

                    if (_imageList_A != null)
                    {
                        if (_imageList_A.Children.Count > 0)
                        {
                            _imageList_A.Children.Clear();
                        }
                    }

                    // A new list rather than Clear(), so the images just removed keep referring to
                    // the old list.
                    _imageListScroll_A = new List<ECMImageScroll>();
                }

                if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.DriverDeliverySuggestion)
                {
                    if (_imageList_B != null)
                    {
                        if (_imageList_B.Children.Count > 0)
                        {
                            _imageList_B.Children.Clear();
                        }
                    }

                    _imageListScroll_B = new List<ECMImageScroll>();
                }

                if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.Safety)
                {
                    if (_imageList_C != null)
                    {
                        if (_imageList_C.Children.Count > 0)
                        {
                            _imageList_C.Children.Clear();
                        }
                    }

                    _imageListScroll_C = new List<ECMImageScroll>();
                }

                if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.Other)
                {
                    if (_imageList_D != null)
                    {
                        if (_imageList_D.Children.Count > 0)
                        {
                            _imageList_D.Children.Clear();
                        }
                    }

                    _imageListScroll_D = new List<ECMImageScroll>();
                }

            }
            /// <summary>
            /// Marks exactly one entry of the section's scroll list as selected, records the
            /// section for the redraw on return, then pushes the big-image page with the same list.
            /// SingleOrDefault throws if more than one entry is already selected, and the second
            /// lookup needs exactly one entry whose ArtifactGUID equals bigImageId.
            /// </summary>
            private async Task GoToBigImagePage(string bigImageId, DriverArtifactTypes driverArtifactTypeId, List<ECMImageScroll> ecmImageScrollList)
            {
                var selected = ecmImageScrollList.Where(c => c.Selected).SingleOrDefault();
                if (selected != null)
                {
                    selected.Selected = false;
                }
                ecmImageScrollList.Where(e => e.ArtifactGUID == bigImageId).SingleOrDefault().Selected = true;
                // OnAppearing redraws only this section after returning, if ReloadImages is set.
                _reloadDriverArtifactTypeId = driverArtifactTypeId;
                var bigImagePage = new SDPBigImageModalPage(bigImageId, driverArtifactTypeId, ecmImageScrollList);
                await Navigation.PushAsync(bigImagePage);
            }

            /// <summary>
            /// Takes the gallery title from the section's label and records the section for the
            /// redraw on return. For a value outside the four sections, such as All, the title
            /// stays empty and the previous _reloadDriverArtifactTypeId is passed on.
            /// </summary>
            private async Task GoToCameraPage(DriverArtifactTypes sectionType)
            {

                var galleryTitle = "";
                switch (sectionType)
                {
                    case DriverArtifactTypes.LotEntryParking:

                    galleryTitle = aLabel.Text;

                        _reloadDriverArtifactTypeId = DriverArtifactTypes.LotEntryParking;
                    break;

                    case DriverArtifactTypes.DriverDeliverySuggestion:

                    
                    
                        galleryTitle = bLabel.Text;

                        _reloadDriverArtifactTypeId = DriverArtifactTypes.DriverDeliverySuggestion;
                    break;

                    case DriverArtifactTypes.Safety:

                        galleryTitle = cLabel.Text;

                        _reloadDriverArtifactTypeId = DriverArtifactTypes.Safety;
                    break;

                    case DriverArtifactTypes.Other:


                        galleryTitle = dLabel.Text;

                        _reloadDriverArtifactTypeId = DriverArtifactTypes.Other;
                    break;
                }

                // The section is passed as a byte cast of the enum, so it carries the enum's
                // numeric value.
                cameraPage = new SDPAddImagesModalPage(_location, galleryTitle, (byte) _reloadDriverArtifactTypeId);
                await Navigation.PushAsync(cameraPage);
    
            }

            /// <summary>
            /// Opens one section's note for editing: hides every top button stack, lifts the
            /// content grid by 100, hides the last-updated label, unlocks the editor, fades in its
            /// button stack over 250 ms and focuses the editor. CancelDriverComment for the same
            /// section undoes each of these steps.
            /// </summary>
            private async Task EditDriverComment(DriverArtifactTypes sectionType)
            {
                Analytics.TrackEvent("Driver Note - Add or Edited Started");
                EnableTopGridButtons(false);

                // Relative shift, undone only by the +100 in CancelDriverComment.
                _contentGrid.TranslationY -= 100;

                switch (sectionType)
                {
                    case DriverArtifactTypes.LotEntryParking:

                        aLastUpdatedLabel.IsVisible = false;
                        aEditor.IsReadOnly = false;
                        // Opacity reaches 1 before IsVisible is set, so the stack appears at full
                        // opacity.
                        await aButtonStack.FadeTo(1, 250);
                        aButtonStack.IsVisible = true;
                        aEditor.Focus();
                    break;

                    case DriverArtifactTypes.DriverDeliverySuggestion:

                        bLastUpdatedLabel.IsVisible = false;
                        bEditor.IsReadOnly = false;
                        await bButtonStack.FadeTo(1, 250);
                        bButtonStack.IsVisible = true;
                        bEditor.Focus();

                        break;

                    case DriverArtifactTypes.Safety:

                        cLastUpdatedLabel.IsVisible = false;
                        cEditor.IsReadOnly = false;
                        await cButtonStack.FadeTo(1, 250);
                        cButtonStack.IsVisible = true;
                        cEditor.Focus();

                    break;

                    case DriverArtifactTypes.Other:
                    dLastUpdatedLabel.IsVisible = false;
                    dEditor.IsReadOnly = false;
                    await dButtonStack.FadeTo(1, 250);
                    dButtonStack.IsVisible = true;
                    dEditor.Focus();
                    break;
                }
            } 
            
            /// <summary>
            /// Reverses EditDriverComment for one section: moves the grid back down by 100, locks
            /// the editor again, fades the button stack out over 250 ms and puts back the saved
            /// note. It then fetches the artifacts again, redraws thumbnails and shows the top
            /// buttons.
            /// </summary>
            private async Task CancelDriverComment(DriverArtifactTypes sectionType)
            {
                // Pairs with the -100 in EditDriverComment.
                _contentGrid.TranslationY += 100;

                switch (sectionType)
                {
                    case DriverArtifactTypes.LotEntryParking:

                        aLastUpdatedLabel.IsVisible = true;
                        aEditor.IsReadOnly = true;
                        // The fade finishes before IsVisible is cleared, so the stack stays
                        // visible while it fades.
                        await aButtonStack.FadeTo(0, 250);
                        aButtonStack.IsVisible = false;
                        // The saved note is put back in place of the unsaved edit.
                        aEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.LotEntryParking)?.Note ?? "");
                        break;
                    case DriverArtifactTypes.DriverDeliverySuggestion:

                        bLastUpdatedLabel.IsVisible = true;
                        bEditor.IsReadOnly = true;
                        await bButtonStack.FadeTo(0, 250);
                        bButtonStack.IsVisible = false;
                        // Saved notes are held URI-escaped, and a missing artifact of this type
                        // gives an empty editor. Example: a stored Gate%20B shows as Gate B.
                        bEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion)?.Note ?? "");
                        break;

                    case DriverArtifactTypes.Safety:

                        cLastUpdatedLabel.IsVisible = true;
                        cEditor.IsReadOnly = true;
                        await cButtonStack.FadeTo(0, 250);
                        cButtonStack.IsVisible = false;
                        cEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety)?.Note ?? "");
                        break;

                    case DriverArtifactTypes.Other:
                        dLastUpdatedLabel.IsVisible = true;
                        dEditor.IsReadOnly = true;
                        await dButtonStack.FadeTo(0, 250);
                        dButtonStack.IsVisible = false;
                        dEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other)?.Note ?? "");
                        break;
                }


                // The artifact list is fetched again after cancelling (the list already held is
                // kept when that fails). ReloadImages is forced to true first, and the redraw
                // covers only the section in _reloadDriverArtifactTypeId, not necessarily
                // sectionType.
                _artifactList = await GetDriverArtifactsForCurrentLocation(_centerNumber, _billTo, _shipTo) ?? _artifactList;

                App.PageManager.ReloadImages = true;

                await AddThumbnailsToPage();

                // Shown again only after the fetch and redraw have completed.
                EnableTopGridButtons(true);
            } 
        #endregion

        #region  View Component Drawing and Events
            /// <summary>
            /// Clears and redraws the sections chosen by _reloadDriverArtifactTypeId, with one draw
            /// task per section running together. It then hides the HUD and clears ReloadImages, so
            /// OnAppearing skips until the flag is set again. Example: after GoToCameraPage for
            /// Safety, only section C is cleared and redrawn.
            /// </summary>
            private async Task AddThumbnailsToPage()
            {
                ShowHUD(false);
                List<Task> tasks = new List<Task>();

                // This is a work around for clearing the images when the driver adds more images, if the driver where to delete images the 
                // clear would have to be done for the list of image controls, this could be it's own separate task being done to change pages. 
                ClearImages(_reloadDriverArtifactTypeId);

                // The loading label is hidden as soon as the draw task starts, before its
                // thumbnails arrive.
                if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.LotEntryParking) { 
                    tasks.Add(DrawDriverArtifactThumbnails(_billTo, _shipTo, DriverArtifactTypes.LotEntryParking));
                    aLoadingLabel.IsVisible = false;
                }

                if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion) {
                    tasks.Add(DrawDriverArtifactThumbnails(_billTo, _shipTo, DriverArtifactTypes.DriverDeliverySuggestion));
                    bLoadingLabel.IsVisible = false;
                }
                
                if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.Safety) {
                    tasks.Add(DrawDriverArtifactThumbnails(_billTo, _shipTo, DriverArtifactTypes.Safety));
                    cLoadingLabel.IsVisible = false;
                }
                
                if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.Other) {
                    tasks.Add(DrawDriverArtifactThumbnails(_billTo, _shipTo, DriverArtifactTypes.Other));
                    dLoadingLabel.IsVisible = false;
                }

                // A draw that throws surfaces here, before HideHUD, so the HUD stays shown and
                // ReloadImages stays true.
                await Task.WhenAll(tasks);
                HideHUD();

                App.PageManager.ReloadImages = false;

            }

            /// <summary>
            /// Adds a 100 by 100 tappable image per fetched thumbnail, in ArtifactImageId order,
            /// plus a matching ECMImageScroll entry. The entry's Index is the image's position
            /// after sorting and its ArtifactGUID equals the image's AutomationId, which is how
            /// GoToBigImagePage finds the tapped image. Example: images with ids 7, 3 and 5 get
            /// Index 0, 1 and 2 for ids 3, 5 and 7.
            /// </summary>
            private async Task DrawDriverArtifactThumbnails(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId)
            {
                var ecmArtifactImagesList = await GetDriverArtifactThumbnails(billTo, shipTo, driverArtifactTypeId);
        
                // Only the first returned entry is used. A failed fetch (null), an empty result, or a
                // first entry with no images, leaves the section empty.
                if (ecmArtifactImagesList != null && ecmArtifactImagesList.Any() && ecmArtifactImagesList[0].Images.Any())
                {
                    ecmArtifactImagesList[0].Images = ecmArtifactImagesList[0].Images.OrderBy(l => l.ArtifactImageId).ToList();
            
            
                    for (int i = 0; i < ecmArtifactImagesList[0].Images.Count; i++)
                    {
                        var ecmImageModel = ecmArtifactImagesList[0].Images[i];
            
                                // Copied to a local so the stream factory captures the bytes; each
                                // load of the source opens a new MemoryStream over them.
                                byte[] tempImageData = ecmImageModel.FileData;
                                SDPCachedImage tappableImage = new SDPCachedImage
                                {

                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    Aspect = Aspect.AspectFill,
                                    DownsampleToViewSize = true,
                                    HeightRequest = 100,
                                    WidthRequest = 100,
                                    AutomationId = ecmImageModel.PrimaryArtifactImageGuid.ToString(),
                                    ArtifactType = driverArtifactTypeId,
                                    Source = ImageSource.FromStream(() => new System.IO.MemoryStream(tempImageData)),
                                    RetryCount = 5,
                                    CacheDuration = TimeSpan.FromDays(30),
                                    LoadingPlaceholder = "loading.png",
                                    ErrorPlaceholder = "error.png"

                                };
                        switch (driverArtifactTypeId)
                        {
                            case DriverArtifactTypes.LotEntryParking:
                                // The image holds the same list object that gets its entry on the
                                // next lines, so it sees every entry added later in this section.
                                tappableImage.ImageScroll = _imageListScroll_A;
                                _imageList_A.Children.Add(tappableImage);
                                
                                _imageListScroll_A.Add(new ECMImageScroll (){
                                    ArtifactGUID = tappableImage.AutomationId, 
                                    Index = i, 
                                    Selected = false
                                });
                                
                                var imageLotEntryParkingTap = new TapGestureRecognizer();

                                // Each section sends taps to the same Image_Tapped handler, and
                                // the image itself carries its section through ArtifactType.
                                imageLotEntryParkingTap.Tapped += (sender, e) => Image_Tapped(sender, e);

                                tappableImage.GestureRecognizers.Add(imageLotEntryParkingTap);
                                break;
                            case DriverArtifactTypes.DriverDeliverySuggestion:
                                tappableImage.ImageScroll = _imageListScroll_B;
                                _imageList_B.Children.Add(tappableImage);
                                _imageListScroll_B.Add(new ECMImageScroll(){
                                    ArtifactGUID = tappableImage.AutomationId, 
                                    Index = i,
                                    Selected = false
                                });

                                var imageDeliverySuggestionTap = new TapGestureRecognizer();

                                imageDeliverySuggestionTap.Tapped += (sender, e) => Image_Tapped(sender, e);

                                tappableImage.GestureRecognizers.Add(imageDeliverySuggestionTap);
                                break;
                            case DriverArtifactTypes.Safety:
                                tappableImage.ImageScroll = _imageListScroll_C;
                                _imageList_C.Children.Add(tappableImage);
                                _imageListScroll_C.Add(new ECMImageScroll(){
                                    ArtifactGUID = tappableImage.AutomationId, 
                                    Index = i,
                                    Selected = false
                                });

                                var imageSafetyTap = new TapGestureRecognizer();

                                imageSafetyTap.Tapped += (sender, e) => Image_Tapped(sender, e);

                                tappableImage.GestureRecognizers.Add(imageSafetyTap);
                                break;
                            case DriverArtifactTypes.Other:
                                tappableImage.ImageScroll = _imageListScroll_D;
                                _imageList_D.Children.Add(tappableImage);
                                _imageListScroll_D.Add(new ECMImageScroll(){
                                    ArtifactGUID = tappableImage.AutomationId, 
                                    Index = i,
                                    Selected = false
                                });

                                var imageOtherTap = new TapGestureRecognizer();

                                imageOtherTap.Tapped += (sender, e) => Image_Tapped(sender, e);

                                tappableImage.GestureRecognizers.Add(imageOtherTap);
                                break;
                        }
            
                    }
                }
            }

            
            /// <summary>
            /// Shows or hides all four top button stacks together; the default shows them.
            /// </summary>
            private void EnableTopGridButtons(bool enable = true)
            {
                aTopButtonStack.IsVisible = enable;
    
                bTopButtonStack.IsVisible = enable;
    
                cTopButtonStack.IsVisible = enable;
    
                dTopButtonStack.IsVisible = enable;
            } 

            /// <summary>
            /// Builds a one-column grid with an auto-height first row and a star row for the rest,
            /// fills it through CreateTopBar and CreateBody, and adds it to the page. _PageLoaded
            /// is set last, so thumbnail redraws never run before these controls exist.
            /// </summary>
            void CreateUI()
            {
                CreateBackground();

                _mainGrid = new SDPGrid(0){
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                _mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                CreateTopBar();
                CreateBody();
                AddMainGrid(_mainGrid);

                _PageLoaded = true;
            }
            /// <summary>
            /// Paints the bottom inset area in the theme grey.
            /// </summary>
            void CreateBackground()
            {
                SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeBackgroundGrey());
            }
        #endregion


    }
}
