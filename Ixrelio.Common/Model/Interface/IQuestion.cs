namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// A question; its Connections link it to answers.
    /// </summary>
    public interface IQuestion : IQA
    {
    }
}
