using System;

namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    // Windows SDK property system enumerations (propsys.h, propidl.h, wtypes.h, structuredquerycondition.h).
    // Only the values this library uses are listed, with the values the SDK gives them.

    /// <summary>
    /// Variant types (VARENUM) a property value can have.
    /// </summary>
    public enum PropertyType : ushort
    {
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R4 = 4,
        VT_R8 = 5,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_BOOL = 11,
        VT_UNKNOWN = 13,
        VT_DECIMAL = 14,
        VT_I1 = 16,
        VT_UI1 = 17,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_I8 = 20,
        VT_UI8 = 21,
        VT_LPSTR = 30,
        VT_LPWSTR = 31,
        VT_FILETIME = 64,
        VT_CLSID = 72,
    }

    /// <summary>
    /// Flags for IShellItem2::GetPropertyStore.
    /// </summary>
    [Flags]
    public enum GETPROPERTYSTOREFLAGS
    {
        GPS_DEFAULT = 0x00000000,
        GPS_READWRITE = 0x00000002,
        GPS_BESTEFFORT = 0x00000040,
        GPS_VOLATILEPROPERTIESONLY = 0x00001000,
    }

    /// <summary>
    /// How a property is shown in views (PROPDESC_VIEW_FLAGS).
    /// </summary>
    [Flags]
    public enum PROPDESC_VIEW_FLAGS
    {
        PDVF_DEFAULT = 0x00000000,
        PDVF_CENTERALIGN = 0x00000001,
        PDVF_RIGHTALIGN = 0x00000002,
        PDVF_BEGINNEWGROUP = 0x00000004,
        PDVF_FILLAREA = 0x00000008,
        PDVF_SORTDESCENDING = 0x00000010,
        PDVF_SHOWONLYIFPRESENT = 0x00000020,
        PDVF_SHOWBYDEFAULT = 0x00000040,
        PDVF_SHOWINPRIMARYLIST = 0x00000080,
        PDVF_SHOWINSECONDARYLIST = 0x00000100,
        PDVF_HIDELABEL = 0x00000200,
        PDVF_HIDDEN = 0x00000800,
    }

    /// <summary>
    /// Property description type flags.
    /// </summary>
    [Flags]
    public enum PROPDESC_TYPE_FLAGS
    {
    }

    /// <summary>
    /// Property value formatting flags for FormatForDisplay.
    /// </summary>
    [Flags]
    public enum PROPDESC_FORMAT_FLAGS
    {
    }

    /// <summary>
    /// How values of a property are grouped.
    /// </summary>
    public enum PROPDESC_GROUPING_RANGE
    {
    }

    /// <summary>
    /// How two values of a property are described relative to each other.
    /// </summary>
    public enum PROPDESC_RELATIVEDESCRIPTION_TYPE
    {
    }

    /// <summary>
    /// How values of a property are aggregated over several items.
    /// </summary>
    public enum PROPDESC_AGGREGATION_TYPE
    {
    }

    /// <summary>
    /// The condition type of a property for searches.
    /// </summary>
    public enum PROPDESC_CONDITION_TYPE
    {
    }

    /// <summary>
    /// A search condition operation.
    /// </summary>
    public enum CONDITION_OPERATION
    {
    }

    /// <summary>
    /// Search information flags of a property.
    /// </summary>
    [Flags]
    public enum PROPDESC_SEARCHINFO_FLAGS
    {
    }

    /// <summary>
    /// How a property is indexed in the search column store.
    /// </summary>
    public enum PROPDESC_COLUMNINDEX_TYPE
    {
    }

    /// <summary>
    /// Which enumerated values of a property are listed.
    /// </summary>
    public enum PROPDESC_ENUMFILTER
    {
    }
}
