/*
 * Replaces every occurrence of OldValue with NewValue in a bound string for one-way display;
 * non-string values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rentenia.Views.Converters;

public class StringReplaceConverter : IValueConverter
{
    public string OldValue { get; set; } = null!;

    public string NewValue { get; set; } = null!;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or empty OldValue skips replacement, since String.Replace throws on a null or
        // empty search string.
        if (value is string str && !string.IsNullOrEmpty(OldValue))
        {
            // A null NewValue counts as empty, so matches are removed.
            return str.Replace(OldValue, NewValue ?? "");
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
