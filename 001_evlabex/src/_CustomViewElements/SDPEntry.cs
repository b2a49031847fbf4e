/*
 * Entry that can switch its own font to one of three Font Awesome faces, using platform-specific
 * family names, and carries a SavedText field that starts empty.
 */
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPEntry : Entry
    {
        /// <summary>
        /// Numbering starts at 1, so default(FontAwesome) is 0, which matches no case and falls to
        /// the Brands branch in SetFontAwesomeFont.
        /// </summary>
        public enum FontAwesome
        {
            Regular = 1,
            Solid,
            Brands
        }

        //used for looking if input values have actually changed after clicking a button
        public string SavedText = "";
        public SDPEntry() { }


        public void SetFontAwesomeFont(FontAwesome type)
        {
            // iOS takes the bare names "Regular", "Solid" and "Brands"; other platforms take an
            // asset file name and a family name joined by '#'.
            if (Device.RuntimePlatform == Device.iOS)
            {
                switch (type)
                {
                    case FontAwesome.Regular:
                        this.FontFamily = "Regular";
                        break;
                    case FontAwesome.Solid:
                        this.FontFamily = "Solid";
                        break;
                    default:
                        this.FontFamily = "Brands";
                        break;
                }
            }
            else
            {
                // Runs on every call, so two calls leave the size 4 below where it began; iOS
                // never changes the size.
                this.FontSize -= 2;
                switch (type)
                {
                    case FontAwesome.Regular:
                        this.FontFamily = "fa-regular-400.ttf#Font Awesome 5 Free Regular";
                        this.FontAttributes = FontAttributes.None;
                        break;
                    case FontAwesome.Solid:
                        this.FontFamily = "fa-solid-900.ttf#Font Awesome 5 Free Solid";
                        // Only the Solid face is also set bold, while Regular and Brands reset
                        // attributes to None.
                        this.FontAttributes = FontAttributes.Bold;
                        break;
                    default:
                        this.FontFamily = "fa-brands-400.ttf#Font Awesome 5 Free Brands";
                        this.FontAttributes = FontAttributes.None;
                        break;
                }
            }

        }
    }
}
