/*
 * Hosts the Xamarin.Forms app on Android and does platform work that shared code asks for through
 * MessagingCenter messages: clearing cookies, writing a file to Downloads and opening it,
 * launching driving directions, and asking for or reporting storage permissions. OnCreate
 * subscribes to those messages, initialises the libraries, reads a push payload from the launch
 * intent and then loads the App. Results come back through overrides: OnActivityResult completes a
 * pending image pick or passes sign-in results on, and OnRequestPermissionsResult announces when
 * storage access is ready. Two renderers set Button and Entry text in dip units so the system font
 * scale no longer enlarges it.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Net;
using Android.Webkit;

using Xamarin.Forms.Platform.Android;

using Xamarin.Forms;
using Xamarin.Essentials;
using ImageCircle.Forms.Plugin.Droid;
using FFImageLoading.Forms.Platform;

using Plugin.Permissions;
using Microsoft.Identity.Client;
using Android.Runtime;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Environment = Android.OS.Environment;

using Newtonsoft.Json;
using evlabex.Droid.CustomRenderers;

[assembly: ExportRenderer(typeof(Button), typeof(evlabex.Droid.ResetFontSizeButtonRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(evlabex.Droid.ResetFontSizeEntryRenderer))]

namespace evlabex.Droid
{
    /// <summary>
    /// Sets button text size in dip rather than sp, so the Android font-scale setting no longer
    /// enlarges it; the size is reapplied after the base handlers whenever the element or its Font
    /// changes, so it is the last size set.
    /// </summary>
    public class ResetFontSizeButtonRenderer : ButtonRenderer
    {
        public ResetFontSizeButtonRenderer(Android.Content.Context context) : base(context)
        {
        }
        protected void setFontSizeAgain()
        {
            var Android_b = Control;
            var Forms_b = Element as Button;
            if (Android_b != null && Forms_b != null)
            {
                // Passing the Forms size with Dip keeps a size of 14 at 14 dp at any font scale;
                // given in sp at a scale of 1.3 it would render like 18.2 dp.
                Android_b.SetTextSize(Android.Util.ComplexUnitType.Dip, Forms_b.Font.ToScaledPixel());
            }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            setFontSizeAgain();
        }
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.FontProperty.PropertyName)
            {
                setFontSizeAgain();
            }

        }

    }

    /// <summary>
    /// Unlike the button renderer, this overrides the size only once the system font scale reaches
    /// 1.3; below that, Entry text keeps the platform's scaling.
    /// </summary>
    public class ResetFontSizeEntryRenderer : EntryRenderer
    {
        public ResetFontSizeEntryRenderer(Android.Content.Context context) : base(context)
        {

        }
        protected void setFontSizeAgain()
        {
            var Android_e = Control;
            var Forms_e = Element as Entry;
            // The current configuration is read on each call, so a changed font scale is seen the
            // next time the size is set.
            var configuration = new Configuration(Resources.Configuration);

            // Example: at scale 1.3 a FontSize of 16 becomes 16 dp instead of about 20.8; at 1.15
            // nothing is changed and the text follows the scale.
            if (Android_e != null && Forms_e != null && configuration.FontScale >= 1.3f)
            {
                Android_e.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)Forms_e.FontSize);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            setFontSizeAgain();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // FontSize and FontAttributes changes both run the override again; other property
            // changes leave the size as it is.
            if (e.PropertyName == Entry.FontSizeProperty.PropertyName)
            {
                setFontSizeAgain();
            } else if (e.PropertyName == Entry.FontAttributesProperty.PropertyName)
            {
                setFontSizeAgain();
            }

        }

    }

    /// <summary>
    /// Because ScreenSize and Orientation are listed in ConfigurationChanges, those changes do not
    /// recreate the activity, so OnCreate and its subscriptions run once per instance.
    /// </summary>
    [Activity(Label = "TALMEMEX Driver", Icon = "@drawable/icon", Theme = "@style/MyTheme.Splash", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]

    public class MainActivity : FormsAppCompatActivity
    {
        internal static readonly string CHANNEL_ID = "evlabex_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        public static MainActivity Current { get; private set; }
        /// <summary>
        /// Request code for the image picker; OnActivityResult compares against it to complete
        /// PickImageTaskCompletionSource.
        /// </summary>
        public static readonly int PickImageId = 1000;

        /// <summary>
        /// Must be set before an activity is started with PickImageId, because OnActivityResult
        /// completes it without a null check; the result is the picked URI string, or null on
        /// cancel or missing data.
        /// </summary>
        public TaskCompletionSource<string> PickImageTaskCompletionSource { set; get; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set before LoadApplication at the end of OnCreate so the Forms tab bar and toolbar
            // inflate from these layouts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Screen size is converted to dp and passed to PageManager once the app is loaded; for
            // example, 1080 px wide at density 2.625 gives 411 dp.
            var displayMetrics = Resources.DisplayMetrics;
            var dpWidth = ConvertPixelsToDp(displayMetrics.WidthPixels);
            var dpHeight = ConvertPixelsToDp(displayMetrics.HeightPixels);

            // Forms flags must be set before Forms.Init below.
            Forms.SetFlags(new string[] { "CollectionView_Experimental" });

            // Each handler receives the message sender; ClearCookies, ClearNotifications and
            // AskAndroidFilePermissions ignore that string.
            MessagingCenter.Subscribe<string>(this, "ClearCookies", (obj) =>
            {
                ClearCookies();
            });

            // Item1 is the path whose file name is reused and Item2 the file bytes; Item3 is not
            // read here.
            MessagingCenter.Subscribe<Tuple<string, byte[], string>>(this, "OpenFileInExternalApp", (PathAndBytes) =>
            {
                OpenFileInExternalApp(PathAndBytes.Item1, PathAndBytes.Item2);
            });

            // Item1 holds (latitude, longitude) string pairs; Item2 runs when the maps app cannot
            // be started.
            MessagingCenter.Subscribe<Tuple<List<Tuple<string, string>>, Action>>(this, "OpenGoogleMaps", (obj) =>
            {
                TryOpenGoogleMaps(obj);
            });

            MessagingCenter.Subscribe<string>(this, "ClearNotifications", (obj) =>
            {
                ClearNotifications();
            });

            MessagingCenter.Subscribe<string>(this, "AskAndroidFilePermissions", (obj) =>
            {
                AskAndroidFilePermissions();
            });

            // The callback receives (write granted, read granted), in that order.
            MessagingCenter.Subscribe<Action<Tuple<bool, bool>>>(this, "RetrieveAndroidFilePermissions", (callback) =>
            {
                RetrieveAndroidFilePermissions(callback);
            });

            // Essentials, the popup plugin, Forms and the renderers are all initialised before new
            // App(), so the app's pages find them ready.
            Xamarin.Essentials.Platform.Init(this, bundle);
            Rg.Plugins.Popup.Popup.Init(this);
            Forms.Init(this, bundle);
            FormsMaterial.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            ImageCircleRenderer.Init();

            CachedImageRenderer.Init(true);
            CachedImageRenderer.InitImageViewHandler();

            PullToRefreshLayoutRenderer.Init();

            // The channel is created before any notification can be posted to it.
            CreateNotificationChannel();

            var app = new App();

            if (Intent.Extras != null)
            {
                try
                {
                    // Logs each extra's key only; values are not logged.
                    foreach (var key in Intent.Extras.KeySet())
                    {
                    Log.Debug("INTENT EXTRAS", "{0}", key);
                    }

                    // The gcm extra holds JSON whose tag entry is an object of string values; a
                    // missing extra, invalid JSON or no tag entry throws, and the empty catch lets
                    // the app start without a push response.
                    var gcm = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Intent.Extras.GetString("gcm"));
                    gcm.TryGetValue("tag", out var tag);
                    tag.TryGetValue("RouteId", out string routeId);
                    tag.TryGetValue("StopNumber", out string stopNumber);

                    //this converts any ints in gcm that are stored as a string into an int
                    if (routeId != null && stopNumber != null && Int32.TryParse(routeId, out int tag_routeId) && Int32.TryParse(stopNumber, out int tag_stopNumber))
                    {
                        // App (and its push manager) exists by now; the push response is stored
                        // before LoadApplication, so it is waiting when sign-in completes.
                        App.PushNotificationManager.SetupPushResponse(true, tag_routeId, tag_stopNumber);
                    }
                }
                catch { }
            }
            // Application.Current exists only after LoadApplication, so the soft-input mode and
            // the App statics are set afterwards; Resize shrinks the window above the keyboard.
            LoadApplication(app);
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            App.ParentWindow = this;
            App.PageManager.SetScreenSize(dpWidth, dpHeight);
        }
        protected override void OnStart()
        {
            base.OnStart();
        }
        protected override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// NoBackButton is tested before popups get the press, so with that behaviour the press is
        /// ignored even while a popup is open.
        /// </summary>
        public override void OnBackPressed()
        {
            if (App.PageManager.CurrentBackButtonBehavior == BackButtonBehavior.NoBackButton)
                return;
            // Popup pages get the back press first; when no popup takes it, the behaviour below
            // decides.
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
                return;
            // CustomAlert finishes the activity only when Yes is chosen; a behaviour value not
            // handled here ignores the press.
            if (App.PageManager.CurrentBackButtonBehavior == BackButtonBehavior.CustomAlert)
            {
                RunOnUiThread(async () =>
                {
                    if (await AlertAsync(this, "Close TALMEMEX Driver?", null, "Yes", "No"))
                        this.Finish();
                });
            }
            else if (App.PageManager.CurrentBackButtonBehavior == BackButtonBehavior.Normal)
                base.OnBackPressed();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Both permission libraries get the result first so their own pending requests
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only the first requested permission is checked: AskAndroidFilePermissions asks for
            // read (with write) or write alone, in one request.
            if (permissions.Length > 0)
            {
                if ((permissions[0] == Android.Manifest.Permission.WriteExternalStorage) || (permissions[0] == Android.Manifest.Permission.ReadExternalStorage))
                {
                    // Both permissions are checked again, so the message goes out only when read
                    // and write are now granted, whichever one was asked for.
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                    {
                        try
                        {
                            MessagingCenter.Send<string>("", "TryOpenFileAfterPermissions");
                        } catch
                        {
                            Android.Util.Log.Debug("FILE OPENING", "Hit File Opening on Permissions error");
                        }
                    }
                }
            }
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            // The division truncates: 1920 px at density 2.625 is 731.4, giving 731 dp.
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A pick result is handled and returns here; every other request code goes to the MSAL
            // helper, which resumes an interactive sign-in.
            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (data != null))
                {
                    PickImageTaskCompletionSource.SetResult(data.DataString);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
                return;
            }

            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        private void ClearCookies()
        {
            // Removes every cookie from the app's WebView cookie store.
            CookieManager.Instance.RemoveAllCookie();
        }
        protected async void OpenFileInExternalApp(string filePath, byte[] bytes)
        {
            try
            {
                // The permission request does not wait for an answer, so on first use the write
                // below can throw and be logged; OnRequestPermissionsResult sends
                // TryOpenFileAfterPermissions once both permissions are granted.
                AskAndroidFilePermissions();
                var fileName = Path.GetFileName(filePath);
                // Only the file name of filePath is kept; the bytes go to the public Downloads
                // folder, replacing any file of that name.
                string root = Android.OS.Environment.ExternalStorageDirectory.Path + "/" + Android.OS.Environment.DirectoryDownloads + "/" + fileName;
                File.WriteAllBytes(root, bytes);

                var file = new Java.IO.File(root);
                file.SetReadable(true);

                // Launcher hands the file to whichever app the system chooses for its type.
                await Launcher.OpenAsync(new OpenFileRequest()
                {
                    File = new ReadOnlyFile(root)
                });
            }
            catch (Exception ex)
            {
                // Rethrown from this async void, the error would close the app.
                Android.Util.Log.Debug("FILE OPENING", ex.Message);
            }
        }

        private void AskAndroidFilePermissions()
        {
            // One request asks for what is missing: a second request made while the first is still
            // open would be dropped. Request code 0 is used for both; the result handler relies on
            // permissions[0] instead of the code.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            else if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
        }
        private void RetrieveAndroidFilePermissions(Action<Tuple<bool, bool>> CallBack)
        {
            bool saveFiles = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
            bool readFiles = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted;
            CallBack(new Tuple<bool, bool>(saveFiles, readFiles));
        }

        private void TryOpenGoogleMaps(Tuple<List<Tuple<string, string>>, Action> package)
        {
            var locationSet = package.Item1;
            var googleMapsFailure = package.Item2;

            // Directions through the given locations (latitude, longitude) in order: the last is the
            // destination and the others are waypoints, as in the route details' maps link.
            var points = locationSet.ConvertAll(l => l.Item1 + "," + l.Item2);
            // Example: locations (1,2), (3,4), (5,6) give destination=5,6 and waypoints=1,2%7C3,4,
            // where %7C is the URL-encoded separator between waypoints.
            var data = Android.Net.Uri.Parse("https://www.google.com/maps/dir/?api=1&travelmode=driving&destination=" + points[points.Count - 1]
                + "&waypoints=" + string.Join("%7C", points.GetRange(0, points.Count - 1)));
            Android.Content.Intent mapIntent = new Android.Content.Intent(Intent.ActionView, data);
            // Restricting the intent to the maps package makes StartActivity throw when that app
            // is absent, so the failure action runs instead of a browser opening.
            mapIntent.SetPackage("com.google.android.apps.maps");
            try
            {
                StartActivity(mapIntent);
            }
            catch
            {
                googleMapsFailure();
            }
        }

        private void ClearNotifications()
        {
        }
        private void CreateNotificationChannel()
        {
            // Notification channels exist only from Android 8.0 (API 26); older versions return
            // without creating one.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
                return;
            // Creating a channel whose ID already exists keeps the existing channel, so repeating
            // this on each OnCreate only updates its name and description.
            var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };
            var manager = (NotificationManager)GetSystemService(Context.NotificationService);
            manager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Wraps a two-button dialog in a task: the positive button completes it with true and the
        /// negative with false; TrySetResult ignores any later click.
        /// </summary>
        public Task<bool> AlertAsync(Context context, string title, string message, string positiveButton, string negativeButton)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (var builder = new AlertDialog.Builder(context))
            {
                builder.SetTitle(title);
                builder.SetMessage(message);
                builder.SetPositiveButton(positiveButton, (sender, args) =>
                {
                    tcs.TrySetResult(true);
                });
                builder.SetNegativeButton(negativeButton, (sender, args) =>
                {
                    tcs.TrySetResult(false);
                });
                builder.Show();
            }

            return tcs.Task;
        }
    }
}
