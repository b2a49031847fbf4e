// Stands in for the Android head's MainActivity (002_evlabexDroid/src/MainActivity.cs) and the Forms start-up it
// runs: Forms.Init's platform services, the MessagingCenter messages the head answers, new App() with the screen size,
// the Start/Sleep/Resume lifecycle and the hardware back key. Tests drive the app through this class.
using System.Diagnostics;
using System.Globalization;
using evlabex;
using evlabex._Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BackButtonBehavior = evlabex.BackButtonBehavior;

namespace DroidHost
{
    public sealed class Host : IDisposable
    {
        public const int ScreenWidth = 411;
        public const int ScreenHeight = 731;

        static readonly object InitLock = new object();
        // Forms keeps its state in statics: one host runs at a time in a process.
        static readonly SemaphoreSlim OneAtATime = new SemaphoreSlim(1, 1);
        static UiLoop s_loop;
        static PlatformServices s_services;

        readonly string _gatewayUrl;
        readonly string _dataFolder;
        readonly TextWriter _output;
        readonly Screen _screen = new Screen();
        bool _started;
        bool _disposed;
        bool _navigationInProgress;
        volatile bool _closed;

        public Host(string gatewayUrl, string dataFolder, TextWriter output = null)
        {
            _gatewayUrl = gatewayUrl.EndsWith("/") ? gatewayUrl : gatewayUrl + "/";
            _dataFolder = Path.GetFullPath(dataFolder);
            _output = TextWriter.Synchronized(output ?? Console.Out);
        }

        /// <summary>True once the app has been closed (back key and "Yes" to close, or the last page backed out of).</summary>
        public bool Closed => _closed;

        /// <summary>The tapped push message the app is started from: the intent's "gcm" extra, as Android hands it.</summary>
        public string Gcm { get; set; }

        /// <summary>How long Run and Start wait for the app to settle.</summary>
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        #region start and stop

        public void Start()
        {
            if (_started)
                throw new InvalidOperationException("The host has started already.");
            if (!OneAtATime.Wait(TimeSpan.FromMinutes(5)))
                throw new TimeoutException("Another host is still running in this process.");
            _started = true;
            Directory.CreateDirectory(_dataFolder);
            InitFormsOnce();
            s_loop.Output = _output;
            s_loop.ResetAsyncVoidMethods();
            _screen.Output = _output;
            s_loop.Drained = _screen.Refresh;
            s_services.OpenUri = uri => _output.WriteLine("(the phone opens " + uri + ")");
            s_services.Quit = Close;
            PropertiesStore.Folder = _dataFolder;
            s_loop.Invoke(OnCreate);
            Settle();
        }

        /// <summary>Forms.Init's part, once per process.</summary>
        static void InitFormsOnce()
        {
            lock (InitLock)
            {
                if (s_loop != null)
                    return;
                // This device reaches nothing but this machine: requests to other hosts (MSAL's identity provider)
                // go to a closed local port and fail there, as sign-in does with no network.
                System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:9", true);
                s_loop = new UiLoop();
                s_services = new PlatformServices(s_loop);
                s_loop.Invoke(() =>
                {
                    Device.PlatformServices = s_services;
                    Device.SetFlags(new[] { "CollectionView_Experimental" });
                    DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                    DependencyService.Register<IDeserializer, PropertiesStore>();
                    DependencyService.Register<IAppVersionAndBuild, AppVersionAndBuild>();
                });
            }
        }

        /// <summary>As MainActivity.OnCreate, then OnStart.</summary>
        void OnCreate()
        {
            // A fresh device state for each start: no popups left over from an earlier host in this process.
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync(false);
            _screen.Forget();

            MessagingCenter.Subscribe<Tuple<string, byte[], string>>(this, "OpenFileInExternalApp", pathAndBytes =>
            {
                OpenFileInExternalApp(pathAndBytes.Item1, pathAndBytes.Item2);
            });
            // Storage permissions count as granted on this device, so there is nothing to ask for.
            MessagingCenter.Subscribe<string>(this, "AskAndroidFilePermissions", obj => { });
            MessagingCenter.Subscribe<Action<Tuple<bool, bool>>>(this, "RetrieveAndroidFilePermissions", callback =>
            {
                callback(new Tuple<bool, bool>(true, true));
            });
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, arguments) =>
            {
                var dialog = new Dialog { Title = arguments.Title, Message = arguments.Message };
                if (arguments.Accept != null)
                    dialog.Buttons.Add(arguments.Accept);
                if (arguments.Cancel != null)
                    dialog.Buttons.Add(arguments.Cancel);
                dialog.Answer = answer => arguments.SetResult(answer != null && answer == arguments.Accept);
                ShowDialog(dialog);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, arguments) =>
            {
                var dialog = new Dialog { Title = arguments.Title };
                if (arguments.Destruction != null)
                    dialog.Buttons.Add(arguments.Destruction);
                dialog.Buttons.AddRange(arguments.Buttons ?? Enumerable.Empty<string>());
                if (arguments.Cancel != null)
                    dialog.Buttons.Add(arguments.Cancel);
                dialog.Answer = arguments.SetResult;
                ShowDialog(dialog);
            });

