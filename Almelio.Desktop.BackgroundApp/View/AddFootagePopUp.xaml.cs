using System.Windows;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Shown modally when the chosen footage does not fit a movie; OK closes it.
    /// </summary>
    public partial class AddFootagePopUp : Window
    {
        public AddFootagePopUp()
        {
            InitializeComponent();
        }
    }
}
