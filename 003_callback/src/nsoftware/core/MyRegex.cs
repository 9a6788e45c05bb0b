/*
 * Wraps .NET Regex with an integer flag set that is translated to RegexOptions once in the
 * constructor. Each match call passes the stored pattern and options to the static Regex methods.
 */
using System.Text.RegularExpressions;

namespace nsoftware.core
{
	class MyRegex
	{
		public const int NONE = 0;
		public const int SINGLELINE = 1;
		public const int MULTILINE = 2;
		public const int IGNORECASE = 4;

		RegexOptions options;

		public MyRegex(string regex):this(regex, 0)
		{
		}

		string regex = "";
		public MyRegex(string regex, int flags)
		{
            options = RegexOptions.None;
            // SINGLELINE takes precedence over MULTILINE, so flags 3 gives Singleline only.
            // IGNORECASE combines with either, and CultureInvariant is always added.
            if ((flags & 1) == 1)
            {
                options |= RegexOptions.Singleline;
            }
            else if ((flags & 2) == 2)
            {
                options |= RegexOptions.Multiline;
            }
            if ((flags & 4) == 4)
            {
                options |= RegexOptions.IgnoreCase;
            }
            options |= RegexOptions.CultureInvariant;
			this.regex = regex;
		}

		public string GetPattern()
		{
			return regex;
		}

		public bool Matches(string input) 
		{
			return Regex.IsMatch(input, regex, options);
		}

		public nsoftware.core.MyMatches GetMatches(string input) 
		{
			return new nsoftware.core.MyMatches(input, Regex.Matches(input, regex, options));
		}

		/// <summary>
		/// Uses no flags; input without a match is returned unchanged.
		/// </summary>
		public static string ReplaceMatches(string input, string regex, string replacement) 
		{
			MyRegex regexObj = new MyRegex(regex);
			nsoftware.core.MyMatches matches = regexObj.GetMatches(input);

			if (!matches.Success()) {
				return input;
			}

			return matches.ReplaceMatches(replacement);
		}
	}
}
