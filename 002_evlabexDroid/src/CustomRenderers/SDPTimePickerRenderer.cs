/*
 * Replaces the Forms TimePicker on Android with an EditText showing the time as hh:mm. A click on
 * the field, or the field gaining focus, opens a 24-hour TimePickerDialog. The chosen time is
 * written back to both the text and the element's Time. The field's text is also what the dialog's
 * starting time is parsed from.
 */
using Android.App;
using Android.Content;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using evlabex.Droid.CustomRenderers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(SDPTimePickerRenderer))]
namespace evlabex.Droid.CustomRenderers
{
    [Obsolete]
    public class SDPTimePickerRenderer : ViewRenderer<Xamarin.Forms.TimePicker, EditText>, TimePickerDialog.IOnTimeSetListener
    {
        /// <summary>
        /// Created on the first show and reused afterwards, so its starting hour and minute come
        /// from the text at that first show.
        /// </summary>
        TimePickerDialog dialog;
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);
            // Detached, or replaced with no element: there is nothing to show.
            if (e.NewElement == null)
                return;

            SetNativeControl(new EditText(Forms.Context));
            Control.Text = e.NewElement.Time.ToString(@"hh\:mm");
            // With no key listener, typing does nothing, so the text stays in the hh:mm form that
            // TimeSpan.Parse reads back in the handlers below.
            Control.KeyListener = null;

            Control.Click += Control_Click;
            Control.FocusChange += Control_FocusChange;
        }

        void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            var ts = TimeSpan.Parse(((EditText)sender).Text);
            // The text is parsed on every focus change, but only gaining focus opens the dialog.
            if (e.HasFocus) ShowTimePicker(ts);
        }

        void Control_Click(object sender, EventArgs e)
        {
            var ts = TimeSpan.Parse(((EditText)sender).Text);
            ShowTimePicker(ts);
        }

        void ShowTimePicker(TimeSpan ts)
        {
            if (dialog == null)
                dialog = new TimePickerDialog(Forms.Context, this, ts.Hours, ts.Minutes, true);
            dialog.Show();
        }

        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            // Pads both parts to two digits, e.g. 7 and 5 give "07:05"; the element takes the time.
            Control.Text = hourOfDay.ToString("00") + ":" + minute.ToString("00");
            Element.Time = new TimeSpan(hourOfDay, minute, 0);
        }
    }
}
