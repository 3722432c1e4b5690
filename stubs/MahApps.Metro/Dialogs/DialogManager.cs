// Stand-in for MahApps.Metro's dialog manager: shows the message as a message box owned by the window,
// on the window's dispatcher, and completes when the user closes it.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task ShowMessageAsync(MetroWindow window, string title, string message)
        {
            return window.Dispatcher.InvokeAsync(() => MessageBox.Show(window, message, title)).Task;
        }
    }
}
