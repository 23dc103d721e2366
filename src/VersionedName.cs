using Newtonsoft.Json;

#region Type VersionedName  ----------------------------------------------------
/// <summary>
/// Serializes as {"N":name,"V":version}, and opt-in mode writes only the two marked properties.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
class VersionedName
{
    public VersionedName(string name, int version)
    {
        Name = name;
        Version = version;
    }

    [JsonProperty("N")]
    public string Name { get; set; }
    [JsonProperty("V")]
    public int Version { get; set; }
}
#endregion
