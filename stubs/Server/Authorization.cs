// Stand-in for the product's web service (its source is not among the project's sources):
// the answer of Authorize. Sign-in is not rebuilt (see ServerState.Authorize): a success
// answers the program's AuthorizationResponse (UserID, Session); a failure answers HTTP 403,
// which the program's WebClient turns into the WebException its sign-in error path catches.
using Ixrelio.Common.Requests;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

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
}
