/*
 * Adds an ErrorAlert extension to Page that turns an exception into a titled alert with a single
 * OK button. The type checks run in order and the first match wins. Only exceptions outside the
 * three listed types show their own Message to the user.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace evlabex._API.Exceptions
{
    public static class ErrorHandler
    {
        public static async Task ErrorAlert(this Page page, Exception e)
        {
            string title;
            string message;

            if (e is NotLoggedInException)
            {
                title = "Unable to Authenticate";
                message = "We are having trouble authenticating your mobile app with our server. If this problem continues, try restarting the app, or contacting your administrator.";
            }
            else if (e is NoNetworkConnectionException)
            {
                title = "Not Connected";
                message = "No network connection found. App is offline.";
            }
            else if (e is CallException)
            {
                title = "Something Went Wrong";
                message = "Something went wrong while contacting the network. If this issue persists, you may need to restart the application.";
            }
            else
            {
                title = "Something Went Wrong";
                message = e.Message;
            }

            // Awaiting the alert makes the returned task finish only after the user dismisses it.
            await page.DisplayAlert(title, message, "OK");
        }
    }


} // namespace evlabex._API.Exceptions
