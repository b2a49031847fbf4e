/*
 * Declares four bindable properties for a pull to refresh wrapper: whether pulling is on, the
 * refreshing state, the command to run and the spinner colour. Each CLR property only calls
 * GetValue or SetValue on its static field, so values set in code, in XAML or through bindings all
 * land in the same store.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    /// <summary>
    /// Wraps scrollable content with pull to refresh; the platform renderer draws the spinner.
    /// A pull runs RefreshCommand, and the host sets IsRefreshing back to false when it is done.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        /// <summary>
        /// Defaults to true, so the pull gesture is on unless a page turns it off.
        /// </summary>
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(
            propertyName: "IsPullToRefreshEnabled",
            returnType: typeof(bool),
            declaringType: typeof(PullToRefreshLayout),
            defaultValue: true);

        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to false. It is created with the default binding mode, OneWay, so a binding
        /// carries the view model's value here but not back.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(
            propertyName: "IsRefreshing",
            returnType: typeof(bool),
            declaringType: typeof(PullToRefreshLayout),
            defaultValue: false);

        public bool IsRefreshing
        {
            // The cast holds because Create was given returnType bool, and SetValue rejects values
            // of other types.
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        /// <summary>
        /// The default, default(ICommand), is null, so there is no command to run until a page
        /// binds one.
        /// </summary>
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(
            propertyName: "RefreshCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(PullToRefreshLayout),
            defaultValue: default(ICommand));

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        /// <summary>
        /// Color.Default leaves the spinner colour to the platform's own default.
        /// </summary>
        public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(
            propertyName: "RefreshColor",
            returnType: typeof(Color),
            declaringType: typeof(PullToRefreshLayout),
            defaultValue: Color.Default);

        public Color RefreshColor
        {
            get { return (Color)GetValue(RefreshColorProperty); }
            set { SetValue(RefreshColorProperty, value); }
        }
    } //PullToRefreshLayout

} // namespace evlabex._CustomViewElements
