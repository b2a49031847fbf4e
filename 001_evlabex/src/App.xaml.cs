/*
 * Xamarin.Forms application object that sets up the app's shared services and lifecycle handling.
 * The constructor fills static manager singletons, builds the MSAL public client, shows a splash
 * screen and then chooses API gateway credentials from IsProduction and DevelopmentEnvironment.
 * OnStart turns on App Center analytics and crash reporting, and every lifecycle hook logs an
 * analytics event. OnResume rebuilds the five-tab main screen when the push manager asks for a
 * push response and a user is signed in.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Rg.Plugins.Popup.Extensions;
using evlabex._Logic;
using evlabex._Scenes.Common;
using evlabex._Scenes.Files;
using evlabex._Scenes.Inbox;
using evlabex._Scenes.Locations;
using evlabex._Scenes.Routes;
using evlabex._Scenes.Settings;
using evlabex._Scenes.Splash;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms/design", "FormsEditor")]
namespace evlabex
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so every page reaches the managers through App; they are null until the App
        /// constructor runs.
        /// </summary>
        public static CredentialManager CredentialManager { get; private set; }
        public static RouteManager RouteManager { get; private set; }
        public static CustomerManager CustomerManager { get; private set; }
        public static LookupManager LookupManager { get; private set; }
        public static CacheManager CacheManager { get; private set; }
        public static PageManager PageManager { get; private set; }
        public static UserManager UserManager { get; private set; }
        public static PushNotificationManager PushNotificationManager { get; private set; }
        public static Dictionary<string, string> APIGatewayAuthentication { get; set; }

        public static object ParentWindow { get; set; }

        /// <summary>
        /// When true, PopulateAPIGateWayData ignores DevelopmentEnvironment entirely.
        /// </summary>
        public static bool IsProduction = true;
        public static DevelopmentEnvironments DevelopmentEnvironment = DevelopmentEnvironments.QA;

        /// <summary>
        /// Only consulted when IsProduction is false; any value other than Sandbox falls through to
        /// the QA branch.
        /// </summary>
        public enum DevelopmentEnvironments : byte
        {
            Sandbox = 1,
            QA = 2,
        }
        


        /// <summary>
        /// Stays null until CreatePublicClientApplication runs, which the constructor does before
        /// any page is created.
        /// </summary>
        public static IPublicClientApplication PublicClientApplication = null;
        public static string[] Scopes = new string[] { "User.Read" };

        public App()
        {
            // Must run first so the XAML-defined resources exist before the managers and pages are
            // built.
            InitializeComponent();
            CredentialManager = new CredentialManager();
            RouteManager = new RouteManager();
            CustomerManager = new CustomerManager();
            LookupManager = new LookupManager();
            CacheManager = new CacheManager();
            PageManager = new PageManager();
            UserManager = new UserManager();
            PushNotificationManager = new PushNotificationManager();
            CreatePublicClientApplication();
            // The splash page is constructed before PopulateAPIGateWayData runs, so its
            // constructor cannot rely on this call having filled APIGatewayAuthentication.
            MainPage = new NavigationPage(new SplashScreen());
            PopulateAPIGateWayData();
        }

        /// <summary>
        /// Builds a new dictionary on each call and swaps the reference, so calling it again after
        /// changing IsProduction or DevelopmentEnvironment switches all four keys together. For
        /// example, with IsProduction false and DevelopmentEnvironment QA, the QA client id,
        /// secret, token URL and gateway URL are used.
        /// </summary>
        public static void PopulateAPIGateWayData()
        {
            Dictionary<string, string> authentiation = new Dictionary<string, string>();

            // Each branch adds client_id, client_secret, token_url and gateway_url exactly once,
            // so Add never meets a duplicate key.
            if(!IsProduction)
            {
                if(DevelopmentEnvironment == DevelopmentEnvironments.Sandbox)
                {
                    authentiation.Add("client_id", "YOUR_SANDBOX_CLIENT_ID");
                    authentiation.Add("client_secret", "YOUR_SANDBOX_CLIENT_SECRET");
                    authentiation.Add("token_url", "https://api-gateway-sbx.example/token");
                    authentiation.Add("gateway_url", "https://api-gateway-sbx.example/channel/driver-management-v1/");
                }
                else
                {
                    authentiation.Add("client_id", "YOUR_QA_CLIENT_ID");
                    authentiation.Add("client_secret", "YOUR_QA_CLIENT_SECRET");
                    authentiation.Add("token_url", "https://api-gateway-qa.example/token");
                    authentiation.Add("gateway_url", "https://api-gateway-qa.example/channel/driver-management-v1/");
                }

            }
            else
            {
                authentiation.Add("client_id", "YOUR_PRODUCTION_CLIENT_ID");
                authentiation.Add("client_secret", "YOUR_PRODUCTION_CLIENT_SECRET");
                authentiation.Add("token_url", "https://api-gateway.example/token");
                authentiation.Add("gateway_url", "https://api-gateway.example/channel/driver-management-v1/");
           
            }

            APIGatewayAuthentication = authentiation;
        }

        /// <summary>
        /// Replaces any earlier client instance; callers that hold the old instance keep using it.
        /// </summary>
        public static void CreatePublicClientApplication()
        {
            PublicClientApplication = PublicClientApplicationBuilder.Create("00000000-0000-0000-0000-000000000000")
            .WithRedirectUri("msal00000000-0000-0000-0000-000000000000://auth")
            .WithIosKeychainSecurityGroup("com.microsoft.adalcache")
            .WithTenantId("YOUR_TENANT_ID")
            .Build();
        }


        protected override void OnStart()
        {
            // One secret string carries both the iOS and Android keys, and only Analytics and
            // Crashes are started.
            AppCenter.Start("ios=YOUR_IOS_APPCENTER_SECRET;" +
                "android=YOUR_ANDROID_APPCENTER_SECRET;",
                typeof(Analytics), typeof(Crashes));
            // The returned task is not awaited, so the TrackEvent below can run before enabling
            // completes.
            Analytics.SetEnabledAsync(true);
            Analytics.TrackEvent("Lifecycle: OnStart");
        }

        protected override void OnSleep()
        {
            Analytics.TrackEvent("Lifecycle: OnSleep");
        }

        protected override void OnResume()
        {
            Analytics.TrackEvent("Lifecycle: OnResume");
            // Nothing changes on resume unless a push response is pending and a user is signed in.
            if (App.PushNotificationManager.ShouldRespondToPush)
            {
                if(CredentialManager.CurrentUser != null)
                {
                    SDPTabbedView sdpTabView = new SDPTabbedView();

                    // Each tuple holds the tab content, its title and its icon glyph. The index
                    // passed to each page matches its position in the list, 0 to 4.
                    List<Tuple<SDPTabbedContentView, string, string>> contentViews = new List<Tuple<SDPTabbedContentView, string, string>>{
                        new Tuple<SDPTabbedContentView, string, string>(new SDPRouteSearchPage(sdpTabView, 0), "Routes", "\uf0d1"),
                        new Tuple<SDPTabbedContentView, string, string>(new SDPLocationSearchPage(sdpTabView, 1), "Location", "\uf3c5"),
                        new Tuple<SDPTabbedContentView, string, string>(new SDPInboxPage(sdpTabView, 2), "Inbox", "\uf0e0"),
                        new Tuple<SDPTabbedContentView, string, string>(new SDPFolderFileListingTabView(sdpTabView, 3), "Files", "\uf15c"),
                        new Tuple<SDPTabbedContentView, string, string>(new SDPSettingsPage(sdpTabView, 4), "Settings", "\uf013"),
                    };

                    sdpTabView.AssignTabsAndBuildUI(contentViews);

                    // Replaces the root page with a new NavigationPage, so the previous navigation
                    // stack is dropped.
                    Application.Current.MainPage = new NavigationPage(sdpTabView);
                }
            }
        }
    }
}
