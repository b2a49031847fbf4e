/*
 * Empty IVisual implementation that can serve as a Xamarin.Forms Visual marker type.
 */
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class CustomVisual : IVisual
    {
    }
}
