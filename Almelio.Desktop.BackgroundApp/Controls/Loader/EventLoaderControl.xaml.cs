/*
 * Code-behind for a WPF loader control that exposes its text, text visibility, width and height as
 * dependency properties, so markup and bindings can set them. None is registered with metadata, so
 * each starts at its type's default and has no change callback. A visibility-change handler copies
 * the control's own visibility state onto its child element EventLoader.
 */
using System.Windows;
using System.Windows.Controls;

namespace Almelio.Desktop.BackgroundApp.Controls.Loader
{
    /// <summary>
    /// Interaction logic for EventLoaderControl.xaml
    /// </summary>
    public partial class EventLoaderControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so LoaderText is null until something sets it.
        /// </summary>
        public static DependencyProperty LoaderTextProperty =
            DependencyProperty.Register("LoaderText", typeof (string), typeof (EventLoaderControl));

        public string LoaderText
        {
            get { return (string) GetValue(LoaderTextProperty); }
            set { SetValue(LoaderTextProperty, value); }
        }

        public static DependencyProperty LoaderTextVisibilityProperty =
            DependencyProperty.Register("LoaderTextVisibility", typeof (Visibility), typeof (EventLoaderControl));

        public Visibility LoaderTextVisibility
        {
            get { return (Visibility) GetValue(LoaderTextVisibilityProperty); }
            set { SetValue(LoaderTextVisibilityProperty, value); }
        }

        /// <summary>
        /// Width and height default to 0.0, because no default value is supplied at registration.
        /// </summary>
        public static DependencyProperty LoaderWidthProperty =
            DependencyProperty.Register("LoaderWidth", typeof (double), typeof (EventLoaderControl));

        public double LoaderWidth
        {
            get { return (double)GetValue(LoaderWidthProperty); }
            set { SetValue(LoaderWidthProperty, value); }
        }

        public static DependencyProperty LoaderHeightProperty =
            DependencyProperty.Register("LoaderHeight", typeof(double), typeof(EventLoaderControl));

        public double LoaderHeight
        {
            get { return (double)GetValue(LoaderHeightProperty); }
            set { SetValue(LoaderHeightProperty, value); }
        }

        public EventLoaderControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Decides from the control's own Visibility property: Hidden and Collapsed both set the
        /// child to Hidden, which hides it but keeps its layout space, and Visible sets it back to
        /// Visible.
        /// </summary>
        private void LoaderControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Hidden || this.Visibility == Visibility.Collapsed)
                this.EventLoader.Visibility = Visibility.Hidden;
            else
                this.EventLoader.Visibility = Visibility.Visible;
        }
    }
}
