using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using evlabex._API;
using evlabex._API.Exceptions;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Scenes.Common;
using evlabex._Scenes.Training;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using FFImageLoading.Forms;

namespace evlabex._Scenes.Locations
{
	public partial class SDPLocationDetailsPage : SDPContentPage
	{
		//Events
		#region Events

		/// <summary>
		/// Clears all images and goes back to the previous page.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void BackButton_Tapped(object sender, EventArgs e)
		{
			// Images are cleared for every section before the page is popped.
			ClearImages(DriverArtifactTypes.All);
			await Navigation.PopAsync();
		}

		/// <summary>
		/// Driver is done with the comment and is in the edit state.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void SaveFrame_Tapped(object sender, EventArgs e)
		{
			// The HUD is hidden only after the save and reload complete. An exception in between
			// leaves it showing.
			ShowHUD(false);

			SDPFrame frame = (SDPFrame)sender;
			frame.FlashFrame();

			// The frame's ObjectIdentifier holds its section's DriverArtifactTypes value as a number ("1" to "4"),
			// which Enum.Parse reads.
			await SaveDriverComment((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), frame.ObjectIdentifier));

			HideHUD();
		}

		/// <summary>
		/// Driver enters the edit mode and will then add/edit a note.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void EditFrame_Tapped(object sender, EventArgs e)
		{
			SDPFrame frame = (SDPFrame)sender;
			frame.FlashFrame();

			await EditDriverComment((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), frame.ObjectIdentifier));
		}

		/// <summary>
		/// Opens the camera page for the tapped section.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void CameraFrame_Tapped(object sender, EventArgs e)
		{
			SDPFrame frame = (SDPFrame)sender;
			frame.FlashFrame();

			await GoToCameraPage((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), frame.ObjectIdentifier));
		}

		/// <summary>
		/// Cancel button tapped. Exit the edit state and revert to the default state.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void CancelFrame_Tapped(object sender, EventArgs e)
		{
			SDPFrame frame = (SDPFrame)sender;
			frame.FlashFrame();

			await CancelDriverComment((DriverArtifactTypes)Enum.Parse(typeof(DriverArtifactTypes), frame.ObjectIdentifier));
		}

		/// <summary>
		/// Pull to refresh function to refresh entire content view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		async void RefreshView_PropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// This handler fires on every property change. It only acts when IsRefreshing turns
			// true, and it never sets IsRefreshing back to false itself.
			if (args.PropertyName == nameof(PullToRefreshLayout.IsRefreshing) && ((PullToRefreshLayout)sender).IsRefreshing)
			{
				ShowHUD(false);

				// int.Parse throws if the center number, bill-to or ship-to is not numeric.
				_artifactList = await GetDriverArtifactsForCurrentLocation(int.Parse(_centerNumber), int.Parse(_billTo), int.Parse(_shipTo)) ?? _artifactList;

				// The UI is rebuilt with the fetched notes (the ones shown stay when that fails); its
				// photo strips start empty and are refilled by AddThumbnailsToPage.
				CreateUI();

				App.PageManager.ReloadImages = true;
				// Setting All makes the thumbnail reload cover every section rather than only the
				// last one edited.
				_reloadDriverArtifactTypeId = DriverArtifactTypes.All;
				await AddThumbnailsToPage();

				HideHUD();
			}
		}

		/// <summary>
		/// Displays the customer location on the map.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void Map_Tapped(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Location Details Page: Map Button Tapped");

			// A known next stop always overrides the location's stop. Otherwise an existing stop
			// is kept, and only a missing one is built from the location using plan id 0.
			if (_nextRouteStopToCurrentLocation != null)
			{
				_location.Stop = _nextRouteStopToCurrentLocation;
			}
			else if (_location.Stop == null)
			{
				_location.Stop = (await GetNextRouteStopToCurrentLocation(0, 0));
			}
			SDPLocationMapPage detailsMapPage = new SDPLocationMapPage(_location.Stop, _parentTabbedView);
			await Navigation.PushAsync(detailsMapPage);
		}

		/// <summary>
		/// Users can tap the customers phone number and this method will call the phone number.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void Phone_Tapped(object sender, EventArgs e)
		{
			Analytics.TrackEvent("Location Details Page: Customer Phone Button Tapped");
			// Android asks for confirmation before dialing, while other platforms open the dialer
			// directly. In both cases nothing happens when no app can handle tel: links.
			if (Device.RuntimePlatform == Device.Android)
			{
				bool result = await DisplayAlert("Call " + SDPStringSugar.PhoneNumberFormatter(_location.Phone) + "?", "", "Yes", "No");

				if (result == true)
				{
					//this just determines whether there in an app installed to handle a phone URI which means that device can handle phone calls. 
					//this WILL return true for devices that cannot handle a phone call, for example many tablets
					if (await Launcher.CanOpenAsync("tel:" + _location.Phone))
					{
						await Launcher.OpenAsync("tel:" + _location.Phone);
					}
				}
			}
			else
			{
				if (await Launcher.CanOpenAsync("tel:" + _location.Phone))
				{
					await Launcher.OpenAsync("tel:" + _location.Phone);
				}
			}
		}

		/// <summary>
		/// Pass the required stuff to track which image was tapped
		/// and then push the CachedImage onto the BigImagePage.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void Image_Tapped(object sender, EventArgs e)
		{
			SDPCachedImage img = ((SDPCachedImage)sender);

			await GoToBigImagePage(img.AutomationId, img.ArtifactType, img.ImageScroll);
		}

		#endregion

		//Methods
		#region Methods

		/// <summary>
		/// Call the SDPRouteManager and get a single route by the supplied routeId and return the route.
		/// </summary>
		/// <returns>
		/// SDPRoute.
		/// </returns>
		async Task<SDPRoute> GetNextRouteToCurrentLocation(int routeId, int centerNumber)
		{
			LogicResult<SDPRoute> result = await App.RouteManager.GetRouteByRouteId(routeId, centerNumber);

			if (result.Successful)
			{
				return result.Model;
			}
			else
			{
				// When an exception is present, it goes to the error handler first and the
				// manager's title and text are still shown as a separate alert. Callers get null
				// on any failure.
				if (result.Exception != null)
				{
					await ErrorHandler.ErrorAlert(this, result.Exception);
					await MakeAlert(result.ErrorTitle, result.ErrorText, null);
				}
				else
				{
					await MakeAlert(result.ErrorTitle, result.ErrorText, null);
				}
				return null;
			}
		}

		/// <summary>
		/// Call the SDPRouteManager and get a single stop by the supplied routePlanId. If routePlanId is 0
		/// that means we want stop of the home center that the user is in so get the current center and
		/// build an SDPStop from that. Return the stop.
		/// </summary>
		/// <returns>
		/// SDPStop.
		/// </returns>
		async Task<SDPStop> GetNextRouteStopToCurrentLocation(int routePlanId, int centerNumber)
		{
			// A routePlanId of zero or less builds a stop from the location itself rather than
			// calling the route manager. No alerts are shown on this path.
			if (routePlanId > 0)
			{
				LogicResult<List<SDPStop>> stopResult = await App.RouteManager.GetStopsByRoutePlanId(routePlanId, centerNumber);

				if (stopResult.Successful)
				{
					// With more than one stop, this skips stops whose RoutePlanModificationTypeId
					// is 1 or 4. If every stop is one of those, the result is null. With a single
					// stop, that stop is returned as is.
					if (stopResult.Model.Count > 1)
					{
						return stopResult.Model.FirstOrDefault(s => s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.MovedOut && s.RoutePlanModificationTypeId != (int)SDPRouteModificationTypes.Removed);
					}
					else
					{
						return stopResult.Model.FirstOrDefault();
					}	
				}
				else
				{
					if (stopResult.Exception != null)
					{
						await ErrorHandler.ErrorAlert(this, stopResult.Exception);
						await MakeAlert(stopResult.ErrorTitle, stopResult.ErrorText, null);
					}
					else
					{
						await MakeAlert(stopResult.ErrorTitle, stopResult.ErrorText, null);
					}
					return null;
				}
			}
			else
			{
				return new SDPStop
				{
					TalmemexCenterNumber = _location.TalmemexCenterNo,
					BillTo = _location.BillTo,
					ShipTo = _location.ShipTo,
					StopStatus = "",
					Address = _location.Address1, 
					City = _location.City,
					State = _location.State,
					Zip = _location.Zip,
					Phone = SDPStringSugar.PhoneNumberFormatter(_location.Phone),
					CustomerName = _location.CustomerName,
					Latitude = _location.Latitude,
					Longitude = _location.Longitude
				};
			}
		}

		/// <summary>
		/// Call the SDPCustomerManager and get all artifacts for the current location and return them.
		/// </summary>
		/// <returns>
		/// List<SDPArtifact>.
		/// </returns>
		async Task<List<SDPArtifact>> GetDriverArtifactsForCurrentLocation(int centerNumber, int billTo, int shipTo)
		{
			LogicResult<List<SDPArtifact>> result = await App.CustomerManager
				.GetCustomerDriverArtifactsByBillToShipTo(centerNumber, billTo, shipTo);

			if (result.Successful)
			{
				return result.Model;
			}
			else
			{
				if (result.Exception != null)
				{
					await ErrorHandler.ErrorAlert(this, result.Exception);
					await MakeAlert(result.ErrorTitle, result.ErrorText, null);
				}
				else
				{
					await MakeAlert(result.ErrorTitle, result.ErrorText, null);
				}
				return null;
			}
		}

		/// <summary>
		/// Call the SDPCustomerManager and get all thumbnails for the current location and return them.
		/// </summary>
		/// <returns>
		/// List<ECMArtifactImages>.
		/// </returns>
		async Task<List<ECMArtifactImages>> GetDriverArtifactThumbnails(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId)
		{
			LogicResult<List<ECMArtifactImages>> findImageArtifactResull = await App.CustomerManager
				.GetCustomerArtifactThumbnailsByBillToShipToArtifactType(billTo, shipTo, driverArtifactTypeId);

			if (findImageArtifactResull.Successful)
			{
				return findImageArtifactResull.Model;
			}
			else
			{
				if (findImageArtifactResull.Exception != null)
				{
					await ErrorHandler.ErrorAlert(this, findImageArtifactResull.Exception);
					await MakeAlert(findImageArtifactResull.ErrorTitle, findImageArtifactResull.ErrorText, null);
				}
				else
				{
					await MakeAlert(findImageArtifactResull.ErrorTitle, findImageArtifactResull.ErrorText, null);
				}
				return null;
			}
		}

		/// <summary>
		/// Call the SDPCustomerManager and save the drivers comment for the current location, alert the driver
		/// if it was not successful and reload the artifacts.
		/// </summary>
		async Task SaveDriverComment(DriverArtifactTypes sectionType)
		{
			Analytics.TrackEvent("Driver Note - Add or Edited Complete. (Save Button Pushed)");

			//get current user ID
			string currentUserId = App.CredentialManager.CurrentUser.IsDriver ? App.CredentialManager.CurrentUser.ID :
				App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;
			// The user name is the ID for drivers and "Last, First" for everyone else, while
			// CreatedBy is always "Last, First".
			string currentUserFullName = App.CredentialManager.CurrentUser.LastName + ", " + App.CredentialManager.CurrentUser.FirstName;

			SDPPutArtifact saveArtifactModel = new SDPPutArtifact
			{
				DriverArtifactId = 0,
				UserName = currentUserId,
				CreatedBy = currentUserFullName
			};

			//make a PUT request to update the artifact 
			LogicResult updateArtifactNoteResult;

			// Only the four note sections are handled. Any other type leaves DriverArtifactId at
			// 0, and the update is still sent with that id and no note.
			switch (sectionType)
			{
				case DriverArtifactTypes.LotEntryParking:
					{
						// FirstOrDefault returns null when the artifact list has no entry of this
						// type; the update then goes out with id 0, as for any other type.
						SDPArtifact artifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.LotEntryParking);
						saveArtifactModel.DriverArtifactId = artifact?.DriverArtifactId ?? 0;
						// The note is percent-escaped before it is sent. For example, "Gate B"
						// becomes "Gate%20B", so the stored note comes back in escaped form.
						saveArtifactModel.Note = Uri.EscapeUriString(aEditor.Text);
						aEditor.IsReadOnly = true;
						await aButtonStack.FadeTo(0, 250);
						aButtonStack.IsVisible = false;
						aLastUpdatedLabel.IsVisible = true;
						break;
					}

				case DriverArtifactTypes.DriverDeliverySuggestion:
					{
						SDPArtifact artifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion);
						saveArtifactModel.DriverArtifactId = artifact?.DriverArtifactId ?? 0;
						saveArtifactModel.Note = Uri.EscapeUriString(bEditor.Text);
						bEditor.IsReadOnly = true;
						await bButtonStack.FadeTo(0, 250);
						bButtonStack.IsVisible = false;
						bLastUpdatedLabel.IsVisible = true;
						break;
					}

				case DriverArtifactTypes.Safety:
					{
						SDPArtifact artifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety);
						saveArtifactModel.DriverArtifactId = artifact?.DriverArtifactId ?? 0;
						saveArtifactModel.Note = Uri.EscapeUriString(cEditor.Text);
						cEditor.IsReadOnly = true;
						await cButtonStack.FadeTo(0, 250);
						cButtonStack.IsVisible = false;
						cLastUpdatedLabel.IsVisible = true;
						break;
					}

				case DriverArtifactTypes.Other:
					{
						SDPArtifact artifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other);
						saveArtifactModel.DriverArtifactId = artifact?.DriverArtifactId ?? 0;
						saveArtifactModel.Note = Uri.EscapeUriString(dEditor.Text);
						dEditor.IsReadOnly = true;
						await dButtonStack.FadeTo(0, 250);
						dButtonStack.IsVisible = false;
						dLastUpdatedLabel.IsVisible = true;
						break;
					}
			}

			updateArtifactNoteResult = await App.CustomerManager.UpdateCustomerArtifact(saveArtifactModel.DriverArtifactId.ToString(), saveArtifactModel);

			// Any status other than 200 is treated as a failure, including other 2xx codes. The
			// artifact list and thumbnails are refetched either way, so the page reflects the
			// server state.
			if (updateArtifactNoteResult.StatusCode != HttpStatusCode.OK)
			{
				//show an error letting the driver know something went wrong
				await MakeAlert(updateArtifactNoteResult.ErrorTitle, updateArtifactNoteResult.ErrorText, null);
			}

			//update UI (the list already held is kept when the fetch fails)
			_artifactList = await GetDriverArtifactsForCurrentLocation(int.Parse(_centerNumber), int.Parse(_billTo), int.Parse(_shipTo)) ?? _artifactList;
			// AddThumbnailsToPage does not read this flag; OnAppearing does, and reloads the
			// thumbnails while it is set. AddThumbnailsToPage clears it again when it finishes.
			App.PageManager.ReloadImages = true;
			await AddThumbnailsToPage();

			// The top grid buttons are switched back on only after the save and reload finish.
			EnableTopGridButtons(true);
		}

		/// <summary>
		/// Tips 9, 10 and 11 run as a chain: each close handler pops the popup, marks the tip
		/// complete and pushes the next one. The progress flag is set before the popup is pushed,
		/// so a tip counts as viewed even if it is never closed.
		/// </summary>
		public async Task PushModalTen()
		{
			//toggle progress bool to track which tool tips have been viewed
			SDPTrainingVM.TrainingProgressArray[9] = true;

			_locationDetailsTrainingModalTen = new SDPTrainingPopUpPage(9, 1,true);
			await PopupNavigation.Instance.PushAsync(_locationDetailsTrainingModalTen);
			// The close handler is attached only after PushAsync has finished, so a close raised
			// while the push is still in progress is not routed to ModalTen_Close.
			_locationDetailsTrainingModalTen.CloseToolTipEventHandler += (sender, e) =>
			{
				ModalTen_Close(sender, e);
			};
		}

		async void ModalTen_Close(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync(true);
			SDPTrainingVM.ToolTipComplete(9);

			await PushModalEleven();
		}

		async Task PushModalEleven()
		{
			//toggle progress bool to track which tool tips have been viewed
			SDPTrainingVM.TrainingProgressArray[10] = true;
			_locationDetailsTrainingModalEleven = new SDPTrainingPopUpPage(10,1,true);
			await PopupNavigation.Instance.PushAsync(_locationDetailsTrainingModalEleven);
			_locationDetailsTrainingModalEleven.CloseToolTipEventHandler += (sender, e) =>
			{
				ModalEleven_Close(sender, e);
			};
		}

		async void ModalEleven_Close(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync(true);
			SDPTrainingVM.ToolTipComplete(10);

			await PushModalTwelve();
		}

		async Task PushModalTwelve()
		{
			//toggle progress bool to track which tool tips have been viewed
			SDPTrainingVM.TrainingProgressArray[11] = true;

			_locationDetailsTrainingModalTwelve = new SDPTrainingPopUpPage(11,2,true);
			await PopupNavigation.Instance.PushAsync(_locationDetailsTrainingModalTwelve);
			_locationDetailsTrainingModalTwelve.CloseToolTipEventHandler += (sender, e) =>
			{
				ModalTwelve_Close(sender, e);
			};
		}

		async void ModalTwelve_Close(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync(true);
			SDPTrainingVM.ToolTipComplete(11);
		}
		#endregion
	}
}
