/*
 * Shows one location's driver artifacts in four sections: lot entry/parking, driver delivery
 * suggestion, safety and other. Each section has a note editor and a row of image thumbnails. The
 * constructor starts Initialize, which loads the next route, the next stop and the artifact list,
 * then builds the UI and draws the thumbnails. After that, `_PageLoaded` and
 * `App.PageManager.ReloadImages` together decide whether OnAppearing redraws. Opening the camera
 * or big-image page, or editing a note, records a section in `_reloadDriverArtifactTypeId`, so
 * AddThumbnailsToPage clears and redraws only that section afterwards. Each section keeps a
 * StackLayout of image views and a parallel ECMImageScroll list, which ClearImages resets and
 * DrawDriverArtifactThumbnails refills in the same order.
 */
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using evlabex._CustomViewElements;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Training;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using evlabex._Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using evlabex._Logic;

namespace evlabex._Scenes.Locations
{
    public partial class SDPLocationDetailsPage : SDPContentPage
    {
        // *****************************************   //
        //                 START MEMBERS                 //
        // *****************************************   //
        #region members



        /// <summary>
        /// The main grid for SDPLocationDetailsPage View
        /// </summary>
        private SDPGrid _mainGrid;

        /// <summary>
        /// The top box grid for SDPLocationDetailsPage View
        /// </summary>
        private SDPGrid _topGrid;

        /// <summary>
        /// Pull to refresh layout of the page
        /// </summary>
        private PullToRefreshLayout _refreshView;


        /// <summary>
        /// The location this page was built for. Its BillTo, ShipTo and TalmemexCenterNo key every
        /// artifact and route fetch.
        /// </summary>
        private SDPLocation _location;
        /// <summary>
        /// Set by Initialize. When the location has no usable route, this is an empty SDPRoute
        /// instead of null.
        /// </summary>
        private SDPRoute _nextRouteToCurrentLocation;
        /// <summary>
        /// Set by Initialize. When no route was found, it is looked up with plan and center 0.
        /// </summary>
        private SDPStop _nextRouteStopToCurrentLocation;
        /// <summary>
        /// The center number as given by the location. It is parsed back to int when the artifact
        /// list is reloaded, so it has to be numeric text.
        /// </summary>
        private string _centerNumber;
        /// <summary>
        /// The bill-to number as plain decimal text, for example 1234 becomes "1234".
        /// </summary>
        private string _billTo;
        /// <summary>
        /// The ship-to number padded to three digits, for example 7 becomes "007". int.Parse later
        /// turns "007" back into 7, so the padding survives the round trip.
        /// </summary>
        private string _shipTo;
        public ObservableCollection<MediaFile> DriverImages = new ObservableCollection<MediaFile>();

        /// <summary>
        /// The artifacts (notes per section) for this location. CancelDriverComment restores editor
        /// text from this list and replaces it only when a refetch returns a non-null list.
        /// </summary>
        private List<SDPArtifact> _artifactList;

        // **************  Artifact Image Stacks :: START  **************  //
        private StackLayout _imageList_A;
        /// <summary>
        /// Each StackLayout in this group holds the thumbnail views for one section. ClearImages
        /// empties it and DrawDriverArtifactThumbnails refills it.
        /// </summary>
        private StackLayout _imageList_B;
        private StackLayout _imageList_C;
        private StackLayout _imageList_D;
        /// <summary>
        /// Each ECMImageScroll list holds one entry per thumbnail in its section, in display order,
        /// with the image GUID, its index and a selected flag. The list is handed to the big-image
        /// page. ClearImages replaces it with a new list instead of emptying the old one.
        /// </summary>
        private List<ECMImageScroll> _imageListScroll_A;
        private List<ECMImageScroll> _imageListScroll_B;
        private List<ECMImageScroll> _imageListScroll_C;
        private List<ECMImageScroll> _imageListScroll_D;
        // **************  Artifact Image Stacks ::  END   **************  //


        // ***********  Artifact Loading Labels for each Section :: START ***********  //
        private SDPLabel aLoadingLabel;
        /// <summary>
        /// These loading labels are hidden as soon as their section's thumbnail draw has been
        /// started in AddThumbnailsToPage.
        /// </summary>
        private SDPLabel bLoadingLabel;
        private SDPLabel cLoadingLabel;
        private SDPLabel dLoadingLabel;
        // ***********  Artifact Loading Labels for each Section ::  END  ***********  //

