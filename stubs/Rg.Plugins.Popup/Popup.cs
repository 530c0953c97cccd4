// Stands in for Rg.Plugins.Popup 1.1: PopupPage and the popup stack kept by PopupNavigation.Instance.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : Xamarin.Forms.ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        /// <summary>
        /// Each call finishes at once and ignores animate. Rg.Plugins.Popup shows or removes the
        /// page on the platform's window and animates it.
        /// </summary>
        class PopupNavigationImpl : IPopupNavigation
        {
            readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _stack;

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                _stack.Add(page);
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (_stack.Count > 0)
                    _stack.RemoveAt(_stack.Count - 1);
                return Task.CompletedTask;
            }

            public Task PopAllAsync(bool animate = true)
            {
                _stack.Clear();
                return Task.CompletedTask;
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                _stack.Remove(page);
                return Task.CompletedTask;
            }
        }
    }
}
