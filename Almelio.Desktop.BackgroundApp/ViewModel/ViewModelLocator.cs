/*
 * Each static property hands out one shared instance per view model type. On first access it
 * registers a factory with SimpleIoc, and later reads return the instance SimpleIoc built and
 * cached.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    /// <summary>
    /// The app's view models, each created on first use and kept in SimpleIoc (the events list
    /// needs the EventModel that startup registers, so nothing is created before it is asked for).
    /// </summary>
    internal class ViewModelLocator
    {
        private static readonly object _sync = new object();

        public static MainViewModel Main
        {
            get { return Get(() => new MainViewModel()); }
        }

        public static LoginViewModel Login
        {
            get { return Get(() => new LoginViewModel()); }
        }

        public static CreateAccountViewModel CreateAccount
        {
            get { return Get(() => new CreateAccountViewModel()); }
        }

        public static EventsSimpleLayoutViewModel EventsSimpleLayout
        {
            get { return Get(() => new EventsSimpleLayoutViewModel()); }
        }

        public static MyMoviesViewModel MyMovies
        {
            get { return Get(() => new MyMoviesViewModel()); }
        }

        /// <summary>
        /// The lock makes the check and the registration one step, so two threads asking at once
        /// register only one factory for T. Fetching the instance happens outside the lock.
        /// </summary>
        private static T Get<T>(Func<T> create) where T : ViewModelBase
        {
            lock (_sync)
            {
                if (!SimpleIoc.Default.IsRegistered<T>())
                    SimpleIoc.Default.Register(create);
            }
            return SimpleIoc.Default.GetInstance<T>();
        }

        /// <summary>
        /// Safe to call at any time, because only view models that were actually built are cleaned.
        /// </summary>
        public static void Cleanup()
        {
            Cleanup<MainViewModel>();
            Cleanup<LoginViewModel>();
            Cleanup<CreateAccountViewModel>();
            Cleanup<EventsSimpleLayoutViewModel>();
            Cleanup<MyMoviesViewModel>();
        }

        private static void Cleanup<T>() where T : ViewModelBase
        {
            // The ContainsCreated check keeps Cleanup from building a view model only to clean it
            // up.
            if (SimpleIoc.Default.IsRegistered<T>() && SimpleIoc.Default.ContainsCreated<T>())
                SimpleIoc.Default.GetInstance<T>().Cleanup();
        }
    }
}
