namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Comparison of a variable condition step; default index 1 (Equal).
    /// </summary>
    public enum VariableOperator
    {
        NotEqual,
        Equal,
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Contains,
        NotContains
    }
}
