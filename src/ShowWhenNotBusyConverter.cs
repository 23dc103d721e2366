/*
 * Visible only when the first value is true and the second, a progress state, is neither recording
 * nor preparing. Values of other types make the casts throw.
 */
using System;
using System.Globalization;
using System.Windows;
using Jaldenex.Converters;

public class ShowWhenNotBusyConverter : OneWayMultiConverter
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return (bool)values[0] && ((ProgressEventArgs)values[1]) != ProgressEventArgs.Recording && ((ProgressEventArgs)values[1]) != ProgressEventArgs.Preparing ? Visibility.Visible : Visibility.Collapsed;
    }
}
