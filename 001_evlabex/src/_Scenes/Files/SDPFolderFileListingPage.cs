/*
 * Shows the files and subfolders in one folder as a tappable list, opening subfolders as new pages
 * of the same kind and handing files to an external viewer. The constructor builds the layout
 * first and then asks SDPAPI for the folder's contents; when they arrive, the body grid is rebuilt
 * from fileList. Tapping a file stores it in SelectedFile and starts a download, or a URL lookup
 * for web items. The download's callbacks fill ResourceURL and FileData before
 * DisplayLoadedFileOrURL reads them. Opening a file depends on a file-permission flag, asked for
 * and reported through MessagingCenter messages.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using evlabex._CustomViewElements;
using evlabex._Models;
using evlabex._Scenes.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using evlabex._Helpers;
namespace evlabex._Scenes.Files
{
	public class SDPFolderFileListingPage : SDPContentPage
	{
		SDPGrid mainGrid;
		SDPGrid topGrid;
		SDPGrid bodyGrid;

		/// <summary>
		/// Folder whose contents this page lists; its Path is sent to the listing request and its
		/// FileName is the header title.
		/// </summary>
		SDPFile sourceFile;
		/// <summary>
		/// Starts empty so the first layout pass renders the "No Files Found" state until the
		/// listing arrives.
		/// </summary>
		List<SDPFile> fileList = new List<SDPFile>();

		/// <summary>
		/// Set by GetAndroidFilePermissionStatus; on non-Android platforms it is always true.
		/// </summary>
		bool AndroidFilePermissions;
		string ResourceURL = "";
		/// <summary>
		/// Bytes of the last download; null for web items, and cleared after a file is handed off.
		/// </summary>
		byte[] FileData;
		/// <summary>
		/// Item whose download or URL lookup is in progress or was last finished; read by
		/// DisplayLoadedFileOrURL.
		/// </summary>
		SDPFile SelectedFile;




		public SDPFolderFileListingPage(SDPFile sourceFile) : base()
		{
			// The page draws its own header with a back arrow, so the standard navigation bar is
			// hidden.
			NavigationPage.SetHasNavigationBar(this, false);
			App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.PopView;
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Files Page");

			this.sourceFile = sourceFile;

			// The layout must exist before the request starts, because the success callback
			// removes and replaces bodyGrid inside mainGrid.
			CreateUI();
			RetrieveListItems();
		}

		void CreateUI()
		{
			CreateBackground();

			mainGrid = new SDPGrid(0)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 0,
				RowSpacing = 0
			};
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			// Row 0 holds the header at its natural height and row 1 gives the list the remaining
			// space.
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			CreateTopGrid();
			CreateFolderFileBody();
			AddBodyGrid();


			AddMainGrid(mainGrid);
		}

		void AddBodyGrid()
		{
			// A rebuild removes the old body before creating the new one, so row 1 is replaced
			// instead of stacking a second body; removing here keeps one body from going in twice.
			mainGrid.Children.Remove(bodyGrid);
			mainGrid.Children.Add(bodyGrid, 0, 1);
		}

		void CreateTopGrid()
		{
			topGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			// The side columns are 25 plus 3% of the screen width, matching the arrow's 25 width
			// plus its left margin; on a 400-wide screen each is 37.
			topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25 + App.PageManager.ScreenWidth * 0.03, GridUnitType.Absolute) });
			topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// The right column mirrors the left one so the title in the star column stays centered
			// on the screen.
			topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25 + App.PageManager.ScreenWidth * 0.03, GridUnitType.Absolute) });

			topGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

			mainGrid.Children.Add(topGrid, 0, 0);

			SDPLabel backButton = new SDPLabel(0)
			{
				Text = "\uF060",
				HeightRequest = 25,
				WidthRequest = 25,
				MinimumWidthRequest = 25,
				MinimumHeightRequest = 25,
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, 0, 0, 0),
				FontSize = SDPLabel.ExtraLarge()
			};
			backButton.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
			TapGestureRecognizer backGesture = new TapGestureRecognizer();
			// The arrow is a label, so a tap recognizer makes it act as a button.
			backGesture.Tapped += (sender, e) => GoBack();
			backButton.GestureRecognizers.Add(backGesture);
			topGrid.Children.Add(backButton, 0, 0);

			SDPLabel folderNameLabel = new SDPLabel(0)
			{
				Text = sourceFile.FileName,
				FontSize = SDPLabel.ExtraLarge(),
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// The folder name sits in the middle column and is truncated at the tail rather than
			// wrapping in the fixed 50-high header.
			topGrid.Children.Add(folderNameLabel, 1, 0);
		}

		void CreateFolderFileBody()
		{
			// Creates a new body each time it is called; callers must remove the old bodyGrid
			// first and then add this one with AddBodyGrid.
			bodyGrid = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				RowSpacing = 0
			};
			bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			ScrollView scrollView = new ScrollView
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness(0),
				Margin = new Thickness(0)
			};
			// The list is built from fileList as it stands now, so this must run again after
			// fileList changes.
			scrollView.Content = CreateFolderFileListGrid();
			bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyGrid.Children.Add(scrollView, 0, 0);
		}

		SDPGrid CreateFolderFileListGrid()
		{
			SDPGrid folderListGrid = new SDPGrid(0)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 0,
				RowSpacing = 0,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, 0),
				BackgroundColor = SDPColorMaker.GetTransparentColor()
			};
			folderListGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			SDPFrame folderListGridFrame = new SDPFrame(0)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, 0),
				HasShadow = false,
				CornerRadius = 0,
				Content = folderListGrid
			};

			// Each file adds a row followed by a separator; three files give item, line, item,
			// line, item, then a zero-height row.
			for (int i = 0; i < fileList.Count; i++)
			{
				SDPFile item = fileList[i];
				// The grid is built with the position i, and the tap handler passes itemGrid.Index
				// to ItemSelected, which uses it to index fileList.
				SDPGrid itemGrid = new SDPGrid(i)
				{
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = SDPColorMaker.GetTransparentColor(),
					RowSpacing = 0,
					Padding = new Thickness(0, App.PageManager.ScreenWidth * 0.03),
					ColumnSpacing = App.PageManager.ScreenWidth * 0.03
				};
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				SDPLabel extensionIcon = new SDPLabel(0)
				{
					Text = item.IconForExtension(),
					TextColor = SDPColorMaker.GetThemeDarkBlue(),
					FontSize = SDPLabel.ExtraLarge(),
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				extensionIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

				SDPLabel titleLabel = new SDPLabel(0)
				{
					TextColor = SDPColorMaker.GetBlackColor(),
					Text = item.FileName,
					FontSize = SDPLabel.Normal(),
					MaxLines = 3,
					LineBreakMode = LineBreakMode.WordWrap,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					VerticalTextAlignment = TextAlignment.Center,
					FontAttributes = FontAttributes.None
				};

				TapGestureRecognizer titleDelegate = new TapGestureRecognizer();
				// The flash animations are awaited first, so the feedback plays before navigation
				// or the download starts.
				titleDelegate.Tapped += async (sender, e) =>
				{
					await titleLabel.FlashText();
					await extensionIcon.FlashText();
					ItemSelected(itemGrid.Index);
				};
				// The same recognizer is added to the row, icon and label, so a tap anywhere on
				// the row selects that file.
				itemGrid.GestureRecognizers.Add(titleDelegate);
				extensionIcon.GestureRecognizers.Add(titleDelegate);
				titleLabel.GestureRecognizers.Add(titleDelegate);

				itemGrid.Children.Add(extensionIcon, 0, 0);
				itemGrid.Children.Add(titleLabel, 1, 0);
				folderListGrid.AddRowAndView(itemGrid, 1, GridUnitType.Auto);

				// No separator follows the last item; it gets an empty zero-height row instead.
				if (i + 1 < fileList.Count)
				{
					BoxView lineView = new BoxView()
					{
						Margin = new Thickness(0),
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = SDPColorMaker.GetBlackColor()
					};
					folderListGrid.AddRowAndView(lineView, 1, GridUnitType.Absolute);
				}
				else
				{
					folderListGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) });
				}
			}

			// Also shown when the listing succeeded with an empty or null result, or while the
			// first request is still pending.
			if (fileList.Count == 0)
			{
				SDPLabel loadingText = new SDPLabel(0)
				{
					Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
					TextColor = SDPColorMaker.GetBlackColor(),
					Text = "No Files Found",
					FontSize = SDPLabel.Large(),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontAttributes = FontAttributes.None
				};
				folderListGrid.AddRowAndView(loadingText, 1, GridUnitType.Auto);
			}

			SDPLabel lastUpdatedLabel = new SDPLabel(0)
			{
				Margin = new Thickness(0, 0, 0, App.PageManager.ScreenWidth * 0.03),
				TextColor = SDPColorMaker.GetDarkGreyColor(),
				Text = "Last refreshed " + DateTime.Now.ToString("MM/dd/yy HH:mm"),
				FontSize = SDPLabel.Small(),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Start,
				FontAttributes = FontAttributes.None
			};


			// The framed list and the refresh label are stacked as two auto-height rows with
			// spacing of 3% of the screen width.
			SDPGrid innerListAndTotal = new SDPGrid(0)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 0,
				RowSpacing = App.PageManager.ScreenWidth * 0.03
			};
			innerListAndTotal.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			innerListAndTotal.AddRowAndView(folderListGridFrame, 1, GridUnitType.Auto);
			innerListAndTotal.AddRowAndView(lastUpdatedLabel, 1, GridUnitType.Auto);

			return innerListAndTotal;
		}

		void CreateBackground()
		{
			SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetThemeBackgroundGrey());
		}

		void GoBack()
		{
			Navigation.PopAsync();
		}

		/// <summary>
		/// Called by the row tap handlers with the row's position, which must be a valid index into
		/// fileList.
		/// </summary>
		public void ItemSelected(int index)
		{
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("File Item Selected on Files Page");

			SDPFile item = fileList[index];

			// Folders open another listing page for that folder, so subfolders can be browsed to
			// any depth by stacking pages.
			if (item.IsFolder())
			{
				SDPFolderFileListingPage nextPage = new SDPFolderFileListingPage(item);
				Navigation.PushAsync(nextPage);
			}
			else
			{
				SelectedFile = item;
				// The download runs without being awaited; its result comes back through the
				// callbacks set up in DownloadThenPresentFile.
				DownloadThenPresentFile().ConfigureAwait(false);
			}
		}

		void RetrieveListItems(Action successAction = null, Action failureAction = null)
		{
			// The caller's own callbacks run first, then the page rebuilds the body from fileList
			// and hides the progress display.
			Action totalSuccessAction = () =>
			{
				if (successAction != null)
				{
					successAction();
				}
				mainGrid.Children.Remove(bodyGrid);
				CreateFolderFileBody();
				AddBodyGrid();
				HideHUD();
			};
			Action totalFailureAction = async () =>
			{
				if (failureAction != null)
				{
					failureAction();
				}
				HideHUD();
				await MakeAlert("Error Loading Files", "There was an error while loading your files. Please try again");
			};
			// A null result leaves the previous fileList in place, but the body is still rebuilt
			// and the HUD hidden.
			Action<List<SDPFile>> totalSuccessDataAction = (List<SDPFile> files) =>
			{
				if (files != null)
				{
					fileList = files;
				}
				totalSuccessAction();
			};

			// The HUD stays up until one of the combined callbacks hides it.
			ShowHUD(true);
			SDPAPI.GetFileStructure(sourceFile.Path, totalSuccessDataAction, totalFailureAction, async (arg1, arg2) => { await HandleException(arg1, arg2); }).ConfigureAwait(false);
		}

		async Task DownloadThenPresentFile()
		{
			CancellationTokenSource downloadCancelToken = new CancellationTokenSource();
			// Cancelling only once avoids hiding the HUD twice; the callbacks below check the
			// token before showing anything.
			Action cancelAction = () =>
			{
				if(downloadCancelToken.IsCancellationRequested == false)
				{
					downloadCancelToken.Cancel();
					HideHUD();
				}
			};
			ShowCancelHUD(cancelAction);


			if (SelectedFile.GetFileType() != FileType.Web)
			{
				Action<string, byte[]> successData = (destinationURL, bytes) =>
				{
					// The callbacks switch to the main thread before touching the HUD, fields or
					// alerts.
					Device.BeginInvokeOnMainThread(async () =>
					{
						HideHUD();
						// After a cancel, a result that arrives late only hides the HUD and is
						// otherwise dropped.
						if (downloadCancelToken.IsCancellationRequested == false)
						{
							string path = new System.Uri(destinationURL).AbsolutePath;
							ResourceURL = "file://" + path;
							FileData = bytes;
							await DisplayLoadedFileOrURL();
						}
					});
				};
				Action failureData = () =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						HideHUD();
						if (downloadCancelToken.IsCancellationRequested == false)
						{
							await MakeAlert("Error Loading File", "There was an error loading your file. Please try again");
						}
					});
				};

				// The token passed to Task.Run only affects whether the task starts; cancelling
				// after that depends on the callbacks' checks above.
				await Task.Run(() => { SDPAPI.DownloadFile(SelectedFile, successData, failureData, async (arg1, arg2) => { await HandleException(arg1, arg2); }); }, downloadCancelToken.Token);
			}
			else
			{
				Action<string> successData = (destinationURL) =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						HideHUD();

						if (downloadCancelToken.IsCancellationRequested == false)
						{
							// Web items carry no bytes, so FileData is cleared and only
							// ResourceURL is used.
							FileData = null;
							ResourceURL = destinationURL;
							await DisplayLoadedFileOrURL();
						}
					});
				};
				Action failureData = () =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						HideHUD();
						if (downloadCancelToken.IsCancellationRequested == false)
						{
							await MakeAlert("Error Loading URL", "There was an error retrieving the web URL. Please try again");
						}
					});
				};
				await Task.Run(() => SDPAPI.GetURLFileAddress(SelectedFile, successData, failureData, async (arg1, arg2) => { await HandleException(arg1, arg2); }), downloadCancelToken.Token);
			}

		}

		/// <summary>
		/// Reads the fields set by the last download, so it may run either right after a download
		/// or later from the permission message.
		/// </summary>
		async Task DisplayLoadedFileOrURL()
		{
			if (SelectedFile.GetFileType() == FileType.Web)
			{
				if (!SDPStringSugar.IsStringWhitespaceOrEmpty(ResourceURL))
				{
					// If the launcher reports it cannot open the address, nothing is shown and no
					// alert appears.
					if (await Launcher.CanOpenAsync(ResourceURL))
					{
						await Launcher.OpenAsync(ResourceURL);
					}
				}
				else
				{
					await MakeAlert("Error Loading URL", "There was an error retrieving the web URL. Please try again");
				}
			}
			else if (FileData != null)
			{
				// The permission flag is refreshed before it is read below.
				GetAndroidFilePermissionStatus();
				Action tryToOpenFile = () =>
				{
					try
					{
						// The viewer receives the address, the bytes and the name joined with its
						// extension as one tuple; FileData is cleared after sending, so a repeat
						// call without a new download shows the error alert.
						MessagingCenter.Send(new Tuple<string, byte[], string>(ResourceURL, FileData, SelectedFile.FileName + SelectedFile.Extension), "OpenFileInExternalApp");
						FileData = null;
					}
					catch (Exception)
					{
						//Do Nothing
					}
				};
				Action askForPermissionsIfNecessary = () =>
				{
					AskForAndroidFilePermissions();
				};

				if (!AndroidFilePermissions)
				{
					// The alert is given AskForAndroidFilePermissions as its action; the file is
					// opened later when the TryOpenFileAfterPermissions message arrives.
					await MakeAlert("Permissions Needed", "TALMEMEX Driver App needs permission to access your files in order to view them.", askForPermissionsIfNecessary);
				}
				else
				{
					try
					{
						tryToOpenFile();
					}
					catch (Exception)
					{
						//Do Nothing
					}
				}
			}
			else
			{
				await MakeAlert("Error Loading File", "There was an error loading your file. Please try again");
			}
		}

		void GetAndroidFilePermissionStatus()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				// The request carries a callback that sets the flag; both items of the reply must
				// be true for access to count as granted.
				MessagingCenter.Send(new Action<Tuple<bool, bool>>(obj =>
				{
					if (obj.Item1 && obj.Item2)
					{
						AndroidFilePermissions = true;
					}
					else
					{
						AndroidFilePermissions = false;
					}
				}), "RetrieveAndroidFilePermissions");
			}
			else
			{
				// Only Android needs this check, so other platforms are treated as having access.
				AndroidFilePermissions = true;
			}
		}

		void AskForAndroidFilePermissions()
		{
			// The message carries an empty string as its only payload.
			MessagingCenter.Send("", "AskAndroidFilePermissions");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Only the page on top listens: a page under it, or one popped, may have no file
			// chosen. The string payload is ignored. This re-runs the display using the
			// ResourceURL, FileData and SelectedFile left by the last download, so those fields
			// must still hold that download when the message arrives.
			MessagingCenter.Subscribe<string>(this, "TryOpenFileAfterPermissions", async (temp) =>
			{
				await DisplayLoadedFileOrURL();
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Removing the subscription when the page is covered or popped keeps any page except
			// the visible one from reopening a file.
			MessagingCenter.Unsubscribe<string>(this, "TryOpenFileAfterPermissions");
		}
	}
}
