using System.Windows;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for NoUpdateWindow.xaml
    /// </summary>
    public partial class NoUpdateWindow : Window
    {
        public NoUpdateWindow()
        {
            InitializeComponent();
        }
    }
}
