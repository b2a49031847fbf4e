/*
 * Label variant that adds an index and an identifier tag, a fade-and-swap text flash, per-platform
 * Font Awesome setup and a set of stock font sizes. SetFontAwesomeFont works on the label's
 * current FontSize, so the size must be assigned before it is called. It returns the same label
 * for chaining.
 */
using Xamarin.Forms;
using evlabex._Logic;
using evlabex._Helpers;
using System;
using System.Threading.Tasks;

namespace evlabex._CustomViewElements
{
    public class SDPLabel : Label
    {
        public int Index;
        public float LetterSpacing { get;  internal set; }
        public string ObjectIdentifier { get; private set; }
        public ObjectIdentifierTypes ObjectIdentifierType { get; private set; }
        /// <summary>
        /// Wrapping is off by default; object initializers run after this constructor, so a
        /// caller's LineBreakMode, as in SDPTabItem's title, replaces NoWrap.
        /// </summary>
        public SDPLabel(int index=0, ObjectIdentifierTypes type = ObjectIdentifierTypes.None, string identifier="")
        {
            Index = index;
            LineBreakMode = LineBreakMode.NoWrap;
            ObjectIdentifier = identifier;
            ObjectIdentifierType = type;
        }

        /// <summary>
        /// Same sequence as SDPImage.FlashImage but with a 150 ms fade-in; the completion runs
        /// while the text is invisible.
        /// </summary>
        public async Task FlashText(Action completion = null)
        {
            var fadeOut = this.FadeTo(0, 150);
            var delay = Task.Delay(150);

            await Task.WhenAll(fadeOut, delay);

            if (completion != null)
                completion();

            await this.FadeTo(1, 150, Easing.CubicInOut);
        }

        public enum FontAwesome {Regular = 1, Solid = 2, Brands = 3 };
        public SDPLabel SetFontAwesomeFont(FontAwesome type)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                switch (type)
                {
                    case FontAwesome.Regular:
                        FontFamily = "Regular";
                        break;
                    case FontAwesome.Solid:
                        FontFamily = "Solid";
                        break;
                    // Brands and any other value, including an undefined cast, fall through to the
                    // Brands font.
                    default:
                        FontFamily = "Brands";
                        break;
                }
            }
            else
            {
                // Off iOS, the 2-point reduction repeats on every call, so calling this twice
                // shrinks text by 4; a 24-point icon becomes 22.
                FontSize -= 2;
                switch (type)
                {
                    case FontAwesome.Regular:
                        FontFamily = "fa-regular-400.ttf#Font Awesome 5 Free Regular";
                        FontAttributes = FontAttributes.None;
                        break;
                    case FontAwesome.Solid:
                        FontFamily = "fa-solid-900.ttf#Font Awesome 5 Free Solid";
                        FontAttributes = FontAttributes.Bold;
                        break;
                    default:
                        FontFamily = "fa-brands-400.ttf#Font Awesome 5 Free Brands";
                        FontAttributes = FontAttributes.None;
                        break;
                }
            }
            return this;
        }

        #region Stock Measurements
        /// <summary>
        /// Only SmallNormal, Normal and Medium depend on screen width; the other sizes are fixed
        /// values.
        /// </summary>
        public static double ExtraSmall()
        {
            return 11;
        }

        public static double Small()
        {
            return 12;
        }

        public static double SmallNormal()
        {
            // Scales down as the screen gets wider: a width of 375 gives floor(3.75 / 3) = 1, so
            // 13; a width of 600 gives 2, so 12.
            return 14 - Math.Floor(App.PageManager.ScreenWidth * (1 * .01) / 3);
        }

        public static double Normal()
        {
            return 16 - Math.Floor(App.PageManager.ScreenWidth * (1 * .01) /3);
        }

        public static double Medium()
        {
            return 18 - Math.Floor(App.PageManager.ScreenWidth * (1 * .01) / 3);
        }

        public static double Large()
        {
            return 20;
        }

        public static double ExtraLarge()
        {
            return 24;
        }

        public static double XXL()
        {
            return 28;
        }

        public static double Enormous()
        {
            return 40;
        }

        public static double MainMenuIcon()
        {
            return 55;
        }
        #endregion
    } // SDPLabel

} // namespace evlabex._CustomViewElements
