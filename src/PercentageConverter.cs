/*
 * Gives the first of two doubles as a percentage of the second, so 25 and 200 give 12.5. Any other
 * input returns the first value unchanged.
 */
using System;
using System.Globalization;
using Jaldenex.Converters;

public class PercentageConverter : OneWayMultiConverter
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length == 2)
        {
            if (values[0] is double && values[1] is double)
            {
                double dividend = (double)values[0];
                double divisor = (double)values[1];

                return dividend / divisor * 100.0;
            }
        }

        return values[0];
    }
}
