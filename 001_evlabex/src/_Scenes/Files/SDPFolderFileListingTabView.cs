/*
 * Shows a tab that lists the files and folders returned by the API file structure call, and
 * rebuilds the list body whenever that call succeeds. Tapping a folder pushes a folder page for
 * it. Tapping a file downloads its bytes on a background task, or for web items resolves an
 * address, behind a cancellable HUD; the result is kept in _SelectedFile, _ResourceURL and
 * _FileData. DisplayLoadedFileOrURL then opens that result with the launcher, or hands it through
 * MessagingCenter to an external app once file permission is confirmed. Permission checks and
 * prompts also travel as MessagingCenter messages, and the answer comes back through the
 * subscription made in the constructor. In training mode a row tap can also raise the parent's
 * event that shows training tooltip twelve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;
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
using Device = Xamarin.Forms.Device;
using FontAttributes = Xamarin.Forms.FontAttributes;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace evlabex._Scenes.Files
{
    public class SDPFolderFileListingTabView : SDPTabbedContentView
    {
        /// <summary>
        /// Replaced by RetrieveListItems only when the API returns a non-null list, and the body is
        /// rebuilt after each replacement. Row grids are built with their list position as index,
        /// so ItemSelected can look a tapped row up by that index.
        /// </summary>
        private List<SDPFile> _fileList = new List<SDPFile>();

        private SDPGrid _mainGrid;
        private SDPGrid _topGrid;
        private SDPGrid _bodyGrid;
        private string _ResourceURL = "";
        /// <summary>
        /// Starts false and is written only by GetAndroidFilePermissionStatus.
        /// DisplayLoadedFileOrURL reads it straight after sending the request, so it holds whatever
        /// value the handler has set by that point.
        /// </summary>
        private bool _AndroidFilePermissions;
        /// <summary>
        /// Downloaded bytes of the selected file. The web branch sets it to null, and a null value
        /// sends DisplayLoadedFileOrURL to its error alert for non-web files.
        /// </summary>
        private Byte[] _FileData;
        /// <summary>
        /// Set in ItemSelected for files only, never for folders, before the download starts; the
        /// display step reads its type, name and extension.
        /// </summary>
        private SDPFile _SelectedFile;

        /// <summary>
        /// Kept so the close handler can be attached after the popup has been pushed.
        /// </summary>
        private SDPTrainingPopUpPage _filesTrainingModalThirteen;


        public SDPFolderFileListingTabView(SDPTabbedView ParentTabbedView, int tabIndex)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetParentTabbedView(parentView: ParentTabbedView, tabIndex: tabIndex);

            // Shows the tooltip only in training mode, only when the progress array exists, and
            // only while slot 12 is false. PushModalThirteen sets that slot to true, so later
            // events do nothing.
            ParentTabbedView.Push13EventHandler += async (sender, obj) =>
             {
                 if (App.CredentialManager.CurrentUser.InTrainingMode)
                 {
                     if (SDPTrainingVM.TrainingProgressArray != null)
                     {
                         if (!SDPTrainingVM.TrainingProgressArray[12])
                         {
                             await PushModalThirteen();
                         }
                     }
                 }
             };

            // Sent when the user answers the file permission prompt. It re-runs the display step
            // on the stored _SelectedFile, _ResourceURL and _FileData, so those fields must stay
            // untouched until the file has opened. A folder page opened over the tabs answers its
            // own prompt, so this view answers only while the tabs are on top.
            MessagingCenter.Subscribe<String>(this, "TryOpenFileAfterPermissions",
                async (string temp) =>
                {
                    if (ParentTabbedView.Navigation.NavigationStack.LastOrDefault() != ParentTabbedView)
                        return;
                    await DisplayLoadedFileOrURL();
                });

            // The UI is built first with the empty list, so "No Files Found" shows until the fetch
            // rebuilds the body. _mainGrid must also exist before RetrieveListItems, because its
            // success path removes and re-adds the body in that grid.
            CreateUI();
            RetrieveListItems();
        }

        private void CreateUI()
        {
            CreateBackground();

            // Two rows: an auto-height row for the top bar and a star row that takes the rest of
            // the space for the body.
            _mainGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            _mainGrid.ColumnDefinitions.Add(new ColumnDefinition()
            { Width = new GridLength(1, GridUnitType.Star) });
            _mainGrid.RowDefinitions.Add(new RowDefinition()
            { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.RowDefinitions.Add(new RowDefinition()
            { Height = new GridLength(1, GridUnitType.Star) });

            CreateTopGrid();
            CreateFolderFileBody();
            AddBodyGrid();

            AddMainGrid(_mainGrid);
        }

        private void AddBodyGrid()
        {
            // The body is removed before it is added, so calling this again after a rebuild never
            // leaves two body grids stacked in row 1.
            _mainGrid.Children.Remove(_bodyGrid);
            _mainGrid.Children.Add(_bodyGrid, 0, 1);
        }

        private void CreateTopGrid()
        {
            // Three columns in a 1:2:1 ratio, with the logo on the left and the title in the
            // middle. On a 400-unit width with no column spacing they come to 100, 200 and 100.
            _topGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _topGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                );
            _topGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) }
                );
            _topGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                );
            _topGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            _mainGrid.Children.Add(_topGrid, 0, 0);

            var titleLabel = new SDPLabel()
            {
                Text = App.CredentialManager.CurrentUser.DefaultCenter == "-1" ? "Files" : App.CredentialManager.CurrentUserDefaultCenter.CenterName,
                FontSize = SDPLabel.ExtraLarge(),
                CharacterSpacing = 1.5,
                TextColor = SDPColorMaker.GetWhiteColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            _topGrid.Children.Add(titleLabel, 1, 0);

            SDPImage TalmemexLogo = new SDPImage(0)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03),
                Source = "White_Logo.png",
                Aspect = Aspect.AspectFit
            };
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += async (s, e) =>
            {
                // The logo flashes first, and then the parent switches to tab 0.
                await TalmemexLogo.FlashImage(() => ParentTabbedView.DidSelectTabAtIndex(0));
            };
            TalmemexLogo.GestureRecognizers.Add(tgr);
            _topGrid.Children.Add(TalmemexLogo, 0, 0);
        }

        private void CreateFolderFileBody()
        {
            _bodyGrid = new SDPGrid(0)
            {
                BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 0
            };
            _bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });


            // The list grid becomes the scroll view's content. The body row is auto height, so the
            // scroll view sizes to the list.
            ScrollView folderFileListingScrollView = new ScrollView()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SDPColorMaker.GetTransparentColor(),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Content = CreateFolderFileListGrid()
            };
            _bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _bodyGrid.Children.Add(folderFileListingScrollView, 0, 0);
        }

        /// <summary>
        /// Builds the list from the current _fileList every time it runs. Each file gets a row grid
        /// followed by a separator row, except the last file, which is followed by a zero-height
        /// row. Three files give item, line, item, line, item, zero: six rows. The framed list and
        /// the refresh label are then stacked in an outer grid.
        /// </summary>
        private SDPGrid CreateFolderFileListGrid()
        {
            SDPGrid folderFileGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(App.PageManager.ScreenWidth * 0.03, 0),
                BackgroundColor = SDPColorMaker.GetTransparentColor()
            };
            folderFileGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                );

            SDPFrame folderFileListFrame = new SDPFrame(0)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, App.PageManager.ScreenWidth * 0.03, 0),
                HasShadow = false,
                CornerRadius = 0,
                Content = folderFileGrid
            };


            for (int i = 0; i < _fileList.Count; i++)
            {

                SDPFile currentFile = _fileList[i];

                // The argument i is read back as itemGrid.Index in the tap handler, and that is
                // how a tap maps to an entry in _fileList.
                SDPGrid itemGrid = new SDPGrid(i)
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = SDPColorMaker.GetTransparentColor(),
                    RowSpacing = 0,
                    Padding = new Thickness(0, App.PageManager.ScreenWidth * 0.03),
                    ColumnSpacing = App.PageManager.ScreenWidth * 0.03
                };
                // The first column is fixed at 25 units for the icon glyph; the title takes the
                // rest of the width.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Absolute) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                itemGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                SDPLabel extensionIcon = new SDPLabel()
                {
                    Text = currentFile.IconForExtension(),
                    TextColor = SDPColorMaker.GetThemeDarkBlue(),
                    FontSize = SDPLabel.ExtraLarge(),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                extensionIcon.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

                SDPLabel titleLabel = new SDPLabel()
                {
                    TextColor = SDPColorMaker.GetBlackColor(),
                    Text = currentFile.FileName,
                    FontSize = SDPLabel.Normal(),
                    MaxLines = 3,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.None
                };

                SDPLabel lastUpdatedLabel = new SDPLabel()
                {
                    Text = SDPStringSugar.GetTimeLabelText(currentFile.LastUpdatedDate),
                    TextColor = SDPColorMaker.GetDarkGreyColor(),
                    FontSize = SDPLabel.Small(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    IsVisible = !currentFile.IsFolder()
                };


                var tapGestureRecognizer = new TapGestureRecognizer();
                // One recognizer is shared by the row, the icon and the title, so a tap on any of
                // them runs the same steps. The title and icon flash in turn, then the item opens,
                // and only after that can the training event fire.
                tapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    await titleLabel.FlashText();
                    await extensionIcon.FlashText();
                    ItemSelected(itemGrid.Index);
                    if (App.CredentialManager.CurrentUser.InTrainingMode)
                    {
                        if (!SDPTrainingVM.TrainingProgressArray[12])
                        {
                            // The parent event is raised only while slot 12 is false. The
                            // constructor's handler checks training mode and the slot again before
                            // showing the popup.
                            ParentTabbedView.Push13EventHandler(this, e);
                        }
                    }
                };
                itemGrid.GestureRecognizers.Add(tapGestureRecognizer);
                extensionIcon.GestureRecognizers.Add(tapGestureRecognizer);
                titleLabel.GestureRecognizers.Add(tapGestureRecognizer);

                itemGrid.Children.Add(extensionIcon, 0, 0);
                itemGrid.Children.Add(titleLabel, 1, 0);

                folderFileGrid.AddRowAndView(itemGrid, 1, GridUnitType.Auto);

                // A separator is added between items but never after the last one, which gets only
                // a zero-height row definition.
                if (i + 1 < _fileList.Count)
                {
                    BoxView bottomBorder = new BoxView()
                    {
                        Margin = new Thickness(0),
                        BackgroundColor = SDPColorMaker.GetBlackColor(),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    // Passed height 1 with GridUnitType.Absolute, so the black BoxView draws as a
                    // thin line.
                    folderFileGrid.AddRowAndView(bottomBorder, 1, GridUnitType.Absolute);
                }
                else
                {
                    folderFileGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) });
                }
            }

            // Also the state shown before the first fetch returns, and after a fetch that returned
            // no files.
            if (_fileList.Count == 0)
            {
                SDPLabel errorLabel = new SDPLabel()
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
                folderFileGrid.AddRowAndView(errorLabel,1, GridUnitType.Auto);
            }

            SDPLabel lastRefreshedLabel = new SDPLabel()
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

            // Row spacing here separates the framed list from the refresh label beneath it.
            SDPGrid gridOfGrid = new SDPGrid(0)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = App.PageManager.ScreenWidth * 0.03
            };
            gridOfGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOfGrid.AddRowAndView(folderFileListFrame, 1, GridUnitType.Auto);
            gridOfGrid.AddRowAndView(lastRefreshedLabel, 1, GridUnitType.Auto);

            return gridOfGrid;
        }

        private void CreateBackground()
        {
        }
        /// <summary>
        /// Slot 12 is marked done before the popup is pushed, so a second trigger that arrives
        /// while it is opening finds the slot true and skips it. On close the popup is popped,
        /// there is a 600 ms wait, and then tooltip 12 is reported complete.
        /// </summary>
        public async Task PushModalThirteen()
        {
            SDPTrainingVM.TrainingProgressArray[12] = true;
            _filesTrainingModalThirteen = new SDPTrainingPopUpPage(ToolTipNumber: 12, TextFieldsNumber: 1, HasImage: true);
            await PopupNavigation.Instance.PushAsync(_filesTrainingModalThirteen, true);

            // Attached only after PushAsync completes, because the popup object must exist and be
            // shown before it can be closed.
            _filesTrainingModalThirteen.CloseToolTipEventHandler += async (sender, obj) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                await Task.Delay(600);
                SDPTrainingVM.ToolTipComplete(12);
            };
        }

        /// <summary>
        /// The index comes from the row grid and must be within _fileList. Folders push a new
        /// folder page and the push is not awaited. Files are stored in _SelectedFile and go to the
        /// download path.
        /// </summary>
        public void ItemSelected(int index)
        {
            SDPFile file = _fileList[index];

            if (file.IsFolder())
            {
                SDPFolderFileListingPage nextPage = new SDPFolderFileListingPage(file);
                Navigation.PushAsync(nextPage);
            }
            else
            {
                _SelectedFile = file;
                DownloadThenPresentFile();
            }
        }

        #region API Call Methods
        /// <summary>
        /// The optional callbacks run before the shared steps: on success the body is rebuilt and
        /// the HUD hidden, on failure the HUD is hidden and an alert shown. The API call is not
        /// awaited, so this method returns while the fetch is still running and results come back
        /// only through the callbacks.
        /// </summary>
        private void RetrieveListItems(Action successAction = null, Action failureAction = null)
        {
            Action totalSuccessAction = () =>
            {
                successAction?.Invoke();
                // The old body is dropped and a new one built from _fileList. A null result keeps
                // the previous list, but the body is still rebuilt and its refresh time updated.
                _mainGrid.Children.Remove(_bodyGrid);
                CreateFolderFileBody();
                AddBodyGrid();
                HideHUD();
            };

            Action totalFailureAction = async () =>
            {
                failureAction?.Invoke();
                HideHUD();
                await MakeAlert("Error Loading Files", "There was an error while loading your files. Please try again");
            };

            Action<List<SDPFile>> successFileAction = (List<SDPFile> files) =>
            {
                if (files != null)
                {
                    _fileList = files;
                }
                totalSuccessAction();
            };

            ShowHUD();
            // Non-drivers, and drivers whose default center is empty, fetch the root with an empty
            // path. Drivers with a center fetch that center's path from
            // SDPFile.GetFilePathForCenter.
            if (!App.CredentialManager.CurrentUser.IsDriver || App.CredentialManager.CurrentUser.DefaultCenter == "")
            {
                SDPAPI.GetFileStructure("", successFileAction, totalFailureAction, async (AppException ex, Action act) => { await base.HandleException(ex, act); }).ConfigureAwait(false);
            }
            else
            {
                String URLPathForCenter = SDPFile.GetFilePathForCenter(App.CredentialManager.CurrentUser.DefaultCenter);
                SDPAPI.GetFileStructure(URLPathForCenter, successFileAction, totalFailureAction, async (AppException ex, Action act) => { await base.HandleException(ex, act); }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// One CancellationTokenSource serves each download. The cancel button cancels it once and
        /// hides the HUD. The token given to Task.Run only stops the task if it has not started
        /// yet, so every callback checks IsCancellationRequested after hiding the HUD and drops
        /// results that arrive after a cancel.
        /// </summary>
        private void DownloadThenPresentFile()
        {
            CancellationTokenSource downloadCancelToken = new CancellationTokenSource();
            Action cancelHUD = () =>
            {
                // The IsCancellationRequested check makes repeated taps on cancel harmless: only
                // the first one cancels and hides the HUD.
                if (!downloadCancelToken.IsCancellationRequested) { downloadCancelToken.Cancel(); HideHUD(); }
            };
            ShowCancelHUD(cancelHUD);


            var currentFileType = _SelectedFile.GetFileType();

            if (currentFileType != FileType.Web)
            {
                Action<String, byte[]> successData = (destinationURL, bytes) =>
                {
                    // API callbacks may run off the UI thread, so the HUD, the fields and the
                    // display step are marshalled onto the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        HideHUD();
                        if (downloadCancelToken.IsCancellationRequested) { return; }

                        var url = new Uri(destinationURL);
                        this._ResourceURL = $"file://{url.AbsolutePath}";
                        this._FileData = bytes;

                        await DisplayLoadedFileOrURL();
                    });
                };

                Action failureData = () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        HideHUD();
                        if (downloadCancelToken.IsCancellationRequested) { return; }
                        await MakeAlert("Error Loading File", "There was an error loading your file. Please try again");
                    });

                };

                Task.Run(
                    () =>
                    {
                        SDPAPI.DownloadFile(_SelectedFile, successData, failureData, async (AppException ex, Action act) => { await HandleException(ex, act); });
                    }
                    , downloadCancelToken.Token
                    );
            }
            else
            {
                Action<String> successData = (destinationURL) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        HideHUD();
                        if (downloadCancelToken.IsCancellationRequested) { return; }
                        // _FileData is cleared so no bytes from an earlier download stay paired
                        // with this web address.
                        this._FileData = null;
                        this._ResourceURL = destinationURL;
                        await DisplayLoadedFileOrURL();
                    });

                };

                Action failureData = () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        HideHUD();
                        if (downloadCancelToken.IsCancellationRequested) { return; }
                        await MakeAlert("Error Loading URL", "There was an error retrieving the web URL. Please try again");
                    });
                };

                // Unlike the download branch, this lambda awaits the API call, so the task it runs
                // does not finish until the address lookup does.
                Task.Run(async () =>
                {
                    await SDPAPI.GetURLFileAddress(_SelectedFile, successData, failureData, async (AppException ex, Action act) => { await HandleException(ex, act); });
                }
                ,
                downloadCancelToken.Token
                );
            }


        }

        /// <summary>
        /// Branches on the selected file's type. Web items open _ResourceURL through the launcher
        /// only if it reports it can open it, and nothing is shown otherwise. Other files need
        /// downloaded bytes and file permission, and are then sent on "OpenFileInExternalApp". It
        /// also runs from the permission-answer subscription, so it relies only on the three stored
        /// fields.
        /// </summary>
        private async Task DisplayLoadedFileOrURL()
        {
            if (_SelectedFile.GetFileType() == FileType.Web)
            {
                if (!SDPStringSugar.IsStringWhitespaceOrEmpty(_ResourceURL))
                {
                    var canOpen = await Launcher.CanOpenAsync(_ResourceURL);
                    if (canOpen)
                        await Launcher.OpenAsync(_ResourceURL);
                }
                else { await MakeAlert("Error Loading URL", "There was an error retrieving the web URL. Please try again"); }

            }
            else if (_FileData != null)
            {
                GetAndroidFilePermissionStatus();

                Action actionToDoIfPermissionGranted = () =>
                {
                    // The tuple is the file URI, the bytes and a display name made by joining
                    // FileName and Extension with no separator added between them.
                    MessagingCenter.Send(new Tuple<String, Byte[], String>(_ResourceURL, _FileData, _SelectedFile.FileName + _SelectedFile.Extension), "OpenFileInExternalApp");
                };

                Action askForPermissionsIfNecessary = () =>
                {
                    AskForAndroidFilePermissions();
                };

                // Without permission the alert's action asks for it. The answer comes back through
                // the "TryOpenFileAfterPermissions" subscription, which runs this method again on
                // the same stored fields.
                if (!_AndroidFilePermissions)
                {
                    await MakeAlert("Permissions Needed", "TALMEMEX Driver App needs permission to access your files in order to view them.", askForPermissionsIfNecessary);
                }
                else
                {
                    actionToDoIfPermissionGranted();
                }
            }
            else
            {
                await MakeAlert("Error Loading File", "There was an error loading your file. Please try again");
            }
        }

        /// <summary>
        /// On Android the platform side is asked through a message carrying a callback, and
        /// permission counts as granted only when both booleans are true: false with true gives
        /// false. Every other platform is treated as granted without asking.
        /// </summary>
        private void GetAndroidFilePermissionStatus()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(new Action<Tuple<Boolean, Boolean>>((obj) =>
                {
                    if (!obj.Item1 || !obj.Item2)
                    {
                        _AndroidFilePermissions = false;
                    }
                    else
                    {
                        _AndroidFilePermissions = true;
                    }
                }), "RetrieveAndroidFilePermissions");
            }
            else
            {
                _AndroidFilePermissions = true;
            }
        }

        private void AskForAndroidFilePermissions()
        {
            // The payload is an empty string; only the message name "AskAndroidFilePermissions"
            // picks out the receiver.
            MessagingCenter.Send("", "AskAndroidFilePermissions");
        }

        #endregion



        /// <summary>
        /// Logs a "Files Page" analytics event each time this tab becomes the active tab.
        /// </summary>
        protected internal override void PrepareToBeActiveTab()
        {
            Analytics.TrackEvent("Files Page");
        }

        protected internal override void PrepareToBeInactiveTab()
        {

        }
    }
}