        // ***********  Artifact Section Headers For Form Reloading :: START ***********  //
        private SDPLabel aLabel;
        /// <summary>
        /// The header labels also supply the title of the camera page in GoToCameraPage.
        /// </summary>
        private SDPLabel bLabel;
        private SDPLabel cLabel;
        private SDPLabel dLabel;
        // ***********  Artifact Section Headers For Form Reloading :: END  ***********  //

        // ***********  Artifact Camera Content Views for each Section :: START  ***********  //
        private StackLayout aStack;
        private StackLayout bStack;
        private StackLayout cStack;
        private StackLayout dStack;
        // ***********  Artifact Camera Content Views for each Section :: END  ***********  //

        // ***********  Artifact Image Buttons for each Section :: START  ***********  //
        private StackLayout aButtonStack;
        /// <summary>
        /// The button stacks in this group are faded in and shown while a note is being edited, and
        /// faded out and hidden on cancel.
        /// </summary>
        private StackLayout bButtonStack;
        private StackLayout cButtonStack;
        private StackLayout dButtonStack;
        // ***********  Artifact Image Buttons for each Section :: END  ***********  //

        // ***********  Artifact Last Updated Labels for each Section :: START  ***********  //
        private SDPLabel aLastUpdatedLabel;
        /// <summary>
        /// The last-updated labels are hidden during note editing and shown again on cancel.
        /// </summary>
        private SDPLabel bLastUpdatedLabel;
        private SDPLabel cLastUpdatedLabel;
        private SDPLabel dLastUpdatedLabel;
        // ***********  Artifact Last Updated Labels for each Section :: END  ***********  //


        // ***********  Artifact Top Button Stacks for each Section :: START  ***********  //
        private StackLayout aTopButtonStack;
        /// <summary>
        /// EnableTopGridButtons hides all four top button stacks together while any note is being
        /// edited, so only one section can be in edit mode at a time.
        /// </summary>
        private StackLayout bTopButtonStack;
        private StackLayout cTopButtonStack;
        private StackLayout dTopButtonStack;
        // ***********  Artifact Top Button Stacks for each Section :: END  ***********  //

        // ***********  Artifact Editors (Driver Comment) for each Section :: START  ***********  //
        private Editor aEditor;
        /// <summary>
        /// The note editors are read-only except between EditDriverComment and CancelDriverComment.
        /// On cancel their text is reset from the URL-unescaped note in `_artifactList`.
        /// </summary>
        private Editor bEditor;
        private Editor cEditor;
        private Editor dEditor;
        // ***********  Artifact Editors (Driver Comment) for each Section :: END  ***********  //

        private SDPAddImagesModalPage cameraPage;

        /// <summary>
        /// The tabbed view that hosts this page, kept from the constructor.
        /// </summary>
        private SDPTabbedView _parentTabbedView;

        /// <summary>
        /// The three training pop-ups. The shown code pushes modal ten from Initialize when
        /// training progress index 9 is not yet set.
        /// </summary>
        private SDPTrainingPopUpPage _locationDetailsTrainingModalTen;

        private SDPTrainingPopUpPage _locationDetailsTrainingModalEleven;

        private SDPTrainingPopUpPage _locationDetailsTrainingModalTwelve;

        /// <summary>
        /// Which section to redraw on the next AddThumbnailsToPage. GoToCameraPage and
        /// GoToBigImagePage set it before navigating away. Until one of them runs, it holds the
        /// enum's default value.
        /// </summary>
        private DriverArtifactTypes _reloadDriverArtifactTypeId;

        #endregion
        // *****************************************   //
        //                  END MEMBERS                  //
        // *****************************************   //




