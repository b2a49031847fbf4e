/*
 * Public static single-character strings in the Unicode private-use range, which show as icons
 * only under a Font Awesome font face.
 */
using System;
namespace evlabex._CustomViewElements
{
    public class FontAwesomeIcons
    {
        public FontAwesomeIcons()
        {
        }

        public static String Ad = "\uf641";
        public static String Address_Book = "\uf2b9";
        public static String Address_Card = "\uf2bb";
        public static String Exclaim = "\uf06a";
        public static String ArrowLeft = "\uf060";
    }
}
