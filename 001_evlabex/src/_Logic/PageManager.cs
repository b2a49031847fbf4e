using Xamarin.Forms;

namespace evlabex._Logic
{
    /// <summary>
    /// Screen size and page state the pages share. The platform head sets the screen size (in
    /// dp) and, on iOS, the safe area insets.
    /// </summary>
    public class PageManager
    {
        #region properties

        public double ScreenWidth { get; private set; }
        public double ScreenHeight { get; private set; }

        public Thickness SafeAreaInsets { get; set; } = new Thickness(0);

        /// <summary>
        /// Set when a location's images changed, so its page rebuilds them instead of reusing them.
        /// </summary>
        public bool ReloadImages { get; set; }

        /// <summary>
        /// What the Android back button does on the current page.
        /// </summary>
        public BackButtonBehavior CurrentBackButtonBehavior { get; set; }

        #endregion

        #region public interface

        public void SetScreenSize(double width, double height)
        {
            ScreenWidth = width;
            ScreenHeight = height;
        }

        #endregion
    } //PageManager

} // namespace evlabex._Logic
