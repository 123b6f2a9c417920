// Stand-in for the Acr.UserDialogs package (not served by NuGet): only the members the app calls.
// Each dialog is printed to standard output and kept in Shown; a confirmation, and an alert the
// caller awaits, stay open in Pending until Answer (the phone's ok/cancel, or a test) closes them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public enum ToastPosition { Top, Bottom }

    public interface IProgressDialog : IDisposable { }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public class ToastConfig
    {
        public string Message { get; }
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(3);
        public Color BackgroundColor { get; private set; }

        public ToastConfig(string message) { Message = message; }

        public ToastConfig SetDuration(int millis) { Duration = TimeSpan.FromMilliseconds(millis); return this; }

        public ToastConfig SetBackgroundColor(Color color) { BackgroundColor = color; return this; }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public class UserDialogsImpl : IUserDialogs
    {
        readonly object gate = new object();
        TaskCompletionSource<bool> pendingAnswer;

        /// <summary>Every text shown so far, in order.</summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>The open confirmation or awaited alert, or null.</summary>
        public string Pending { get; private set; }

        /// <summary>Closes the open dialog: true for its OK button, false for cancel.</summary>
        public bool Answer(bool ok)
        {
            TaskCompletionSource<bool> answer;
            lock (gate)
            {
                answer = pendingAnswer;
                pendingAnswer = null;
                Pending = null;
            }
            return answer != null && answer.TrySetResult(ok);
        }

        void Show(string text)
        {
            lock (gate) Shown.Add(text);
            Console.WriteLine(text);
        }

        Task<bool> Open(string text)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (gate)
            {
                pendingAnswer?.TrySetResult(false);
                pendingAnswer = answer;
                Pending = text;
            }
            Show(text);
            return answer.Task;
        }

        /// <summary>
        /// Ignores onCancel, cancelText and maskType, and the returned dialog's Dispose does
        /// nothing, while the library shows a progress dialog that Dispose hides.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            if (show) Show("[cargando] " + title);
            return new ProgressDialog();
        }

        /// <summary>
        /// okText is ignored here, while the library uses it as the button's text.
        /// </summary>
        public void Alert(string message, string title = null, string okText = null)
        {
            Show($"[alerta] {title}: {message}");
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Open($"[alerta] {title}: {message} [{okText ?? "OK"}]");
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            return Open($"[confirmar] {config.Title}: {config.Message} [ok: {config.OkText}] [cancel: {config.CancelText}]");
        }

        /// <summary>
        /// Position, Duration and BackgroundColor go unused here, while the library applies them to
        /// the toast it shows.
        /// </summary>
        public void Toast(ToastConfig config)
        {
            Show("[toast] " + config.Message);
        }

        class ProgressDialog : IProgressDialog
        {
            public void Dispose() { }
        }
    }
}
