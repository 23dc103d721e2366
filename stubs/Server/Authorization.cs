// Stand-in for the product's web service (its source is not among the project's sources):
// the answer of Authorize. Sign-in is not rebuilt (see ServerState.Authorize): a success
// answers the program's AuthorizationResponse (UserID, Session); a failure answers HTTP 403,
// which the program's WebClient turns into the WebException its sign-in error path catches.
using Ixrelio.Common.Requests;
using Microsoft.AspNetCore.Http;
using NanoJson;

namespace Ixrelio.Server
{
    static class Authorization
    {
        public static IResult Answer(AuthorizeOutcome outcome, ServerUser user)
        {
            if ((outcome == AuthorizeOutcome.SignedIn || outcome == AuthorizeOutcome.Registered) && user != null)
                return Results.Text(JsonConvert.SerializeObject(new AuthorizationResponse { UserID = user.ID, Session = user.Session }), "application/json; charset=utf-8");
            return Results.Text(outcome.ToString(), "text/plain; charset=utf-8", null, StatusCodes.Status403Forbidden);
        }
    }

    /// <summary>
    /// The answer of UserProfile: the user with the totals of the statistics they sent, under the
    /// member names UserProfileViewModel reads (the program's UserProfile model is not in
    /// Ixrelio.Common).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class UserProfileAnswer
    {
        [JsonProperty("ID")] public System.Guid ID { get; set; }
        [JsonProperty("Name")] public string Name { get; set; }
        [JsonProperty("Reputation")] public int Reputation { get; set; }
        [JsonProperty("Donated")] public double Donated { get; set; }
        [JsonProperty("TextDictated")] public int TextDictated { get; set; }
        [JsonProperty("VoiceCommandsDone")] public int VoiceCommandsDone { get; set; }
        [JsonProperty("WebsiteCommandsDone")] public int WebsiteCommandsDone { get; set; }
        [JsonProperty("CommunicationsDone")] public int CommunicationsDone { get; set; }
        [JsonProperty("SocialURL")] public string SocialUrl { get; set; }
        [JsonProperty("RegistrationDate")] public System.DateTime? RegistrationDate { get; set; }
    }
}
