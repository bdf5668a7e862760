/*
 * Returns the application's TextMaybeTooLongWarning resource when bound text may exceed a maximum
 * length, and an empty string otherwise; text with CJK ideographs is held to the limit itself,
 * other text gets a 1.7 times allowance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Rentenia.Views.Converters;

public class TextLengthHelperTextConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values == null || values.Length != 2)
        {
            return string.Empty;
        }

        string? text = values[0] as string;
        // A maximum that is not an int becomes 0, which turns the check off.
        int maxLength = values[1] as int? ?? 0;

        if (maxLength <= 0 || string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        string warning = (string)Application.Current.FindResource("TextMaybeTooLongWarning")!;

        // A single character in U+4E00–U+9FFF is enough to switch to the strict limit.
        bool containsChinese = text.Any(c => c is >= '\u4e00' and <= '\u9fff');

        if (containsChinese)
        {
            if (text.Length > maxLength)
            {
                return warning;
            }
        }
        else
        {
            // Example: with a limit of 10, non-CJK text may reach 17 characters; the 18th triggers
            // the warning.
            if (text.Length > maxLength * 1.7)
            {
                return warning;
            }
        }

        return string.Empty;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
