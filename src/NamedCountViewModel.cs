/*
 * Holds a fixed name code and a string Count that only subclasses set and announce through their
 * own change notifications.
 */
using Ixrelio.Common.Model;
using Jaldenex;

internal class NamedCountViewModel : ViewModelBase
{
    private readonly string nameCode;
    private string count;

    public string NameCode => nameCode;
    public string Count
    {
        get { return count; }
        protected set { count = value; }
    }

    public NamedCountViewModel(string nameCode)
    {
        this.nameCode = nameCode;
    }

}
