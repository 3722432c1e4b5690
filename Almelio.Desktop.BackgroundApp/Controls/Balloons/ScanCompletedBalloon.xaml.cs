/*
 * Code-behind for the ScanCompletedBalloon user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Balloons
{
    public partial class ScanCompletedBalloon : UserControl
    {
        public ScanCompletedBalloon()
        {
            InitializeComponent();
        }
    }
}
