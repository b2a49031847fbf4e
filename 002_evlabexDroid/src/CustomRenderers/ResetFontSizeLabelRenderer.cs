/*
 * Replaces the Android renderer for every Forms Label and re-applies the label's font size in dip
 * units, both when an element is attached and after each of its property changes.
 */
using Android.Content;
using evlabex.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(ResetFontSizeLabelRenderer))]
namespace evlabex.Droid.CustomRenderers
{
    public class ResetFontSizeLabelRenderer : LabelRenderer
    {
        public ResetFontSizeLabelRenderer(Context context) : base(context)
        { }


        /// <summary>
        /// Dip units are not multiplied by the device's font-scale setting the way sp units are.
        /// The null checks skip calls made before a native view or element exists.
        /// </summary>
        protected void setFontSizeAgain()
        {
            if (Control != null && Element != null)
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, Element.Font.ToScaledPixel());
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            setFontSizeAgain();

        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            setFontSizeAgain();
        }
    }
}