        // *****************************************   //
        //                    START INIT                 //
        // *****************************************   //
        #region initilizations
        public SDPLocationDetailsPage(SDPLocation location, SDPTabbedView ParentTabbedView) : base()
        {

            // The page hides the navigation bar and sets pop-view back behaviour before anything
            // is loaded. ReloadImages is set to true so the first draw after CreateUI is allowed
            // to run.
            NavigationPage.SetHasNavigationBar(this, false);
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;
            App.PageManager.ReloadImages = true;

            _parentTabbedView = ParentTabbedView;
            _location = location;
            // TalmemexCenterNo is later passed to int.Parse in Initialize and through
            // `_centerNumber`, so non-numeric text would throw there.
            _centerNumber = location.TalmemexCenterNo;

            _billTo = location.BillTo.ToString();
            // The "000" format pads to at least three digits, for example 42 becomes "042", while
            // 1234 stays "1234".
            _shipTo = location.ShipTo.ToString("000");

            // Initialize is async void and is not awaited. The constructor returns while route and
            // artifact fetches are still pending, and any exception from Initialize is not
            // observed here.
            Initialize();

        }
        /// <summary>
        /// Becomes true only at the end of CreateUI. It guards every thumbnail redraw, because the
        /// image stacks and loading labels do not exist before then.
        /// </summary>
        private bool _PageLoaded;
        /// <summary>
        /// OnAppearing can fire before Initialize has finished building the UI. In that case
        /// `_PageLoaded` is false and Initialize does the first draw itself. On later appearances,
        /// for example after returning from the camera or big-image page, it redraws only when
        /// ReloadImages is true.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Page Has Loaded
            if(_PageLoaded && App.PageManager.ReloadImages)
            {
                await AddThumbnailsToPage();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void Initialize()
        {
           
            // The HUD covers the route, stop and artifact fetches. It is hidden just before
            // CreateUI.
            ShowHUD(false);

            // A NextRouteId of 0 or less counts as "no route". The page then works with an empty
            // SDPRoute and a stop looked up with plan id 0 and center 0.
            if (_location.NextRouteId > 0)
            {
                // Valid Route Id
                _nextRouteToCurrentLocation = await GetNextRouteToCurrentLocation(_location.NextRouteId, int.Parse(_location.TalmemexCenterNo));

                if (_nextRouteToCurrentLocation != null)
                {

                    // Get NextRoute Stop Id
                    _nextRouteStopToCurrentLocation = await GetNextRouteStopToCurrentLocation(_location.NextRoutePlanId, int.Parse(_location.TalmemexCenterNo));
                }
                else
                {
                    // No route found for the route Id
                    _nextRouteToCurrentLocation = new SDPRoute();
                    _nextRouteStopToCurrentLocation = await GetNextRouteStopToCurrentLocation(0, 0);
                }

            }
            else
            {
                // No valid route Id exist
                _nextRouteToCurrentLocation = new SDPRoute();
                _nextRouteStopToCurrentLocation = await GetNextRouteStopToCurrentLocation(0, 0);
            }


            // The artifact list is fetched once the route data is in. Its notes feed the editors
            // that CreateUI builds next.
            _artifactList = await GetDriverArtifactsForCurrentLocation(int.Parse(_location.TalmemexCenterNo), _location.BillTo, _location.ShipTo);

            HideHUD();
            // CreateUI sets `_PageLoaded` to true at its end, so the check below passes on first
            // load as long as ReloadImages is still true from the constructor.
            CreateUI();

            // `_refreshView` is dereferenced here, so it must have been assigned while CreateUI
            // ran.
            _refreshView.IsPullToRefreshEnabled = true;
            _refreshView.IsRefreshing = false;

            if (_PageLoaded && App.PageManager.ReloadImages)
            {
                // The first draw runs with whatever `_reloadDriverArtifactTypeId` holds at this
                // point. No navigation has happened yet, so that is the enum's default value.
                await AddThumbnailsToPage();
            }

            // Update Training Progress
            if(App.CredentialManager.CurrentUser.InTrainingMode && !SDPTrainingVM.TrainingProgressArray[9])
            {
                await PushModalTen();
            }
            
        }




        #endregion
        // *****************************************   //
        //                   END INIT                    //
        // *****************************************   //




        
        



        // *****************************************   //
        //                START METHODS                  //
        // *****************************************   //
        #region methods

        /// <summary>
        /// Clears Images from all locations and creates new empty containers in all locations.
        /// This is used when "adding" a new image to the end of the list has a race conditions
        /// and just starts over.
        /// </summary>
        private void ClearImages(DriverArtifactTypes driverArtifactTypes = DriverArtifactTypes.All)
        {
            // Lot Entry / Parking
            if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.LotEntryParking)
            {
                // Clear the displayed images
                if (_imageList_A != null && _imageList_A.Children.Count > 0)
                {
                    // Removing the views first keeps the stack and its scroll list in step.
                    // DrawDriverArtifactThumbnails appends to both, so skipping the clear would
                    // duplicate thumbnails.
                    _imageList_A.Children.Clear();
                }

                // Clear / Start New Scroll Model
                _imageListScroll_A = new List<ECMImageScroll>();
            }
            
            // Driver Delivery Suggest
            if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.DriverDeliverySuggestion)
            {
                // Clear the displayed images
                if (_imageList_B != null && _imageList_B.Children.Count > 0)
                {
                    _imageList_B.Children.Clear();
                }

                // Clear / Start New Scroll Model
                _imageListScroll_B = new List<ECMImageScroll>();
            }
            

