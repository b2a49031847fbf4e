// Stands in for Android's main thread (its Looper) and for the platform services that Xamarin.Forms.Platform.Android
// gives the shared Forms code at Forms.Init: the main-thread queue, timers, the animation ticker, named font sizes,
// the system resources and the store behind Application.Properties.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using evlabex._Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DroidHost
{
    /// <summary>
    /// The one UI thread of the process with its own SynchronizationContext, so awaits started on it come back to it.
    /// An exception that escapes a work item (an async void error arrives this way) is printed with its stack, and
    /// the loop goes on.
    /// </summary>
    sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        int _running;
        AppContext _app;

        public UiLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        /// <summary>Where escaped exceptions are printed.</summary>
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>Runs on the UI thread after a work item whenever the queue has drained (the renderer's turn).</summary>
        public Action Drained { get; set; }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        /// <summary>Work queued or running.</summary>
        public bool HasWork => _queue.Count > 0 || Volatile.Read(ref _running) > 0;

        /// <summary>async void methods of the running app started on this thread and not yet finished.</summary>
        public int AsyncVoidMethods => _app?.AsyncVoidMethods ?? 0;

        /// <summary>
        /// A new app counts in a context of its own: handlers of an earlier one may never finish, or finish later
        /// and must not take from its count.
        /// </summary>
        public void ResetAsyncVoidMethods()
        {
            var app = new AppContext(this);
            Invoke(() => SetSynchronizationContext(app));
            _app = app;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>Runs func on the UI thread and waits for it; its exception is thrown here.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsUiThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref _running);
                try
                {
                    item.Callback(item.State);
                    if (_queue.Count == 0)
                        Drained?.Invoke();
                }
                catch (Exception e)
                {
                    Output.WriteLine("!! Exception on the UI thread (on a phone the app would close):");
                    Output.WriteLine(e.ToString());
                }
                finally
                {
                    Interlocked.Decrement(ref _running);
                }
            }
        }
    }

    /// <summary>The UI thread's context while one app runs: it posts to the loop and counts the app's async void methods.</summary>
    sealed class AppContext : SynchronizationContext
    {
        readonly UiLoop _loop;
        int _asyncVoidMethods;

        public AppContext(UiLoop loop)
        {
            _loop = loop;
        }

        public int AsyncVoidMethods => Volatile.Read(ref _asyncVoidMethods);

        public override void Post(SendOrPostCallback d, object state)
        {
            _loop.Post(d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _loop.Send(d, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _asyncVoidMethods);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _asyncVoidMethods);
        }
    }

    /// <summary>
    /// The animation ticker: while animations run, SendSignals runs on the UI thread about every 16 ms.
    /// </summary>
    sealed class HostTicker : Ticker
    {
        readonly UiLoop _loop;
        Timer _timer;
        int _signalQueued;

        public HostTicker(UiLoop loop)
        {
            _loop = loop;
        }

        public bool Running => _timer != null;

        protected override void EnableTimer()
        {
            _timer ??= new Timer(_ => Tick(), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        void Tick()
        {
            // One signal in the queue at a time, as a display frame would be.
            if (Interlocked.CompareExchange(ref _signalQueued, 1, 0) != 0)
                return;
            _loop.Post(_ =>
            {
                Volatile.Write(ref _signalQueued, 0);
                if (_timer != null)
                    SendSignals();
            }, null);
        }
    }

    /// <summary>Device.PlatformServices as the Android platform gives them.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        readonly UiLoop _loop;
        int _shortTimers;

        public PlatformServices(UiLoop loop)
        {
            _loop = loop;
            Ticker = new HostTicker(loop);
        }

        public HostTicker Ticker { get; }

        /// <summary>Called on Device.OpenUri and Application.Quit (the host prints or closes).</summary>
        public Action<Uri> OpenUri { get; set; }

        public Action Quit { get; set; }

        /// <summary>Timers due within a second that have not fired yet (work that is about to come).</summary>
        public bool HasShortTimers => Volatile.Read(ref _shortTimers) > 0;

        public bool IsInvokeRequired => !_loop.IsUiThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return Ticker;
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>Android's text sizes in scaled pixels for each named size.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>A rough measure: text at about half its font size per character, one line high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Text ?? "";
            var fontSize = (view as Label)?.FontSize ?? 14;
            var size = new Size(Math.Min(widthConstraint, Math.Max(1, text.Length) * fontSize * 0.55), fontSize * 1.4);
            return new SizeRequest(size);
        }

        public void OpenUriAction(Uri uri)
        {
            OpenUri?.Invoke(uri);
        }

        public void QuitApplication()
        {
            Quit?.Invoke();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var isShort = interval <= TimeSpan.FromSeconds(1);
            if (isShort)
                Interlocked.Increment(ref _shortTimers);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                _loop.Post(__ =>
                {
                    if (isShort)
                        Interlocked.Decrement(ref _shortTimers);
                    if (callback())
                        StartTimer(interval, callback);
                }, null);
            });
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>The platform's system styles: none here.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// The store behind Application.Properties: a JSON file in the data folder, so the values are there at the
    /// app's next start. Each value keeps its type name so it reads back as the same type.
    /// </summary>
    sealed class PropertiesStore : IDeserializer
    {
        /// <summary>The data folder of the host that runs now.</summary>
        public static string Folder { get; set; }

        static string FilePath => Path.Combine(Folder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                var stored = JsonConvert.DeserializeObject<Dictionary<string, StoredValue>>(File.ReadAllText(FilePath));
                foreach (var pair in stored)
                {
                    var type = Type.GetType(pair.Value.Type);
                    if (type != null)
                        properties[pair.Key] = pair.Value.Value.ToObject(type);
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var stored = new Dictionary<string, StoredValue>();
            foreach (var pair in properties)
            {
                if (pair.Value == null)
                    continue;
                stored[pair.Key] = new StoredValue
                {
                    Type = pair.Value.GetType().FullName,
                    Value = JToken.FromObject(pair.Value)
                };
            }
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(stored, Formatting.Indented));
            return Task.CompletedTask;
        }

        sealed class StoredValue
        {
            public string Type { get; set; }

            public JToken Value { get; set; }
        }
    }

    /// <summary>The installed package's version name and code: the evlabex assembly's version.</summary>
    sealed class AppVersionAndBuild : IAppVersionAndBuild
    {
        static Version Version => typeof(evlabex.App).Assembly.GetName().Version;

        public string GetVersionNumber()
        {
            return Version.ToString(3);
        }

        public string GetBuildNumber()
        {
            return Version.Revision.ToString();
        }
    }
}
