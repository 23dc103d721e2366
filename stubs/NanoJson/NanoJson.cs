// Stand-in for the outside JSON library "NanoJson" (not available as a package).
// It keeps NanoJson's attributes and JsonConvert calls and hands the work to Newtonsoft.Json:
// a type marked [JsonObject(MemberSerialization.OptIn)] is written with only its [JsonProperty]
// members, under the names they give; other types are written as Newtonsoft writes them.
// Populating fills existing member objects in place and replaces settable collections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace NanoJson
{
    public enum MemberSerialization
    {
        OptOut,
        OptIn
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class JsonObjectAttribute : Attribute
    {
        public MemberSerialization MemberSerialization { get; set; }

        public JsonObjectAttribute()
        {
        }

        public JsonObjectAttribute(MemberSerialization memberSerialization)
        {
            MemberSerialization = memberSerialization;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class JsonPropertyAttribute : Attribute
    {
        public string PropertyName { get; set; }
        public bool Required { get; set; }

        public JsonPropertyAttribute()
        {
        }

        public JsonPropertyAttribute(string name)
        {
            PropertyName = name;
        }

        public JsonPropertyAttribute(string name, bool required)
        {
            PropertyName = name;
            Required = required;
        }
    }

    public static class JsonConvert
    {
        private static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new NanoContractResolver()
        };

        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value, Settings);
        }

        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value, Settings);
        }

        public static void PopulateObjectFromFile(string path, object target)
        {
            Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(path), target, Settings);
        }

        private sealed class NanoContractResolver : DefaultContractResolver
        {
            private static bool IsOptIn(Type type)
            {
                var attribute = type.GetCustomAttribute<JsonObjectAttribute>(true);
                return attribute != null && attribute.MemberSerialization == MemberSerialization.OptIn;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (!IsOptIn(objectType))
                    return base.GetSerializableMembers(objectType);

                var members = new List<MemberInfo>();
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    members.AddRange(type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => (m is PropertyInfo || m is FieldInfo) && m.GetCustomAttribute<JsonPropertyAttribute>(true) != null)
                        .Where(m => !members.Any(o => o.Name == m.Name)));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var attribute = member.GetCustomAttribute<JsonPropertyAttribute>(true);
                if (attribute != null)
                {
                    if (!string.IsNullOrEmpty(attribute.PropertyName))
                        property.PropertyName = attribute.PropertyName;
                    property.Readable = true;
                    property.Writable = member is FieldInfo || ((PropertyInfo)member).SetMethod != null;
                    property.Ignored = false;
                }
                // Loading fills existing objects in place (settings sections keep their instances);
                // a settable collection is replaced, so defaults are not doubled by the loaded items.
                var isCollection = typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string);
                property.ObjectCreationHandling = property.Writable && isCollection
                    ? Newtonsoft.Json.ObjectCreationHandling.Replace
                    : Newtonsoft.Json.ObjectCreationHandling.Reuse;
                return property;
            }
        }
    }
}
