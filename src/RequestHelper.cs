using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

/// <summary>
/// Posts forms to the server: each value becomes a form field named by its key, a FormFile
/// becomes a file part.
/// </summary>
internal static class RequestHelper
{
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

    /// <summary>
    /// Sends the form as multipart/form-data and waits for the answer; an error status throws
    /// HttpRequestException. The streams of FormFile values are read but left open for the caller.
    /// </summary>
    public static string PostMultipart(string url, Dictionary<string, object> values)
    {
        using (var form = new MultipartFormDataContent())
        {
            foreach (var pair in values)
            {
                var file = pair.Value as FormFile;
                if (file == null)
                {
                    form.Add(new StringContent(pair.Value?.ToString() ?? ""), pair.Key);
                    continue;
                }
                var part = new ByteArrayContent(ReadFile(file));
                if (!string.IsNullOrEmpty(file.ContentType))
                    part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType);
                form.Add(part, pair.Key, file.Name ?? Path.GetFileName(file.FilePath) ?? pair.Key);
            }
            using (var response = client.PostAsync(url, form).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }

    private static byte[] ReadFile(FormFile file)
    {
        if (file.Stream == null)
            return File.ReadAllBytes(file.FilePath);
        // A stream written just before (a resized image, a zipped save) is read from its start.
        if (file.Stream.CanSeek)
            file.Stream.Position = 0;
        using (var copy = new MemoryStream())
        {
            file.Stream.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
