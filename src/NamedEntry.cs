/*
 * Holds an ID and name pair serialized to JSON under the keys ID and N, with equality and hashing
 * based on the ID alone.
 */
using System;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class NamedEntry
{
    [JsonProperty("ID")]
    public string ID { get; }

    [JsonProperty("N")]
    public string Name { get; }

    // Constructor
    public NamedEntry(string id, string name)
    {
        this.ID = id;
        this.Name = name;
    }

    protected bool Equals(NamedEntry other) => string.Equals(this.ID, other.ID);

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        // The exact type check keeps a subclass instance from equaling a base instance that has
        // the same ID.
        return obj.GetType() == this.GetType() && this.Equals((NamedEntry)obj);
    }

    public override int GetHashCode() => this.ID?.GetHashCode() ?? 0;
}
