using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenvitor.ZalveTec.Converter
{
    /// <summary>
    /// Binds a radio button of a group to an int index: checked when the index equals the
    /// parameter; checking it writes the parameter back. Unchecking writes nothing, since the
    /// newly checked button of the group does.
    /// </summary>
    class IndexCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int && (int)value == int.Parse((string)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? int.Parse((string)parameter) : Binding.DoNothing;
        }
    }
}
