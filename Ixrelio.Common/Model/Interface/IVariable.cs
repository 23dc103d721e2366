namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// A named value offered to autocomplete and put into phrases and steps. Read-only, because
    /// some variables compute their value on every read.
    /// </summary>
    public interface IVariable
    {
        string Key { get; }
        string Value { get; }
    }
}
