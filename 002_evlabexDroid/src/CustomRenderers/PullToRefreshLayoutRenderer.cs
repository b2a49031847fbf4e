/*
 * Android renderer that places the Forms content of a PullToRefreshLayout inside a native
 * SwipeRefreshLayout. OnElementChanged creates the native control once and then copies the
 * content, enabled state, refreshing state and color onto it. OnElementPropertyChanged reapplies
 * only the property that changed. The child view gets its own renderer, held in _contentRenderer,
 * which UpdateContent replaces, OnLayout lays out and Dispose releases.
 */
using System.ComponentModel;
using AndroidX.SwipeRefreshLayout.Widget;
using evlabex.Droid.CustomRenderers;
using evlabex._CustomViewElements;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PullToRefreshLayout), typeof(PullToRefreshLayoutRenderer))]
namespace evlabex.Droid.CustomRenderers
{
    /// <summary>
    /// Draws a PullToRefreshLayout as a SwipeRefreshLayout that holds the native view of the Forms
    /// content. A pull sets IsRefreshing and runs RefreshCommand; the spinner follows IsRefreshing.
    /// </summary>
    public class PullToRefreshLayoutRenderer : ViewRenderer<PullToRefreshLayout, SwipeRefreshLayout>
    {
        /// <summary>
        /// The renderer of Element.Content; it is null when there is no content or after
        /// RemoveContent.
        /// </summary>
        IVisualElementRenderer _contentRenderer;

        public PullToRefreshLayoutRenderer(Android.Content.Context context) : base(context)
        {
            // The content goes inside the SwipeRefreshLayout, not beside it, so it is added here
            // by hand.
            AutoPackage = false;
        }

        /// <summary>
        /// Called by MainActivity so the renderer is kept in the build.
        /// </summary>
        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<PullToRefreshLayout> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the element is being detached, so there is nothing to sync.
            if (e.NewElement == null)
                return;

            // The native control is created only on the first attach; a later element reuses it
            // and its Refresh handler.
            if (Control == null)
            {
                var refreshLayout = new SwipeRefreshLayout(Context);
                refreshLayout.Refresh += RefreshLayout_Refresh;
                SetNativeControl(refreshLayout);
            }

            // All four properties are pushed together so a newly attached element starts in sync.
            UpdateContent();
            UpdateIsPullToRefreshEnabled();
            UpdateIsRefreshing();
            UpdateRefreshColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ContentView.ContentProperty.PropertyName)
                UpdateContent();
            else if (e.PropertyName == PullToRefreshLayout.IsPullToRefreshEnabledProperty.PropertyName)
                UpdateIsPullToRefreshEnabled();
            else if (e.PropertyName == PullToRefreshLayout.IsRefreshingProperty.PropertyName)
                UpdateIsRefreshing();
            else if (e.PropertyName == PullToRefreshLayout.RefreshColorProperty.PropertyName)
                UpdateRefreshColor();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // With AutoPackage off, the content renderer is not laid out by the base class, so it
            // is asked to lay itself out after every native layout pass.
            _contentRenderer?.UpdateLayout();
        }

        void RefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            // IsRefreshing is set before anything else, so bindings see the refresh even with no
            // command or when CanExecute returns false. The spinner keeps turning until something
            // sets IsRefreshing back to false. The command gets a null parameter.
            Element.IsRefreshing = true;
            if (Element.RefreshCommand != null && Element.RefreshCommand.CanExecute(null))
                Element.RefreshCommand.Execute(null);
        }

        void UpdateContent()
        {
            // The old content renderer is removed first, so the SwipeRefreshLayout holds at most
            // one child.
            RemoveContent();
            if (Element.Content == null)
                return;

            _contentRenderer = Platform.CreateRendererWithContext(Element.Content, Context);
            // Links the Forms view to its new renderer so later lookups on that view find it.
            Platform.SetRenderer(Element.Content, _contentRenderer);
            Control.AddView(_contentRenderer.View);
        }

        void RemoveContent()
        {
            if (_contentRenderer == null)
                return;

            // Control may already be gone during disposal, hence the null check.
            Control?.RemoveView(_contentRenderer.View);
            _contentRenderer.Dispose();
            _contentRenderer = null;
        }

        void UpdateIsPullToRefreshEnabled()
        {
            Control.Enabled = Element.IsPullToRefreshEnabled;
        }

        void UpdateIsRefreshing()
        {
            Control.Refreshing = Element.IsRefreshing;
        }

        void UpdateRefreshColor()
        {
            // Color.Default keeps SwipeRefreshLayout's own colors; any other color is passed as a
            // single ARGB int for the spinner.
            if (Element.RefreshColor != Color.Default)
                Control.SetColorSchemeColors(Element.RefreshColor.ToAndroid().ToArgb());
        }

        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the child renderer, and it does so before the base
            // renderer is disposed.
            if (disposing)
                RemoveContent();
            base.Dispose(disposing);
        }
    }
}
