/*
 * WPF converter that shows any bound value as text; its reverse direction yields null.
 */
using System;
using System.Windows.Data;
using System.Globalization;
namespace Almelio.Desktop.Installer.BootstrapperApplication.Converters
{
    public class FormattedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null value formats to an empty string rather than throwing.
            return String.Format("{0}", value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
