/*
 * Builds and drives the stop-details page's event side: it lays out the manifest-notes list,
 * handles taps on the back, address, phone, thumbnail and per-section note frames, and wraps the
 * customer and route manager calls in helpers. Each fetch helper returns the model on success, and
 * on failure shows alerts and returns null. Saving a note and pull-to-refresh both refetch the
 * artifact list, keep the held `_artifactList` when that fetch fails, set
 * `App.PageManager.ReloadImages` and reload the thumbnails. Page state (`_location`,
 * `_artifactList`, `_centerNumber`, `_billTo`, `_shipTo` and the lettered section editors and
 * button stacks) is read here but set up elsewhere in the class. Three training pop-ups run as a
 * chain: closing each one pushes the next, and the twelfth ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;

using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._CustomViewElements;
using evlabex._API.Exceptions;
using evlabex._Scenes.Training;
using Rg.Plugins.Popup.Services;
using System.Net.Http;
using System.Net;
using System.ComponentModel;

namespace evlabex._Scenes.Routes
{
    public partial class SDPStopDetailsPage : SDPContentPage
    {
        /// <summary>
        /// Builds one vertical stack and adds it to `_contentGrid` as an auto-height row. The list
        /// must not be null, because `Any()` is called on it. For three comments the stack holds 8
        /// children: the header row, a top divider, then a grid and a divider for each comment. An
        /// empty list gives a single child, the "No Notes Available" row.
        /// </summary>
        void CreateScrollviewContent(List<SDPDriverComment> driverCommentsList)
        {          
            // Thickness(0, x) sets only top and bottom padding. On a 400-unit-wide screen that is
            // 8 units above and below the header label.
            StackLayout mainStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = new Thickness(0, App.PageManager.ScreenWidth * 0.02),
                Margin = new Thickness(0)
            };

            // Both labels are built up front, and only one of them is added below, depending on
            // whether the list has any comments.
            SDPLabel aCommentHeaderLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Text = "Manifest Notes",
                FontSize = SDPLabel.Medium(),
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
            };

            SDPLabel aNoCommentsLabel = new SDPLabel(0, ObjectIdentifierTypes.None, "")
            {
                Text = "No Notes Available",
                FontSize = SDPLabel.Medium(),
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = SDPColorMaker.GetBlackColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
            };

            if (driverCommentsList.Any())
            {
                mainStack.Children.Add(aCommentHeaderLabel);
            }
            else
            {
                mainStack.Children.Add(aNoCommentsLabel);
            }

            // The margin is 3% of screen width left and right and 2% top and bottom, so a 400-unit
            // screen gives 12 and 8. The spacing between children scales with width in the same
            // way.
            StackLayout topStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = App.PageManager.ScreenWidth * 0.02,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0),
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.02)
            };

            topStack.Children.Add(mainStack);

            BoxView topDivider = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetLightGreyColor(),
                Margin = new Thickness(0),
                HeightRequest = 0.5,
            };

            // The top divider is added only with the header, so an empty list shows the message
            // with no line under it.
            if (driverCommentsList.Any())
            {
                topStack.Children.Add(topDivider);
            }

            // Comments are shown in list order. Each one gets a one-cell grid sized to its
            // content, followed by its own divider, so the last comment is also closed by a line.
            for (int i = 0; i < driverCommentsList.Count; i++)
            {
                SDPDriverComment aComment = driverCommentsList[i];

                SDPGrid aCommentGrid = new SDPGrid(i)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = App.PageManager.ScreenWidth * 0.02,
                    BackgroundColor = SDPColorMaker.GetWhiteColor(),
                    Margin = new Thickness(0),                    
                    Padding = new Thickness(0)
                };

                aCommentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                aCommentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                // `MaxLines` cuts longer comments to two wrapped lines.
                SDPLabel aCommentLbl = new SDPLabel(0, ObjectIdentifierTypes.None, "")
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = aComment.Comment,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = SDPLabel.Normal(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0)
                };

                aCommentGrid.Children.Add(aCommentLbl, 0, 0);

                topStack.Children.Add(aCommentGrid);

                BoxView aDivider = new BoxView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetLightGreyColor(),
                    Margin = new Thickness(0),
                    HeightRequest = 0.5,
                };

                topStack.Children.Add(aDivider);
            }

            // The finished stack becomes row 1 of `_contentGrid` with automatic height.
            _contentGrid.AddRowAndView(topStack, 1, GridUnitType.Auto);
        }

        /// <summary>
        /// Pops this page off the navigation stack.
        /// </summary>
        async void BackButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void AddressLabel_Tapped(object sender, EventArgs e)
        {

            Analytics.TrackEvent("Stop Details Page: Map Button Tapped", null);

            // Opens the map page for this stop. It passes the parent route and tabbed view along,
            // so that page has the same context.
            SDPStopMapPage aPage = new SDPStopMapPage(_location.Stop, _parentRoute, _parentTabbedView);
            await Navigation.PushAsync(aPage);
        }

        async void PhoneLabel_Tapped(object sender, EventArgs e)
        {
            await CallCustomer();
        }

        /// <summary>
        /// On Android the driver confirms first, in a prompt that shows the formatted number. Other
        /// platforms dial without asking. The "tel:" URI always uses the raw `Stop.Phone`, and only
        /// the prompt text is formatted. If `CanOpenAsync` reports false, or the driver answers No,
        /// nothing happens and no message is shown.
        /// </summary>
        async Task CallCustomer()
        {
            Analytics.TrackEvent("Stop Details Page: Customer Phone Button Tapped", null);

            if (Device.RuntimePlatform == Device.Android)
            {
                bool response = await DisplayAlert("Call " + SDPStringSugar.PhoneNumberFormatter(_location.Stop.Phone) + "?", "", "Yes", "No");

                if (response)
                {
                    if (await Launcher.CanOpenAsync("tel:" + _location.Stop.Phone))
                    {
                        await Launcher.OpenAsync("tel:" + _location.Stop.Phone);
                    }
                }
            }
            else
            {
                if (await Launcher.CanOpenAsync("tel:" + _location.Stop.Phone))
                {
                    await Launcher.OpenAsync("tel:" + _location.Stop.Phone);
                }
            }
        }

        async void Image_Tapped(object sender, EventArgs e)
        {
            // The sender must be an `SDPCachedImage`. Its `AutomationId`, `ArtifactType` and
            // `ImageScroll` values are handed unchanged to the full-size image page.
            SDPCachedImage aImage = (SDPCachedImage)sender;
            
            await GoToBigImagePage(aImage.AutomationId, aImage.ArtifactType, aImage.ImageScroll);
        }

        /// <summary>
        /// The HUD stays up for the whole save: the update call, the artifact refetch and the
        /// thumbnail reload. `Enum.Parse` throws if the frame's identifier matches no
        /// `DriverArtifactTypes` member.
        /// </summary>
        async void SaveFrame_Tapped(object sender, EventArgs e)
        {
            ShowHUD(false);

            SDPFrame aFrame = (SDPFrame)sender;

            aFrame.FlashFrame();

            // ObjectIdentifier holds the section's DriverArtifactTypes value as a number ("1" to "4"),
            // which Enum.Parse reads.
            await SaveDriverComment((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), aFrame.ObjectIdentifier));

            HideHUD();
        }

        /// <summary>
        /// Uses the same frame-to-section mapping as `SaveFrame_Tapped`, but shows no HUD.
        /// </summary>
        async void EditFrame_Tapped(object sender, EventArgs e)
        {
            SDPFrame aFrame = (SDPFrame)sender;

            aFrame.FlashFrame();

            await EditDriverComment((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), aFrame.ObjectIdentifier));
        }

        async void CameraFrame_Tapped(object sender, EventArgs e)
        {
            SDPFrame aFrame = (SDPFrame)sender;

            aFrame.FlashFrame();

            // The section type picks which section the camera page serves.
            await GoToCameraPage((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), aFrame.ObjectIdentifier));
        }

        async void CancelFrame_Tapped(object sender, EventArgs e)
        {
            SDPFrame aFrame = (SDPFrame)sender;

            aFrame.FlashFrame();

            // Uses the same mapping again, for discarding an edit in that section.
            await CancelDriverComment((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), aFrame.ObjectIdentifier));
        }

        async void RefreshView_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // This handler runs for every property change, so it acts only when IsRefreshing turns
            // true.
            if (args.PropertyName == nameof(PullToRefreshLayout.IsRefreshing) && ((PullToRefreshLayout)sender).IsRefreshing)
            {
                // One HUD covers the artifact fetch, the UI rebuild, the comment fetch and the
                // thumbnail load.
                ShowHUD(false);

                // The notes are fetched again so the rebuilt sections show the saved ones (the
                // ones shown stay when that fails). The UI is rebuilt before the comments are
                // fetched. The fetched list is not used here.
                _artifactList = await GetDriverArtifactsForCurrentLocation(_centerNumber, _billTo, _shipTo) ?? _artifactList;
                CreateUI();

                await GetCustomerDriverCommentsByBillToShipTo(_billTo, _shipTo);

                // Both values are set before `AddThumbnailsToPage` runs, so the reload asks for
                // every artifact type. `SaveDriverComment` sets only `ReloadImages` and leaves
                // `_reloadDriverArtifactTypeId` as it is.
                App.PageManager.ReloadImages = true;
                _reloadDriverArtifactTypeId = DriverArtifactTypes.All;

                await AddThumbnailsToPage();

                HideHUD();
            }
        }

        /// <summary>
        /// Shows the pattern the fetch helpers below share. On success it returns `aResult.Model`,
        /// which may itself be null. On failure with an exception it shows the error-handler alert
        /// and then the result's own alert. Without an exception it shows only the result's alert.
        /// Every failure returns null, so callers must handle null.
        /// </summary>
        async Task<List<SDPDriverComment>> GetCustomerDriverCommentsByBillToShipTo(int billTo, int shipTo)
        {
            LogicResult<List<SDPDriverComment>> aResult = await App.CustomerManager.GetCustomerDriverCommentsByBillToShipTo(billTo, shipTo);

            if (aResult.Successful == true)
            {
                return aResult.Model;
            }
            else
            {
                if (aResult.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(this, aResult.Exception);
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
                else
                {
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern as above. The customer's location is looked up by center number plus
        /// bill-to and ship-to.
        /// </summary>
        async Task<SDPLocation> GetLocationByBillToShipTo(int centerNumber, int billTo, int shipTo)
        {
            LogicResult<SDPLocation> aResult = await App.CustomerManager.GetCustomerByBillToShipTo(centerNumber, billTo, shipTo);

            if (aResult.Successful == true)
            {
                return aResult.Model;
            }
            else
            {
                if (aResult.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(this, aResult.Exception);
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
                else
                {
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern as above. It fetches one route by its id within a center.
        /// </summary>
        async Task<SDPRoute> GetNextRouteToCurrentLocation(int routeId, int centerNumber)
        {	
            LogicResult<SDPRoute> aResult = await App.RouteManager.GetRouteByRouteId(routeId, centerNumber);

            if (aResult.Successful == true)
            {
                return aResult.Model;
            }
            else
            {
                if (aResult.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(this, aResult.Exception);
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
                else
                {
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
            }

            return null;
        }

        /// <summary>
        /// With a positive plan id, it fetches the plan's stops. When there are two or more, it
        /// returns the first stop that is neither moved out nor removed, or null if every stop is
        /// one of those. For example, [Removed, Active, Active] returns the stop at index 1. A
        /// single stop is returned unfiltered, even if it was removed, and an empty list gives
        /// null.
        /// </summary>
        async Task<SDPStop> GetNextRouteStopToCurrentLocation(int routePlanId, int centerNumber)
        {
            if (routePlanId > 0)
            {
                LogicResult<List<SDPStop>> aResult = await App.RouteManager.GetStopsByRoutePlanId(routePlanId, centerNumber);

                if (aResult.Successful == true)
                {
                    if (aResult.Model.Count > 1)
                    {
                        return aResult.Model.FirstOrDefault(s => s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.MovedOut && s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.Removed);
                    }
                    else
                    {
                        return aResult.Model.FirstOrDefault();
                    }
                }
                else
                {
                    if (aResult.Exception != null)
                    {
                        await ErrorHandler.ErrorAlert(this, aResult.Exception);
                        await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                    }
                    else
                    {
                        await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                    }
                }

                return null;
            }
            else
            {
                // A zero or negative plan id makes no call. It returns a stop copied from the
                // current location, with an empty status and the phone already formatted.
                return new SDPStop
                {
                    BillTo = _location.Stop.BillTo,
                    ShipTo = _location.Stop.ShipTo,
                    StopStatus = "",
                    Address = _location.Stop.Address,
                    City = _location.Stop.City,
                    State = _location.Stop.State,
                    Zip = _location.Stop.Zip,
                    Phone = SDPStringSugar.PhoneNumberFormatter(_location.Stop.Phone),
                    CustomerName = _location.Stop.CustomerName,
                    Latitude = _location.Stop.Latitude,
                    Longitude = _location.Stop.Longitude
                };
            }
        } 

        /// <summary>
        /// Same pattern as above. Callers combine the result with `?? _artifactList`, so a failed
        /// fetch keeps the list already held.
        /// </summary>
        async Task<List<SDPArtifact>> GetDriverArtifactsForCurrentLocation(int centerNumber, int billTo, int shipTo)
        {
            LogicResult<List<SDPArtifact>> aResult = await App.CustomerManager.GetCustomerDriverArtifactsByBillToShipTo(centerNumber, billTo, shipTo);

            if (aResult.Successful == true)
            {
                return aResult.Model;
            }
            else
            {
                if (aResult.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(this, aResult.Exception);
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
                else
                {
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern as above. It fetches thumbnails for one artifact type at this bill-to and
        /// ship-to.
        /// </summary>
        async Task<List<ECMArtifactImages>> GetDriverArtifactThumbnails(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId)
        {
            LogicResult<List<ECMArtifactImages>> aResult = await App.CustomerManager.GetCustomerArtifactThumbnailsByBillToShipToArtifactType(billTo, shipTo, driverArtifactTypeId);

            if (aResult.Successful == true)
            {
                return aResult.Model;
            }
            else
            {
                if (aResult.Exception != null)
                {
                    await ErrorHandler.ErrorAlert(this, aResult.Exception);
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
                else
                {
                    await MakeAlert(aResult.ErrorTitle, aResult.ErrorText);
                }
            }

            return null;
        }


        // SAVE DRIVER COMMENT
        async Task SaveDriverComment(DriverArtifactTypes sectionType)
        {
            Analytics.TrackEvent("Driver Note - Add or Edited Complete. (Save Button Pushed)", null);

            // animate the page out.
            _contentGrid.TranslationY += 100;

            // Create save model
            string userName = App.CredentialManager.CurrentUser.IsDriver ? App.CredentialManager.CurrentUser.ID : App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;
            // `CreatedBy` is always "LastName, FirstName". `UserName` matches it only for
            // non-drivers; for drivers it is the user's ID.
            string createdBy = App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;

            // The id starts at 0 and stays 0 when `_artifactList` has no artifact for the section.
            // In that case the update is called with the id string "0".
            SDPPutArtifact saveArtifactModel = new SDPPutArtifact
            {
                DriverArtifactId = 0,
                UserName = userName,
                CreatedBy = createdBy
            };

            switch (sectionType)
            {
                case DriverArtifactTypes.LotEntryParking:

                    SDPArtifact aArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.LotEntryParking);
                    saveArtifactModel.DriverArtifactId = aArtifact?.DriverArtifactId ?? 0;

                    // The note is URI-escaped before sending, so "gate code" goes out as
                    // "gate%20code". A null editor text makes `EscapeUriString` throw.
                    saveArtifactModel.Note = Uri.EscapeUriString(aEditor.Text);

                    // The editor locks and its buttons fade out over 250 ms before the network
                    // call. The section therefore shows as saved even when the update later fails.
                    // The fade is awaited, so the stack is hidden only after it becomes fully
                    // transparent.
                    aEditor.IsReadOnly = true;
                    await aButtonStack.FadeTo(0, 250);
                    aButtonStack.IsVisible = false;
                    aLastUpdatedLabel.IsVisible = true;

                    break;
                case DriverArtifactTypes.DriverDeliverySuggestion:

                    SDPArtifact bArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion);
                    saveArtifactModel.DriverArtifactId = bArtifact?.DriverArtifactId ?? 0;

                    saveArtifactModel.Note = Uri.EscapeUriString(bEditor.Text);

                    bEditor.IsReadOnly = true;
                    await bButtonStack.FadeTo(0, 250);
                    bButtonStack.IsVisible = false;
                    bLastUpdatedLabel.IsVisible = true;

                    break;
                case DriverArtifactTypes.Safety:

                    SDPArtifact cArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety);
                    saveArtifactModel.DriverArtifactId = cArtifact?.DriverArtifactId ?? 0;

                    saveArtifactModel.Note = Uri.EscapeUriString(cEditor.Text);

                    cEditor.IsReadOnly = true;
                    await cButtonStack.FadeTo(0, 250);
                    cButtonStack.IsVisible = false;
                    cLastUpdatedLabel.IsVisible = true;
                    break;

                case DriverArtifactTypes.Other:
                    SDPArtifact dArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other);
                    saveArtifactModel.DriverArtifactId = dArtifact?.DriverArtifactId ?? 0;

                    saveArtifactModel.Note = Uri.EscapeUriString(dEditor.Text);

                    dEditor.IsReadOnly = true;
                    await dButtonStack.FadeTo(0, 250);
                    dButtonStack.IsVisible = false;
                    dLastUpdatedLabel.IsVisible = true;
                    break;

                // Any other type, such as `All`, sends the model with id 0 and no note set.
                default:
                    break;
            }

            // Only the HTTP status is checked here, and any status other than 200 shows the alert.
            // The flow then goes on to refetch and reload whether or not the save worked.
            LogicResult updateArtifactResult = await App.CustomerManager.UpdateCustomerArtifact(saveArtifactModel.DriverArtifactId.ToString(), saveArtifactModel);
            if (updateArtifactResult.StatusCode != HttpStatusCode.OK)
            {
                await MakeAlert(updateArtifactResult.ErrorTitle, updateArtifactResult.ErrorText);
            }

            // The artifact list is refetched so that later saves use current ids and values. On
            // failure the helper returns null, and the list already held is kept.
            _artifactList = await GetDriverArtifactsForCurrentLocation(_centerNumber, _billTo, _shipTo) ?? _artifactList;

            // Reloading thumbnails only after the refetch means the artifact list is current when
            // they are built.
            App.PageManager.ReloadImages = true;

            await AddThumbnailsToPage();

            // The top grid's buttons are enabled again only after every step above has finished.
            EnableTopGridButtons(true);
        }


        /// <summary>
        /// Training steps are zero-based, so the tenth pop-up marks slot 9 as shown before it is
        /// pushed. The close handler is attached only after the push has been awaited.
        /// </summary>
        public async Task PushModalTen()
        {
            SDPTrainingVM.TrainingProgressArray[9] = true;

            _locationDetailsTrainingModalTen = new SDPTrainingPopUpPage(9, 1, true);
            await PopupNavigation.Instance.PushAsync(_locationDetailsTrainingModalTen);

            _locationDetailsTrainingModalTen.CloseToolTipEventHandler += (sender, e) => { ModalTen_Close(sender, e); };
        }

        /// <summary>
        /// Pops the top pop-up, marks step 9 complete, then pushes the eleventh pop-up. Each pop-up
        /// is thus shown only after the previous one has closed.
        /// </summary>
        async void ModalTen_Close(Object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();

            SDPTrainingVM.ToolTipComplete(9);

            await PushModalEleven();
        }


        /// <summary>
        /// Marks slot 10 as shown and pushes the eleventh pop-up with the same second argument (1)
        /// as the tenth.
        /// </summary>
        async Task PushModalEleven()
        {
            SDPTrainingVM.TrainingProgressArray[10] = true;

            _locationDetailsTrainingModalEleven = new SDPTrainingPopUpPage(10, 1, true);
            await PopupNavigation.Instance.PushAsync(_locationDetailsTrainingModalEleven);

            _locationDetailsTrainingModalEleven.CloseToolTipEventHandler += (sender, e) => { ModalEleven_Close(sender, e); };
        }

        async void ModalEleven_Close(Object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();

            SDPTrainingVM.ToolTipComplete(10);

            await PushModalTwelve();
        }


        /// <summary>
        /// The twelfth pop-up marks slot 11 and is the only one created with a second argument of
        /// 2.
        /// </summary>
        async Task PushModalTwelve()
        {
            SDPTrainingVM.TrainingProgressArray[11] = true;

            _locationDetailsTrainingModalTwelve = new SDPTrainingPopUpPage(11, 2, true);
            await PopupNavigation.Instance.PushAsync(_locationDetailsTrainingModalTwelve);

            _locationDetailsTrainingModalTwelve.CloseToolTipEventHandler += (sender, e) => { ModalTwelve_Close(sender, e); };
        }

        /// <summary>
        /// Closing the twelfth pop-up marks step 11 complete and pushes nothing further, which ends
        /// the chain.
        /// </summary>
        async void ModalTwelve_Close(Object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();

            SDPTrainingVM.ToolTipComplete(11);
        }

    }
}
