/*
 * Code-behind for a WPF balloon control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Balloons
{
    /// <summary>
    /// Interaction logic for MovieErrorBalloon.xaml
    /// </summary>
    public partial class MovieErrorBalloon : UserControl
    {
        public MovieErrorBalloon()
        {
            InitializeComponent();
        }
    }
}
