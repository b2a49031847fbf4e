/*
 * Borderless, shadowless, square-cornered Frame tagged with an index and an
 * ObjectIdentifierTypes/identifier pair that only the constructor sets; FlashFrame briefly dims
 * it.
 */
using Xamarin.Forms;
using evlabex._Logic;

namespace evlabex._CustomViewElements
{
    public class SDPFrame : Frame
    {
        public ObjectIdentifierTypes ObjectIdentifierType { get; private set; }

        public string ObjectIdentifier { get; private set; }

        public int Index = 0;

        public SDPFrame(int index = 0, ObjectIdentifierTypes type = ObjectIdentifierTypes.None, string identifier = "")
        {
            this.Index = index;
            this.HasShadow = false;
            this.CornerRadius = 0;
            this.ObjectIdentifier = identifier;
            this.ObjectIdentifierType = type;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it: it fades to 25% opacity over 100 ms,
        /// then back to full opacity over another 100 ms.
        /// </summary>
        public async void FlashFrame()
        {
            await this.FadeTo(0.25, 100, Easing.CubicInOut);
            await this.FadeTo(1, 100, Easing.CubicInOut);
        }
    }
}
