/*
 * Shows an element only when none of the bound values is a true boolean. Non-boolean values are
 * ignored, so no booleans at all gives Visible.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Jaldenex.Converters;

public class AllNotTrueToVisibilityConverter : OneWayMultiConverter
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values.OfType<bool>().All(v => !v) ? Visibility.Visible : Visibility.Collapsed;
    }
}
