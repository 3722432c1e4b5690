using System.Windows.Controls;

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
    }
}
