using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace evlabex.Animations
{
    /// <summary>
    /// Popup animation for the training tooltips: the content slides up a little while fading in,
    /// and slides back down while fading out.
    /// </summary>
    public class SDPUserAnimation : IPopupAnimation
    {
        const double SlideDistance = 100;

        public void Preparing(View content, PopupPage page)
        {
            content.Opacity = 0;
            content.TranslationY = SlideDistance;
        }

        public void Disposing(View content, PopupPage page)
        {
            content.Opacity = 1;
            content.TranslationY = 0;
        }

        public async Task Appearing(View content, PopupPage page)
        {
            await Task.WhenAll(content.FadeTo(1, 250, Easing.CubicOut), content.TranslateTo(0, 0, 250, Easing.CubicOut));
        }

        public async Task Disappearing(View content, PopupPage page)
        {
            await Task.WhenAll(content.FadeTo(0, 200, Easing.CubicIn), content.TranslateTo(0, SlideDistance, 200, Easing.CubicIn));
        }
    }
}
