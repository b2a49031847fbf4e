// Stands in for the NuGet package Rg.Plugins.Popup: popup pages shown above the current page, kept on
// one stack (PopupNavigation.Instance.PopupStack) whose top the host shows.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Gives a hardware back press to the top popup (it closes unless the page handles it);
        /// with no popup shown, runs backPressedHandler. Returns true when a popup took it.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                if (!page.SendBackButtonPressed())
                    _ = PopupNavigation.Implementation.RemovePageAsync(page, true);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        /// <summary>Called before the page is shown (set the start state).</summary>
        void Preparing(View content, PopupPage page);
        /// <summary>Called after the page has gone (restore the state).</summary>
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>Returns true when a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>
        /// A tap outside the popup's content, as the host delivers it: closes this popup (if it is still
        /// shown) when OnBackgroundClicked returns true.
        /// </summary>
        public bool SendBackgroundClick()
        {
            var close = OnBackgroundClicked();
            if (close)
                _ = PopupNavigation.Implementation.RemovePageAsync(this, true);
            return close;
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        internal static readonly PopupNavigationImplementation Implementation = new PopupNavigationImplementation();

        public static IPopupNavigation Instance => Implementation;
    }

    /// <summary>
    /// The stack changes at once, when the call is made; the page's animation (if any) runs after that.
    /// </summary>
    public class PopupNavigationImplementation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            _stack.Add(page);
            if (animate && page.Animation != null)
            {
                page.Animation.Preparing(page.Content, page);
                await page.Animation.Appearing(page.Content, page);
            }
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                return Task.FromException(new InvalidOperationException("No popup page to pop: the popup stack is empty."));
            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        /// <summary>Removes the page wherever it is on the stack; does nothing when it is not there.</summary>
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_stack.Remove(page))
                return;
            if (animate && page.Animation != null)
            {
                await page.Animation.Disappearing(page.Content, page);
                page.Animation.Disposing(page.Content, page);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
