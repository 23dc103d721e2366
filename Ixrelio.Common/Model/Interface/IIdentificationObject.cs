using System;

namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// An object the server knows by its ID.
    /// </summary>
    public interface IIdentificationObject
    {
        Guid ID { get; }
    }
}
