using System.Windows.Controls;
using Almelio.Desktop.BackgroundApp.ViewModel;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for MyMovies.xaml: the movie list, paged on scroll.
    /// </summary>
    public partial class MyMovies : UserControl
    {
        public MyMovies()
        {
            InitializeComponent();
        }

        private void MoviesScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var viewModel = DataContext as MyMoviesViewModel;
            // The page end is reached when the list is scrolled to its bottom, or when it is too
            // short to scroll at all.
            if (viewModel != null && MoviesScroll.VerticalOffset >= MoviesScroll.ScrollableHeight)
            {
                viewModel.PageEnded = true;
            }
        }
    }
}
