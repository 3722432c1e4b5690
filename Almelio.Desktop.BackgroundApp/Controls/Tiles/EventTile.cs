/*
 * Code-behind for an event tile that sets a placeholder's visibility when grids load and drives
 * the edit button's context menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Almelio.Desktop.BackgroundApp.Services;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
  public partial class EventTile : UserControl
  {
    private Logger _log = NLog.LogManager.GetCurrentClassLogger();

    public EventTile()
    {
      InitializeComponent();
    }

    private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void Grid_Loaded(object sender, RoutedEventArgs e)
    {
      // The two Loaded handlers set the placeholder in opposite ways, so whichever runs last
      // decides whether it is shown.
      Placeholder.Visibility = Visibility.Hidden;
    }

    private void Grid_Loaded_1(object sender, RoutedEventArgs e)
    {
      Placeholder.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// A left click on the edit button opens its menu (edit, hide) under it.
    /// </summary>
    private void EditBtn_Click(object sender, RoutedEventArgs e)
    {
      // Target and placement are set before IsOpen so that the menu opens under the button.
      EventContextMenu.PlacementTarget = EditBtn;
      EventContextMenu.Placement = PlacementMode.Bottom;
      EventContextMenu.IsOpen = true;
    }

    private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
    {
      // Closes the menu when any of its items is clicked.
      EventContextMenu.IsOpen = false;
    }
  }
}
