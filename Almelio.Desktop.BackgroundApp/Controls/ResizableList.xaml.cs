using System.Windows.Controls;
using System.Windows.Input;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// The scrolling tile list of a ResizableListViewModel.ControlList (footage, events).
    /// </summary>
    public partial class ResizableList : ItemsControl
    {
        public ResizableList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A wheel turn raised on the list itself (SelectFootage forwards those over its header) scrolls
        /// the tiles and ends there; turns over the tiles are taken by the ScrollViewer before this.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled)
                return;
            var panel = this.FindChild<VirtualizingTilePanel>();
            if (panel != null)
            {
                if (e.Delta > 0)
                    panel.MouseWheelUp();
                else
                    panel.MouseWheelDown();
            }
            e.Handled = true;
        }
    }
}
