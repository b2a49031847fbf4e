/*
 * Central palette: static getters return fixed Xamarin.Forms colors built from hex strings, RGB
 * bytes, named colors or alpha-scaled variants, and two getters map an int route modification type
 * to a light or dark shade. Every getter is static, so the single instance handed out by
 * SharedInstance holds no state of its own. Each call builds a new Color value.
 */
using Xamarin.Forms;
using evlabex._Logic;
namespace evlabex._Helpers
{
    public sealed class SDPColorMaker
    {
        /// <summary>
        ///  singleton pattern
        /// </summary>
        private static readonly SDPColorMaker Instance = new SDPColorMaker();
        private SDPColorMaker()
        {
        }

        public static SDPColorMaker SharedInstance()
        {
            return Instance;
        }

        public static Color GetHudBackgroundColor()
        {
            // Opaque black with its alpha scaled to 0.2, which gives a 20% black overlay.
            return Color.FromRgb(0, 0, 0).MultiplyAlpha(0.2);
        }

        public static Color GetWhiteColor()
        {
            return Color.White;
        }

        public static Color GetVeryTranslucentWhiteColor()
        {
            // MultiplyAlpha scales the existing alpha, so opaque white ends at alpha 0.25; the 0.5
            // white and 0.67 black variants below work the same way.
            return Color.White.MultiplyAlpha(0.25);
        }

        public static Color GetBlackColor()
        {
            // A six-digit hex string carries no alpha, so the result is fully opaque.
            return Color.FromHex("363532");
        }

        public static Color GetOrangeColor()
        {
            return Color.FromHex("ffa500");
        }

        public static Color GetSilverColor()
        {
            return Color.Silver;
        }

        public static Color GetLighterTextColor()
        {
            return Color.FromRgb(86, 86, 86);
        }

        public static Color GetRedColor()
        {
            return Color.FromHex("af0000");
        }

        public static Color GetNotificationRedColor()
        {
            return Color.FromRgb(250, 60, 47);
        }

        public static Color GetRequiredFieldMissingColor()
        {
            return Color.FromHex("ff8080");
        }

        public static Color GetTransparentColor()
        {
            return Color.Transparent;
        }

        public static Color GetTranslucentGreyColor()
        {
            // Uses the same base grey as GetThemeBackgroundGrey, at one tenth of its opacity.
            return Color.FromHex("c2c5cb").MultiplyAlpha(0.1);
        }

        public static Color GetTranslucentWhiteColor()
        {
            return Color.White.MultiplyAlpha(0.5);
        }

        public static Color GetTranslucentBlackColor()
        {
            return Color.Black.MultiplyAlpha(0.67);
        }

        public static Color GetThemeDarkBlue()
        {
            return Color.FromHex("121488");
        }

        public static Color GetThemeLightBlue()
        {
            return Color.FromHex("5B6DF9");
        }

        public static Color GetThemeBackgroundBlue()
        {
            return Color.FromHex("C0C4E2");
        }

        public static Color GetThemeBackgroundGrey()
        {
            return Color.FromHex("c2c5cb");
        }

        public static Color GetLinkTextColor()
        {
            return Color.FromHex("38419A");
        }

        public static Color GetDefaultEntryPlaceholderColor()
        {
            // Reads the default PlaceholderColor from a freshly created Entry, so it follows the
            // platform's Entry default; a new Entry is built on every call.
            return (new Entry()).PlaceholderColor;
        }

        public static Color GetMenuCellColor()
        {
            return Color.FromRgb(91, 91, 96);
        }

        public static Color GetMenuCellDividerColor()
        {
            return Color.FromRgb(178, 178, 178);
        }

        public static Color GetHamburgerBackgroundColor()
        {
            return Color.FromRgb(26, 34, 91);
        }

        public static Color GetDarkGreyColor()
        {
            return Color.FromHex("4A4A4A");
        }

        public static Color GetLightGreyColor()
        {
            return Color.FromHex("a1a1a1");
        }

        public static Color getLandingPageIconColor()
        {
            return Color.FromRgb(113, 113, 113);
        }

        public static Color GetPickerBGColor()
        {
            return Color.FromHex("f7f7f7");
        }

        /// <summary>
        /// The int is compared against casts of SDPRouteModificationTypes. Removed and MovedOut
        /// share pale red (255, 240, 240), Added and MovedIn share pale blue (240, 240, 255), and
        /// Modified gets pale yellow. None and any unmatched value, such as 99, return white.
        /// </summary>
        public static Color getColorForRouteModificationType(int type)
        {
            switch (type)
            {
                case (int)SDPRouteModificationTypes.None:
                    return Color.FromHex("ffffff");
                case (int)SDPRouteModificationTypes.Removed:
                    return Color.FromRgb(255, 240, 240);
                case (int)SDPRouteModificationTypes.Added:
                    return Color.FromRgb(240, 240, 255);
                case (int)SDPRouteModificationTypes.Modified:
                    return Color.FromRgb(255, 255, 240);
                case (int)SDPRouteModificationTypes.MovedOut:
                    return Color.FromRgb(255, 240, 240);
                case (int)SDPRouteModificationTypes.MovedIn:
                    return Color.FromRgb(240, 240, 255);
                default:
                    return Color.FromHex("ffffff");
            }
        }

        /// <summary>
        /// Uses the same pairing as getColorForRouteModificationType with darker shades (b30000,
        /// 002db3, b3b300), but None and unmatched values still return white rather than a dark
        /// color.
        /// </summary>
        public static Color getDarkColorForRouteModificationType(int type)
        {
            switch (type)
            {
                case (int)SDPRouteModificationTypes.None:
                    return Color.FromHex("ffffff");
                case (int)SDPRouteModificationTypes.Removed:
                    return Color.FromHex("b30000");
                case (int)SDPRouteModificationTypes.Added:
                    return Color.FromHex("002db3");
                case (int)SDPRouteModificationTypes.Modified:
                    return Color.FromHex("b3b300");
                case (int)SDPRouteModificationTypes.MovedOut:
                    return Color.FromHex("b30000");
                case (int)SDPRouteModificationTypes.MovedIn:
                    return Color.FromHex("002db3");
                default:
                    return Color.FromHex("ffffff");
            }

        }
    }
}
