using GalaSoft.MvvmLight;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    /// <summary>
    /// The first onboarding page, shown by MainWindow on the first run; Welcome2 to Welcome4 are
    /// the pages that follow (Welcome.xaml.cs sets each as the control's DataContext).
    /// </summary>
    public class WelcomeViewModel : ViewModelBase
    {
        public WelcomeViewModel()
            : this("Your photos and videos, found and grouped into events")
        {
        }

        protected WelcomeViewModel(string welcomeTitle)
        {
            WelcomeTitle = welcomeTitle;
        }

        public string WelcomeTitle { get; private set; }
    }

    public class Welcome2 : WelcomeViewModel
    {
        public Welcome2()
            : base("Pick the footage, a theme and a track")
        {
        }
    }

    public class Welcome3 : WelcomeViewModel
    {
        public Welcome3()
            : base("Your movie is made for you")
        {
        }
    }

    public class Welcome4 : WelcomeViewModel
    {
        public Welcome4()
            : base("Watch and save your movies")
        {
        }
    }
}
