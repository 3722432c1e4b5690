using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for ThemeTile.xaml
    /// </summary>
    public partial class ThemeTile : UserControl
    {
        public ThemeTile()
        {
            InitializeComponent();
        }
    }
}
