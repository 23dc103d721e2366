/*
 * An immutable label-and-brush pair used as a tag on a service group. ToString gives the label, so
 * a plain list shows the text.
 */
using System.Windows.Media;

public class ServiceItem
{
    private readonly string text;
    private readonly SolidColorBrush color;

    public string Text
    {
        get
        {
            return text;
        }
    }

    public SolidColorBrush Color
    {
        get
        {
            return color;
        }
    }

    public ServiceItem(string text, SolidColorBrush color)
    {
        this.text = text;
        this.color = color;
    }

    public override string ToString()
    {
        return Text;
    }
}
