/*
 * Command outcome serialized by Json.NET on an opt-in basis, so only the four marked properties
 * are written, under the keys M, N, A and P.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class CommandResult {
    public CommandResult() { }

    /// <summary>
    /// This constructor always marks the result as succeeded; only the parameterless one leaves
    /// Succeeded false.
    /// </summary>
    public CommandResult(string message, ActionKind action = ActionKind.None, string[] parameters = null) {
        Message = message;
        Succeeded = true;
        Action = action;
        Parameters = parameters;
    }

    private string message;
    [JsonProperty("M")]
    public string Message {
        get { return message; }
        set { message = value; }
    }

    private bool succeeded;
    /// <summary>
    /// The success flag is stored under key N.
    /// </summary>
    [JsonProperty("N")]
    public bool Succeeded {
        get { return succeeded; }
        set { succeeded = value; }
    }

    private ActionKind action;
    [JsonProperty("A")]
    public ActionKind Action {
        get { return action; }
        set { action = value; }
    }

    private string[] parameters;
    [JsonProperty("P")]
    public string[] Parameters {
        get { return parameters; }
        set { parameters = value; }
    }
}
