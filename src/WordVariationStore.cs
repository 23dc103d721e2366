/*
 * Loads word variation groups from WordVariations.json in the resources folder on a background
 * thread into a shared static array, which ExpandWordVariations hands to PhraseSource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal class WordVariationStore
{
    /// <summary>
    /// Null until the load finishes. Any read or parse error leaves it an empty array and logs the
    /// error.
    /// </summary>
    public static string[][] WordVariations;

    public static IEnumerable<string> ExpandWordVariations(string phrase)
    {
        return PhraseSource.ExpandVariations(phrase, WordVariations);
    }

    public static Task LoadWordVariationsAsync()
    {
        return Task.Run(() =>
        {
            try
            {
                WordVariations = JsonConvert.DeserializeObject<string[][]>(File.ReadAllText(Path.Combine(AppEnvironment.ResourcesFolder, "WordVariations.json")));
            }
            catch (Exception err)
            {
                WordVariations = new string[0][];
                AppBootstrap.Logger.Log(err, LogLevel.Normal);
            }
        });
    }
}
