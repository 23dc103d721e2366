/*
 * Classifies text tokens: whether a token ends a sentence, ends with a connector character, or
 * counts as a word. Blank or whitespace-only tokens count as sentence ends and as connector
 * endings, but never as words. The em dash counts as a word in both word checks.
 */
using System;
using System.Linq;

class PunctuationRules
    {
    public static string[] SentenceEndings = new string[] { ".", ";", "!", "?", "...", "\n", "" };
    public static bool IsSentenceEnd(string token) => string.IsNullOrWhiteSpace(token) || SentenceEndings.Contains(token);

    public static char[] ConnectorChars = new char[] { ',', ':', ')', '+', '-', '}', '=', '*', '/', '\\' };
    /// <summary>
    /// Last() cannot fail on an empty token because the blank check short-circuits first.
    /// </summary>
    public static bool EndsWithConnector(string token) => string.IsNullOrWhiteSpace(token) || ConnectorChars.Contains(token.Last());

    public static string[] NonWordTokens = new string[] { ".", ",", ":", ";", "!", "?", "...", "+", "-", "*", ")", "(", "{", "}", "=", "/", "\\", "\n" };

    public static bool IsWord(string token)
        {
        if (string.IsNullOrWhiteSpace(token)) return false;
        if (token == "—") return true;
        bool isSingleMark = token.Length == 1 && (char.IsSeparator(token[0]) || char.IsPunctuation(token[0]) || char.IsWhiteSpace(token[0]) || char.IsSymbol(token[0]));
        bool isNonWord = NonWordTokens.Contains(token);
        return !isSingleMark && !isNonWord;
        }

    /// <summary>
    /// Also rejects longer tokens whose last character is a mark, so "word," fails here while
    /// IsWord accepts it; a single character is left to the single-mark test.
    /// </summary>
    public static bool IsWordWithoutEdgePunctuation(string token)
        {
        if (string.IsNullOrWhiteSpace(token)) return false;
        if (token == "—") return true;
        bool isSingleMark = token.Length == 1 && (char.IsSeparator(token[0]) || char.IsPunctuation(token[0]) || char.IsWhiteSpace(token[0]) || char.IsSymbol(token[0]));
        bool isNonWord = NonWordTokens.Contains(token);
        char lastChar = token[token.Length - 1];
        bool endsWithMark = token.Length > 1 && (char.IsSeparator(lastChar) || char.IsPunctuation(lastChar) || char.IsWhiteSpace(lastChar) || char.IsSymbol(lastChar));
        return !isSingleMark && !isNonWord && !endsWithMark;
        }
    }
