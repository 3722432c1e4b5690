/*
 * A ContentControl subclass that adds no members or behavior of its own.
 */
namespace Almelio.Desktop.BackgroundApp.Controls
{
    public class FlipViewItem : System.Windows.Controls.ContentControl
    {
        public FlipViewItem()
        {
        }
    }
}
