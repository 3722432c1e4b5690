using System.Windows;
using System.Windows.Media;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first element of type T below the given one (depth first), with that Name when a
        /// name is given; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string name = null) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T;
                if (found != null && (name == null || (child as FrameworkElement)?.Name == name))
                    return found;
                found = child.FindChild<T>(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
