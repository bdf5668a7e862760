/*
 * One-way converter that turns a double indent into a Thickness with only a left margin.
 */
using System.Windows;
using System.Windows.Data;

namespace Rentenia.Views.Controls.Components;

public class LeftMarginConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any value that is not a double, including null, gives a zero margin.
        var indentValue = value is double indent ? indent : 0;
        return new Thickness(indentValue, 0, 0, 0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
