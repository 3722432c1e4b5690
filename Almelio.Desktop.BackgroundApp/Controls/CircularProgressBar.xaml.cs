/*
 * Draws a spinner of nine ellipses and turns it while the control is visible. On load the ellipses
 * are placed once around a circle. A dispatcher timer then adds 36 degrees to the SpinnerRotate
 * angle on each tick, and visibility changes start and stop that timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    public partial class CircularProgressBar : UserControl
    {
        private readonly DispatcherTimer animationTimer;

        public CircularProgressBar()
           : base()
        {
            this.InitializeComponent();
            // ContextIdle lets ticks yield to layout and input work; 75 ms per 36-degree step
            // gives one full turn every 750 ms.
            this.animationTimer = new DispatcherTimer(
                DispatcherPriority.ContextIdle, this.Dispatcher);
            this.animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
        }

        private void Start()
        {
            this.animationTimer.Tick += new EventHandler(this.HandleAnimationTick);
            this.animationTimer.Start();
        }

        private void Stop()
        {
            this.animationTimer.Stop();
            this.animationTimer.Tick -= new EventHandler(this.HandleAnimationTick);
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            double value = this.SpinnerRotate.Angle;
            // The modulo wraps the angle back into 0 to 360, so 324 + 36 becomes 0.
            this.SpinnerRotate.Angle = (value + 36.0) % 360.0;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            double offset = Math.PI;
            // Ten 36-degree slots but only nine ellipses leave one slot empty; offset π puts slot
            // 0 at Left 50, Top 0, since sin π = 0 and cos π = -1.
            double step = Math.PI * 2 / 10.0;

            this.SetPosition(C0, offset, 0, step);
            this.SetPosition(C1, offset, 1, step);
            this.SetPosition(C2, offset, 2, step);
            this.SetPosition(C3, offset, 3, step);
            this.SetPosition(C4, offset, 4, step);
            this.SetPosition(C5, offset, 5, step);
            this.SetPosition(C6, offset, 6, step);
            this.SetPosition(C7, offset, 7, step);
            this.SetPosition(C8, offset, 8, step);
        }

        void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Places the ellipse's top-left corner on a radius-50 circle about (50, 50); slot 1
            // lands near Left 20.6, Top 9.5.
            ellipse.SetValue(Canvas.LeftProperty, 50.0 + Math.Sin(offset + posOffSet * step) * 50.0);
            ellipse.SetValue(Canvas.TopProperty, 50.0 + Math.Cos(offset + posOffSet * step) * 50.0);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            this.Stop();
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
