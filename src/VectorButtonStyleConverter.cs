/*
 * Chooses a button style from resources: the static vector style when the value is true, the
 * ordinary vector style when false.
 */
using System;
using System.Globalization;
using System.Windows;
using Jaldenex.Converters;

public class VectorButtonStyleConverter : OneWayValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return ((bool)value) ? ResourceExtensions.GetResource<Style>("WindowStaticVectorButtonStyle") : ResourceExtensions.GetResource<Style>("WindowVectorButtonStyle");
    }
}
