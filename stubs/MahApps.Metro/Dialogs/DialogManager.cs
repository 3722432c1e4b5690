// Stand-in for MahApps.Metro's dialog manager: shows the message as a message box owned by the window,
// on the window's dispatcher, and completes when the user closes it.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Negative = 0,
        Affirmative = 1
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message)
        {
            return window.Dispatcher.InvokeAsync(() =>
            {
                MessageBox.Show(window, message, title);
                return MessageDialogResult.Affirmative;
            }).Task;
        }
    }
}
