/*
 * Three Picker subclasses that stretch horizontally and each expose a static list of sort option
 * labels. None of them assigns ItemsSource, so callers must bind these lists themselves.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPLocationSortPicker : Picker
    {
        /// <summary>
        /// Static lists are shared by all instances, so an edit to one list is seen by every user
        /// of that class.
        /// </summary>
        public static List<string> LocationSortByOptions = new List<string> { "Alphabetical Order", "Customer Number" };

        public SDPLocationSortPicker()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }
    } //SDPLocationSortPicker

    public class SDPPicker : Picker
    {
        public static List<string> RouteSortByOptions = new List<string> { "Depart Time", "Route Number" };

        public SDPPicker()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }
    } //SDPPicker

    public class SDPRouteSortPicker : Picker
    {
        public static List<string> RouteSortByOptions = new List<string> { "Dispatch Date", "Route Number" };

        public SDPRouteSortPicker()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }
    } //SDPRouteSortPicker

} // namespace evlabex._CustomViewElements
