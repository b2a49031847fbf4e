/*
 * The constructor builds a StackLayout padded 5 horizontally and 10 vertically, holding an Editor
 * that grows with its text and offers sentence capitalization and suggestions; both stay local to
 * the constructor.
 */
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPTextEditor
    {
        public SDPTextEditor()
        {
            var stack = new StackLayout
            {
                Padding = new Thickness(5, 10)
            };

            var editor = new Editor
            {
                Text = "Xamarin Blue",
                AutoSize = EditorAutoSizeOption.TextChanges,
                BackgroundColor = Color.FromHex("#2c3e50")
            };
            editor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions);

            stack.Children.Add(editor);
        }
    } // SDPTextEditor

} // namespace evlabex._CustomViewElements
