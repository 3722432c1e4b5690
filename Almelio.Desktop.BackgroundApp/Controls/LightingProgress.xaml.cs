/*
 * Animates four rectangles in Container like a progress indicator. While the control is visible, a
 * 150 ms timer moves a highlight color along them, and the rectangle just left turns gray or
 * transparent. The trailing fill flips each time the highlight wraps from the last rectangle back
 * to the first. The rectangle array is filled when the grid loads, and visibility changes start
 * and stop the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls {
    /// <summary>
    /// Interaction logic for AlmelioProgress.xaml
    /// </summary>
    public partial class AlmelioProgress : UserControl {
        private readonly DispatcherTimer animationTimer;
        Rectangle[] rectangles;
        /// <summary>
        /// Index of the highlighted rectangle, 0 to 3 between ticks; it reaches 4 only briefly
        /// inside a tick before wrapping.
        /// </summary>
        int counter = 0;
        private BrushConverter brushConverter = new BrushConverter();
        /// <summary>
        /// Chooses the trailing fill for the current pass: transparent when true, gray when false.
        /// </summary>
        bool isTransparentState = false;

        public AlmelioProgress() {

            InitializeComponent();
            // ContextIdle priority means ticks run only after higher-priority dispatcher work is
            // done.
            animationTimer = new DispatcherTimer(
          DispatcherPriority.ContextIdle, Dispatcher);
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e) {
            // A direct child that is not a Rectangle becomes null. The tick handler reads indices
            // 0 to 3, so Container needs at least four Rectangle children.
            var rectangleCount = VisualTreeHelper.GetChildrenCount(Container);
            rectangles = new Rectangle[rectangleCount];

            for (int i = 0; i < rectangleCount; i++) {
                rectangles[i] = VisualTreeHelper.GetChild(Container, i) as Rectangle;
            }

            //   try to hack our rectangle order
            var rect = rectangles[2];
            // After the swap the highlight visits the children in the order 0, 1, 3, 2.
            rectangles[2] = rectangles[3];
            rectangles[3] = rect;
        }

        private void Start() {
            // Visibility changes call Start and Stop in turn, so the handler is attached while
            // visible and detached while hidden.
            animationTimer.Tick += HandleAnimationTick;
            animationTimer.Start();
        }

        private void Stop() {
            animationTimer.Stop();
            animationTimer.Tick -= HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e) {
            counter++;

            // Wrap example: with the state false, the fourth tick paints rectangle 3 gray and sets
            // the state to true. It then resets the counter and highlights rectangle 0, so the
            // next pass leaves transparent rectangles behind.
            if (counter == 4) {
                if (isTransparentState) {
                    rectangles[counter - 1].Fill = Brushes.Transparent;
                isTransparentState = false;
                }
                else {
                    rectangles[counter - 1].Fill =(SolidColorBrush) brushConverter.ConvertFrom("#999999");
                    isTransparentState = true;
                }
            counter = 0;
            }

            rectangles[(counter)].Fill = (SolidColorBrush)brushConverter.ConvertFrom("#37BFCD");

            // Rectangle 0 skips this step when the highlight wraps, because the wrap block above
            // has already repainted rectangle 3.
            if (counter >= 1) {
                if (isTransparentState) {
                    rectangles[counter - 1].Fill =Brushes.Transparent;
                }
                else {
                    rectangles[counter - 1].Fill =(SolidColorBrush) brushConverter.ConvertFrom("#999999");
                }
            }
        }

    

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var isVisible = (bool)e.NewValue;

            if (isVisible) {
                Start();
            }
            else {
                Stop();
            }

        }
    }
}
