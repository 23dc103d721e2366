using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Word-level variations of a command phrase. The variation table (WordVariations.json) is a list
/// of word groups whose members may stand for each other, e.g. ["open", "launch", "run"].
/// </summary>
internal static class PhraseSource
{
    /// <summary>
    /// The phrase itself first, then every phrase made by swapping its words for other members of
    /// their groups: "open notepad" with the group above gives "open notepad", "launch notepad",
    /// "run notepad". Words are compared ignoring case; a null table gives the phrase alone.
    /// </summary>
    public static IEnumerable<string> ExpandVariations(string phrase, string[][] variations)
    {
        if (string.IsNullOrWhiteSpace(phrase) || variations == null || variations.Length == 0)
            return new[] { phrase };

        var words = phrase.Split(' ');
        var options = words.Select(word => GetVariants(word, variations)).ToArray();

        return Combine(options).Select(parts => string.Join(" ", parts));
    }

    /// <summary>
    /// The first word of the phrase and its variations, e.g. "open", "launch", "run" for
    /// "open notepad".
    /// </summary>
    public static IEnumerable<string> GetFirstWords(string phrase)
    {
        if (string.IsNullOrWhiteSpace(phrase))
            return new string[0];

        return GetVariants(phrase.Trim().Split(' ')[0], WordVariationStore.WordVariations);
    }

    /// <summary>
    /// The word first, then the other members of the first group that holds it.
    /// </summary>
    private static string[] GetVariants(string word, string[][] variations)
    {
        var group = variations?.FirstOrDefault(g => g != null && g.Any(w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase)));
        if (group == null)
            return new[] { word };

        return new[] { word }.Concat(group.Where(w => !string.IsNullOrWhiteSpace(w) && !string.Equals(w, word, StringComparison.OrdinalIgnoreCase))).ToArray();
    }

    /// <summary>
    /// Counts through the choices like an odometer, the first word turning fastest, so the first
    /// result is the original phrase.
    /// </summary>
    private static IEnumerable<string[]> Combine(string[][] options)
    {
        var choice = new int[options.Length];
        while (true)
        {
            yield return options.Select((words, i) => words[choice[i]]).ToArray();

            var position = 0;
            while (position < options.Length && ++choice[position] == options[position].Length)
            {
                choice[position] = 0;
                position++;
            }

            if (position == options.Length)
                yield break;
        }
    }
}
