/*
 * Implements IVariable with a key and description fixed at construction and a value computed by
 * calling the supplied function on every read.
 */
using System;
using Ixrelio.Common.Model.Interface;

internal class DynamicVariable : IVariable
{
    #region Fields

    private readonly Func<string> valueFunction;
    private readonly string key;
    private readonly string description;

    #endregion

    #region Public Properties

    public string Key
    {
        get
        {
            return key;
        }
    }

    public string Value
    {
        get
        {
            // The value is not cached, so each read reflects current state, and an exception from
            // the function reaches the caller.
            return valueFunction();
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// This overload leaves Description null.
    /// </summary>
    public DynamicVariable( string key, Func<string> function )
    {
        this.key = key;
        valueFunction = function;
    }

    public DynamicVariable( string key, Func<string> function, string description )
        : this( key, function )
    {
        this.description = description;
    }
    #endregion
}
