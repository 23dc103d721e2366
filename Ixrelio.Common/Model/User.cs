using System;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model.Interface;
using Newtonsoft.Json;

namespace Ixrelio.Common.Model
{
    /// <summary>
    /// A user of the server: the signed-in user, or the author of a pack or publication.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User : IUser, IIdentificationObject
    {
        [JsonProperty("ID")]
        public Guid ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Role")]
        public UserRole Role { get; set; }

        [JsonProperty("RegistrationDate")]
        public DateTime? RegistrationDate { get; set; }

        [JsonProperty("Reputation")]
        public int Reputation { get; set; }

        [JsonProperty("Donated")]
        public double Donated { get; set; }
    }
}
