/*
 * Shared character, byte and string constants for line endings and separators, plus platform and
 * edition strings taken from the running runtime and OS. Static fields are set in declaration
 * order, which the EOL and platform values depend on.
 */
using System;
using System.Runtime.InteropServices;

namespace nsoftware.core {
    internal class Constant {

	    //The BYTE0/CHAR0 are const in the original .NET implementation.
        //However, in Java it's a little bit tricky to create a size zero array.
        //As such, make it non-const in the .NET implementation, hopefully will make things easier later.
        public static byte[] BYTE0 = new byte[0];
        public static char[] CHAR0 = new char[0];
        public const string STRING0 = "";

        public const char CRC = '\r';
        public const char LFC = '\n';
        public const char SPACEC = ' ';
        public const char TABC = '\t';
        public const char COLC = ':';

        public const byte CR = 13;
        public const byte LF = 10;
        public const byte SPACE = (byte)' ';
        public const byte TAB = (byte)'\t';
        public const byte COLB = (byte)':';

        /// <summary>
        /// Built from the char constants above, so each string holds a single character and CRLFS
        /// holds CR then LF.
        /// </summary>
        public static string CRS = "" + CRC;
        public static string LFS = "" + LFC;
        public static string COLS = "" + COLC;
        public static string CRLFS = CRS + LFS;
        public static byte[] CRB = { CR };
        public static byte[] LFB = { LF };
        public static byte[] SPACEB = { SPACE };
        public static byte[] TABB = { TAB };
        public static byte[] CRLFB = { CR, LF };
        public static byte[] CRLFCRLFB = { CR, LF, CR, LF };
        public const string FILE_SEPARATOR = "\\";
        /// <summary>
        /// Follows Environment.NewLine, so it is LF on Unix-like systems and CRLF on Windows; EOLB
        /// must stay declared after it because static initializers run in textual order.
        /// </summary>
        public static string EOLS = GetEOL();
        public static byte[] EOLB = Converter.GetPlatformBytes(EOLS);
        public static string platform = GetPlatform();
        public static string GetEOL() {
            return System.Environment.NewLine;
        }
        public static string GetPlatform() {
            // "DN" followed by the runtime's major version, for example "DN8" on version 8.
            return "DN" + System.Environment.Version.Major;
        }
        public static string GetEdition() {
            // Chosen from the OS at call time; any platform that is neither Windows nor macOS is
            // reported as Linux/Unix.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                return ".NET (Windows)";
            } else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                return ".NET (macOS)";
            } else {
                return ".NET (Linux/Unix)";
            }
        }

        public static int GetWinVer() {
            return System.Environment.OSVersion.Version.Major;
        }
    }
}
