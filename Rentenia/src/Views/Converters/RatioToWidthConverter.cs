/*
 * Turns a current value, a maximum and an available width from a multi-binding into a bar width
 * proportional to current over maximum, with an optional minimum width taken from the converter
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Rentenia.Views.Converters;

public class RatioToWidthConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type t, object? p, CultureInfo c)
    {
        if (values.Length < 3)
        {
            return 0d;
        }

        double current = values[0] is double cur ? cur : 0d;
        // A missing or non-positive maximum falls back to 100, so the division below never divides
        // by zero.
        double max = values[1] is double d && d > 0 ? d : 100d;
        double available = values[2] is double avail ? avail : 0d;
        if (available <= 0)
        {
            return 0d;
        }

        // Example: current 30, max 120, available 200 gives 0.25 × 200 = 50; a ratio above 1 or
        // below 0 is clamped first.
        var width = Math.Max(0, Math.Min(1, current / max)) * available;
        double minWidth = p != null && double.TryParse(p.ToString(), out var mw) ? mw : 0d;
        return Math.Max(minWidth, width);
    }

    public object[] ConvertBack(object? v, Type[] t, object? p, CultureInfo c) => throw new NotSupportedException();
}
