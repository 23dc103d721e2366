/*
 * Caches an access token from the speech token endpoint and reuses it while it is under nine
 * minutes old and the configured subscription key is unchanged. Otherwise GetToken blocks on a new
 * async request.
 */
using System;
using System.Threading.Tasks;
using Ixrelio.Common;

public static class SpeechTokenService {
    private const int TokenLifetimeMinutes = 9;

    public static readonly string TokenEndpoint = "https://api.cognitive.microsoft.com/sts/v1.0";

    private static string token;
    private static string tokenKey;
    private static DateTime tokenTime = DateTime.MinValue;

    public static string GetToken() {
        var now = DateTime.Now;
        if (!string.IsNullOrWhiteSpace(token)) {
            // For example, a token issued at minute 0 is reused up to just before minute 9. At
            // minute 9, or after the key changes, a new one is requested.
            if ((now - tokenTime).TotalMinutes < TokenLifetimeMinutes && tokenKey == AppBootstrap.SettingsRoot.Recognition.BingSpeechKey)
                return token;
        }

        // The time and key are recorded only once a token is issued, so a failed request is
        // retried on the next call instead of the old token being reused.
        string key = AppBootstrap.SettingsRoot.Recognition.BingSpeechKey;
        token = IssueTokenAsync(TokenEndpoint, key).Result;
        tokenTime = now;
        tokenKey = key;

        return token;
    }

    private static async Task<string> IssueTokenAsync(string endpoint, string subscriptionKey) {
        string result;
        using (var client = new Jaldenex.WebClientEx(10)) {
            client.Headers.Add("Ocp-Apim-Subscription-Key", subscriptionKey);

            UriBuilder uriBuilder = new UriBuilder(endpoint);
            // The endpoint path /sts/v1.0 becomes /sts/v1.0/issueToken.
            uriBuilder.Path += "/issueToken";

            // Uploads an empty body. The response body, read as UTF-8, is the token itself.
            var responseBytes =
                await client.UploadDataTaskAsync(uriBuilder.Uri.AbsoluteUri, new byte[] { });

            result = System.Text.Encoding.UTF8.GetString(responseBytes);
        }

        return result;
    }
}
