/*
 * Code-behind for the ScanProcessBalloon user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Balloons
{
    public partial class ScanProcessBalloon : UserControl
    {
        public ScanProcessBalloon()
        {
            InitializeComponent();
        }
    }
}
