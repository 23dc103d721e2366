/*
 * Immutable code and name pair, serialized by Json.NET under the keys C and N; ToString shows the
 * name.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
class CodeName {
    private readonly string code;

    [JsonProperty("C")]
    public string Code => code;

    private readonly string name;

    [JsonProperty("N")]
    public string Name => name;

    public CodeName(string code, string name) {
        this.code = code;
        this.name = name;
    }

    public override string ToString() => Name;
}
