using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace evlabex.Animations
{
    /// <summary>
    /// Popup animation for the modal popups: the content grows in from 80% while fading in, and
    /// shrinks and fades out when the popup closes.
    /// </summary>
    public class SDPModalAnimation : IPopupAnimation
    {
        public void Preparing(View content, PopupPage page)
        {
            content.Opacity = 0;
            content.Scale = 0.8;
        }

        public void Disposing(View content, PopupPage page)
        {
            content.Opacity = 1;
            content.Scale = 1;
        }

        public async Task Appearing(View content, PopupPage page)
        {
            await Task.WhenAll(content.FadeTo(1, 200, Easing.CubicOut), content.ScaleTo(1, 200, Easing.CubicOut));
        }

        public async Task Disappearing(View content, PopupPage page)
        {
            await Task.WhenAll(content.FadeTo(0, 150, Easing.CubicIn), content.ScaleTo(0.8, 150, Easing.CubicIn));
        }
    }
}
