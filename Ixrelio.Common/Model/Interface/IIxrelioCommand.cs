using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixrelio.Common.Model.Interface
{
    /// <summary>
    /// A voice command: the phrases that start it and the steps it runs.
    /// </summary>
    public interface IIxrelioCommand
    {
        List<string> Phrases { get; }
        ObservableCollection<CommandAction> Actions { get; }
    }
}
