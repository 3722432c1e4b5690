/*
 * A Selector that collapses every generated container except the selected one, so the items take
 * turns in the same space like pages. Visibility is reapplied after every selection change and
 * every status change of the container generator. Containers generated later therefore get the
 * right state too.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// Shows one FlipViewItem at a time, the selected one; Left/Right keys and a click flip the
    /// pages.
    /// </summary>
    public class FlipView : Selector
    {
        public FlipView()
        {
            // Focusable lets the control receive the arrow keys handled in OnKeyDown.
            Focusable = true;
            ItemContainerGenerator.StatusChanged += (sender, e) => ShowSelectedItem();
        }

        /// <summary>
        /// Items that are not FlipViewItem are wrapped in a new FlipViewItem by the override below.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is FlipViewItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FlipViewItem();
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ShowSelectedItem();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // There is no wrap-around: Right on the last page or Left on the first changes nothing
            // and leaves the key unhandled.
            if (e.Key == Key.Right && SelectedIndex < Items.Count - 1)
            {
                SelectedIndex++;
                e.Handled = true;
            }
            else if (e.Key == Key.Left && SelectedIndex > 0)
            {
                SelectedIndex--;
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Focus();
            // A click takes focus so the arrow keys work afterwards, and it only moves forward; on
            // the last page it has no effect.
            if (SelectedIndex < Items.Count - 1)
                SelectedIndex++;
        }

        private void ShowSelectedItem()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var container = ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                // A container not generated yet is skipped here and handled when the generator
                // raises StatusChanged.
                if (container != null)
                    container.Visibility = i == SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
