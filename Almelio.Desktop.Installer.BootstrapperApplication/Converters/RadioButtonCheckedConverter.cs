/*
 * Maps one shared bound value onto a radio button group, where each button carries its own choice
 * as the converter parameter.
 */
using System;
using System.Windows.Data;
using System.Globalization;
namespace Almelio.Desktop.Installer.BootstrapperApplication.Converters
{
    public class RadioButtonCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only the button being checked writes its parameter back; the one being unchecked
            // returns DoNothing, so it cannot overwrite the new choice.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
