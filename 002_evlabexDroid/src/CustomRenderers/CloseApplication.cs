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
            var activity = (Activity)Android.App.Application.Context;
            // Finishes this activity and every activity below it in the same task that shares its
            // affinity.
            activity.FinishAffinity();
        }
    }
}
