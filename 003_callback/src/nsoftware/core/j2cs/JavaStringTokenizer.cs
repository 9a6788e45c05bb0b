using System;

namespace nsoftware.core.j2cs {
	/// <summary>
	/// java.util.StringTokenizer: splits a string on any of the delimiter chars. Runs of delimiters
	/// count as one, so no empty token is returned: "a\n\nb" gives "a" and "b".
	/// </summary>
	internal class JavaStringTokenizer {
		private readonly String str;
		private readonly String delimiters;
		private int position;

		internal JavaStringTokenizer(String str, String delimiters) {
			this.str = str ?? "";
			this.delimiters = delimiters ?? "";
		}

		private void SkipDelimiters() {
			while (position < str.Length && delimiters.IndexOf(str[position]) >= 0) {
				position++;
			}
		}

		internal bool HasMoreTokens() {
			SkipDelimiters();
			return position < str.Length;
		}

		/// <summary>
		/// Throws InvalidOperationException when no token is left, as Java throws
		/// NoSuchElementException.
		/// </summary>
		internal String NextToken() {
			if (!HasMoreTokens()) {
				throw new InvalidOperationException("No more tokens.");
			}
			int start = position;
			while (position < str.Length && delimiters.IndexOf(str[position]) < 0) {
				position++;
			}
			return str.Substring(start, position - start);
		}
	}
}
