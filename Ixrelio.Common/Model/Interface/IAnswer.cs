namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// An answer; its Connections link it to questions.
    /// </summary>
    public interface IAnswer : IQA
    {
    }
}
