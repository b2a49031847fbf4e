/*
 * DatePicker with a public PreviousDateValue field that starts at DateTime.MinValue (zero ticks).
 */
using System;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPDatePicker : DatePicker
    {
        public DateTime PreviousDateValue = new DateTime(0);
    }
}
