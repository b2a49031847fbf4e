/*
 * TimePicker adding a public TimeSpan field, PreviousTimeValue, which starts at TimeSpan.Zero and
 * is written only by callers.
 */
using System;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPTimePicker : TimePicker
    {
        public TimeSpan PreviousTimeValue;

        public SDPTimePicker()
        {
        }
    } //SDPTimePicker

} // namespace evlabex._CustomViewElements