            // Safety
            if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.Safety)
            {
                // Clear the displayed images
                if (_imageList_C != null && _imageList_C.Children.Count > 0)
                {
                    _imageList_C.Children.Clear();
                }

                // Clear / Start New Scroll Model
                _imageListScroll_C = new List<ECMImageScroll>();
            }
            
            // Other
            if (driverArtifactTypes == DriverArtifactTypes.All || driverArtifactTypes == DriverArtifactTypes.Other)
            {
                // Clear the displayed images
                if (_imageList_D != null && _imageList_D.Children.Count > 0)
                {
                    _imageList_D.Children.Clear();
                }

                // Clear / Start New Scroll Model
                _imageListScroll_D = new List<ECMImageScroll>();
            }
            
        }

        /// <summary>
        /// Nav to the Big Image Page
        /// </summary>
        /// <param name="bigImageId">The tapped image's AutomationId, which is its PrimaryArtifactImageGuid as a string and the ArtifactGUID of its entry in ecmImageScrollList</param>
        private async Task GoToBigImagePage(string bigImageId, DriverArtifactTypes driverArtifactTypeId, List<ECMImageScroll> ecmImageScrollList)
        {
            // Clear Selected on all and set current
            var removeSelected = ecmImageScrollList.Where(c => c.Selected == true).SingleOrDefault();
            if (removeSelected != null)
            {
                removeSelected.Selected = false;
            }
            // bigImageId must match exactly one ArtifactGUID in the list. With no match,
            // SingleOrDefault returns null and setting Selected throws. With two matches,
            // SingleOrDefault throws.
            ecmImageScrollList.Where(e => e.ArtifactGUID == bigImageId).SingleOrDefault().Selected = true;

            // Recording the section means that, when the big-image page returns and ReloadImages
            // is true, AddThumbnailsToPage clears and redraws only this section.
            _reloadDriverArtifactTypeId = driverArtifactTypeId;

            // The page receives the same list instance this page holds. Selection changes made on
            // either side are therefore visible to both until ClearImages replaces the list.
            SDPBigImageModalPage page = new SDPBigImageModalPage(bigImageId, driverArtifactTypeId, ecmImageScrollList);
            await Navigation.PushAsync(page);

        }

        /// <summary>
        /// Nav to the camera page
        /// </summary>
        /// <param name="sectionType"></param>
        /// <returns></returns>
        private async Task GoToCameraPage(DriverArtifactTypes sectionType)
        {
            // Set Title
            string pageNameTitle = "";
            // Each case copies that section's header text as the camera page title and records the
            // section for the redraw on return. Any other value, such as All, leaves the title
            // empty and keeps the previous `_reloadDriverArtifactTypeId`.
            switch (sectionType)
            {
                case DriverArtifactTypes.LotEntryParking:
                    pageNameTitle = aLabel.Text;
                    _reloadDriverArtifactTypeId = DriverArtifactTypes.LotEntryParking;
                    break;
                case DriverArtifactTypes.DriverDeliverySuggestion:
                    pageNameTitle = bLabel.Text;
                    _reloadDriverArtifactTypeId = DriverArtifactTypes.DriverDeliverySuggestion;
                    break;
                case DriverArtifactTypes.Safety:
                    pageNameTitle = cLabel.Text;
                    _reloadDriverArtifactTypeId = DriverArtifactTypes.Safety;
                    break;
                case DriverArtifactTypes.Other:
                    pageNameTitle = dLabel.Text;
                    _reloadDriverArtifactTypeId = DriverArtifactTypes.Other;
                    break;
            }


            // Go to Camera Screen
            cameraPage = new SDPAddImagesModalPage(_location, pageNameTitle, (byte)_reloadDriverArtifactTypeId);
            await this.Navigation.PushAsync(cameraPage);
        }

        /// <summary>
        /// Edits the driver comment responds to Edit button click
        /// </summary>
        /// <param name="sectionType"></param>
        private async Task EditDriverComment(DriverArtifactTypes sectionType)
        {
            // The analytics event is sent before any UI change, so it is recorded even if the
            // switch matches no section.
            Analytics.TrackEvent("Driver Note - Add or Edited Started");

            // The top buttons of all four sections are hidden, not just this one. This blocks
            // starting a second edit or a navigation until CancelDriverComment shows them again.
            EnableTopGridButtons(false);

            switch (sectionType)
            {
                case DriverArtifactTypes.LotEntryParking:
                    aLastUpdatedLabel.IsVisible = false;
                    aEditor.IsReadOnly = false;
                    // The button stack is faded to full opacity over 250 ms before IsVisible is
                    // set. Focus is requested last, once the editor is writable.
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
        /// Cancels the driver comment responds to Cancel button click
        /// </summary>
        /// <param name="sectionType"></param>
        private async Task CancelDriverComment(DriverArtifactTypes sectionType)
        {
            // Cancelling first resets the section's editor to the stored note, then refreshes the
            // data and thumbnails, then shows the top buttons again.
            Analytics.TrackEvent("Driver Note - Add or Edited Stopped");

            switch (sectionType)
            {
                case DriverArtifactTypes.LotEntryParking:
                    aLastUpdatedLabel.IsVisible = true;
                    aEditor.IsReadOnly = true;
                    // Notes are stored URL-escaped and shown decoded, for example "Gate%20B"
                    // becomes "Gate B". A missing artifact or note for the section gives an empty
                    // editor.
                    aEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.LotEntryParking)?.Note ?? "");
                    // The button stack is faded out over 250 ms and only hidden after the fade
                    // finishes.
                    await aButtonStack.FadeTo(0, 250);
                    aButtonStack.IsVisible = false;
                    break;
                case DriverArtifactTypes.DriverDeliverySuggestion:
                    bLastUpdatedLabel.IsVisible = true;
                    bEditor.IsReadOnly = true;
                    bEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion)?.Note ?? "");
                    await bButtonStack.FadeTo(0, 250);
                    bButtonStack.IsVisible = false;
                    break;
                case DriverArtifactTypes.Safety:
                    cLastUpdatedLabel.IsVisible = true;
                    cEditor.IsReadOnly = true;
                    cEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety)?.Note ?? "");
                    await cButtonStack.FadeTo(0, 250);
                    cButtonStack.IsVisible = false;
                    break;
                case DriverArtifactTypes.Other:
                    dLastUpdatedLabel.IsVisible = true;
                    dEditor.IsReadOnly = true;
                    dEditor.Text = Uri.UnescapeDataString(_artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other)?.Note ?? "");
                    await dButtonStack.FadeTo(0, 250);
                    dButtonStack.IsVisible = false;
                    break;
            }

            // Reload Note Changes (the list already held is kept when the fetch fails)
            _artifactList = await GetDriverArtifactsForCurrentLocation(int.Parse(_centerNumber), int.Parse(_billTo), int.Parse(_shipTo)) ?? _artifactList;


            // Reload Images
            App.PageManager.ReloadImages = true;
            await AddThumbnailsToPage();

            // The top buttons come back only after the reload and redraw have completed.
            EnableTopGridButtons(true);
        }

        /// <summary>
        /// Adds the image to the 4 artifact sections
        /// </summary>
        private async Task AddThumbnailsToPage()
        {
            // The HUD stays up until every started section draw has completed.
            ShowHUD(false);

            var taskList = new List<Task>();

            // Only the sections about to be redrawn are cleared. With All, all four are cleared
            // and redrawn. With a single section, the other three keep their current thumbnails.
            ClearImages(_reloadDriverArtifactTypeId);

            // Lot Entry / Parking Images
            if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.LotEntryParking)
            {
                // Each section's draw is started at once and added to taskList. The draws run
                // concurrently, and each appends only to its own section's stack and scroll list.
                taskList.Add(DrawDriverArtifactThumbnails(
                    _location.BillTo, 
                    _location.ShipTo, 
                    DriverArtifactTypes.LotEntryParking));
                
                // The loading label is hidden right after the draw is started, not after it
                // finishes.
                aLoadingLabel.IsVisible = false;
            }

            // Driver Delivery Suggestions Images
            if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion)
            {
                taskList.Add(DrawDriverArtifactThumbnails(
                    _location.BillTo,
                    _location.ShipTo,
                    DriverArtifactTypes.DriverDeliverySuggestion));
                
                bLoadingLabel.IsVisible = false;
            }

            // Safety Images
            if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.Safety)
            {
                taskList.Add(DrawDriverArtifactThumbnails(
                    _location.BillTo,
                    _location.ShipTo,
                    DriverArtifactTypes.Safety));
                
                cLoadingLabel.IsVisible = false;
            }

            // Other Images
            if (_reloadDriverArtifactTypeId == DriverArtifactTypes.All || _reloadDriverArtifactTypeId == DriverArtifactTypes.Other)
            {
                taskList.Add(DrawDriverArtifactThumbnails(
                    _location.BillTo,
                    _location.ShipTo,
                    DriverArtifactTypes.Other));
                
                dLoadingLabel.IsVisible = false;
            }


            // Waiting on all started draws before hiding the HUD keeps the spinner up until every
            // requested section is filled. If one draw throws, WhenAll rethrows here.
            await Task.WhenAll(taskList);

            HideHUD();
            // Resetting the flag means later OnAppearing calls skip redraws until something sets
            // ReloadImages to true again.
            App.PageManager.ReloadImages = false;
        }

        /// <summary>
        /// Converts byte array passed from ArtifactImage to Image in sub stack child
        /// </summary>
        /// <param name="billTo"></param>
        /// <param name="shipTo"></param>
        /// <param name="driverArtifactTypeId"></param>
        private async Task DrawDriverArtifactThumbnails(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId)
        {
            // Get images for section if available
            var artifactImages = await GetDriverArtifactThumbnails(billTo, shipTo, driverArtifactTypeId);

            // Draw the thumbnails
            if (artifactImages != null && artifactImages.Any() && artifactImages[0].Images.Any())
            {
                // The images are sorted by ArtifactImageId from highest to lowest, so ids 12, 40,
                // 25 are drawn as 40, 25, 12. The loop index i, which becomes
                // ECMImageScroll.Index, follows this sorted order.
                artifactImages[0].Images = artifactImages[0].Images.OrderByDescending(l => l.ArtifactImageId).ToList();

                // Draw the thumnails
                for (int i = 0; i < artifactImages[0].Images.Count; i++)
                {
                    var imageListItem = artifactImages[0].Images[i];
                    var imageByteArray = imageListItem.FileData;

                    // Create Image Container
                    var ecm_image = new SDPCachedImage
                    {
                        AutomationId = imageListItem.PrimaryArtifactImageGuid.ToString(),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Aspect = Aspect.AspectFill,
                        DownsampleToViewSize = true,
                        HeightRequest = 100,
                        WidthRequest = 100,
                        RetryCount = 5,
                        CacheDuration = TimeSpan.FromDays(30),
                        LoadingPlaceholder = "loading.png",
                        ErrorPlaceholder = "error.png",
                        ArtifactType = driverArtifactTypeId
                    };

                    // The stream factory builds a new MemoryStream over the same byte array on
                    // each call, so the source can be read more than once.
                    ecm_image.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageByteArray));


                    // Image Click recognizer
                    switch (driverArtifactTypeId)
                    {
                        case DriverArtifactTypes.LotEntryParking:
                            // The image is given the section's live scroll list. Entries are still
                            // being appended, so after the loop every image in the section sees
                            // the complete list.
                            ecm_image.ImageScroll = _imageListScroll_A;
                            _imageList_A.Children.Add(ecm_image);

                            // The scroll entry is added right after its view, so entry i and child
                            // i of the stack describe the same image.
                            _imageListScroll_A.Add(new ECMImageScroll()
                            {
                                ArtifactGUID = ecm_image.AutomationId,
                                Index = i,
                                Selected = false
                            });

                            // Each image gets its own recognizer, and taps are forwarded to
                            // Image_Tapped with the tapped image as sender.
                            TapGestureRecognizer aTapGestureRecognizer = new TapGestureRecognizer();
                            aTapGestureRecognizer.Tapped += (sender, e) =>
                            {
                                Image_Tapped(sender, e);
                            };
                            ecm_image.GestureRecognizers.Add(aTapGestureRecognizer);

                            break;
                        case DriverArtifactTypes.DriverDeliverySuggestion:
                            ecm_image.ImageScroll = _imageListScroll_B;
                            _imageList_B.Children.Add(ecm_image);

                            _imageListScroll_B.Add(new ECMImageScroll()
                            {
                                ArtifactGUID = ecm_image.AutomationId,
                                Index = i,
                                Selected = false
                            });

                            TapGestureRecognizer bTapGestureRecognizer = new TapGestureRecognizer();
                            bTapGestureRecognizer.Tapped += (sender, e) =>
                            {
                                Image_Tapped(sender, e);
                            };
                            ecm_image.GestureRecognizers.Add(bTapGestureRecognizer);
                            break;
                        case DriverArtifactTypes.Safety:
                            ecm_image.ImageScroll = _imageListScroll_C;
                            _imageList_C.Children.Add(ecm_image);

                            _imageListScroll_C.Add(new ECMImageScroll()
                            {
                                ArtifactGUID = ecm_image.AutomationId,
                                Index = i,
                                Selected = false
                            });

                            TapGestureRecognizer cTapGestureRecognizer = new TapGestureRecognizer();
                            cTapGestureRecognizer.Tapped += (sender, e) =>
                            {
                                Image_Tapped(sender, e);
                            };
                            ecm_image.GestureRecognizers.Add(cTapGestureRecognizer);
                            break;
                        case DriverArtifactTypes.Other:
                            ecm_image.ImageScroll = _imageListScroll_D;
                            _imageList_D.Children.Add(ecm_image);

                            _imageListScroll_D.Add(new ECMImageScroll()
                            {
                                ArtifactGUID = ecm_image.AutomationId,
                                Index = i,
                                Selected = false
                            });

                            TapGestureRecognizer dTapGestureRecognizer = new TapGestureRecognizer();
                            dTapGestureRecognizer.Tapped += (sender, e) =>
                            {
                                Image_Tapped(sender, e);
                            };
                            ecm_image.GestureRecognizers.Add(dTapGestureRecognizer);
                            break;
                    }

                }
            }

        }

        /// <summary>
        /// Enables the locations page top button stacks.
        /// </summary>
        /// <param name="enable"></param>
        private void EnableTopGridButtons(bool enable = true)
        {
            // All four top button stacks are shown or hidden together, which is why note editing
            // locks every section at once.
            aTopButtonStack.IsVisible = enable;
            bTopButtonStack.IsVisible = enable;
            cTopButtonStack.IsVisible = enable;
            dTopButtonStack.IsVisible = enable;
        }

        #endregion
        // *****************************************   //
        //                 END METHODS                   //
        // *****************************************   //



        // *****************************************   //
        //            START UI CREATION                  //
        // *****************************************   //
        #region ui creation

        /// <summary>
        ///  Creates the entire UI
        /// </summary>
        private void CreateUI()
        {

            // The order matters here. The grid and its rows must exist before CreateTopBar and
            // CreateBody fill them, and `_PageLoaded` is set only after AddMainGrid, so thumbnail
            // draws never target views that do not exist yet.
            CreateBackground();

            // Create Main Grid
            _mainGrid = new SDPGrid(0)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // There is one star-width column and five rows: row 0 sizes to content, row 1 takes
            // the remaining height, and rows 2 to 4 size to content.
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            CreateTopBar();
            CreateBody();

            AddMainGrid(_mainGrid);
            // Setting this flag is what allows Initialize and later OnAppearing calls to run
            // AddThumbnailsToPage.
            _PageLoaded = true;
        }

        /// <summary>
        /// SHOULD BE BLOWER GREY BACKGROUND (DISPLAYED BEHIND MAP / LIST)
        /// </summary>
        private void CreateBackground()
        {

            // Only the bottom inset area is coloured here, using the theme background grey.
            SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeBackgroundGrey());

        }




        #endregion
        // *****************************************   //
        //               END UI CREATION                 //
        // *****************************************   //
    }

}
