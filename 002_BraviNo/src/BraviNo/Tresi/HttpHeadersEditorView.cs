/*
 * Two handlers end a WPF dialog: each keeps the window it was built with, and its Invoke sets that
 * window's DialogResult.
 */
using System.Windows;

namespace BraviNo.Tresi
{
    public static partial class HttpHeadersEditorView
    {
        internal sealed class CancelDialogHandler
        {
            public Window window;

            internal CancelDialogHandler(Window window)
            {
                this.window = window;
            }

            public void Invoke(RoutedEventArgs arg)
            {
                // Setting DialogResult closes a window opened with ShowDialog, which then returns
                // false; the event arguments are ignored.
                window.DialogResult = false;
            }
        }

        internal sealed class ConfirmDialogHandler
        {
            public Window window;

            internal ConfirmDialogHandler(Window window)
            {
                this.window = window;
            }

            public void Invoke(RoutedEventArgs arg)
            {
                // Here ShowDialog returns true instead.
                window.DialogResult = true;
            }
        }
    }
}
