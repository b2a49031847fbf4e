/*
 * Image with an Index field and a fade-out, callback, fade-in flash effect.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPImage : Image
    {
        public int Index;

        public SDPImage(int index=0)
        {
            Index = index;
        }

        public async Task FlashImage(Action completion=null)
        {
            var fadeOut = this.FadeTo(0, 150);
            var delay = Task.Delay(150);

            // The completion runs only after both the 150 ms fade-out and a 150 ms delay finish,
            // so it acts while the image is invisible; the 250 ms eased fade-in then restores it.
            await Task.WhenAll(fadeOut, delay);

            if (completion != null)
                completion();

            await this.FadeTo(1, 250, Easing.CubicInOut);
        }
    } // SDPImage

} // namespace evlabex._CustomViewElements
