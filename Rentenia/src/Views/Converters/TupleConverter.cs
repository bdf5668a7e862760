using System;
using System.Globalization;
using System.Windows.Data;

namespace Rentenia.Views.Converters;

/// <summary>
/// Pairs the first two bound values as a Tuple&lt;object, object&gt;, e.g. the command parameter of
/// AxialOverviewControlViewModel.TabChangedCommand (hidden image, id of the shown image).
/// </summary>
public class TupleConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        return Tuple.Create(values[0], values[1]);
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
