/*
 * Subtracts a padding, given as the converter parameter, from both the top and the bottom of a
 * height, never going below zero, and converts only one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NorraTo.Wpf.Converters
{
    /// <summary>
    /// Высота полосы уровня: высота блока минус отступ (параметр) сверху и снизу.
    /// </summary>
    public class HeightRecalculateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var height = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // Both values are parsed with the invariant culture, so a parameter of "2.5" works
            // anywhere: height 50 with padding 5 gives 40, height 8 with padding 5 gives 0, no
            // parameter leaves the height as it is.
            var padding = parameter == null ? 0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return Math.Max(0, height - 2 * padding);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so this converter suits one-way bindings only.
            throw new NotSupportedException();
        }
    }
}
