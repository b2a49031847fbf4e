// Stands in for the Android touchscreen and keyboard as the Forms Android renderer passes them on: taps (tap gesture
// recognizers, button clicks, list rows), typing with the keyboard closing, picker and date dialogs, switches,
// pull-to-refresh, map pin taps and the answers to alerts. The numbers are those of the screen last drawn (Screen.cs).
using System.Globalization;
using evlabex._CustomViewElements;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DroidHost
{
    sealed partial class Screen
    {
        #region touches

        /// <summary>Delivers one touch command; returns a line to print, or null.</summary>
        public string Act(string verb, string[] args)
        {
            if (verb == "answer")
                return Answer(string.Join(" ", args));
            if (_dialogs.Count > 0)
                return "An alert is open: answer it first (answer TEXT) or press back.";
            if (args.Length == 0 || !int.TryParse(args[0], out var number) || number < 1 || number > _targets.Count)
                return "Give the number of an element on the screen (1.." + _targets.Count + ").";
            var target = _targets[number - 1];
            var rest = string.Join(" ", args.Skip(1));
            if (!Touchable(target.Element))
                return "[" + number + "] is disabled: nothing happens.";

            switch (verb)
            {
                case "tap":
                    return Tap(target);
                case "type":
                    return target.Kind == Kind.Input ? Type((InputView)target.Element, rest) : "[" + number + "] is not a text field.";
                case "pick":
                    return target.Kind == Kind.Picker ? Pick((Picker)target.Element, rest) : "[" + number + "] is not a picker.";
                case "toggle":
                    if (target.Kind != Kind.Switch)
                        return "[" + number + "] is not a switch.";
                    ((Switch)target.Element).IsToggled = !((Switch)target.Element).IsToggled;
                    return null;
                case "date":
                    if (target.Element is TimePicker timePicker)
                        return SetTime(timePicker, rest);
                    return target.Kind == Kind.Date ? SetDate((DatePicker)target.Element, rest) : "[" + number + "] is not a date or time picker.";
                case "refresh":
                    return target.Kind == Kind.Refresh ? Pull(target.Element) : "[" + number + "] is not a pull-to-refresh area.";
                case "pin":
                    if (target.Kind != Kind.Pin)
                        return "[" + number + "] is not a map pin.";
                    ((Pin)target.Item).SendMarkerClick();
                    return null;
            }
            return null;
        }

        string Answer(string text)
        {
            if (_dialogs.Count == 0)
                return "No alert is open.";
            var dialog = _dialogs[_dialogs.Count - 1];
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            if (button == null)
                return "Answer with one of: " + string.Join(", ", dialog.Buttons);
            CloseDialog(dialog, button);
            return null;
        }

        static string Tap(Target target)
        {
            switch (target.Kind)
            {
                case Kind.Tap:
                    var view = (View)target.Element;
                    // There is no double tap here, so recognizers that need two or more taps never
                    // fire. On a phone, a double tap raises them.
                    var recognizers = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.NumberOfTapsRequired <= 1).ToList();
                    if (recognizers.Count == 0)
                        return "It takes a double tap; nothing happens.";
                    foreach (var recognizer in recognizers)
                        recognizer.SendTapped(view);
                    return null;
                case Kind.Button:
                    ((Button)target.Element).SendClicked();
                    return null;
                case Kind.Switch:
                    ((Switch)target.Element).IsToggled = !((Switch)target.Element).IsToggled;
                    return null;
                case Kind.Pin:
                    ((Pin)target.Item).SendMarkerClick();
                    return null;
                case Kind.Row:
                    if (target.Element is ListView list)
                    {
                        list.NotifyRowTapped(target.Index, list.TemplatedItems.Count > target.Index ? list.TemplatedItems[target.Index] : null);
                        return null;
                    }
                    var selectable = (SelectableItemsView)target.Element;
                    if (selectable.SelectionMode == SelectionMode.Multiple)
                    {
                        var selection = selectable.SelectedItems.ToList();
                        if (!selection.Remove(target.Item))
                            selection.Add(target.Item);
                        selectable.UpdateSelectedItems(selection);
                    }
                    else
                        selectable.SelectedItem = target.Item;
                    return null;
                case Kind.Input:
                    return "Type into it: type N TEXT";
                case Kind.Picker:
                    return "Choose with: pick N ITEM";
                case Kind.Date:
                    return "Choose with: date N yyyy-MM-dd (a time picker: date N HH:mm)";
                case Kind.Refresh:
                    return "Pull it with: refresh N";
            }
            return null;
        }

        /// <summary>The keyboard: focus, the text, then the keyboard closes (Unfocused, Completed).</summary>
        static string Type(InputView input, string text)
        {
            if (input.IsReadOnly)
                return "It is read-only.";
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            input.SetValue(VisualElement.IsFocusedPropertyKey, true);
            // The whole text is set at once, giving a single TextChanged. The Android keyboard
            // instead changes Text in several steps as keys are pressed, raising TextChanged for
            // each change.
            input.Text = text;
            input.SetValue(VisualElement.IsFocusedPropertyKey, false);
            if (input is Entry entry)
                entry.SendCompleted();
            else if (input is Editor editor)
                editor.SendCompleted();
            return null;
        }

        static string Pick(Picker picker, string text)
        {
            var index = picker.Items.ToList().FindIndex(item => string.Equals(item, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(text, out var number) && number >= 0 && number < picker.Items.Count)
                index = number;
            if (index < 0)
                return "No such item; the picker has: " + string.Join(", ", picker.Items);
            picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
            picker.SelectedIndex = index;
            picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        static string SetDate(DatePicker picker, string text)
        {
            if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return "Give the date as yyyy-MM-dd.";
            if (date < picker.MinimumDate.Date || date > picker.MaximumDate)
                return "The picker allows " + picker.MinimumDate.ToString("yyyy-MM-dd") + " to " + picker.MaximumDate.ToString("yyyy-MM-dd") + ".";
            picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
            picker.Date = date;
            picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        static string SetTime(TimePicker picker, string text)
        {
            if (!TimeSpan.TryParseExact(text, @"h\:mm", CultureInfo.InvariantCulture, out var time) || time >= TimeSpan.FromDays(1))
                return "Give the time as HH:mm.";
            picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
            picker.Time = time;
            picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        /// <summary>A pull: the layout shows it is refreshing and runs its refresh command.</summary>
        static string Pull(Element element)
        {
            if (element is PullToRefreshLayout pull)
            {
                if (pull.IsRefreshing)
                    return "It is already refreshing.";
                pull.IsRefreshing = true;
                if (pull.RefreshCommand?.CanExecute(null) == true)
                    pull.RefreshCommand.Execute(null);
                return null;
            }
            var refresh = (RefreshView)element;
            if (refresh.IsRefreshing)
                return "It is already refreshing.";
            // RefreshView runs its command itself when IsRefreshing turns true.
            refresh.IsRefreshing = true;
            return null;
        }

        #endregion
    }
}
