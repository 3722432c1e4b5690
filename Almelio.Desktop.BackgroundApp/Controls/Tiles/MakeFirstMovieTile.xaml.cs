/*
 * Code-behind for the make-first-movie tile; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for MakeFirstMovieTile.xaml
    /// </summary>
    public partial class MakeFirstMovieTile : UserControl
    {
        public MakeFirstMovieTile()
        {
            InitializeComponent();
        }
    }
}
