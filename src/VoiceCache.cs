using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Keeps synthesized speech in the VoiceCache folder, one file per text, voice and language, so a
/// phrase said again plays without asking the speech service. Any failure reads as "not cached".
/// </summary>
internal static class VoiceCache
{
    public static byte[] Load(string text, object voice, string language)
    {
        try
        {
            string path = GetPath(text, voice, language);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
        catch
        {
            return null;
        }
    }

    public static void Store(string text, byte[] data, object voice, string language)
    {
        try
        {
            Directory.CreateDirectory(AppEnvironment.VoiceCacheFolder);
            File.WriteAllBytes(GetPath(text, voice, language), data);
        }
        catch
        {
            // A speech that cannot be cached is synthesized again next time.
        }
    }

    /// <summary>The file name is the SHA-1 of "text|voice|language", so any text gives a valid name.</summary>
    private static string GetPath(string text, object voice, string language)
    {
        byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text + "|" + voice + "|" + language));
        return Path.Combine(AppEnvironment.VoiceCacheFolder, Convert.ToHexString(hash) + ".voice");
    }
}
