using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for TrackTile.xaml
    /// </summary>
    public partial class TrackTile : UserControl
    {
        public TrackTile()
        {
            InitializeComponent();
        }
    }
}
