using System;
using Ixrelio.Common.Enums;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// One step of a command: its type and its parameters, kept as strings in the order the
    /// step's type defines.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandAction
    {
        [JsonProperty("Type")]
        public ActionType Type { get; set; }

        [JsonProperty("Parameters")]
        public string[] Parameters { get; set; }

        public CommandAction()
        {
            Parameters = new string[0];
        }

        public CommandAction(ActionType type, string[] parameters)
        {
            Type = type;
            Parameters = parameters ?? new string[0];
        }

        /// <summary>
        /// Type and parameters, e.g. "Pause: 100, 0".
        /// </summary>
        public override string ToString()
        {
            return Type.TypeName() + ": " + string.Join(", ", Parameters ?? new string[0]);
        }
    }
}
