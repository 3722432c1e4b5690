/*
 * Code-behind for the make-first-movie-from-event tile; its constructor only loads the
 * XAML-defined content.
 */
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for MakeFirstMovieFromEventTile.xaml
    /// </summary>
    public partial class MakeFirstMovieFromEventTile : UserControl
    {
        public MakeFirstMovieFromEventTile()
        {
            InitializeComponent();
        }
    }
}
