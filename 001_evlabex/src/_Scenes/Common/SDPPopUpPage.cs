/*
 * Defines a popup page type from the Rg.Plugins.Popup library whose constructor shows a stack with
 * one text label; its layout, inset and flag fields are not set here.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

using evlabex._CustomViewElements;
using evlabex._API.Exceptions;
using evlabex._Helpers;

namespace evlabex._Scenes.Common
{
    public class SDPPopUpPage : PopupPage
    {
        public RelativeLayout MainLayout;
        public SDPFrame TopInset;
        public SDPFrame BottomInset;
        public bool hudShown;

        public SDPPopUpPage()
        {
            Content = new StackLayout
            {
                Children = {
                    new Label { Text = "Hello ContentPage" }
                }
            };
        }
    }
}
