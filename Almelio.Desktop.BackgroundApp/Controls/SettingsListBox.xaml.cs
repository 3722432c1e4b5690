/*
 * Makes a left click on the scrollbar of the list's ScrollViewer jump the view to the point
 * clicked along the track.
 */
using Almelio.Desktop.BackgroundApp.Helpers;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// Interaction logic for SettingsListBox.xaml
    /// </summary>
    public partial class SettingsListBox : UserControl
    {
        public SettingsListBox()
        {
            InitializeComponent();
        }

        private void ScrollViewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            var scrollbar = Utils.GetVisualChild<ScrollBar>(scrollViewer);

            if (scrollbar != null)
            {
                if (scrollbar.IsMouseOver)
                {
                    var track = Utils.GetVisualChild<Track>(scrollbar);

                    var height = track.ActualHeight;
                    // Maps track pixels to scroll offset: with ScrollableHeight 600 and a
                    // 200-pixel track this gives 3 per pixel, so a click at Y = 50 scrolls to 150.
                    var offsetPerPixel = scrollViewer.ScrollableHeight / height;

                    var position = e.GetPosition(track);

                    scrollViewer.ScrollToVerticalOffset(position.Y * offsetPerPixel);

                    // Marking the event handled stops the click from reaching further handlers
                    // that ignore handled events.
                    e.Handled = true;
                }
            }
            else
                e.Handled = false;
        }
    }
}
