/*
 * Converts between strings and bytes for message traffic using a configurable incoming and
 * outgoing charset, and builds and parses header values that carry non-ASCII text as
 * "=?charset?B?...?=" encoded words. SetCharsetMode seeds the two encodings and Restart reapplies
 * it; SetEncoding or ProcessIncomingContentType can replace them. GetIncomingString and
 * GetOutgoingBytes then use them, with an empty or null name meaning the platform conversion.
 * EncodeAndFoldHeader splits a value into runs of one encoding and hands each run to
 * FlushTokensOfSameEncoding, which writes plain or base64 words through FlushToken so lines fold
 * near maxLength. DecodeHeaderValueS reverses that encoding.
 */
using nsoftware.core.j2cs;
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace nsoftware.core
{
	class ConverterEx:Converter
	{
		static private JavaVector ENCODINGS_US_ASCII = new JavaVector();
		
		static ConverterEx()
		{
			ENCODINGS_US_ASCII.Add("");
			ENCODINGS_US_ASCII.Add("US-ASCII");		
		}

		private int charsetMode;
		private String incomingEncoding = null;
		private String outgoingEncoding = null;
		/// <summary>
		/// Rebuilt on every SetCharsetMode call with the encoding names that mode accepts.
		/// </summary>
		private JavaVector availableEncodings = new JavaVector();

		/// <summary>
		/// When resolveDefaultCharset is false, no mode is applied, and both encodings stay null
		/// until a setter or SetCharsetMode runs.
		/// </summary>
		public ConverterEx(bool resolveDefaultCharset):base()
		{
			if (resolveDefaultCharset) {
				if (Converter.GetDefaultEncoding().CodePage == 932) { // JIS encoding
					SetCharsetMode(1);
				}
				else {
					SetCharsetMode(0);
				}
			}
		}

		public ConverterEx():this(true)
		{
		}

		internal void SetCharsetMode(int charsetMode) 
		{
			// Values outside 0..1 fall back to mode 0. Mode 0 leaves both encodings null, which
			// means platform conversion and an ignored Content-Type charset. Mode 1 sends in
			// ISO-2022-JP and starts incoming as "", so a charset in an incoming Content-Type can
			// set it.
			this.charsetMode = (charsetMode < 0 || charsetMode >= 2) ? 0 : charsetMode;
			
			availableEncodings = new JavaVector();

			switch (this.charsetMode)
			{
				case 0:
					this.outgoingEncoding = this.incomingEncoding = null;
					this.availableEncodings.Add("");
					this.availableEncodings.Add("US-ASCII");					
					break;	
				case 1:
					this.outgoingEncoding = ENCODING_ISO2022JP;
					this.incomingEncoding = "";
					this.availableEncodings.Add("");
					this.availableEncodings.Add("US-ASCII");
					availableEncodings.Add(ENCODING_ISO2022JP);					
					break;
			}					
		}

		internal int GetCharsetMode() 
		{
			
			return  this.charsetMode;
		}

		internal void Restart() 
		{
			
			this.SetCharsetMode(this.charsetMode);
		}

		internal string GetEncoding() 
		{
			// Builds "incoming/outgoing". For example, incoming "utf-8" with outgoing
			// ENCODING_ISO2022JP gives "utf-8/" followed by that name. Equal names, or an empty
			// outgoing name, give the incoming name alone; an empty incoming name gives the
			// outgoing name alone.
			string value = (this.incomingEncoding != null) ? this.incomingEncoding : "";
            if (this.outgoingEncoding != null && this.outgoingEncoding.Length > 0 && !value.Equals(this.outgoingEncoding)) {
				if (value.Length > 0) {
					value += "/";
				}
				value += this.outgoingEncoding;
			}

			return value;
		}

		internal void SetEncoding(string encoding) 
		{
			if (encoding == null) {
				encoding = "";
			}

			// Inverse of GetEncoding: "a/b" sets incoming "a" and outgoing "b", and a name without
			// "/" sets both to that name. Null sets both to "".
			int index = encoding.IndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            incomingEncoding = (index == -1) ? encoding : Converter.GetSubstring(encoding, 0, index);
            outgoingEncoding = (index == -1) ? encoding : Converter.GetSubstring(encoding, index + 1);
		}

		internal string GetIncomingEncoding() 
		{
            return (incomingEncoding != null) ? incomingEncoding : "";
		}

		internal void SetIncomingEncoding(string incomingEncoding) 
		{
            this.incomingEncoding = incomingEncoding;
		}

		internal void SetOutgoingEncoding(string outgoingEncoding) 
		{
            this.outgoingEncoding = (outgoingEncoding == null) ? "" : outgoingEncoding;
		}

		internal string GetOutgoingEncoding() 
		{
			return (outgoingEncoding != null) ? outgoingEncoding : "";
		}

		private static string GetCharEncoding(char c) 
		{	
			// Characters below 0x80 need no encoding and are marked with "". Every other character
			// gets the UTF-8 name, which EncodeAndFoldHeader uses when no outgoing encoding is
			// set.
			if ((c) < (char)0x80)
			{
				return "";  				
			}
			else
			{
				return Converter.ENCODING_UTF8;
			}	
		}

		internal String FoldHeader(String headerValue, int maxLength) 
		{
			return ConverterEx.EncodeAndFoldHeader("", headerValue, maxLength, "");
		}

		internal String EncodeAndFoldHeader(string headerName, string headerValue, int maxLength) 
		{
			return ConverterEx.EncodeAndFoldHeader(headerName, headerValue, maxLength, (outgoingEncoding != null) ? outgoingEncoding : "");
		}

		/// <summary>
		/// Appends a token and returns the new length of the last line. When that length exceeds
		/// maxLength, the bytes from the last space or tab move onto a new line after a CRLF, so
		/// the whitespace begins the continuation line. Example: an over-long "Subject: hello
		/// world" becomes "Subject: hello", CRLF, " world", and 6 is returned.
		/// </summary>
		private static int FlushToken(CustomByteBuffer result, byte[] token, int lastHeaderLineLength, int maxLength) 
		{
			result.Append(token);
			lastHeaderLineLength += token.Length;

			if (lastHeaderLineLength > maxLength) {
				int lastSplitLen = Math.Max(result.LastIndexOf(Constant.SPACEB), result.LastIndexOf(Constant.TABB));
				// With no space or tab there is nowhere to fold, so the over-long line stays as it
				// is.
				if (lastSplitLen < 0) {
					return lastHeaderLineLength;
				}

				// Walks back over the whitespace before the split point. Reaching CR or LF first
				// means that whitespace already follows a line break, so no split is made. A
				// non-whitespace byte means the split point ends a real token.
				for (int i = lastSplitLen - 1; i > 0; i--) {
					byte b = result.GetByte(i);
					if (b == '\n' || b == '\r') {
						//there is already CRLF before. Do not split
						return lastHeaderLineLength;
					}

					if (b != ' ' && b != '\t') {
						//found the token's end before previous sequence. Do not split.
						break;
					}
				}
				
				byte[] lastSavedToken = result.GetBytes(lastSplitLen);
				result.Delete(lastSplitLen).Append(Constant.CRLFB).Append(lastSavedToken);
				lastHeaderLineLength = lastSavedToken.Length;
			}

			return lastHeaderLineLength;
		}

		private static void FlushTokensOfSameEncoding(CustomByteBuffer result, String tokensOfSameEncoding, String encoding, String lastEncoding, int maxLength) 
		{
			// With no CRLF, LastIndexOf gives -1, so this is 1 and is reset to 0, and the whole
			// buffer counts as the current line. Otherwise the line starts just after the last
			// CRLF.
			int lineLength = result.LastIndexOf(Constant.CRLFB) + 2;

			if (lineLength == 1) {
				lineLength = 0;
			}

			lineLength = result.GetLength() - lineLength;

			// Plain runs are cut before each whitespace character, which stays at the front of the
			// next token so FlushToken can fold there. The last token is flushed after the loop.
			if (encoding.Equals("") || encoding.Equals("US-ASCII")) {
				ByteBuffer token = new ByteBuffer();
				for (int i = 0; i < tokensOfSameEncoding.Length; i++) {
					char c = tokensOfSameEncoding[i];
					if (c == ' ' || c == '\t' || c == '\r' || c == '\n') {
						lineLength = FlushToken(result, Converter.Get8BitBytes(token.ToString()), lineLength, maxLength);
						token = new ByteBuffer(c + "");
					}
					else {
						token.Append(c);
					}
				}

				FlushToken(result, Converter.Get8BitBytes(token.ToString()), lineLength, maxLength);

				return;
			}

			// encode using base64
			CustomByteBuffer lastSavedToken = new CustomByteBuffer();
			// Format 1 with action 2 encodes to base64. This matches DecodeHeaderValueS, which
			// maps method "B" to format 1 and uses action 1 to decode.
			CNetCode nc = new CNetCode(null, new object());
			nc.SetFormat(1);
			nc.SetBase64AppendCRLF(false);
			int index = 0;
			// After a plain run, a leading space or tab is written raw ahead of the first encoded
			// word. After an encoded run, the first word gets a space prefix, as every later word
			// does at the end of the loop.
			if (lastEncoding.Equals("")) {
				char c = tokensOfSameEncoding[index];
				if (c == ' ' || c == '\t') {
					index++;
					lineLength = FlushToken(result, new byte[] { (byte)c }, lineLength, maxLength);
				}
			}
			else {
				lastSavedToken.Set(Constant.SPACEB);
			}
			byte[] header = Converter.Get8BitBytes("=?" + encoding + "?B?");
			byte[] trailer = Converter.Get8BitBytes("?=");
			int encodingLength = header.Length + trailer.Length;
			// Turns the line budget into the number of raw bytes whose base64 form fits alongside
			// the header, the trailer and 4 bytes of slack. With maxLength 76 and a 12-byte header
			// plus trailer: (76 - 4 - 12) * 3 / 4 = 45.
			maxLength = (maxLength - 4 - (header.Length + trailer.Length)) * 3 / 4;

			while (index < tokensOfSameEncoding.Length) {
				try
				{
					// Sizes the next encoded word in characters. With the 45 above and an empty
					// line, end = index + (45 * 3 / 4) / 2 = index + 16, less 2 when more text
					// follows, so 14 characters are encoded.
					int realMaxLength = maxLength - lineLength;
					// When less than 16 remains on the line, the room is measured from the last
					// space or tab instead. If that is still under 16, the full budget less one is
					// used.
					if (realMaxLength < 16) {
						int lastSplitLen = Math.Max(result.LastIndexOf(Constant.SPACEB), result.LastIndexOf(Constant.TABB));
						realMaxLength = maxLength - (result.GetLength() - lastSplitLen);
					}
					if (realMaxLength < 16) {
						realMaxLength = maxLength - 1;
					}
					int end = index + (realMaxLength * 3 / 4) / 2;
					if (end > tokensOfSameEncoding.Length) {
						end = tokensOfSameEncoding.Length;
					}
					else {
						end -= 2;
					}

					nc.SetDecodedData(Converter.GetBytes(Converter.GetSubstring(tokensOfSameEncoding, index, end), encoding));
					nc.SetAction(2);
					byte[] minBytes = nc.GetEncodedData();
					lastSavedToken.Append(header, 0, header.Length);
					lastSavedToken.Append(minBytes, 0, minBytes.Length);
					lastSavedToken.Append(trailer, 0, trailer.Length);

					// The CRLF is appended inside the token only when characters remain, so each
					// later encoded word starts on its own line.
					if (end < tokensOfSameEncoding.Length) {
						//need to split
						lastSavedToken.Append(Constant.CRLFB, 0, Constant.CRLFB.Length);
					}

					lineLength = FlushToken(result, lastSavedToken.GetBytes(), lineLength, maxLength);
					index = end;
					lastSavedToken.Set(Constant.SPACEB);
				}
				catch (Exception) {
					break;
				}
			}
		}

		/// <summary>
		/// Appends headerName, then splits headerValue into whitespace-led tokens and gathers them
		/// into runs of one encoding. A run is flushed when the encoding changes, at each unescaped
		/// double quote, and at the end. Example with an empty outgoingEncoding: in "Hi Jörg", the
		/// "ö" flushes "Hi" as plain text and starts a UTF-8 run with " Jörg". That run is written
		/// as a raw space and one encoded word.
		/// </summary>
		public static string EncodeAndFoldHeader(string headerName, string headerValue, int maxLength, string outgoingEncoding) 
		{
			CustomByteBuffer result = new CustomByteBuffer();
			result.Append(headerName);
			String lastTokenEncoding = "";
			String token = "";
			String tokensOfSameEncoding = "";
			String prevTokenEncoding = "";
			String lastEncoding = "";

			for (int i = 0; i < headerValue.Length; i++) {
				char ch = headerValue[i];

				// Line breaks in the value become spaces, so the only CRLFs in the result are the
				// ones inserted by folding.
				if (ch == '\r' || ch == '\n') {
					ch = ' ';
				}

				if (ch == ' ' || ch == '\t') {
					tokensOfSameEncoding += token;
					token = ch + "";
					prevTokenEncoding = "";	
				}
				else if (ch == '\"') {					
					if (!((String)token).ToString().EndsWith("\\", StringComparison.InvariantCultureIgnoreCase)) {
						tokensOfSameEncoding += token;
						token = "";
						if (tokensOfSameEncoding.Length > 0) {
							FlushTokensOfSameEncoding(result, ((String)tokensOfSameEncoding).ToString(), lastTokenEncoding, lastEncoding, maxLength);
						}
						tokensOfSameEncoding = "";
						FlushTokensOfSameEncoding(result, "\"", "", lastTokenEncoding, maxLength);
						lastEncoding = lastTokenEncoding = prevTokenEncoding = tokensOfSameEncoding = token = "";
					}
					else {
						token += ch;
					}
				}
				else {
					String charEncodingStr = GetCharEncoding(ch);

					// prevTokenEncoding is reset at each whitespace, so this check runs per token.
					// The token holding the triggering character starts the new run, because that
					// token is added to the run only later. Once a run has switched to an encoded
					// form, later ASCII characters do not switch it back; only a quote resets it.
					if (!charEncodingStr.Equals(prevTokenEncoding)) {
						if (charEncodingStr.Equals(lastTokenEncoding)) {
							prevTokenEncoding = charEncodingStr;
						}
						else if (!lastTokenEncoding.Equals(outgoingEncoding) && outgoingEncoding.Length > 0) {
							if (tokensOfSameEncoding.Length > 0) {
								FlushTokensOfSameEncoding(result, ((String)tokensOfSameEncoding).ToString(), lastTokenEncoding, lastEncoding, maxLength);
							}

							tokensOfSameEncoding = "";
							lastEncoding = lastTokenEncoding;
							prevTokenEncoding = lastTokenEncoding = outgoingEncoding;	
						}
						else if (!charEncodingStr.Equals("") && outgoingEncoding.Length == 0) {
							if (tokensOfSameEncoding.Length > 0) {
								FlushTokensOfSameEncoding(result, ((String)tokensOfSameEncoding).ToString(), lastTokenEncoding, lastEncoding, maxLength);
							}

							tokensOfSameEncoding = "";
							lastEncoding = lastTokenEncoding;
							prevTokenEncoding = lastTokenEncoding = charEncodingStr;
						}
					}

					token += ch;
				}
			}

			tokensOfSameEncoding += token; //add last unprocessed token

			FlushTokensOfSameEncoding(result, ((String)tokensOfSameEncoding).ToString(), lastTokenEncoding, lastEncoding, maxLength);
			return Converter.Get8BitString(result.GetBytes());
		}

		internal string DecodeHeaderValue(String value) 
		{
			return ConverterEx.DecodeHeaderValueS(value);
		}

		/// <summary>
		/// Decodes words of the form "=?charset?method?text?=". Text between words is kept, but is
		/// trimmed after the first piece, so whitespace between adjacent words is dropped. "B" in
		/// any case selects base64, and any other method selects the other format with "_" read as
		/// a space. A word that fails to decode is dropped.
		/// </summary>
		public static string DecodeHeaderValueS(String value) 
		{
			String result = "";

			int index;
			int index2;
			int index3;
			int valueOffset = 0;
			CNetCode nc = new CNetCode(null, new object());

			while (true) {
				index = value.IndexOf("=?", valueOffset, StringComparison.InvariantCultureIgnoreCase);
				if (index == -1) {
					break;
				}
				index += 2;
				// With no later "?=" at all, the rest of the value is left as plain text.
				if (value.IndexOf("?=", index, StringComparison.InvariantCultureIgnoreCase) == -1) {
					break;
				}
				string temp = Converter.GetSubstring(value, valueOffset, index - 2);
				result += (result.Length > 0) ? temp.Trim() : temp;

				index2 = value.IndexOf("?", index, StringComparison.InvariantCultureIgnoreCase);
				if (index2 == -1) {
					break;
				}
				string encoding = Converter.GetSubstring(value, index, index2);
				index2++;
				index3 = value.IndexOf("?", index2, StringComparison.InvariantCultureIgnoreCase);
				if (index3 == -1) {
					break;
				}
				String encodingMethod = Converter.GetSubstring(value, index2, index3);
				index3++;
				valueOffset = value.IndexOf("?=", index3, StringComparison.InvariantCultureIgnoreCase);
				// With no closing "?=" after the method, valueOffset moves back to the "=?", so
				// the unfinished word is appended unchanged.
				if (valueOffset == -1) {
					valueOffset = index - 2;
					break;
				}
				String encodedWord = Converter.GetSubstring(value, index3, valueOffset);

				try {
					int encodingMethodInt = Converter.GetEqualsIgnoreCase(encodingMethod, "b") ? 1 : 2;
					if (encodingMethodInt == 2) {
						encodedWord = encodedWord.Replace('_', ' ');
					}
					nc.SetEncodedData(Converter.Get8BitBytes(encodedWord));
					nc.SetFormat(encodingMethodInt);
					nc.SetAction(1);
					result += Converter.GetString(nc.GetDecodedData(), encoding);
				}
				catch (Exception) {
				}
				// Skips the "?=" and at most one space after it.
				valueOffset += 2;
				if (value.IndexOf(" ", valueOffset, StringComparison.InvariantCultureIgnoreCase) == valueOffset) {
					valueOffset++; // separated with spaces. Need to skip extra space due to adding a space before
					// each encoded word part;
				}
			}

			result += Converter.GetSubstring(value, valueOffset);

			// for iso2022jp charset need to escape characters " treat them as ASCII
			String clearResult = "";
			index3 = 0;
			while (true) {
				// Each span from ESC $ @ or ESC $ B to the next ESC ( B or ESC ( J, end escape
				// included, is turned back into 8-bit bytes and decoded as ISO-2022-JP. Text
				// between spans is copied as is.
				index = result.IndexOf("\u001B$@", index3, StringComparison.InvariantCultureIgnoreCase);
				if (index == (-1)) {
					index = result.IndexOf("\u001B$B", index3, StringComparison.InvariantCultureIgnoreCase);
				}
				if (index == (-1)) {
					break;
				}
				index2 = index3;
				index3 = result.IndexOf("\u001B(B", index, StringComparison.InvariantCultureIgnoreCase); 
				if (index3 == (-1)) {
					index3 = result.IndexOf("\u001B(J", index, StringComparison.InvariantCultureIgnoreCase); 
				}
				if (index3 == (-1)) {
					break;
				}
				index3 += 3;
				clearResult += Converter.GetSubstring(result, index2, index);
				try {
					clearResult += Converter.GetString(Converter.Get8BitBytes(Converter.GetSubstring(result, index, index3)), ENCODING_ISO2022JP);
				}
				catch (Exception) {
				}
			}

			if ((index3 >= 0) && (index3 < result.Length)) {
				clearResult += Converter.GetSubstring(result, index3);
			}

			return clearResult.Trim();
		}

		internal string GetIncomingString(byte[] incomingBytes, int offset, int length) 
		{
            // An empty or null incoming encoding means the platform conversion is used.
            if (incomingEncoding == null || incomingEncoding.Length <= 0) {
				return Converter.GetPlatformString(incomingBytes, offset, length);
			}

			return Converter.GetString(incomingBytes, offset, length, incomingEncoding);
		}

		internal string GetIncomingString(byte[] incomingBytes) 
		{
            if (incomingEncoding  == null || incomingEncoding.Length <= 0) {
				return Converter.GetPlatformString(incomingBytes);
			}

			return Converter.GetString(incomingBytes, incomingEncoding);
		}

		internal byte[] GetOutgoingBytes(String outgoingString) 
		{
            if (outgoingEncoding == null || outgoingEncoding.Length <= 0) {
				return Converter.GetPlatformBytes(outgoingString);
			}

			return Converter.GetBytes(outgoingString, outgoingEncoding);
		}

		internal void ProcessIncomingContentType(string headerValue) 
		{
            // A null incoming encoding, as in mode 0, means Content-Type charsets are ignored.
            if (incomingEncoding == null) {
				return;
			}

			// Example: 'text/plain; charset="ISO-2022-JP"; format=flowed' yields ISO-2022-JP. The
			// value up to ";" is trimmed, one leading and one trailing quote or apostrophe are
			// removed, and the result is normalized.
			int index = headerValue.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("charset", StringComparison.InvariantCultureIgnoreCase);
			if (index == -1) {
				return;
			}

			index = headerValue.IndexOf("=", index, StringComparison.InvariantCultureIgnoreCase);
			if (index == -1) {
				return;
			}

			index++;
			int length = headerValue.IndexOf(";", index, StringComparison.InvariantCultureIgnoreCase);
            incomingEncoding = (length == -1) ? Converter.GetSubstring(headerValue, index) : Converter.GetSubstring(headerValue, index, length);
            incomingEncoding = incomingEncoding.Trim();
			
			if (incomingEncoding.StartsWith("\"", StringComparison.InvariantCultureIgnoreCase) || incomingEncoding.StartsWith("'", StringComparison.InvariantCultureIgnoreCase)) {
                incomingEncoding = Converter.GetSubstring(incomingEncoding, 1);
			}

			if (incomingEncoding.EndsWith("\"", StringComparison.InvariantCultureIgnoreCase) || incomingEncoding.EndsWith("'", StringComparison.InvariantCultureIgnoreCase)) {
                incomingEncoding = Converter.GetSubstring(incomingEncoding, 0, incomingEncoding.Length - 1);
			}
            incomingEncoding = Converter.NormalizeEncoding(incomingEncoding);
		}

		/// <summary>
		/// Dot-stuffs the buffer: a "." at the very start and each "." after "\n" are doubled, so
		/// "a\n.b" becomes "a\n..b". from advances past each "\n." so copied bytes are not scanned
		/// again.
		/// </summary>
		internal static CustomByteBuffer GetDoubleDoted(CustomByteBuffer value) 
		{
			int from = 0;
			byte[] DOT = Converter.Get8BitBytes(".");
			byte[] CRLFDOT = Converter.Get8BitBytes("\n.");
			CustomByteBuffer result = new CustomByteBuffer();

			if (value.IndexOf(DOT) == 0) {
				result.Append(DOT).Append(DOT);
				from = 1;
			}

			int index;
			while ((index = value.IndexOf(CRLFDOT, from)) >= 0) {
				result.Append(value.GetBytes(from, index)).Append(CRLFDOT).Append(DOT);
				from = index + 2;
			}			

			return result.Append(value.GetBytes(from, value.GetLength()));
		}
	}
}
