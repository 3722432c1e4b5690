using System.Windows;

namespace Almelio.Desktop.BackgroundApp.Controls.SettingsForm
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Window
    {
        public SettingsView(SettingsModel model)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = model;
            // After signing out there is nothing left to set.
            model.SignedOut += (sender, e) => Close();
        }
    }
}
