/*
 * Classifies short strings, such as names or text pieces, using three static lookup tables. It
 * checks whether a string is blank, consists only of punctuation or symbols, or ends in a listed
 * character. Each check treats null or whitespace-only input as blank before it looks at any
 * character.
 */
using Ixrelio.Common.Many;
using Jaldenex;
using System.Linq;

namespace Ixrelio.Classes
{
	internal class PublishingUtils
	{
		/// <summary>
		/// True for blank input or when the whole string equals one entry of _endToFixChars; "a."
		/// is false because only exact matches count.
		/// </summary>
		public static bool IsEmptyNameOrWhiteSpace(string s)
		{
			return string.IsNullOrWhiteSpace(s) || _endToFixChars.Contains(s);
		}

		public static bool IsEmptyNameOrSpecial(string s)
		{
			// Only the last character is tested, so "x," and "(a+" are true; the whitespace check
			// runs first, so Last never sees an empty string.
			return string.IsNullOrWhiteSpace(s) || _endToFixChars2.Contains(s.Last());
		}

		public static bool NotSpecialSymbols(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return false;
			// The em dash is accepted outright, although as one punctuation character it would
			// otherwise fail the next check.
			if (s == "—")
				return true;
			var isOnlySpecialSymbol = s.Length == 1 && (char.IsSeparator(s[0]) || char.IsPunctuation(s[0]) || char.IsWhiteSpace(s[0]) || char.IsSymbol(s[0]));
			var isEntireMatch = _badNameEndChars.Contains(s);
			return !(isOnlySpecialSymbol || isEntireMatch);
		}

		public static bool NotSpecialAtTheEnd(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return false;
			if (s == "—")
				return true;
			var isOnlySpecialSymbol = s.Length == 1 && (char.IsSeparator(s[0]) || char.IsPunctuation(s[0]) || char.IsWhiteSpace(s[0]) || char.IsSymbol(s[0]));
			var isEntireMatch = _badNameEndChars.Contains(s);
			var lastChar = s[s.Length - 1];
			// For strings longer than one character the last character also counts: "abc." and
			// "abc " give false, while "abc" gives true.
			var isLastCharInvalid = s.Length > 1 && (char.IsSeparator(lastChar) || char.IsPunctuation(lastChar) || char.IsWhiteSpace(lastChar) || char.IsSymbol(lastChar));
			return !(isOnlySpecialSymbol || isEntireMatch || isLastCharInvalid);
		}

		public static string[] _endToFixChars = {
			".",
			";",
			"!",
			"?",
			"...",
			"\n",
			"",
		};

		public static char[] _endToFixChars2 = {
			',',
			':',
			')',
			'+',
			'-',
			'}',
			'=',
			'*',
			'/',
			'\\',
		};

		public static string[] _badNameEndChars = {
			".",
			",",
			":",
			";",
			"!",
			"?",
			"...",
			"+",
			"-",
			"*",
			")",
			"(",
			"{",
			"}",
			"=",
			"/",
			"\\",
			"\n",
};
	}
}
