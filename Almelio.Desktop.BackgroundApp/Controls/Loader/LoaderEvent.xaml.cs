/*
 * Animates a loader by passing fills between four rectangles rather than moving them. When the
 * grid loads, the Container's children are gathered into an array and reordered. A 150 ms
 * dispatcher timer then shifts each fill one place along that array per tick, running only while
 * the control is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls.Loader
{
    /// <summary>
    /// Interaction logic for LoaderEvent.xaml
    /// </summary>
    public partial class EventLoader
    {
        private readonly DispatcherTimer animationTimer;
        /// <summary>
        /// Filled in Grid_Loaded, where a child that is not a Rectangle becomes null. The tick
        /// reads indexes 0 to 3, so it needs at least four Rectangle children and a completed load.
        /// </summary>
        System.Windows.Shapes.Rectangle[] rectangles;
        private BrushConverter color = new BrushConverter();

        public EventLoader()
            : base()
        {
            InitializeComponent();
            this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher)
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 150)
                };
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var count = VisualTreeHelper.GetChildrenCount(this.Container);
            this.rectangles = new System.Windows.Shapes.Rectangle[count];

            for (int i = 0; i < count; i++)
            {
                this.rectangles[i] = VisualTreeHelper.GetChild(this.Container, i)
                                  as System.Windows.Shapes.Rectangle;
            }

            // Swapping entries 2 and 3 makes the fill cycle visit the third and fourth children in
            // the opposite order to the visual tree.
            var rectangle = rectangles[2];
            rectangles[2] = rectangles[3];
            rectangles[3] = rectangle;
        }

        private void Start()
        {
            this.animationTimer.Tick += new EventHandler(HandleAnimationTick);
            this.animationTimer.Start();
        }

        private void Stop()
        {
            this.animationTimer.Stop();
            this.animationTimer.Tick -= new EventHandler(HandleAnimationTick);
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Fills move 0 to 1, 1 to 2, 2 to 3 and 3 to 0; the fill of 1 is saved because its
            // slot is overwritten first.
            Brush fill = rectangles[1].Fill;

            this.rectangles[1].Fill = this.rectangles[0].Fill;
            this.rectangles[0].Fill = this.rectangles[3].Fill;
            this.rectangles[3].Fill = this.rectangles[2].Fill;
            this.rectangles[2].Fill = fill;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                this.Start();
            }
            else
            {
                this.Stop();
            }
        }




    }

    
}
