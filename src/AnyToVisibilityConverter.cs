/*
 * Shows an element when at least one bound value is a true boolean. Non-boolean values are
 * skipped, so no booleans gives Collapsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Jaldenex.Converters;

public class AnyToVisibilityConverter : OneWayMultiConverter
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values.OfType<bool>().Any(v => v) ? Visibility.Visible : Visibility.Collapsed;
    }
}
