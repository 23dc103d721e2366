/*
 * Looks up a resource by a string key. Any value that is not a string, including null, yields
 * null.
 */
using System;
using System.Globalization;
using Jaldenex.Converters;

public class ResourceKeyConverter : OneWayValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var strValue = value as string;
        return strValue == null ? null : ResourceExtensions.GetResource(strValue);
    }
}
