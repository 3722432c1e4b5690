/*
 * Drives an onboarding carousel. A FlipView named Flip holds the pages, and each change of page
 * swaps the DataContext to that page's view model, highlights the matching dot in LinkPanel and
 * adjusts the title margin and buttons. Clicking a dot moves Flip to that page. Reaching page 4 or
 * pressing the button ends onboarding through the main view model and reports it.
 */
using System.Windows;
using System.Windows.Controls;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.ViewModel;
using System.Windows.Media;
using Almelio.Desktop.ReportingSystem;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : UserControl
    {
        public Welcome()
        {
            InitializeComponent();
            // The first dot starts fully white and the others semi-transparent white (#AARRGGBB
            // with alpha 80 hex), matching page 0.
            BrushConverter converter = new BrushConverter();
            link1.Background = Brushes.White;
            link2.Background = (Brush)converter.ConvertFrom("#80ffffff");
            link3.Background = (Brush)converter.ConvertFrom("#80ffffff");
            link4.Background = (Brush)converter.ConvertFrom("#80ffffff");
            Loaded += Welcome_Loaded;
            // Showing is reported as soon as the control is constructed, not when it is loaded.
            Reporter.Instance.OnboardingReport(OnboardingEvent.ShowOnboarding);
        }

        private void Welcome_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the FlipView once loaded, so keyboard input reaches the page flipper.
            Flip.Focus();
        }

        private void FlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BrushConverter converter = new BrushConverter();
            FlipView view = (FlipView)sender;
            // SelectionChanged can be raised while InitializeComponent is still building the tree,
            // when link1 is null, so those early calls are ignored.
            if (link1 != null)  // complete view
            {
                switch (view.SelectedIndex)
                {
                    case 0:
                        // Each visit builds a fresh view model, so page state is not kept when
                        // paging back and forth.
                        DataContext = new WelcomeViewModel();
                        LinkPanel.Visibility = Visibility.Visible;
                        link1.Background = Brushes.White;
                        link2.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        link3.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        link4.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        SetMarginForTitle(24);
                        break;
                    case 1:
                        DataContext = new Welcome2();
                        LinkPanel.Visibility = Visibility.Visible;
                        link1.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        link2.Background = Brushes.White;
                        link3.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        link4.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        SetMarginForTitle(48);
                        break;
                    case 2:
                        DataContext = new Welcome3();
                        LinkPanel.Visibility = Visibility.Visible;
                        link1.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        link2.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        link3.Background = Brushes.White;
                        link4.Background = (Brush)converter.ConvertFrom("#80ffffff");
                        // Page 2 leaves the title margin as the previous page set it and hides the
                        // button that page 3 shows.
                        LetsGoButton.Visibility = Visibility.Collapsed;
                        break;
                    case 3:
                        DataContext = new Welcome4();
                        // On the last content page the dots are hidden, and only the button
                        // remains for moving on.
                        LinkPanel.Visibility = Visibility.Collapsed;
                        LetsGoButton.Visibility = Visibility.Visible;
                        break;
                    case 4:
                        // Flipping past page 3 ends onboarding exactly as Button_Click does.
                        ViewModelLocator.Main.ExecuteEventViewCommand(false);
                        ViewModelLocator.Main.IsActionMenuVisible = true;
                        Reporter.Instance.OnboardingReport(OnboardingEvent.ViewExperience);
                        break;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.Main.ExecuteEventViewCommand(false);
            ViewModelLocator.Main.IsActionMenuVisible = true;
            Reporter.Instance.OnboardingReport(OnboardingEvent.ViewExperience);
        }

        /// <summary>
        /// The page dots select their page.
        /// </summary>
        private void Link_Click(object sender, RoutedEventArgs e)
        {
            // The clicked dot's position among LinkPanel's children becomes the page index, so its
            // third child selects page 2.
            Flip.SelectedIndex = LinkPanel.Children.IndexOf((UIElement)sender);
        }

        private void SetMarginForTitle(int marginSize)
        {
            // Thickness is a struct, so it is copied, changed and assigned back, because
            // Margin.Top cannot be set in place.
            Thickness margin = WelcomeTitle.Margin;
            margin.Top = marginSize;
            WelcomeTitle.Margin = margin;
        }
    }
}
