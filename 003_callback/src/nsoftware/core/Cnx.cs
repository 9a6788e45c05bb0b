/*
 * Holds process-wide platform, security and crypto settings, plus per-instance error, charset and
 * disposal state that connection-style components build on. A static constructor fills the CR/LF
 * byte arrays, picks the default security API from the OS, detects Mono and, on Windows only,
 * reads the OS version through RtlGetVersion for IsWin10_1709OrServer2019. Instances need a
 * non-null sync object, which they lock on to record the first background exception and rethrow it
 * later. Text settings go through ConfigSetting into the Do_Config switch, and most of its
 * properties write static fields, so a change there affects every instance. Helpers give C-style
 * string comparison and integer parsing that returns 0 instead of throwing.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using nsoftware.core;

#pragma warning disable 1591

namespace nsoftware.core {
    internal class Cnx : IDisposable
    {
        /// <summary>
        /// Sequential Unicode layout matching the native OSVERSIONINFOEXW, filled by RtlGetVersion
        /// in the static constructor; only the version, build and product-type fields are read
        /// back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct Rtl_OSVERSIONINFOEXW
        {
           public int dwOSVersionInfoSize;
           public int dwMajorVersion;
           public int dwMinorVersion;
           public int dwBuildNumber;
           public int dwPlatformId;
           /// <summary>
           /// Marshalled as an inline fixed buffer of 128 characters, so the managed layout keeps
           /// the native struct size and field offsets.
           /// </summary>
           [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
           public string szCSDVersion;
           public short wServicePackMajor;
           public short wServicePackMinor;
           public short wSuiteMask;
           public byte wProductType;
           public byte wReserved;
        }

        /// <summary>
        /// Error codes carried by CoreException; MYERR_INVALID_ARGUMENT_TODO is the code raised for
        /// bad config input and a null sync object.
        /// </summary>
        public const int MYERR_ERROR = 0;
        public const int MYERR_SHOULDNT_HAPPEN = 508;
        public const int MYERR_TIMEOUT = 201;
        public const int MYERR_INVALID_ARGUMENT_TODO = 202;
        public const int MYERR_CANT_CREATE_TEMPFILE = 285;
        public const int MYERR_INTERRUPTED = 301;
        public const int MYERR_IO_CANT_OPEN_FILE = 303;
        public const int MYERR_IO_CANT_WRITE_FILE = 304;
        public const int MYERR_IO_CANT_READ_FILE = 305;
        public const int MYERR_IO_CANT_CREATE_FILE = 306;
        public const int MYERR_FIPS_UNSUPPORTED = 9999;
        public const int USERERR = 699;
        public const int SYSERR = 700;
        public const int MYERR_FUNCTIONALITY_UNAVAILABLE = 702;
        public const int MYERR_APPLICATION_ERROR = -1;

        /// <summary>
        /// Buffer sizes in bytes: 65536 is 64 KiB, 1048576 is 1 MiB, 262144 is 256 KiB and 16384 is
        /// 16 KiB.
        /// </summary>
        protected internal const int DEFAULT_BUFFER_SIZE = 65536;
        protected internal const int DEFAULT_IN_BUFFER_SIZE = 1048576;
        protected internal const int DEFAULT_OUT_BUFFER_SIZE = 262144;
        protected internal const int DEFAULT_IPD_IN_BUFFER_SIZE = 65536;
        protected internal const int DEFAULT_IPD_OUT_BUFFER_SIZE = 16384;

        // Get the structure containing the OS version
        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref Rtl_OSVERSIONINFOEXW osv);

        public static bool GetIsMono() {
        
            // Set once by the static constructor after probing for the Mono.Runtime type.
            return isMono;
        }

        public static bool IsMonoUnix() {
            return isMono && !IsWindows();
        }

        public static bool IsWindows() {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public static bool IsMac() {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        /// <summary>
        /// Client editions need build 16299 or later and server editions build 17763 or later, both
        /// on major version 10 or higher; off Windows the struct is never filled, so the early
        /// return is what keeps zeroed fields from being read.
        /// </summary>
        public static bool IsWin10_1709OrServer2019() {
            bool isServer;
            if (!IsWindows()) {
               return false;
            }
            // A product type of 1 marks a workstation; any other value, including a zeroed struct,
            // counts as a server.
            isServer = gOSVersionInfo.wProductType != 1;
            return (gOSVersionInfo.dwMajorVersion >= 10 && ((!isServer && gOSVersionInfo.dwBuildNumber >= 16299) || 
                               (isServer && gOSVersionInfo.dwBuildNumber >= 17763)));
        }

        /// <summary>
        /// Enabling is refused only on Mono outside Windows; turning the flag off is always
        /// accepted, and the value is process-wide for every instance.
        /// </summary>
        public static void SetUsePlatformSecurityAPI(bool val) {
            //Switching to the platform security API explicitly is not supported in MONO/Docker. Can be supported for Windows platform.
            if (val) {
               string s = "The 'UsePlatformSecurityAPI' functionality is unavailable in current platform."; 
               if (GetIsMono() && !IsWindows()) {
                  throw new CoreException(MYERR_FUNCTIONALITY_UNAVAILABLE, s);                
               }
            }
            usePlatformSecurityAPI = val;
        }  

	    //The BYTE0/CHAR0 are const in the original .NET implementation.
        //However, in Java it's a little bit tricky to create a size zero array.
        //As such, make it non-const in the .NET implementation, hopefully will make things easier later.
        public static byte[] BYTE0 = new byte[0];
        public static char[] CHAR0 = new char[0];
        public const string STRING0 = "";

        /// <summary>
        /// Unix epoch in UTC, the zero point for time values.
        /// </summary>
        public static readonly DateTime TIME0 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const int CR = 13;
        public const int LF = 10;
        public const string CRS = "\r";
        public const string LFS = "\n";
        public const string CRLFS = "\r\n";
        public const string COLS = ":";
        /// <summary>
        /// These arrays are allocated empty here and their bytes are written by the static
        /// constructor, which runs after all static field initializers.
        /// </summary>
        public static byte[] CRB = new byte[1];
        public static byte[] LFB = new byte[1];
        public static byte[] CRLFB = new byte[2];
        public static byte[] CRLFCRLFB = new byte[4];
            
        public const string MASK_STR = "******";

        public const int REPORT_NOTHING = 1;
        public const int REPORT_DATA_SENT = 2;
        public const int REPORT_BYTES_SENT = 3;

        public const int SSL_STARTMODE_AUTOMATIC = 0;
        public const int SSL_STARTMODE_IMPLICIT = 1;
        public const int SSL_STARTMODE_EXPLICIT = 2;
        public const int SSL_STARTMODE_NONE = 3;
        public const int SSL_STARTMODE_FORCEEXPLICIT = 4;

        public const int NONE = 0;
        public const int ERROR = 1;
        public const int INFO = 2;
        public const int DETAILED = 3;
        public const int DEBUG = 0;

        public const int LOG_NONE = 0;
        public const int LOG_INFO = 1;
        public const int LOG_VERBOSE = 2;
        public const int LOG_DEBUG = 3;
        public const int LOG_DEFAULT = 1;

        /// <summary>
        /// Bit flags combined in the per-instance useInternalSecurityAPI mask; the bool setter
        /// touches only the USER bit.
        /// </summary>
        public const int USEINTERNALSECURITYAPI_USER = 0x1;
        public const int USEINTERNALSECURITYAPI_TLS13 = 0x2;
        public const int USEINTERNALSECURITYAPI_HTTP2 = 0x4;
        public const int USEINTERNALSECURITYAPI_SSLPROVIDER = 0x8;
        public const int USEINTERNALSECURITYAPI_JAVAFIPSTLS = 0x40000000;

        public const int RNG_ALGORITHM_DEFAULT = 0x1;
        public const int RNG_ALGORITHM_HASH_DRBG = 0x2;

        /// <summary>
        /// Fixed to CRLF on every OS, unlike Constant.EOLS, which follows Environment.NewLine.
        /// </summary>
        public static string EOLS = CRLFS;
        public static byte[] EOLB;
        public static string FILE_SEPARATOR = "\\";

        /// <summary>
        /// Static, so it is shared by all instances; the static constructor replaces this initial
        /// value with the result of IsWindows().
        /// </summary>
        public static bool usePlatformSecurityAPI = true;

        /// <summary>
        /// 0 means neither choice, 1 the platform crypto API and 2 the internal one, as written by
        /// the UsePlatformCryptoAPI and UseInternalCryptoAPI settings.
        /// </summary>
        public static int gCryptoAPIType = 0;
        private static Rtl_OSVERSIONINFOEXW gOSVersionInfo;

        protected static bool isMono = false;

        public static bool useFIPSCompliantAPI = false;

        public static bool allow3DESInFIPS = false;

        protected internal static bool allowWeakAlgorithms = true;
        protected internal static bool allowWeakKeyLengths = true;

        protected internal static int RNGAlgorithm = RNG_ALGORITHM_DEFAULT;

        public bool settingDefaults;
        protected internal ConverterEx converter = new ConverterEx(false);
        protected internal string m_Product = "";
        protected internal string m_BuildNumber = "";
        /// <summary>
        /// Holds only the first exception reported through SetPendingException until
        /// ThrowPendingException consumes it.
        /// </summary>
        protected internal CoreException pendingException;
        protected internal CoreException userException;
        protected internal bool disposed;
        /// <summary>
        /// Every pending-exception read-modify-write locks on this object, which SetSyncObj
        /// guarantees is never null.
        /// </summary>
        protected internal object syncObj;
        /// <summary>
        /// Per-instance bit mask built from the USEINTERNALSECURITYAPI_ flags.
        /// </summary>
        protected internal int useInternalSecurityAPI;

        /// <summary>
        /// Fills the line-ending byte arrays, chooses the default security API and captures the OS
        /// version once per process.
        /// </summary>
        static Cnx() {
            isMono = false;
            Cnx.CRB[0] = Cnx.CR;
            Cnx.LFB[0] = Cnx.LF;
            Cnx.CRLFB[0] = Cnx.CR;
            Cnx.CRLFB[1] = Cnx.LF;
            Cnx.CRLFCRLFB[0] = Cnx.CR;
            Cnx.CRLFCRLFB[1] = Cnx.LF;
            Cnx.CRLFCRLFB[2] = Cnx.CR;
            Cnx.CRLFCRLFB[3] = Cnx.LF;

            EOLS = CRLFS;
            // EOLB is the platform byte form of the fixed CRLF string set on the line above.
            EOLB = Converter.GetPlatformBytes(EOLS);
            FILE_SEPARATOR = "\\";

            // The platform security API defaults on for Windows and off elsewhere; the Mono branch
            // below reapplies the same rule.
            usePlatformSecurityAPI = IsWindows();

            try {
				// Mono exposes a Mono.Runtime type, so a non-null lookup identifies that runtime;
				// a type-load failure leaves isMono false.
				if (Type.GetType("Mono.Runtime") != null) {
                  isMono = true;
                  usePlatformSecurityAPI = IsWindows();
				}
            } catch (TypeLoadException) {}

           //Get the API version
           if (IsWindows()) {
              // ntdll.dll exists only on Windows, so the call is guarded; elsewhere gOSVersionInfo
              // keeps its default zero fields.
              RtlGetVersion(ref gOSVersionInfo);
           }
        }

       /// <summary>
       /// Sets or clears only the USER bit, so other flags in the mask survive; for example, a mask
       /// of 0x6 becomes 0x7 on true and 0x6 again on false.
       /// </summary>
       public void SetUseInternalSecurityAPI(bool val) {
            if (val) {
                useInternalSecurityAPI |= USEINTERNALSECURITYAPI_USER;
            } else {
                useInternalSecurityAPI &= ~USEINTERNALSECURITYAPI_USER;
            }
       }

       public void SetUseInternalSecurityAPI (int val) {
           // Replaces the whole mask, dropping any bits set before.
           useInternalSecurityAPI = val;
       }
 
       public bool GetUseInternalSecurityAPI () {
            // True when any internal flag is set on this instance, or when the process-wide
            // platform flag is off, even with a mask of 0.
            return (useInternalSecurityAPI != 0 || !usePlatformSecurityAPI);
       }

        public virtual void SetProduct(string val) {
            m_Product = val;
        }

        public String GetProduct() {
            return m_Product;
        }

        public virtual void SetBuildNumber(string val) {
            m_BuildNumber = val;
        }

        public String GetBuildNumber() {
            return m_BuildNumber;
        }


        /// <summary>
        /// SetSyncObj runs first so a null argument throws before the charset is resolved; the
        /// charset mode then comes from the system default code page.
        /// </summary>
        protected internal Cnx(object syncObj) {
            SetSyncObj(syncObj);
            SetCharsetMode(ResolveCharset());
        }

        ~Cnx() {
            // Finalizer path: Dispose reports exceptions through finally but they are swallowed
            // here, since throwing from a finalizer would end the process.
            try {
                Dispose();
            } catch {
            }
        }

        public ConverterEx GetConverter() {
            return converter;
        }

        public void Dispose() {
            try {
                // Passes true on the first call and false on every later one, so an override can
                // release managed resources just once; the finally marks the object disposed and
                // stops the finalizer even if the override throws.
                Dispose(!disposed);
            } finally {
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Empty hook for subclasses; the flag says whether this is the first disposal call.
        /// </summary>
        public virtual void Dispose(bool disposing) { }

        public object GetSyncObj() {
            return syncObj;
        }

        public virtual void SetSyncObj(object syncObj) {
            if (syncObj == null) {
                throw new CoreException(MYERR_INVALID_ARGUMENT_TODO, "Synchronization object cannot be null.");
            }
            this.syncObj = syncObj;
        }

        /// <summary>
        /// Mode 1 is chosen only when the default encoding's code page is 932; every other code
        /// page gives 0.
        /// </summary>
        protected internal virtual int ResolveCharset() {
            int result;
            int codepage = Converter.GetDefaultEncoding().CodePage;

            if (codepage == 932) {
                result = 1;
            } else {
                result = 0;
            }
            return result;
        }

        public virtual void SetGuiAvailable(bool guiAvailable) { }

        public virtual bool GetGuiAvailable() { return false; }

        public virtual void SetCharsetMode(int charsetMode) {
            converter.SetCharsetMode(charsetMode);
        }

        public virtual int GetCharsetMode() {
            return converter.GetCharsetMode();
        }

        public virtual void SetCharset(String charset) {
            converter.SetEncoding(charset);
        }

        public virtual String GetCharset() {
            return converter.GetEncoding();
        }

        public virtual void SetPendingException(Exception e) {
            // A null argument clears any recorded exception; otherwise only the first exception is
            // kept and later ones are dropped until the pending one is thrown.
            lock (syncObj) {
                if (e == null) {
                    pendingException = null;
                    return;
                }
				//We will save the first pending exception. Subsequent Exception will be ignored as it not handled by the user.
                if (pendingException == null) {
                    // Non-CoreException errors are wrapped so that callers always rethrow a
                    // CoreException.
                    pendingException = (e is CoreException ? ((CoreException)e) : new CoreException(e));
                }
            }
        }

        protected internal CoreException GetPendingException() {
            return pendingException;
        }

        protected internal void ThrowPendingException() {
            // A pending exception wins over a user exception; each finally clears its field while
            // the throw unwinds, so an exception is raised once and the next call throws nothing
            // new.
            lock (syncObj) {
                if (pendingException != null) {
                    try {
                        throw pendingException;
                    } finally {
                        pendingException = null;
                    }
                } else if (userException != null) {
                    try {
                        throw userException;
                    } finally {
                        userException = null;
                    }
                }
            }
        }

        /// <summary>
        /// Thrown by ThrowPendingException only when no pending exception is recorded.
        /// </summary>
        public void SetUserException(CoreException e) {
            userException = e;
        }

        // ***************************************************************************
        // Configurations
        // ***************************************************************************

        protected internal virtual String Do_Config(ConfigSetting config) {
            // Property names match case-insensitively; a query returns the current value as text,
            // and a set returns the empty string at the end of the method.
            if (config.Matches("UsePlatformSecurityAPI")) {
                if (config.IsQuery()) {
                    return "" + usePlatformSecurityAPI;
                } else {
                    SetUsePlatformSecurityAPI(config.GetValueAsBoolean());
                }
            } else if ((config.Matches("UseInternalSecurityAPI") || (config.Matches("UseManagedSecurityAPI")))) {
                if (config.IsQuery()) {
                    return "" + (!usePlatformSecurityAPI);
                } else {
                   SetUsePlatformSecurityAPI(!config.GetValueAsBoolean());
                }
            } else if (config.Matches("UsePlatformCryptoAPI")) {
                if (config.IsQuery()) {
                    // Both crypto settings share gCryptoAPIType: after UsePlatformCryptoAPI=true
                    // the value is 1, so UseInternalCryptoAPI queries as False, and setting either
                    // one false resets it to 0 whatever the other had chosen.
                    if (gCryptoAPIType != 1) {
                         return "False";
                    }
                    else {
                         return "True";
                    }
                } else {
                    gCryptoAPIType = config.GetValueAsBoolean() ? 1 : NONE;
                }
            } else if (config.Matches("UseInternalCryptoAPI")) {
                if (config.IsQuery()) {
                    if (gCryptoAPIType != 2) {
                         return "False";
                    }
                    else {
                         return "True";
                    }
                } else {
                    gCryptoAPIType = config.GetValueAsBoolean() ? 2 : NONE;
                }
            } else if (config.Matches("Allow3DESInFIPS")) {
               if (config.IsQuery()) {
                  return "" + allow3DESInFIPS;
               } else {
                  allow3DESInFIPS = config.GetValueAsBoolean();
               }
           } else if (config.Matches("UseFIPSCompliantAPI")) {
                if (config.IsQuery()) {
                    return "" + useFIPSCompliantAPI;
                } else {
                    // The flag is assigned before SetFIPSMode runs, so it holds the new value even
                    // when that call throws, as the CryptoProvider in this namespace does.
                    useFIPSCompliantAPI = config.GetValueAsBoolean();                
                    nsoftware.core.CryptoProvider.SetFIPSMode(useFIPSCompliantAPI);
                }
            } else if (config.Matches("CryptoProvider")) {
                if (config.IsQuery()) {
                    // GetProvider and SetProvider in this namespace throw CoreException, so both
                    // the query and the set end in that exception.
                    return nsoftware.core.CryptoProvider.GetProvider().GetName();
                } else {                
                    nsoftware.core.CryptoProvider.SetProvider(config.GetValue());
                }
            } else if (config.Matches("charset") || config.Matches("encoding")) {
                // Charset and charsetmode act on this instance's converter rather than on static
                // state; a query returns early, and a set falls through to the final empty return.
                if (config.IsQuery()) {
                    return GetCharset();
                }
                SetCharset(config.GetValueAsString());
            } else if (config.Matches("charsetmode")) {
                if (config.IsQuery()) {
                    return "" + GetCharsetMode();
                }
                SetCharsetMode(config.GetValueAsInteger());
            } else if (config.Matches("AllowWeakAlgorithms")) {
                if (config.IsQuery()) {
                    return "" + allowWeakAlgorithms;
                } else {
                    allowWeakAlgorithms = config.GetValueAsBoolean();
                }
            } else if (config.Matches("AllowWeakKeyLengths")) {
                if (config.IsQuery()) {
                    return "" + allowWeakKeyLengths;
                } else {
                    allowWeakKeyLengths = config.GetValueAsBoolean();
                }
            } else if (config.Matches("RNGAlgorithm")) {
                if (config.IsQuery()) {
                    // Set through GetValueAsInteger, so hex forms such as 0x2 and the words true
                    // or false are accepted as well.
                    return Convert.ToString(RNGAlgorithm);
                } else {
                    RNGAlgorithm = config.GetValueAsInteger();
                }
            } else {
                // Any unmatched name is an error, so a misspelled property fails instead of being
                // ignored.
                throw new CoreException(MYERR_INVALID_ARGUMENT_TODO, "Unknown config property name \"" + config.GetProperty() + "\".");
            }
            return "";
        }

        public virtual String Do_Config(String configString) {
            // Parses text such as "charset" as a query and "charset=utf-8" as a set before
            // dispatching.
            return Do_Config(new ConfigSetting(configString));
        }

        // ***************************************************************************
        // Handler Functions
        // ***************************************************************************

        public virtual void FireError(CoreException e) {
            // A null exception is reported as code 0 with the message "OK".
            if (e != null) {
                FireError(e.GetCode(), e.GetMessage());
            } else {
                FireError(0, "OK");
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to surface errors.
        /// </summary>
        public virtual void FireError(int code, string description) { }

        // ***************************************************************************
        // Helper Functions
        // ***************************************************************************

        public virtual int Mystrlen(String val) {
            return val.Length;
        }

        public virtual int Mystrcmp(String left, String right) {
            // Ordinal comparison, so results do not depend on the current culture.
            return String.Compare(left, right, StringComparison.Ordinal);
        }

        public virtual int Mystricmp(String left, String right) {
            // Both strings are lowercased with the invariant culture before the ordinal compare.
            return Mystrcmp(left.ToLower(CultureInfo.InvariantCulture), right.ToLower(CultureInfo.InvariantCulture));
        }

        public virtual int Mystrncmpi(String left, String right, int length) {
            // Each side is cut to at most length characters before comparing, so ("abcdef",
            // "ABCxyz", 3) compares "abc" with "abc" and returns 0.
            int leftlen = Math.Min(left.Length, length);
            int rightlen = Math.Min(right.Length, length);
            return Mystrcmp(Converter.GetSubstring(left.ToLower(CultureInfo.InvariantCulture), 0, leftlen), Converter.GetSubstring(right.ToLower(CultureInfo.InvariantCulture), 0, rightlen));
        }

        public virtual int Mystrncmp(String left, String right, int length) {
            int leftlen = Math.Min(left.Length, length);
            int rightlen = Math.Min(right.Length, length);
            return Mystrcmp(Converter.GetSubstring(left, 0, leftlen), Converter.GetSubstring(right, 0, rightlen));
        }

        public int Myatoi(String lpStr) {
            // Null or empty text gives 0, matching the C atoi convention.
            if ((lpStr == null) || (lpStr.Length == 0)) {
                return 0;
            }
            int index = 0;
            int index2 = 0;
            // A leading sign is skipped so the digit scan starts at the first digit.
            if ('-' == lpStr[0]) {
                index++;
            } else if ('+' == lpStr[0]) {
                ++index;
            }
            index2 = index;
            // index2 stops at the first non-digit, so "12ab" reads only "12".
            while (index2 < lpStr.Length) {
                if ((lpStr[index2] < '0') || (lpStr[index2] > '9')) {
                    break;
                }
                index2++;
            }
            try {
                // Moving back over a minus sign makes it part of the parsed text, so "-12ab"
                // parses "-12" and gives -12, while "+7" parses "7".
                if ('-' == lpStr[0]) {
                    index--;
                }
                // Any failure, such as no digits ("-", "abc") or a value outside Int32 range, is
                // caught and gives 0.
                return Int32.Parse(Converter.GetSubstring(lpStr, index, index2));
            } catch (Exception) {
                return 0;
            }
        }

        public int Myatol(String lpStr) {
            // Same as Myatoi; the result stays a 32-bit int.
            return Myatoi(lpStr);
        }


        /// <summary>
        /// Same scanning as Myatoi, but it parses into Int64, so values beyond Int32 range still
        /// succeed.
        /// </summary>
        public Int64 Myatoi64(String lpStr) {
            if ((lpStr == null) || (lpStr.Length == 0)) {
                return 0;
            }
            int index = 0;
            int index2 = 0;
            if ('-' == lpStr[0]) {
                index++;
            } else if ('+' == lpStr[0]) {
                index++;
            }
            index2 = index;
            while (index2 < lpStr.Length) {
                if ((lpStr[index2] < '0') || (lpStr[index2] > '9')) {
                    break;
                }
                index2++;
            }
            try {
                if ('-' == lpStr[0]) {
                    index--;
                }
                return Int64.Parse(Converter.GetSubstring(lpStr, index, index2));
            } catch (Exception) {
                return 0;
            }
        }

        public static String MakeConfigResponse(bool val) {
            // Booleans come back as "1" or "0" here, unlike Do_Config queries, which return "True"
            // or "False".
            return val ? "1" : "0";
        }

        public static String MakeConfigResponse(int val) {
            return "" + val;
        }

        public static String MakeConfigResponse(String val) {
            return val;
        }
    }
}
