/*
 * Posts text or exception details to a fixed Slack incoming-webhook endpoint, sent as a form field
 * named payload that holds JSON. The one-argument overloads use the fixed sender name "Ixrelio".
 * The exception overloads send e.ToDetailedString(), and all of them end in Send(from, contents).
 */
using System;
using System.Net;

using Newtonsoft.Json;

static class SimpleSlackMessage {
    const int Limit = 4;
    static int Count;

    public static void Send(string contents) {
        Send("Ixrelio", contents);
    }

    public static void Send(Exception e) {
        Send("Ixrelio", e);
    }

    public static void Send(string from, Exception e) {
        Send(from, e.ToDetailedString());
    }

    public static void Send(string from, string contents) {
        // Count is only ever incremented and never reset here, so after Limit (4) attempts,
        // whether they worked or not, every later call returns at once.
        if (Count >= Limit) return;

        Count++;

        // Any exception from building or uploading the payload is swallowed, so this method does
        // not throw on network failures.
        try {
            using (var client = new WebClient()) {
                client.UploadValues("https://hooks.slack.com/services/YOUR_WEBHOOK_PATH", "POST", new System.Collections.Specialized.NameValueCollection() {
                    ["payload"] = JsonConvert.SerializeObject(new Payload() {
                        Username = from,
                        Text = contents,
                    }),
                });
            }
        } catch { }
    }

    [JsonObject(MemberSerialization.OptIn)]
    class Payload {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
