/*
 * Code-behind for the summary screen's movie-name box: typing clears the main view model's error
 * message, and Return moves focus to MakeButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.ViewModel;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for Summary.xaml
    /// </summary>
    public partial class Summary : UserControl
    {
        public Summary()
        {
            InitializeComponent();
        }

        private void MovieName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A message equal to Resources.Unable_Almelio_Server is kept while the user types; any
            // other non-empty message is cleared on each change.
            if (ViewModelLocator.Main.ErrorMessage != Properties.Resources.Unable_Almelio_Server)
                if (!string.IsNullOrEmpty(ViewModelLocator.Main.ErrorMessage))
                    ViewModelLocator.Main.ErrorMessage = null;
        }

        private void MovieName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                MakeButton.Focus();
            }
        }
    }
}
