/*
 * Code-behind for the movie-in-progress tile; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for MovieInProgressTile.xaml
    /// </summary>
    public partial class MovieInProgressTile : UserControl
    {
        public MovieInProgressTile()
        {
            InitializeComponent();
        }
    }
}
