using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// The EVENTS page: one tile per event found in the user's folders.
    /// </summary>
    public partial class EventsSimpleLayout : UserControl
    {
        public EventsSimpleLayout()
        {
            InitializeComponent();
        }
    }
}
