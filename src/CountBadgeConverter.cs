/*
 * Turns a count into badge text: nothing for zero, the digit for one to nine, and an asterisk for
 * anything else, including negatives.
 */
using System;
using System.Globalization;
using Jaldenex.Converters;

public class CountBadgeConverter : OneWayValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value counts as zero. Any non-int value makes the unboxing cast throw.
        var count = (int)(value ?? 0);

        switch (count)
        {
            case 0:
                return "";
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
                return count.ToString();
            default:
                return "*";
        }
    }
}
