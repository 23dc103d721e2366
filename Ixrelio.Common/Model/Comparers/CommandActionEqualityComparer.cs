using System.Collections.Generic;
using System.Linq;

namespace Ixrelio.Common.Model.Comparers
{
    /// <summary>
    /// Steps are equal when they have the same type and the same parameters in the same order.
    /// A missing parameter array counts as an empty one.
    /// </summary>
    public sealed class CommandActionEqualityComparer : IEqualityComparer<CommandAction>
    {
        public static readonly IEqualityComparer<CommandAction> Instance = new CommandActionEqualityComparer();

        private CommandActionEqualityComparer()
        {
        }

        public bool Equals(CommandAction x, CommandAction y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Type == y.Type && (x.Parameters ?? new string[0]).SequenceEqual(y.Parameters ?? new string[0]);
        }

        public int GetHashCode(CommandAction obj)
        {
            if (obj == null)
                return 0;
            var hash = (int)obj.Type;
            foreach (var parameter in obj.Parameters ?? new string[0])
                hash = hash * 31 + (parameter?.GetHashCode() ?? 0);
            return hash;
        }
    }
}