            var app = new App();
            // As MainActivity.OnCreate: {"tag": {"RouteId": "12", "StopNumber": "3"}} is kept for after sign-in; bad JSON is ignored.
            if (Gcm != null)
            {
                try
                {
                    var gcm = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Gcm);
                    gcm.TryGetValue("tag", out var tag);
                    tag.TryGetValue("RouteId", out string routeId);
                    tag.TryGetValue("StopNumber", out string stopNumber);
                    if (routeId != null && stopNumber != null && int.TryParse(routeId, out int tagRouteId) && int.TryParse(stopNumber, out int tagStopNumber))
                        App.PushNotificationManager.SetupPushResponse(true, tagRouteId, tagStopNumber);
                }
                catch { }
            }
            App.APIGatewayAuthentication["gateway_url"] = _gatewayUrl + "channel/driver-management-v1/";
            App.APIGatewayAuthentication["token_url"] = _gatewayUrl + "token";
            App.ParentWindow = this;
            App.PageManager.SetScreenSize(ScreenWidth, ScreenHeight);
            PhoneAccount.PutInto(App.PublicClientApplication, _dataFolder);

            app.SendStart();
        }

        /// <summary>Dialogs go up on the UI thread, whichever thread the page asked from.</summary>
        void ShowDialog(Dialog dialog)
        {
            if (s_loop.IsUiThread)
                _screen.ShowDialog(dialog);
            else
                s_loop.Post(_ => _screen.ShowDialog(dialog), null);
        }

        void OpenFileInExternalApp(string filePath, byte[] bytes)
        {
            var folder = Path.Combine(_dataFolder, "downloads");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(filePath));
            File.WriteAllBytes(path, bytes);
            _output.WriteLine("(file saved to " + path + " and opened in an external app)");
        }

        void Close()
        {
            if (_closed)
                return;
            _closed = true;
            _output.WriteLine("(the app has closed)");
        }

        /// <summary>The app leaves the screen (Sleep, which also saves Application.Properties); the host ends.</summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (!_started)
                return;
            try
            {
                s_loop.Invoke(() => Application.Current?.SendSleep());
                WaitIdle(TimeSpan.FromSeconds(10));
                s_loop.Invoke(() =>
                {
                    MessagingCenter.Unsubscribe<Tuple<string, byte[], string>>(this, "OpenFileInExternalApp");
                    MessagingCenter.Unsubscribe<string>(this, "AskAndroidFilePermissions");
                    MessagingCenter.Unsubscribe<Action<Tuple<bool, bool>>>(this, "RetrieveAndroidFilePermissions");
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
                    _screen.ClearDialogs();
                    _screen.Forget();
                    while (PopupNavigation.Instance.PopupStack.Count > 0)
                        PopupNavigation.Instance.PopAsync(false);
                });
                s_loop.Drained = null;
            }
            finally
            {
                OneAtATime.Release();
            }
        }

        #endregion

        #region public interface for tests and the console

        /// <summary>Runs one command on the UI thread, waits until the app is idle and returns the screen.</summary>
        public string Run(string command)
        {
            var message = s_loop.Invoke(() =>
            {
                try
                {
                    return Dispatch(command);
                }
                catch (Exception e)
                {
                    return "!! Exception on the UI thread (on a phone the app would close):" + Environment.NewLine + e;
                }
            });
            if (message != null)
                _output.WriteLine(message);
            return Settle();
        }

        /// <summary>The screen as it is now.</summary>
        public string Screen()
        {
            return s_loop.Invoke(_screen.Render);
        }

        /// <summary>Polls the screen until it shows text; false after the timeout.</summary>
        public bool WaitFor(string text, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                if (Screen().Contains(text))
                    return true;
                if (clock.Elapsed > timeout)
                    return false;
                Thread.Sleep(100);
            }
        }

        /// <summary>Runs code on the UI thread as a page would, waits for its task and for the app to settle.</summary>
        public T Invoke<T>(Func<Task<T>> func)
        {
            var task = s_loop.Invoke(func);
            if (!task.Wait(IdleTimeout))
                throw new TimeoutException("The call did not finish in " + IdleTimeout + ".");
            Settle();
            return task.GetAwaiter().GetResult();
        }

        #endregion

        #region commands

        const string Help = "Commands: show, tap N, type N TEXT, pick N ITEM, toggle N, date N yyyy-MM-dd (or HH:mm), refresh N, pin N, back, " +
                            "answer TEXT, offline, online, gps LAT LON, photo PATH, account EMAIL GIVEN FAMILY, sleep, resume, quit";

        string Dispatch(string command)
        {
            var words = (command ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;
            var verb = words[0].ToLowerInvariant();
            var args = words.Skip(1).ToArray();
            if (_closed && verb != "show" && verb != "quit")
                return "The app has closed.";

            switch (verb)
            {
                case "show":
                    return null;
                case "quit":
                    Close();
                    return null;
                case "back":
                    OnBackPressed();
                    return null;
                case "sleep":
                    Application.Current.SendSleep();
                    return null;
                case "resume":
                    Application.Current.SendResume();
                    return null;
                case "offline":
                case "online":
                    ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = verb == "online";
                    return null;
                case "gps":
                    if (args.Length != 2 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                        || !double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                        return "Usage: gps LAT LON (e.g. gps 29.76 -95.37)";
                    ((GeolocatorImplementation)CrossGeolocator.Current).CurrentPosition = new Position(latitude, longitude);
                    return null;
                case "photo":
                    if (args.Length == 0)
                        return "Usage: photo PATH (the file the camera or gallery gives next)";
                    var path = Path.GetFullPath(string.Join(" ", args));
                    if (!File.Exists(path))
                        return "No such file: " + path;
                    ((MediaImplementation)CrossMedia.Current).PhotoPath = path;
                    return null;
                case "account":
                    if (args.Length != 3)
                        return "Usage: account EMAIL GIVEN FAMILY (the Microsoft account signed in on the phone)";
                    PhoneAccount.Save(_dataFolder, args[0], args[1], args[2]);
                    PhoneAccount.PutInto(App.PublicClientApplication, _dataFolder);
                    return null;
                case "tap":
                case "type":
                case "pick":
                case "toggle":
                case "date":
                case "refresh":
                case "pin":
                case "answer":
                    return _screen.Act(verb, args);
                default:
                    return Help;
            }
        }

        /// <summary>The hardware back key, as MainActivity.OnBackPressed handles it.</summary>
        void OnBackPressed()
        {
            // An open dialog takes the back key first and closes as cancelled.
            if (_screen.HasDialog)
            {
                _screen.DismissDialog();
                return;
            }
            if (App.PageManager.CurrentBackButtonBehavior == BackButtonBehavior.NoBackButton)
                return;
            _navigationInProgress = false;
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
                return;
            if (App.PageManager.CurrentBackButtonBehavior == BackButtonBehavior.CustomAlert)
            {
                _screen.ShowDialog(new Dialog
                {
                    Title = "Close TALMEMEX Driver?",
                    Buttons = { "Yes", "No" },
                    Answer = answer =>
                    {
                        if (answer == "Yes")
                            Close();
                    }
                });
            }
            else if (App.PageManager.CurrentBackButtonBehavior == BackButtonBehavior.Normal)
                BaseOnBackPressed();
        }

        /// <summary>
        /// The Forms activity's own back handling: the top modal page, else the main page, gets the key (a navigation
        /// page pops); when no page takes it the activity finishes. While the pop it started is still animating, the
        /// Forms activity swallows a second back call of the same key press.
        /// </summary>
        void BaseOnBackPressed()
        {
            if (_closed || _navigationInProgress)
                return;
            _navigationInProgress = true;
            var main = Application.Current.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return;
            }
            if (!main.SendBackButtonPressed())
                Close();
        }

        #endregion

        #region settling

        /// <summary>Waits until the app is idle, then draws the screen (again if pages changed while drawing).</summary>
        string Settle()
        {
            WaitIdle(IdleTimeout);
            return Screen();
        }

        /// <summary>
        /// Idle: nothing queued or running on the UI thread or waiting for a pool thread, no animation ticking, no short
        /// timer pending and no async handler of this app still running (unless it waits for a dialog answer), for 150 ms.
        /// An async handler that shows no activity for 3 s is taken as waiting for something that does not come.
        /// </summary>
        bool WaitIdle(TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            var stalled = Stopwatch.StartNew();
            while (clock.Elapsed < timeout)
            {
                var working = s_loop.HasWork || s_services.Ticker.Running || s_services.HasShortTimers || ThreadPool.PendingWorkItemCount > 0;
                var waiting = s_loop.AsyncVoidMethods > 0 && !_screen.HasDialog;
                if (working)
                    stalled.Restart();
                if (working || (waiting && stalled.Elapsed < TimeSpan.FromSeconds(3)))
                    quiet.Restart();
                else if (quiet.Elapsed >= TimeSpan.FromMilliseconds(150))
                    return true;
                Thread.Sleep(10);
            }
            _output.WriteLine("(the app did not settle in " + timeout.TotalSeconds + " s)");
            return false;
        }

        #endregion
    }
}
