using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for MovieTile.xaml
    /// </summary>
    public partial class MovieTile : UserControl
    {

        /// <summary>
        /// Code-behind only loads the XAML and holds no logic of its own.
        /// </summary>
        public MovieTile()
        {
            InitializeComponent();
        }
    }
}
