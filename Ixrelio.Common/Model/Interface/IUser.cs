namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// A user as shown in lists and profiles.
    /// </summary>
    public interface IUser : IIdentificationObject
    {
        string Name { get; set; }
        int Reputation { get; }
        double Donated { get; }
    }
}
