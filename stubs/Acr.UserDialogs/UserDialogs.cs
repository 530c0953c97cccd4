// Stands in for Acr.UserDialogs 7: the loading indicator, alerts and confirmations, held open until a button is tapped.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    // One dialog on screen: its texts and buttons; tapping a button closes it and answers its caller.
    public class Dialog : IDisposable
    {
        readonly UserDialogsImpl _owner;
        readonly TaskCompletionSource<bool> _answer = new TaskCompletionSource<bool>();

        internal Dialog(UserDialogsImpl owner, string title, string message, params string[] buttons)
        {
            _owner = owner;
            Title = title;
            Message = message;
            Buttons = buttons;
        }

        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }
        internal Task<bool> Answer => _answer.Task;

        // The first button answers true (OK), the second false (cancel).
        public void Tap(string button) => Close(Array.IndexOf(Buttons, button) == 0);

        public void Dispose() => Close(false);

        void Close(bool answer)
        {
            _owner.Open.Remove(this);
            _answer.TrySetResult(answer);
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        public string Loading { get; private set; }
        public List<Dialog> Open { get; } = new List<Dialog>();
        public Dialog LastShown { get; private set; }

        /// <summary>
        /// Only records the title; nothing is drawn and maskType is ignored, whereas the library
        /// shows a loading overlay.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null) => Loading = title ?? "";

        public void HideLoading() => Loading = null;

        public IDisposable Alert(string message, string title = null, string okText = null) => Show(title, message, okText ?? "OK");

        /// <summary>
        /// Here, and in ConfirmAsync, cancelToken is ignored, whereas the library closes the dialog
        /// when the token is cancelled.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            Show(title, message, okText ?? "OK").Answer;

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            Show(title, message, okText ?? "OK", cancelText ?? "Cancel").Answer;

        Dialog Show(string title, string message, params string[] buttons)
        {
            var dialog = new Dialog(this, title, message, buttons);
            Open.Add(dialog);
            LastShown = dialog;
            return dialog;
        }
    }
}
