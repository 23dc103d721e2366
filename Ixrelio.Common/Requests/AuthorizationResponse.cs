using System;
using Newtonsoft.Json;

namespace Ixrelio.Common.Requests
{
    /// <summary>
    /// Answer of the server to an authorization request: the signed-in user's ID and the session
    /// that later requests send with it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AuthorizationResponse
    {
        [JsonProperty("UserID")]
        public Guid UserID { get; set; }

        [JsonProperty("Session")]
        public string Session { get; set; }
    }
}
