using System;
using System.Globalization;
using System.Linq;
using Jaldenex.Converters;

/// <summary>
/// True when none of the bound bool values is true; the taskbar Pause button is highlighted while
/// both voice dialing and voice commands are off.
/// </summary>
public class BoolNoneConverter : OneWayMultiConverter
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values.OfType<bool>().All(v => !v);
    }
}
