/*
 * A binding converter that turns the current page view model into a new view bound to it. Every
 * Convert call builds a fresh view, so rebinding the same view model gives a new view with new
 * visual state. Values of any other type pass through unchanged. ConvertBack returns
 * Binding.DoNothing, so a two-way binding never writes back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;
using Almelio.Desktop.Installer.BootstrapperApplication.Views;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Converters
{
    /// <summary>
    /// Builds the view of a page view model for the window's stage. A value that already is a view
    /// is shown as it is.
    /// </summary>
    public class ViewModelToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // Type patterns are tried top to bottom and the first match wins. If one view
                // model type ever derives from another, the derived case must come before its
                // base.
                case InstallViewModel install:
                    return new InstallView(install);
                case InstallationTypeViewModel installationType:
                    return new InstallationTypeView(installationType);
                case SearchLocationsViewModel searchLocations:
                    return new SearchLocationsView(searchLocations);
                case MaintenanceWelcomeViewModel maintenance:
                    return new MaintenanceWelcomeView(maintenance);
                case ProgressViewModel progress:
                    return new ProgressView(progress);
                case FinishViewModel finish:
                    return new FinishView(finish);
                default:
                    // A null value matches no type pattern, so it reaches this case and is
                    // returned as null.
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
