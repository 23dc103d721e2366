using System;
using Ixrelio.Common.Model.Interface;

/// <summary>
/// A variable computed on every read, like DelegateVariable, that a command can also set: the
/// setter receives the new value as text and parses it itself.
/// </summary>
internal class ReadWriteVariable : IVariable
{
    private readonly Func<string> getter;
    private readonly Action<string> setter;

    public string Key { get; }

    public string Description { get; }

    public string Value
    {
        get => getter();
        set => setter(value);
    }

    public ReadWriteVariable(string key, Func<string> getter, Action<string> setter, string description)
    {
        Key = key;
        this.getter = getter;
        this.setter = setter;
        Description = description;
    }
}
