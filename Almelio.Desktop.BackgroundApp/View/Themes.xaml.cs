/*
 * Collapses the themes screen's large header into a 46-high bar as soon as the list value leaves
 * 0, and restores it when the value is back at 0. On restore, ResizeList is shifted down 80 to
 * make room for the header.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;
using Almelio.Desktop.BackgroundApp.Controls;
namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for Themes.xaml
    /// </summary>
    public partial class Themes : UserControl
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        public Themes()
        {
            InitializeComponent();
        }

        private void ResizeList_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Unlike the other screens there is no band between 20 and 40: any non-zero value,
            // such as 1, collapses the header, and 0 always expands it.
            if (e.NewValue == 0)
            {
                var doubleAnimation = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                MinText.BeginAnimation(HeightProperty, doubleAnimation);
                var setMargin = ResizeList.Margin;
                setMargin.Top = 80;
                ResizeList.Margin = setMargin;
                Nav.Visibility = Visibility.Visible;
                BigText.Visibility = Visibility.Visible;
                // A fixed height is used here rather than a measured one.
                BigText.Height = 100;
            }
            else
            {
                MinText.Visibility = Visibility.Visible;
                Nav.Visibility = Visibility.Collapsed;
                BigText.Visibility = Visibility.Collapsed;
                var doubleAnimation = new DoubleAnimation(46, new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                MinText.BeginAnimation(HeightProperty, doubleAnimation);
                BigText.Height = 0;
                var setMargin = ResizeList.Margin;
                setMargin.Top = 0;
                // Moves the list up into the space the collapsed header left.
                ResizeList.Margin = setMargin;
            }
        }
    }
}
