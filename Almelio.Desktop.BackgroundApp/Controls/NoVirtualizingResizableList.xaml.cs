using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// The scrolling tile list of the short lists (themes, tracks): every tile is created at once.
    /// </summary>
    public partial class NoVirtualizingResizableList : ItemsControl
    {
        public NoVirtualizingResizableList()
        {
            InitializeComponent();
        }
    }
}
