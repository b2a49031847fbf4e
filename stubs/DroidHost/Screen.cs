// Stands in for the Xamarin.Forms Android renderer: it shows the current page (navigation stack top, then the top
// modal, then the top popup of the popup stand-in) as numbered text lines, raises Appearing on pages as they are shown,
// draws list items from their templates and shows alerts and action sheets. The touches are in Touch.cs.
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using evlabex._CustomViewElements;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DroidHost
{
    /// <summary>An alert or action sheet on top of the page; Answer gets the chosen button's text.</summary>
    sealed class Dialog
    {
        public string Title;
        public string Message;
        public List<string> Buttons = new List<string>();
        public Action<string> Answer;
    }

    sealed partial class Screen
    {
        enum Kind { Tap, Button, Input, Switch, Picker, Date, Refresh, Pin, Row }

        sealed class Target
        {
            public Kind Kind;
            public Element Element;
            public object Item;
            public int Index;
        }

        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<Target> _targets = new List<Target>();
        readonly List<string> _lines = new List<string>();
        readonly List<Page> _shownPages = new List<Page>();
        readonly ConditionalWeakTable<Element, Dictionary<(string, object), Element>> _itemViews = new ConditionalWeakTable<Element, Dictionary<(string, object), Element>>();
        readonly HashSet<(string, object)> _seenItems = new HashSet<(string, object)>();
        readonly ConditionalWeakTable<Picker, object> _focusablePickers = new ConditionalWeakTable<Picker, object>();
        volatile bool _hasDialog;

        public bool HasDialog => _hasDialog;

        public TextWriter Output { get; set; } = Console.Out;

        #region pages and dialogs

        public void ShowDialog(Dialog dialog)
        {
            _dialogs.Add(dialog);
            _hasDialog = true;
        }

        /// <summary>Closes the top dialog with the given answer (null: dismissed with back).</summary>
        void CloseDialog(Dialog dialog, string answer)
        {
            _dialogs.Remove(dialog);
            _hasDialog = _dialogs.Count > 0;
            dialog.Answer(answer);
        }

        public void DismissDialog()
        {
            var dialog = _dialogs[_dialogs.Count - 1];
            CloseDialog(dialog, dialog.Buttons.LastOrDefault());
        }

        public void ClearDialogs()
        {
            _dialogs.Clear();
            _hasDialog = false;
        }

        /// <summary>The page in front: the top popup, else the top modal, else the navigation stack's top.</summary>
        public static Page CurrentPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
                return popups[popups.Count - 1];
            return BasePage();
        }

        static Page BasePage()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return null;
            Page page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                if (page is NavigationPage navigation && navigation.CurrentPage != null)
                    page = navigation.CurrentPage;
                else if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                    page = tabbed.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>
        /// As the renderer does when pages come and go: pages no longer shown get Disappearing, newly shown pages are
        /// platform-enabled and get Appearing. Popups stay over the page below without hiding it.
        /// </summary>
        public void Refresh()
        {
            var main = Application.Current?.MainPage;
            var shown = new List<Page>();
            if (main != null)
            {
                shown.Add(main);
                var modal = main.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                    shown.Add(modal);
                shown.Add(BasePage());
            }
            shown.AddRange(PopupNavigation.Instance.PopupStack);
            shown = shown.Distinct().ToList();

            var gone = _shownPages.Where(page => !shown.Contains(page)).ToList();
            var come = shown.Where(page => !_shownPages.Contains(page)).ToList();
            _shownPages.Clear();
            _shownPages.AddRange(shown);
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
            {
                Enable(page);
                page.SendAppearing();
            }
        }

        public void Forget()
        {
            _shownPages.Clear();
            _targets.Clear();
        }

        #endregion

        #region drawing

        public string Render()
        {
            try
            {
                Refresh();
            }
            catch (Exception e)
            {
                Output.WriteLine("!! Exception on the UI thread (on a phone the app would close):");
                Output.WriteLine(e.ToString());
            }
            _lines.Clear();
            _targets.Clear();
            _seenItems.Clear();

            for (int i = _dialogs.Count - 1; i >= 0; i--)
            {
                var dialog = _dialogs[i];
                _lines.Add("** " + (string.IsNullOrEmpty(dialog.Title) ? "(alert)" : Clean(dialog.Title)));
                if (!string.IsNullOrEmpty(dialog.Message))
                    _lines.Add("**   " + Clean(dialog.Message));
                _lines.Add("**   " + string.Join("  ", dialog.Buttons.Select(b => "<" + b + ">")) + "   (answer TEXT)");
            }

            var page = CurrentPage();
            if (page == null)
                return "(no page)";
            var header = "== " + page.GetType().Name;
            if (!string.IsNullOrEmpty(page.Title))
                header += " \"" + Clean(page.Title) + "\"";
            if (page is Rg.Plugins.Popup.Pages.PopupPage)
                header += "  (popup over " + BasePage()?.GetType().Name + ")";
            _lines.Add(header);
            Walk(page, 1);
            ForgetUnseenItems();
            return string.Join(Environment.NewLine, _lines);
        }

        void Walk(Element element, int depth)
        {
            if (element == null)
                return;
            // A picker can be opened by code (Focus()) even while it cannot be seen.
            if (element is Picker focusable && !_focusablePickers.TryGetValue(focusable, out _))
            {
                _focusablePickers.Add(focusable, null);
                focusable.FocusChangeRequested += (sender, request) => OpenPicker(focusable, request);
            }
            if (element is VisualElement visual)
            {
                // Hidden, fully transparent, or moved off the screen (a panel slid out of view).
                if (!visual.IsVisible || visual.Opacity <= 0
                    || Math.Abs(visual.TranslationX) >= Host.ScreenWidth || Math.Abs(visual.TranslationY) >= Host.ScreenHeight)
                    return;
                Enable(visual);
            }

            switch (element)
            {
                case Button button:
                    AddTarget(depth, Kind.Button, button, "button \"" + Clean(button.Text) + "\"");
                    return;
                case Entry entry:
                    AddTarget(depth, Kind.Input, entry, "entry \"" + Clean(entry.Placeholder) + "\": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : Clean(entry.Text)));
                    return;
                case Editor editor:
                    AddTarget(depth, Kind.Input, editor, "editor \"" + Clean(editor.Placeholder) + "\": " + Clean(editor.Text));
                    return;
                case Switch toggle:
                    AddTarget(depth, Kind.Switch, toggle, "switch " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    AddTarget(depth, Kind.Picker, picker, "picker \"" + Clean(picker.Title) + "\": " + Clean(selected) + "   {" + string.Join(" | ", picker.Items.Select(Clean)) + "}");
                    return;
                case DatePicker date:
                    AddTarget(depth, Kind.Date, date, "date " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    return;
                case TimePicker time:
                    AddTarget(depth, Kind.Date, time, "time " + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
                    return;
                case Map map:
                    Line(depth, "map");
                    foreach (var pin in map.Pins)
                    {
                        _targets.Add(new Target { Kind = Kind.Pin, Element = map, Item = pin });
                        Line(depth + 1, "[" + _targets.Count + "] pin \"" + Clean(pin.Label) + "\" " + Clean(pin.Address) + " (" + pin.Position.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + pin.Position.Longitude.ToString(CultureInfo.InvariantCulture) + ")");
                    }
                    return;
                case PullToRefreshLayout pull:
                    WalkRefreshable(pull, pull.IsPullToRefreshEnabled, pull.Content, depth);
                    return;
                case RefreshView refresh:
                    WalkRefreshable(refresh, refresh.IsEnabled, refresh.Content, depth);
                    return;
                case ItemsView items:
                    WalkItems(items, depth);
                    return;
                case ListView list:
                    WalkList(list, depth);
                    return;
            }

            var own = OwnText(element);
            var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (!tappable)
            {
                if (own != null)
                    Line(depth, own);
                foreach (var child in Children(element))
                    Walk(child, depth);
                return;
            }
            if (own != null)
            {
                AddTarget(depth, Kind.Tap, element, own);
                return;
            }
            AddTargetOver(depth, Kind.Tap, element, null, 0, "(tap) " + element.GetType().Name, () =>
            {
                foreach (var child in Children(element))
                    Walk(child, depth + 1);
            });
        }

        /// <summary>
        /// As the Android picker renderer on Focus(): the picker's list as a dialog (back cancels); a choice selects
        /// the item, then the picker loses focus. Unfocus() just takes the focus.
        /// </summary>
        void OpenPicker(Picker picker, VisualElement.FocusRequestArgs request)
        {
            request.Result = true;
            if (!request.Focus)
            {
                picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
                return;
            }
            picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
            var dialog = new Dialog { Title = picker.Title };
            dialog.Buttons.AddRange(picker.Items);
            dialog.Buttons.Add("Cancel");
            dialog.Answer = answer =>
            {
                var index = picker.Items.IndexOf(answer);
                if (index >= 0)
                    picker.SelectedIndex = index;
                picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
            };
            ShowDialog(dialog);
        }

        void WalkRefreshable(View view, bool enabled, View content, int depth)
        {
            if (!enabled)
            {
                Walk(content, depth);
                return;
            }
            AddTarget(depth, Kind.Refresh, view, "pull-to-refresh");
            Walk(content, depth + 1);
        }

        /// <summary>CollectionView/CarouselView: each item drawn from the ItemTemplate, with group headers and footers.</summary>
        void WalkItems(ItemsView items, int depth)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                if (items.EmptyView is string empty)
                    Line(depth, Clean(empty));
                else if (items.EmptyView is View emptyView)
                    Walk(emptyView, depth);
                return;
            }
            var groupable = items as GroupableItemsView;
            if (groupable != null && groupable.IsGrouped)
            {
                foreach (var group in source)
                {
                    WalkItem(items, "header", groupable.GroupHeaderTemplate, group, -1, depth);
                    foreach (var item in ((IEnumerable)group).Cast<object>())
                        WalkItem(items, "item", items.ItemTemplate, item, 0, depth);
                    WalkItem(items, "footer", groupable.GroupFooterTemplate, group, -1, depth);
                }
                return;
            }
            for (int i = 0; i < source.Count; i++)
                WalkItem(items, "item", items.ItemTemplate, source[i], i, depth);
        }

        void WalkItem(ItemsView items, string slot, DataTemplate template, object item, int index, int depth)
        {
            var selectable = index >= 0 && items is SelectableItemsView selectableView && selectableView.SelectionMode != SelectionMode.None;
            if (template == null)
            {
                if (index < 0)
                    return;
                if (selectable)
                    AddTarget(depth, Kind.Row, items, Clean(item?.ToString()), item, index);
                else
                    Line(depth, Clean(item?.ToString()));
                return;
            }
            var view = Realize(items, slot, template, item) as View;
            if (!selectable)
            {
                Walk(view, depth);
                return;
            }
            AddTargetOver(depth, Kind.Row, items, item, index, "(row)", () => Walk(view, depth + 1));
        }

        /// <summary>ListView: each row's cell from the ItemTemplate (a ViewCell's view, or a TextCell's text).</summary>
        void WalkList(ListView list, int depth)
        {
            var source = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            for (int i = 0; i < source.Count; i++)
            {
                var item = source[i];
                var cell = list.ItemTemplate == null ? null : Realize(list, "item", list.ItemTemplate, item) as Cell;
                AddTargetOver(depth, Kind.Row, list, item, i, "(row)", () =>
                {
                    if (cell is ViewCell viewCell)
                        Walk(viewCell.View, depth + 1);
                    else if (cell is TextCell textCell)
                        Line(depth + 1, Clean(textCell.Text) + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + Clean(textCell.Detail)));
                    else
                        Line(depth + 1, Clean(item?.ToString()));
                });
            }
        }

        /// <summary>The view for an item, made once from its template and kept while the item is listed.</summary>
        Element Realize(View owner, string slot, DataTemplate template, object item)
        {
            // Views are made for every listed item, whether or not it would be on screen, and each
            // item keeps its own view while it stays listed. The Android ListView and
            // CollectionView renderers instead create cells only for rows in view and recycle
            // them, so template code here runs once per listed item rather than again as rows
            // scroll in.
            var views = _itemViews.GetOrCreateValue(owner);
            var key = (slot, item);
            _seenItems.Add(key);
            if (!views.TryGetValue(key, out var element))
            {
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, owner);
                element = (Element)template.CreateContent();
                element.BindingContext = item;
                if (owner is ItemsView itemsView)
                    itemsView.AddLogicalChild(element);
                else
                    element.Parent = owner;
                views[key] = element;
            }
            return element;
        }

        void ForgetUnseenItems()
        {
            foreach (var pair in _itemViews)
            {
                foreach (var key in pair.Value.Keys.Where(key => !_seenItems.Contains(key)).ToList())
                {
                    if (pair.Key is ItemsView itemsView)
                        itemsView.RemoveLogicalChild(pair.Value[key]);
                    pair.Value.Remove(key);
                }
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentPage page:
                    return new Element[] { page.Content };
                case ScrollView scroll:
                    return new Element[] { scroll.Content };
                case ContentView content:
                    return new Element[] { content.Content };
                case Grid grid:
                    return grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
                case Layout layout:
                    return layout.Children.ToList();
                default:
                    return Array.Empty<Element>();
            }
        }

        static string OwnText(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = Clean(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text);
                    return text.Length == 0 ? null : text;
                case Image image:
                    var name = ImageName(image.Source);
                    return name == null ? null : "image " + name;
                case ActivityIndicator spinner:
                    return spinner.IsRunning ? "(busy)" : null;
                case WebView web:
                    return "web " + ((web.Source as UrlWebViewSource)?.Url ?? "(html)");
                default:
                    return null;
            }
        }

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return string.IsNullOrEmpty(file.File) ? null : Path.GetFileName(file.File);
                case UriImageSource uri:
                    return uri.Uri == null ? null : Path.GetFileName(uri.Uri.AbsolutePath);
                case FontImageSource font:
                    return Clean(font.Glyph);
                case null:
                    return null;
                default:
                    return "(" + source.GetType().Name + ")";
            }
        }

        /// <summary>One line; icon-font glyphs (private use area) are shown as [icon xxxx].</summary>
        static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            var builder = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                    builder.Append("[icon ").Append(((int)c).ToString("x4")).Append(']');
                else if (c == '\n')
                    builder.Append(' ');
                else if (c != '\r')
                    builder.Append(c);
            }
            return builder.ToString().Trim();
        }

        void Line(int depth, string text)
        {
            _lines.Add(new string(' ', depth * 2) + text);
        }

        void AddTarget(int depth, Kind kind, Element element, string text, object item = null, int index = 0)
        {
            _targets.Add(new Target { Kind = kind, Element = element, Item = item, Index = index });
            Line(depth, "[" + _targets.Count + "] " + text + (Touchable(element) ? "" : "  (disabled)"));
        }

        /// <summary>
        /// A numbered element with content: when nothing inside it is numbered its lines are joined into its own
        /// line, else they follow it, indented.
        /// </summary>
        void AddTargetOver(int depth, Kind kind, Element element, object item, int index, string label, Action walkContent)
        {
            AddTarget(depth, kind, element, label, item, index);
            var lineIndex = _lines.Count - 1;
            var targets = _targets.Count;
            walkContent();
            if (_targets.Count != targets || _lines.Count == lineIndex + 1)
                return;
            var texts = _lines.Skip(lineIndex + 1).Select(line => line.Trim()).ToList();
            _lines.RemoveRange(lineIndex, _lines.Count - lineIndex);
            Line(depth, "[" + targets + "] " + string.Join(" | ", texts) + (Touchable(element) ? "" : "  (disabled)"));
        }

        static void Enable(VisualElement visual)
        {
            if (!visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
        }

        /// <summary>As a finger finds it: the element and everything around it enabled and not input-transparent.</summary>
        static bool Touchable(Element element)
        {
            // Only the element's own chain of parents is checked. A view covered by another view
            // therefore still counts as touchable here, whereas on Android the view on top takes
            // the touch.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && (!visual.IsEnabled || visual.InputTransparent))
                    return false;
            }
            return true;
        }

        #endregion
    }
}
