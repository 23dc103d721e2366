// Stand-in for the two paid speech services the program speaks through: Yandex SpeechKit
// (GET /generate, YandexSpeechEngine) and the Acapela voice service (POST /Services/Synthesizer,
// AcapelaSpeechEngine). Under -localSite the program sends them to this server. Each checks the
// credentials it is sent (a missing one is refused with 401), the text and the format, and answers
// silent 16 kHz 16-bit mono WAV whose length follows the text.
using System;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Ixrelio.Server
{
    static class SpeechServices
    {
        const int SampleRate = 16000;
        const int MillisecondsPerCharacter = 60;

        public static void Map(WebApplication app)
        {
            app.MapGet("/generate", (HttpContext c) =>
            {
                var q = c.Request.Query;
                return Speak(Missing(q["key"], "key"), q["format"], "wav", q["text"]);
            });
            app.MapPost("/Services/Synthesizer", async (HttpContext c) =>
            {
                if (!c.Request.HasFormContentType) return Refuse(StatusCodes.Status400BadRequest, "form expected");
                var f = await c.Request.ReadFormAsync();
                var missing = Missing(f["cl_login"], "cl_login") ?? Missing(f["cl_app"], "cl_app") ?? Missing(f["cl_pwd"], "cl_pwd") ?? Missing(f["req_voice"], "req_voice");
                return Speak(missing, f["req_snd_type"], "WAV", f["req_text"]);
            });
        }

        static string Missing(string value, string name) => string.IsNullOrWhiteSpace(value) ? name : null;

        static IResult Refuse(int status, string why) => Results.Text(why, "text/plain; charset=utf-8", null, status);

        static IResult Speak(string missingCredential, string format, string wav, string text)
        {
            if (missingCredential != null) return Refuse(StatusCodes.Status401Unauthorized, missingCredential + " expected");
            if (!string.Equals(format, wav, StringComparison.OrdinalIgnoreCase)) return Refuse(StatusCodes.Status400BadRequest, "only " + wav + " is served");
            if (string.IsNullOrWhiteSpace(text)) return Refuse(StatusCodes.Status400BadRequest, "text expected");
            return Results.Bytes(SilentWav(text.Length * MillisecondsPerCharacter), "audio/wav");
        }

        static byte[] SilentWav(int milliseconds)
        {
            int dataLength = SampleRate * 2 * milliseconds / 1000;
            using (var memory = new MemoryStream())
            using (var writer = new BinaryWriter(memory, Encoding.ASCII))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);                // format chunk size
                writer.Write((short)1);          // PCM
                writer.Write((short)1);          // mono
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);    // bytes per second
                writer.Write((short)2);          // block align
                writer.Write((short)16);         // bits per sample
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
                writer.Flush();
                return memory.ToArray();
            }
        }
    }
}
