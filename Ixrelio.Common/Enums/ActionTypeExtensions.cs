using System.Reflection;

namespace Ixrelio.Common.Enums
{
    public static class ActionTypeExtensions
    {
        /// <summary>
        /// The name a step type runs under. The enum's other names of a type are declared after all
        /// the types, so the field at the type's position is its own name, whichever alias set it.
        /// </summary>
        public static string TypeName(this ActionType t)
        {
            return typeof(ActionType).GetFields(BindingFlags.Static | BindingFlags.Public)[(int)t].Name;
        }
    }
}
