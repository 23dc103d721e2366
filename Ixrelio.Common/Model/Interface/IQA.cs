using System;

namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// A question or an answer of a pack's dialog. Connections lists the IDs of the items on the
    /// other side it is linked to (see ConnectionsExtensions).
    /// </summary>
    public interface IQA
    {
        Guid ID { get; }
        string Connections { get; set; }
    }
}
