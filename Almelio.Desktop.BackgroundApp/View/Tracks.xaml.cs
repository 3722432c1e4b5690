/*
 * Gives the tracks screen the same collapsible header as the footage screen. The header collapses
 * into a 46-high MinText bar when the list value reaches 40 and expands when it returns to 0 from
 * 20 or less. A single wheel notch up also restores it while the collapsed flag is set. BigText
 * height is fixed at 100, and BigTextButton is shown and hidden with it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Almelio.Desktop.BackgroundApp.Controls;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for Tracks.xaml
    /// </summary>
    public partial class Tracks : UserControl
    {
        /// <summary>
        /// Set on every collapse and cleared on every expand in ResizeList_ValueChanged; the wheel
        /// handler reads it but does not clear it.
        /// </summary>
        private bool isScrollHide;
        public Tracks()
        {
            InitializeComponent();
        }
        private void ResizeList_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
                // Values between 20 and 40 change nothing. A jump such as 50 to 0 fails this test
                // and leaves the header collapsed with the flag still set, so the next wheel notch
                // up is what restores it.
                if (e.NewValue == 0 && e.OldValue <= 20)
                {
                     isScrollHide = false;
                     var setMargin = BigText.Margin;
             setMargin.Top = 56;
             setMargin.Bottom = 29;
            BigText.Margin = setMargin;
             var doubleAnimation = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
            MinText.BeginAnimation(HeightProperty, doubleAnimation);
            Nav.Visibility = Visibility.Visible;
            BigText.Visibility = Visibility.Visible;
            BigText.Height = 100;
            // BigTextButton goes back to 46 with the header and drops to 0 when the header
            // collapses.
            this.BigTextButton.Height = 46;
            }
            else if (e.NewValue >= 40)
            {
                isScrollHide = true; 
                MinText.Visibility = Visibility.Visible;
            Nav.Visibility = Visibility.Collapsed;
            BigText.Visibility = Visibility.Collapsed;
            var doubleAnimation = new DoubleAnimation(46,
                new Duration(new TimeSpan(0, 0, 0, 0, 200)));
            MinText.BeginAnimation(HeightProperty, doubleAnimation);
            var setMargin = BigText.Margin;
            setMargin.Top = 0;
            setMargin.Bottom = 0;
            BigText.Margin = setMargin;
            BigText.Height = 0;
            this.BigTextButton.Height = 0;
            }
        }

        private void ResizeList_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Only a delta of exactly 120, one notch toward the top on a standard wheel, counts.
            // It also fires when the list is not at 0, as long as the header was last collapsed.
            if (isScrollHide && e.Delta == 120)
            {
                var setMargin = BigText.Margin;
                setMargin.Top = 56;
                setMargin.Bottom = 29;
                BigText.Margin = setMargin;
                var doubleAnimation = new DoubleAnimation(0,new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                MinText.BeginAnimation(HeightProperty, doubleAnimation);
                Nav.Visibility = Visibility.Visible;
                BigText.Visibility = Visibility.Visible;
                BigText.Height = 100;
                this.BigTextButton.Height = 46;
            }
        }
    }
}
