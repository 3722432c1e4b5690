using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for FootageTile.xaml
    /// </summary>
    public partial class FootageTile : UserControl
    {
        public FootageTile()
        {
            InitializeComponent();
        }
    }
}
