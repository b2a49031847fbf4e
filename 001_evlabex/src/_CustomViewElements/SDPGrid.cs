/*
 * Grid carrying an Index field that can grow by one row per call.
 */
using System;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPGrid : Grid
    {
        public int Index;

        public SDPGrid(int index = 0)
        {
            Index = index;
        }

        public void AddRowAndView(View view, double rowMeasurement, GridUnitType gridUnitType)
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowMeasurement, gridUnitType) });
            // The row is added first, so Count - 1 is its index; the view always lands in column
            // 0, and the third call places it in row 2.
            Children.Add(view, 0, RowDefinitions.Count - 1);
        }
    } //SDPGrid

} // namespace evlabex._CustomViewElements
