/*
 * Drives the footage-selection screen's collapsible header and its two view tabs. When the list
 * value passed to ResizeList_ValueChanged reaches 40, the large header (BigText, Nav) collapses
 * into a 46-high bar (MinText). The header comes back when the value returns to 0 from 20 or less,
 * or on a single wheel notch up after a jump to 0. The list's scroll offset is kept in a static
 * field when the view is hidden and put back on load, unless the back button was pressed, which
 * resets it to the top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Almelio.Desktop.BackgroundApp.Controls;
namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for SelectFootage.xaml
    /// </summary>
    public partial class SelectFootage : UserControl
    {
        /// <summary>
        /// Header height last measured in BigText_Loaded; the expand paths set BigText.Height back
        /// to it, and it stays 0 if no positive height was ever measured.
        /// </summary>
        double _bigTextHeight;

        /// <summary>
        /// Static, so one saved offset is shared by every instance of this view and outlives any
        /// single instance being unloaded and rebuilt.
        /// </summary>
        private static double _lastScrollPos;
        /// <summary>
        /// Set by the back button and cleared by the next button; while it is set, hiding the view
        /// does not save the offset.
        /// </summary>
        private bool _isFromEventScreen;
        /// <summary>
        /// True only while the list sits at 0 after a jump from 40 or more; read by
        /// ResList_PreviewMouseWheel.
        /// </summary>
        private bool _isScrollHide;
        public SelectFootage()
        {
            InitializeComponent();
            IsVisibleChanged += SelectFootage_IsVisibleChanged;
            Loaded += SelectFootage_Loaded;
        }

        void SelectFootage_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts back the offset saved when the view was last hidden, or 0 after the back
            // button.
            var scrollViewer = this.FindChild<ScrollViewer>();
            scrollViewer.ScrollToVerticalOffset(_lastScrollPos);
            // Each load starts on the "view all" tab, with the same brushes and fonts that
            // ViewAll_Click applies.
            ViewAll.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF5E5A73");
            ViewSelected.Background = Brushes.Transparent;
            ViewAll.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Light");
            ViewSelected.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Thin");
            ViewAllBottom.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova");
            SelectedBottom.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Thin");
        }

        void SelectFootage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the hide transition saves anything; the offset is read from the VirtHost tile
            // panel, while Loaded restores it through the ScrollViewer.
            if (!(bool)e.NewValue)
                if (!_isFromEventScreen)
                {
                    var tilePanel = this.FindChild<VirtualizingTilePanel>("VirtHost");
                    _lastScrollPos = tilePanel.VerticalOffset;
                }
        }
        private void ResizeList_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A jump from 40 or more straight to 0 fails the OldValue <= 20 test below, so the
            // header stays collapsed; this flag lets the next wheel-up restore it, until the list
            // leaves 0 again.
            if (e.OldValue >= 40 && e.NewValue == 0)
            {
                _isScrollHide = true;
            }
            else if (e.NewValue != 0)
            {
                _isScrollHide = false;
            }
            // Values between 20 and 40 match neither branch, so the header keeps its state: for
            // example, 50 to 30 stays collapsed and 0 to 30 stays expanded.
            if (e.NewValue >= 40)
            {
                MinText.Visibility = Visibility.Visible;
                Nav.Visibility = Visibility.Collapsed;
                BigText.Visibility = Visibility.Collapsed;
                // MinText grows from its current height to 46 over 200 ms; the expand paths
                // animate it back to 0.
                var doubleAnimation = new DoubleAnimation(46,
                    new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                MinText.BeginAnimation(HeightProperty, doubleAnimation);
                var setMargin = BigText.Margin;
                setMargin.Top = 0;
                setMargin.Bottom = 0;
                BigText.Margin = setMargin;
                BigText.Height = 0;
            }
            else if (e.NewValue == 0 && e.OldValue <= 20)
            {
                var setMargin = BigText.Margin;
                setMargin.Top = 46;
                setMargin.Bottom = 53;
                BigText.Margin = setMargin;
                var doubleAnimation = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                MinText.BeginAnimation(HeightProperty, doubleAnimation);
                Nav.Visibility = Visibility.Visible;
                BigText.Visibility = Visibility.Visible;
                BigText.Height = _bigTextHeight;
            }
        }

        private void BigText_Loaded(object sender, RoutedEventArgs e)
        {
            // Measured while the header is shown; a load while it is collapsed (Height 0) keeps
            // the height measured before, so it holds the height to restore.
            if (BigText.ActualHeight > 0)
                _bigTextHeight = BigText.ActualHeight;
        }

        /// <summary>
        /// Highlights the "view all" tab and sets the weights of both tab labels and both bottom
        /// labels to match; ViewSelected_Click is its mirror image.
        /// </summary>
        private void ViewAll_Click(object sender, RoutedEventArgs e)
        {
            ViewAll.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF5E5A73");
            ViewSelected.Background = Brushes.Transparent;
            ViewAll.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Light");
            ViewSelected.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Thin");
            ViewAllBottom.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova");
            SelectedBottom.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Thin");
        }

        private void ViewSelected_Click(object sender, RoutedEventArgs e)
        {
            ViewSelected.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF5E5A73");
            ViewAll.Background = Brushes.Transparent;
            ViewSelected.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Light");
            ViewAll.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Thin");
            ViewAllBottom.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova Thin");
            SelectedBottom.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/#Proxima Nova");
        }

        /// <summary>
        /// Delta is exactly 120 for one notch toward the top on a standard wheel, so faster or
        /// downward scrolling does not restore the header; the flag is not cleared here, so it
        /// stays set until the list value moves off 0.
        /// </summary>
        private void ResList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (_isScrollHide && e.Delta == 120)
            {
                var setMargin = BigText.Margin;
                setMargin.Top = 46;
                setMargin.Bottom = 53;
                BigText.Margin = setMargin;
                var doubleAnimation = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                MinText.BeginAnimation(HeightProperty, doubleAnimation);
                Nav.Visibility = Visibility.Visible;
                BigText.Visibility = Visibility.Visible;
                BigText.Height = _bigTextHeight;
            }
        }

        /// <summary>
        /// Marks the event handled, then raises the same args again on ResList so it is routed from
        /// there.
        /// </summary>
        private void ResList_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
            ResList.RaiseEvent(e);
        }

        /// <summary>
        /// Forwards wheel input over the dock panel to ResList without marking it handled.
        /// </summary>
        private void DockPanel_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ResList.RaiseEvent(e);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            _isFromEventScreen = false;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            _isFromEventScreen = true;
            _lastScrollPos = 0;
        }
    }
}
