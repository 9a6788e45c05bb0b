/*
 * Declares integer enums, most marked [Flags], that give names to Windows shell numeric constants
 * so they can be passed as typed values instead of bare numbers. The types do not refer to each
 * other. Several reuse one number under two names, or define members that are unions of other
 * members, so testing a value by equality and testing it by bit can give different answers.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    using System;

    /// <summary>
    /// GIL_NONE is zero, so HasFlag(GILIN.GIL_NONE) is true for every value. GIL_ASYNC,
    /// GIL_DEFAULTICON and GIL_FORSHORTCUT carry the same numbers as their GILOUT namesakes, but
    /// moving a value between the two types still needs a cast.
    /// </summary>
    [Flags]
    public enum GILIN
    {
        GIL_NONE = 0,
        GIL_OPENICON = 1,
        GIL_FORSHELL = 2,
        GIL_ASYNC = 0x20,
        GIL_DEFAULTICON = 0x40,
        GIL_FORSHORTCUT = 0x80,
        GIL_CHECKSHIELD = 0x200
    }

    [Flags]
    public enum GILOUT
    {
        GIL_NONE = 0,
        GIL_SIMULATEDOC = 1,
        GIL_PERINSTANCE = 2,
        GIL_PERCLASS = 4,
        GIL_NOTFILENAME = 8,
        GIL_DONTCACHE = 0x10,
        GIL_ASYNC = 0x20,
        GIL_DEFAULTICON = 0x40,
        GIL_FORSHORTCUT = 0x80,
        GIL_SHIELD = 0x200,
        GIL_FORCENOSHIELD = 0x400
    }

    /// <summary>
    /// Not [Flags]: the members are points on one scale, from zero up to int.MaxValue, with the
    /// normal value 0x10000000 lying between them.
    /// </summary>
    internal enum IEI_PRIORITY
    {
        IEI_PRIORITY_MIN = 0,
        IEI_PRIORITY_MAX = 0x7fffffff,
        IEIT_PRIORITY_NORMAL = 0x10000000
    }

    [Flags]
    public enum ILD
    {
        ILD_NORMAL = 0,
        ILD_TRANSPARENT = 1,
        ILD_MASK = 0x10,
        ILD_IMAGE = 0x20,
        ILD_ROP = 0x40,
        ILD_BLEND25 = 2,
        ILD_BLEND50 = 4,
        /// <summary>
        /// Covers bits 8 to 11 (0x100 through 0x800), so it is a four-bit field rather than a
        /// single flag.
        /// </summary>
        ILD_OVERLAYMASK = 0xf00,
        ILD_PRESERVEALPHA = 0x1000,
        ILD_SCALE = 0x2000,
        ILD_DPISCALE = 0x4000,
        ILD_ASYNC = 0x8000,
        /// <summary>
        /// ILD_SELECTED and ILD_BLEND equal ILD_BLEND50 (4), and ILD_FOCUS equals ILD_BLEND25 (2),
        /// so Enum.ToString and HasFlag cannot tell these names apart.
        /// </summary>
        ILD_SELECTED = 4,
        ILD_FOCUS = 2,
        ILD_BLEND = 4
    }

    /// <summary>
    /// Numbering starts at 1, so default(KF_CATEGORY) is 0 and matches no named member.
    /// </summary>
    public enum KF_CATEGORY
    {
        KF_CATEGORY_VIRTUAL = 1,
        KF_CATEGORY_FIXED = 2,
        KF_CATEGORY_COMMON = 3,
        KF_CATEGORY_PERUSER = 4
    }

    /// <summary>
    /// No member is zero, so an empty combination has no name and ToString prints it as 0.
    /// </summary>
    [Flags]
    public enum KF_DEFINITION_FLAGS
    {
        KFDF_LOCAL_REDIRECT_ONLY = 2,
        KFDF_ROAMABLE = 4,
        KFDF_PRECREATE = 8,
        KFDF_STREAM = 0x10,
        KFDF_PUBLISHEXPANDEDPATH = 0x20,
        KFDF_NO_REDIRECT_UI = 0x40
    }

    [Flags]
    public enum KF_REDIRECTION_CAPABILITIES
    {
        /// <summary>
        /// ALLOW_ALL fills the low byte, which includes REDIRECTABLE. DENY_ALL fills bits 8 to 19,
        /// which include the three DENY bits below.
        /// </summary>
        KF_REDIRECTION_CAPABILITIES_ALLOW_ALL = 0xff,
        KF_REDIRECTION_CAPABILITIES_REDIRECTABLE = 1,
        KF_REDIRECTION_CAPABILITIES_DENY_ALL = 0xfff00,
        KF_REDIRECTION_CAPABILITIES_DENY_POLICY_REDIRECTED = 0x100,
        KF_REDIRECTION_CAPABILITIES_DENY_POLICY = 0x200,
        KF_REDIRECTION_CAPABILITIES_DENY_PERMISSIONS = 0x400
    }

    [Flags]
    public enum LOCKTYPE
    {
        LOCK_WRITE = 1,
        LOCK_EXCLUSIVE = 2,
        LOCK_ONLYONCE = 4
    }

    [Flags]
    public enum MFS
    {
        MF_GRAYED = 1,
        MF_DISABLED = 2,
        MFS_ENABLED = 0,
        MFS_UNCHECKED = 0,
        MFS_UNHILITE = 0,
        /// <summary>
        /// Equals MF_GRAYED | MF_DISABLED (1 | 2). Because three members are zero,
        /// HasFlag(MFS_ENABLED) is true for any value.
        /// </summary>
        MFS_GRAYED = 3,
        MFS_CHECKED = 8,
        MFS_HILITE = 0x80,
        MFS_DEFAULT = 0x1000
    }

    [Flags]
    public enum NMCSAEI_FLAGS
    {
        /// <summary>
        /// Zero, so selecting is expressed by leaving NMCSAEI_EDIT clear rather than by a bit of
        /// its own.
        /// </summary>
        NMCSAEI_SELECT = 0,
        NMCSAEI_EDIT = 1
    }

    [Flags]
    public enum NSTCITEMSTATE
    {
        NSTCIS_NONE = 0,
        NSTCIS_SELECTED = 1,
        NSTCIS_EXPANDED = 2,
        NSTCIS_BOLD = 4,
        NSTCIS_DISABLED = 8,
        NSTCIS_SELECTEDNOEXPAND = 0x10
    }

    [Flags]
    public enum OFASI
    {
        OFASI_NONE = 0,
        OFASI_EDIT = 1,
        OFASI_OPENDESKTOP = 2,
        OFASI_OPENFOLDER = 0x40000000
    }

    /// <summary>
    /// Not [Flags]: exactly one option is passed, numbered 0 to 3.
    /// </summary>
    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3
    }

    [Flags]
    public enum OLECMDF
    {
        OLECMDF_NOTSUPPORTED = 0,
        OLECMDF_SUPPORTED = 1,
        OLECMDF_ENABLED = 2,
        OLECMDF_LATCHED = 4,
        OLECMDF_NINCHED = 8,
        OLECMDF_INVISIBLE = 0x10,
        OLECMDF_DEFHIDEONCTXTMENU = 0x20
    }

    [Flags]
    public enum OLECMDID_WINDOWSTATE_FLAG
    {
        OLECMDIDF_WINDOWSTATE_USERVISIBLE = 1,
        OLECMDIDF_WINDOWSTATE_ENABLED = 2,
        /// <summary>
        /// Each _VALID bit is its state bit shifted left by 16: 1 &lt;&lt; 16 is 0x10000 and 2
        /// &lt;&lt; 16 is 0x20000.
        /// </summary>
        OLECMDIDF_WINDOWSTATE_USERVISIBLE_VALID = 0x10000,
        OLECMDIDF_WINDOWSTATE_ENABLED_VALID = 0x20000
    }

    public enum OLECMDTEXTF
    {
        OLECMDTEXTF_NONE = 0,
        OLECMDTEXTF_NAME = 1,
        OLECMDTEXTF_STATUS = 2
    }

    [Flags]
    public enum PERCEIVEDFLAG
    {
        PERCEIVEDFLAG_UNDEFINED = 0,
        PERCEIVEDFLAG_SOFTCODED = 1,
        PERCEIVEDFLAG_HARDCODED = 2,
        PERCEIVEDFLAG_NATIVESUPPORT = 4,
        PERCEIVEDFLAG_GDIPLUS = 0x10,
        PERCEIVEDFLAG_WMSDK = 0x20,
        PERCEIVEDFLAG_ZIPFOLDER = 0x40
    }

    [Flags]
    public enum PLACEHOLDER_STATES
    {
        PS_NONE = 0,
        PS_MARKED_FOR_OFFLINE_AVAILABILITY = 1,
        PS_FULL_PRIMARY_STREAM_AVAILABLE = 2,
        PS_CREATE_FILE_ACCESSIBLE = 4,
        PS_CLOUDFILE_PLACEHOLDER = 8,
        /// <summary>
        /// PS_DEFAULT is the union of the first three flags (1 | 2 | 4 = 7), and PS_ALL adds
        /// PS_CLOUDFILE_PLACEHOLDER (7 | 8 = 15).
        /// </summary>
        PS_DEFAULT = 7,
        PS_ALL = 15
    }

    /// <summary>
    /// Not [Flags]: each star count owns a closed range from MIN to MAX, and SET is the value
    /// written for that count. A stored 40 lies in 38..62 and reads as three stars, while five
    /// stars spans 88..99 with SET equal to MAX.
    /// </summary>
    public enum RATING
    {
        RATING_ONE_STAR_MIN = 1,
        RATING_ONE_STAR_SET = 1,
        RATING_ONE_STAR_MAX = 12,
        RATING_TWO_STARS_MIN = 13,
        RATING_TWO_STARS_SET = 0x19,
        RATING_TWO_STARS_MAX = 0x25,
        RATING_THREE_STARS_MIN = 0x26,
        RATING_THREE_STARS_SET = 0x32,
        RATING_THREE_STARS_MAX = 0x3e,
        RATING_FOUR_STARS_MIN = 0x3f,
        RATING_FOUR_STARS_SET = 0x4b,
        RATING_FOUR_STARS_MAX = 0x57,
        RATING_FIVE_STARS_MIN = 0x58,
        RATING_FIVE_STARS_SET = 0x63,
        RATING_FIVE_STARS_MAX = 0x63
    }

    [Flags]
    public enum SBSP
    {
        /// <summary>
        /// DEFBROWSER, DEFMODE and ABSOLUTE are all zero, so each is the default of its group and
        /// is chosen by leaving that group's bits clear.
        /// </summary>
        SBSP_DEFBROWSER = 0,
        SBSP_SAMEBROWSER = 1,
        SBSP_NEWBROWSER = 2,
        SBSP_DEFMODE = 0,
        SBSP_OPENMODE = 0x10,
        SBSP_EXPLOREMODE = 0x20,
        SBSP_HELPMODE = 0x40,
        SBSP_NOTRANSFERHIST = 0x80,
        SBSP_ABSOLUTE = 0,
        SBSP_RELATIVE = 0x1000,
        SBSP_PARENT = 0x2000,
        SBSP_NAVIGATEBACK = 0x4000,
        SBSP_NAVIGATEFORWARD = 0x8000,
        SBSP_ALLOW_AUTONAVIGATE = 0x10000,
        SBSP_KEEPSAMETEMPLATE = 0x20000,
        SBSP_KEEPWORDWHEELTEXT = 0x40000,
        SBSP_ACTIVATE_NOFOCUS = 0x80000,
        SBSP_CREATENOHISTORY = 0x100000,
        SBSP_PLAYNOSOUND = 0x200000,
        SBSP_CALLERUNTRUSTED = 0x800000,
        SBSP_TRUSTFIRSTDOWNLOAD = 0x1000000,
        SBSP_UNTRUSTEDFORDOWNLOAD = 0x2000000,
        SBSP_NOAUTOSELECT = 0x4000000,
        SBSP_WRITENOHISTORY = 0x8000000,
        SBSP_TRUSTEDFORACTIVEX = 0x10000000,
        SBSP_FEEDNAVIGATION = 0x20000000,
        SBSP_REDIRECT = 0x40000000,
        /// <summary>
        /// Written as int.MinValue because 0x80000000 does not fit the enum's int base type; the
        /// value is bit 31.
        /// </summary>
        SBSP_INITIATEDBYHLINKFRAME = -2147483648
    }

    [Flags]
    public enum SHCIDS
    {
        SHCIDS_NONE = 0,
        /// <summary>
        /// Bit 31, written as a negative int literal. SHCIDS_BITMASK (0xFFFF0000) and
        /// SHCIDS_COLUMNMASK (0xFFFF) split a value into an upper flag half, which holds ALLFIELDS
        /// and CANONICALONLY, and a lower 16-bit column number.
        /// </summary>
        SHCIDS_ALLFIELDS = -2147483648,
        SHCIDS_CANONICALONLY = 0x10000000,
        SHCIDS_BITMASK = -65536,
        SHCIDS_COLUMNMASK = 0xffff
    }

    [Flags]
    public enum SHCNRF
    {
        SHCNRF_InterruptLevel = 1,
        SHCNRF_ShellLevel = 2,
        SHCNRF_RecursiveInterrupt = 0x1000,
        SHCNRF_NewDelivery = 0x8000
    }

    [Flags]
    public enum SHGDNF
    {
        SHGDN_NORMAL = 0,
        SHGDN_INFOLDER = 1,
        SHGDN_FOREDITING = 0x1000,
        SHGDN_FORADDRESSBAR = 0x4000,
        SHGDN_FORPARSING = 0x8000
    }

    [Flags]
    public enum SHGVSPB
    {
        SHGVSPB_NONE = 0,
        SHGVSPB_PERUSER = 1,
        SHGVSPB_ALLUSERS = 2,
        SHGVSPB_PERFOLDER = 4,
        SHGVSPB_ALLFOLDERS = 8,
        SHGVSPB_INHERIT = 0x10,
        SHGVSPB_ROAM = 0x20,
        SHGVSPB_NOAUTODEFAULTS = -2147483648,
        /// <summary>
        /// SHGVSPB_FOLDER is PERUSER | PERFOLDER (1 | 4 = 5), and FOLDERNODEFAULTS adds bit 31 to
        /// give 0x80000005. USERDEFAULTS is PERUSER | ALLFOLDERS (9), and GLOBALDEFAULTS is
        /// ALLUSERS | ALLFOLDERS (10).
        /// </summary>
        SHGVSPB_FOLDER = 5,
        SHGVSPB_FOLDERNODEFAULTS = -2147483643,
        SHGVSPB_USERDEFAULTS = 9,
        SHGVSPB_GLOBALDEFAULTS = 10
    }

    /// <summary>
    /// Not [Flags]: a single size is chosen, numbered 0 to 4.
    /// </summary>
    public enum SHIL
    {
        SHIL_LARGE = 0,
        SHIL_SMALL = 1,
        SHIL_EXTRALARGE = 2,
        SHIL_SYSSMALL = 3,
        SHIL_JUMBO = 4
    }
}
