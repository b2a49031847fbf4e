using evlabex.Droid.CustomRenderers;
using evlabex.Services;
using Xamarin.Forms;
using Android.App;

[assembly: Dependency(typeof(CloseApplication))]

namespace evlabex.Droid.CustomRenderers
{
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            // The application context is not an Activity; the app's activity is the parent window.
            var activity = (Activity)App.ParentWindow;
            // Finishes this activity and every activity below it in the same task that shares its
            // affinity.
            activity.FinishAffinity();
        }
    }
}
