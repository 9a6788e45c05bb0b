/*
 * Wraps the Windows property system for managed callers. It declares the native entry points and
 * COM interfaces it needs, then offers static helpers that look up property descriptions by
 * canonical name, by key or from a property-list string, enumerate all descriptions, read one
 * property of a file path, register or unregister schema files, and tell registered handlers that
 * the schema changed. Native results are integer HRESULTs: a nonzero value becomes a
 * Win32Exception or ZenteVanCoreException, or, when the caller passes throwOnError false, a false,
 * null or empty result. Reading a path property goes from SHGetPropertyStoreFromParsingName
 * through IPropertyStore.GetValue into a PropVariant, which the public overloads dispose before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ShellN;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.WindowsPropertySystem {
    public static class PropertySystem {
        /// <summary>
        /// Extra status from PSRegisterPropertySchema that RegisterPropertySchema treats as
        /// success, the same as zero; any other nonzero status throws.
        /// </summary>
        private const int INPLACE_S_TRUNCATED = 262560;

        /// <summary>
        /// Two overloads share one native function. The byte[] overload, marked [Out, In], lets the
        /// native call fill a caller-sized buffer that is copied back, so GetFindData can return
        /// the raw bytes without unmarshalling them into WIN32_FIND_DATA.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFile(string fileName, ref WIN32_FIND_DATA data);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFile(string fileName,
            [Out, In] byte[] data
        );
        [DllImport("kernel32")]
        private static extern bool FindClose(IntPtr handle);
        /// <summary>
        /// Returns an HRESULT rather than throwing. The LPStruct marshalling passes riid as a
        /// pointer to the GUID, which is how the native signature expects an interface ID.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetPropertyStoreFromParsingName(string pszPath, IBindCtx pbc,
            GETPROPERTYSTOREFLAGS flags, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IPropertyStore ppv);
        /// <summary>
        /// The propsys imports below return HRESULTs as plain ints. Their callers in this class
        /// compare against zero only, so they treat every nonzero code as failure, except where
        /// RegisterPropertySchema also accepts INPLACE_S_TRUNCATED.
        /// </summary>
        [DllImport("propsys.dll")]
        private static extern int PSEnumeratePropertyDescriptions(PROPDESC_ENUMFILTER filterOn, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out IPropertyDescriptionList ppv);
        [DllImport("propsys.dll")]
        private static extern int PSGetPropertyDescription(ref PropertyKey propkey,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IPropertyDescription ppv);
        [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
        private static extern int PSGetPropertyDescriptionByName(string pszCanonicalName, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IPropertyDescription ppv);
        [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
        private static extern int PSGetPropertyDescriptionListFromString(string pszPropList, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out IPropertyDescriptionList ppv);
        [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
        private static extern int PSRegisterPropertySchema(string pszPath);
        [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
        private static extern int PSUnregisterPropertySchema(string pszPath);

        /// <summary>
        /// Mirrors the native PROPBAG2 layout field by field, so the marshaller can pass arrays of
        /// it to IPropertyBag2. Reordering or retyping any field would shift every following
        /// offset.
        /// </summary>
        internal struct PROPBAG2 {
            public PROPBAG2_TYPE dwType;
            /// <summary>
            /// The variant type is stored as a 16-bit short to match the native VARTYPE width, and
            /// it is exposed as PropertyType through VarType.
            /// </summary>
            private short _vt;
            public short cfType;
            public UInt32 dwHint;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pstrName;
            public Guid clsid;

            public PropertyType VarType {
                get { return (PropertyType)_vt; }
                set { _vt = (short)value; }
            }

            /// <summary>
            /// Coerces an arbitrary managed value to the CLR type that matches VarType, so it can
            /// be handed to a property bag as a variant of that kind. Every conversion uses the
            /// invariant culture and passes a type-specific default (zero, false, null, Guid.Empty
            /// or a base DateTime) to Conversions.ChangeType.
            /// </summary>
            public object ChangeType(object value) {
                switch (VarType) {
                    case PropertyType.VT_UI1:
                        return Conversions.ChangeType<byte>(value, 0, CultureInfo.InvariantCulture);
                    case PropertyType.VT_UI2:
                        return Conversions.ChangeType<UInt16>(value, 0, CultureInfo.InvariantCulture);
                    case PropertyType.VT_UI4:
                        return Conversions.ChangeType<UInt32>(value, 0u, CultureInfo.InvariantCulture);
                    case PropertyType.VT_UI8:
                        return Conversions.ChangeType<UInt64>(value, 0ul, CultureInfo.InvariantCulture);
                    case PropertyType.VT_I1:
                        return Conversions.ChangeType<SByte>(value, 0, CultureInfo.InvariantCulture);
                    case PropertyType.VT_I2:
                        return Conversions.ChangeType<Int16>(value, 0, CultureInfo.InvariantCulture);
                    case PropertyType.VT_I4:
                        return Conversions.ChangeType<Int32>(value, 0, CultureInfo.InvariantCulture);
                    case PropertyType.VT_I8:
                        return Conversions.ChangeType<Int64>(value, 0L, CultureInfo.InvariantCulture);
                    case PropertyType.VT_BOOL:
                        return Conversions.ChangeType<bool>(value, false, CultureInfo.InvariantCulture);
                    case PropertyType.VT_R4:
                        return Conversions.ChangeType<Single>(value, 0f, CultureInfo.InvariantCulture);
                    case PropertyType.VT_R8:
                        return Conversions.ChangeType<double>(value, 0d, CultureInfo.InvariantCulture);
                    case PropertyType.VT_LPSTR:
                    case PropertyType.VT_LPWSTR:
                    case PropertyType.VT_BSTR:
                        // All three string variant kinds map to a managed string, and the
                        // marshaller decides the native form. The default passed here is null
                        // rather than an empty string.
                        return Conversions.ChangeType<string>(value, null, CultureInfo.InvariantCulture);
                    case PropertyType.VT_DECIMAL:
                        return Conversions.ChangeType<decimal>(value, decimal.Zero, CultureInfo.InvariantCulture);
                    case PropertyType.VT_DATE:
                        // VT_DATE is stored as an OLE Automation date, a double that counts days
                        // with the time of day as the fraction, so noon adds 0.5. ToOADate maps
                        // DateTime.MinValue to 0.0, so the default yields zero.
                        return Conversions.ChangeType<DateTime>(value, DateTime.MinValue, CultureInfo.InvariantCulture).ToOADate();
                    case PropertyType.VT_FILETIME:
                        // VT_FILETIME becomes a 64-bit count of 100-nanosecond intervals since
                        // 1601 in UTC; ToFileTime converts from local time first and throws for
                        // dates before 1601, so the default is the 1601 UTC start, giving zero.
                        return Conversions.ChangeType<DateTime>(value, DateTime.FromFileTimeUtc(0), CultureInfo.InvariantCulture).ToFileTime();
                    case PropertyType.VT_CLSID:
                        return Conversions.ChangeType<Guid>(value, Guid.Empty, CultureInfo.InvariantCulture);
                    // Any other variant kind, such as arrays, VT_VARIANT or VT_UNKNOWN, is passed
                    // through unchanged without conversion.
                    default:
                        return value;
                }
            }
        }

        /// <summary>
        /// PreserveSig on every member makes failures come back as HRESULT ints instead of
        /// exceptions. GetPropertyStorage hands back a native pointer plus a byte count that the
        /// caller must read and manage.
        /// </summary>
        [ComImport]
        [Guid("e318ad57-0aa0-450f-aca5-6fab7103d917")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPersistSerializedPropStorage {
            [PreserveSig]
            int SetFlags(PERSIST_SPROPSTORE_FLAGS flags);
            [PreserveSig]
            int SetPropertyStorage(byte[] psps, int cb);
            [PreserveSig]
            int GetPropertyStorage(out IntPtr ppsps, out int pcb);
        }
        /// <summary>
        /// Both methods keep their signature and return the HRESULT type directly. The error log
        /// argument is passed as a raw pointer.
        /// </summary>
        [ComImport]
        [Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyBag {
            [PreserveSig]
            HRESULT Read([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, out object pVar,
                IntPtr pErrorLog);
            [PreserveSig]
            HRESULT Write([MarshalAs(UnmanagedType.LPWStr)] string gpszPropName, ref object pVar);
        }
        /// <summary>
        /// In Read and Write, SizeParamIndex = 0 makes cProperties the length the marshaller uses
        /// for every array argument. Each array passed must therefore have at least cProperties
        /// elements.
        /// </summary>
        [ComImport]
        [Guid("22F55882-280B-11d0-A8A9-00A0C90C2004")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyBag2 {

            [PreserveSig]
            int Read(
                int cProperties,
                [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] PROPBAG2[] pPropBag,
                object pErrLog,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0), In, Out] object[] pvarValue,
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Error, SizeParamIndex = 0), In, Out] int[] phrError);

            [PreserveSig]
            int Write(
                int cProperties,
                [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] PROPBAG2[] pPropBag,
                [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] object[] pvarValue);

            [PreserveSig]
            int CountProperties(out int pcProperties);

            /// <summary>
            /// Here SizeParamIndex = 1, so cProperties sizes pPropBag. Entries are requested
            /// starting at iProperty, and pcProperties reports how many were actually filled.
            /// </summary>
            [PreserveSig]
            int GetPropertyInfo(
                int iProperty,
                int cProperties,
                [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] PROPBAG2[] pPropBag,
                out int pcProperties);

            [PreserveSig]
            int LoadObject(
                [MarshalAs(UnmanagedType.LPWStr)] string pstrName,
                UInt32 dwHint,
                [MarshalAs(UnmanagedType.IUnknown)] object pUnkObject,
                object pErrLog);
        }

        /// <summary>
        /// The order of declarations must match the native vtable, because COM interop calls by
        /// slot position. Methods without PreserveSig turn a failing HRESULT into an exception and
        /// return their out value directly. The string getters keep the HRESULT and hand back a
        /// native string pointer that the caller must read and free.
        /// </summary>
        [ComImport]
        [Guid("6F79D558-3E96-4549-A1D1-7D75D2288814")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyDescription {
            PropertyKey GetPropertyKey();
            [PreserveSig]
            int GetCanonicalName(out IntPtr name);
            PropertyType GetPropertyType();
            [PreserveSig]
            int GetDisplayName(out IntPtr name);
            [PreserveSig]
            int GetEditInvitation(out IntPtr name);
            PROPDESC_TYPE_FLAGS GetTypeFlags(PROPDESC_TYPE_FLAGS mask);
            PROPDESC_VIEW_FLAGS GetViewFlags();
            int GetDefaultColumnWidth();
            PROPDESC_DISPLAYTYPE GetDisplayType();
            SHCOLSTATE GetColumnState();
            PROPDESC_GROUPING_RANGE GetGroupingRange();
            PROPDESC_RELATIVEDESCRIPTION_TYPE GetRelativeDescriptionType();
            [PreserveSig]
            int GetRelativeDescription(PropVariant propvar1, PropVariant propvar2, out IntPtr ppszDesc1, out IntPtr ppszDesc2);
            PROPDESC_SORTDESCRIPTION GetSortDescription();
            [PreserveSig]
            int GetSortDescriptionLabel(bool fDescending, out IntPtr name);
            PROPDESC_AGGREGATION_TYPE GetAggregationType();
            CONDITION_OPERATION GetConditionType(out PROPDESC_CONDITION_TYPE pcontype);
            IPropertyEnumTypeList GetEnumTypeList([MarshalAs(UnmanagedType.LPStruct)] Guid riid);
            [PreserveSig]
            int CoerceToCanonicalValue([In, Out] PropVariant propvar);
            [PreserveSig]
            int FormatForDisplay(PropVariant propvar, PROPDESC_FORMAT_FLAGS pdfFlags, out IntPtr name);
            [PreserveSig]
            int IsValueCanonical(PropVariant propvar);
        }
        /// <summary>
        /// A ComImport interface that derives from another must redeclare every base member, with
        /// new and in the same order, so that the added method lands in the next vtable slot. The
        /// same pattern repeats in the derived interfaces below.
        /// </summary>
        [ComImport]
        [Guid("57d2eded-5062-400e-b107-5dae79fe57a6")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyDescription2 : IPropertyDescription {
            new PropertyKey GetPropertyKey();
            [PreserveSig]
            new int GetCanonicalName(out IntPtr name);
            new PropertyType GetPropertyType();
            [PreserveSig]
            new int GetDisplayName(out IntPtr name);
            [PreserveSig]
            new int GetEditInvitation(out IntPtr name);
            new PROPDESC_TYPE_FLAGS GetTypeFlags(PROPDESC_TYPE_FLAGS mask);
            new PROPDESC_VIEW_FLAGS GetViewFlags();
            new int GetDefaultColumnWidth();
            new PROPDESC_DISPLAYTYPE GetDisplayType();
            new SHCOLSTATE GetColumnState();
            new PROPDESC_GROUPING_RANGE GetGroupingRange();
            new PROPDESC_RELATIVEDESCRIPTION_TYPE GetRelativeDescriptionType();
            [PreserveSig]
            new int GetRelativeDescription(PropVariant propvar1, PropVariant propvar2, out IntPtr ppszDesc1, out IntPtr ppszDesc2);
            new PROPDESC_SORTDESCRIPTION GetSortDescription();
            [PreserveSig]
            new int GetSortDescriptionLabel(bool fDescending, out IntPtr name);
            new PROPDESC_AGGREGATION_TYPE GetAggregationType();
            new CONDITION_OPERATION GetConditionType(out PROPDESC_CONDITION_TYPE pcontype);
            new IPropertyEnumTypeList GetEnumTypeList([MarshalAs(UnmanagedType.LPStruct)] Guid riid);
            [PreserveSig]
            new int CoerceToCanonicalValue([In, Out] PropVariant propvar);
            [PreserveSig]
            new int FormatForDisplay(PropVariant propvar, PROPDESC_FORMAT_FLAGS pdfFlags, out IntPtr name);
            [PreserveSig]
            new int IsValueCanonical(PropVariant propvar);
            // New items
            [PreserveSig]
            int GetImageReferenceForValue(PropVariant propvar, out IntPtr ppszImageRes);
        }
        /// <summary>
        /// Base members are repeated in vtable order, and the two alias lookups follow them. Each
        /// alias lookup returns an HRESULT and an IUnknown for the requested riid.
        /// </summary>
        [ComImport]
        [Guid("f67104fc-2af9-46fd-b32d-243c1404f3d1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyDescriptionAliasInfo : IPropertyDescription {
            new PropertyKey GetPropertyKey();
            [PreserveSig]
            new int GetCanonicalName(out IntPtr name);
            new PropertyType GetPropertyType();
            [PreserveSig]
            new int GetDisplayName(out IntPtr name);
            [PreserveSig]
            new int GetEditInvitation(out IntPtr name);
            new PROPDESC_TYPE_FLAGS GetTypeFlags(PROPDESC_TYPE_FLAGS mask);
            new PROPDESC_VIEW_FLAGS GetViewFlags();
            new int GetDefaultColumnWidth();
            new PROPDESC_DISPLAYTYPE GetDisplayType();
            new SHCOLSTATE GetColumnState();
            new PROPDESC_GROUPING_RANGE GetGroupingRange();
            new PROPDESC_RELATIVEDESCRIPTION_TYPE GetRelativeDescriptionType();
            [PreserveSig]
            new int GetRelativeDescription(PropVariant propvar1, PropVariant propvar2, out IntPtr ppszDesc1, out IntPtr ppszDesc2);
            new PROPDESC_SORTDESCRIPTION GetSortDescription();
            [PreserveSig]
            new int GetSortDescriptionLabel(bool fDescending, out IntPtr name);
            new PROPDESC_AGGREGATION_TYPE GetAggregationType();
            new CONDITION_OPERATION GetConditionType(out PROPDESC_CONDITION_TYPE pcontype);
            new IPropertyEnumTypeList GetEnumTypeList([MarshalAs(UnmanagedType.LPStruct)] Guid riid);
            [PreserveSig]
            new int CoerceToCanonicalValue([In, Out] PropVariant propvar);
            [PreserveSig]
            new int FormatForDisplay(PropVariant propvar, PROPDESC_FORMAT_FLAGS pdfFlags, out IntPtr name);
            [PreserveSig]
            new int IsValueCanonical(PropVariant propvar);
            // New items
            [PreserveSig]
            int GetSortByAlias([MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
            [PreserveSig]
            int GetAdditionalSortByAliases([MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        }
        /// <summary>
        /// GetAt takes an index from 0 to GetCount() - 1 and the IID of the interface wanted. The
        /// helpers below always ask for IPropertyDescription.
        /// </summary>
        [ComImport]
        [Guid("1F9FC1D0-C39B-4B26-817F-011967D3440E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyDescriptionList {
            int GetCount();
            [return: MarshalAs(UnmanagedType.Interface)]
            IPropertyDescription GetAt(
                int iElem,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid
            );
        }
        /// <summary>
        /// Base members are repeated for slot alignment. GetRelatedProperty looks up a related
        /// property by relationship name and returns it as IUnknown for the requested riid.
        /// </summary>
        [ComImport]
        [Guid("507393f4-2a3d-4a60-b59e-d9c75716c2dd")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyDescriptionRelatedPropertyInfo : IPropertyDescription {
            new PropertyKey GetPropertyKey();
            [PreserveSig]
            new int GetCanonicalName(out IntPtr name);
            new PropertyType GetPropertyType();
            [PreserveSig]
            new int GetDisplayName(out IntPtr name);
            [PreserveSig]
            new int GetEditInvitation(out IntPtr name);
            new PROPDESC_TYPE_FLAGS GetTypeFlags(PROPDESC_TYPE_FLAGS mask);
            new PROPDESC_VIEW_FLAGS GetViewFlags();
            new int GetDefaultColumnWidth();
            new PROPDESC_DISPLAYTYPE GetDisplayType();
            new SHCOLSTATE GetColumnState();
            new PROPDESC_GROUPING_RANGE GetGroupingRange();
            new PROPDESC_RELATIVEDESCRIPTION_TYPE GetRelativeDescriptionType();
            [PreserveSig]
            new int GetRelativeDescription(PropVariant propvar1, PropVariant propvar2, out IntPtr ppszDesc1, out IntPtr ppszDesc2);
            new PROPDESC_SORTDESCRIPTION GetSortDescription();
            [PreserveSig]
            new int GetSortDescriptionLabel(bool fDescending, out IntPtr name);
            new PROPDESC_AGGREGATION_TYPE GetAggregationType();
            new CONDITION_OPERATION GetConditionType(out PROPDESC_CONDITION_TYPE pcontype);
            new IPropertyEnumTypeList GetEnumTypeList([MarshalAs(UnmanagedType.LPStruct)] Guid riid);
            [PreserveSig]
            new int CoerceToCanonicalValue([In, Out] PropVariant propvar);
            [PreserveSig]
            new int FormatForDisplay(PropVariant propvar, PROPDESC_FORMAT_FLAGS pdfFlags, out IntPtr name);
            [PreserveSig]
            new int IsValueCanonical(PropVariant propvar);
            // New items
            [PreserveSig]
            int GetRelatedProperty(string pszRelationshipName, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        }
        /// <summary>
        /// Base members are repeated first. The search-info methods follow, and the ones without
        /// PreserveSig throw on failure.
        /// </summary>
        [ComImport]
        [Guid("078f91bd-29a2-440f-924e-46a291524520")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyDescriptionSearchInfo : IPropertyDescription {
            new PropertyKey GetPropertyKey();
            [PreserveSig]
            new int GetCanonicalName(out IntPtr name);
            new PropertyType GetPropertyType();
            [PreserveSig]
            new int GetDisplayName(out IntPtr name);
            [PreserveSig]
            new int GetEditInvitation(out IntPtr name);
            new PROPDESC_TYPE_FLAGS GetTypeFlags(PROPDESC_TYPE_FLAGS mask);
            new PROPDESC_VIEW_FLAGS GetViewFlags();
            new int GetDefaultColumnWidth();
            new PROPDESC_DISPLAYTYPE GetDisplayType();
            new SHCOLSTATE GetColumnState();
            new PROPDESC_GROUPING_RANGE GetGroupingRange();
            new PROPDESC_RELATIVEDESCRIPTION_TYPE GetRelativeDescriptionType();
            [PreserveSig]
            new int GetRelativeDescription(PropVariant propvar1, PropVariant propvar2, out IntPtr ppszDesc1, out IntPtr ppszDesc2);
            new PROPDESC_SORTDESCRIPTION GetSortDescription();
            [PreserveSig]
            new int GetSortDescriptionLabel(bool fDescending, out IntPtr name);
            new PROPDESC_AGGREGATION_TYPE GetAggregationType();
            new CONDITION_OPERATION GetConditionType(out PROPDESC_CONDITION_TYPE pcontype);
            new IPropertyEnumTypeList GetEnumTypeList([MarshalAs(UnmanagedType.LPStruct)] Guid riid);
            [PreserveSig]
            new int CoerceToCanonicalValue([In, Out] PropVariant propvar);
            [PreserveSig]
            new int FormatForDisplay(PropVariant propvar, PROPDESC_FORMAT_FLAGS pdfFlags, out IntPtr name);
            [PreserveSig]
            new int IsValueCanonical(PropVariant propvar);
            // New items
            PROPDESC_SEARCHINFO_FLAGS GetSearchInfoFlags();
            PROPDESC_COLUMNINDEX_TYPE GetColumnIndexType();
            [PreserveSig]
            int GetProjectionString(out IntPtr ppszProjection);
            int GetMaxSize();
        }
        /// <summary>
        /// GetValue and the range getters fill a PropVariant that the caller has already created,
        /// which is why it is marshalled [In, Out].
        /// </summary>
        [ComImport]
        [Guid("11E1FBF9-2D56-4A6B-8DB3-7CD193A471F2")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyEnumType {
            PROPENUMTYPE GetEnumType();
            [PreserveSig]
            int GetValue([In, Out] PropVariant pv);
            [PreserveSig]
            int GetRangeMinValue([In, Out] PropVariant pv);
            [PreserveSig]
            int GetRangeSetValue([In, Out] PropVariant pv);
            [PreserveSig]
            int GetDisplayText(out IntPtr ppszDisplay);
        }
        /// <summary>
        /// Derived enum-type interface. The base members are restated so that GetImageReference
        /// occupies the following slot.
        /// </summary>
        [ComImport]
        [Guid("9b6e051c-5ddd-4321-9070-fe2acb55e794")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyEnumType2 : IPropertyEnumType {
            new PROPENUMTYPE GetEnumType();
            [PreserveSig]
            new int GetValue([In, Out] PropVariant pv);
            [PreserveSig]
            new int GetRangeMinValue([In, Out] PropVariant pv);
            [PreserveSig]
            new int GetRangeSetValue([In, Out] PropVariant pv);
            [PreserveSig]
            new int GetDisplayText(out IntPtr ppszDisplay);
            // New items
            [PreserveSig]
            int GetImageReference(out IntPtr ppszImageRes);
        }
        /// <summary>
        /// GetAt and GetConditionAt take an index from 0 to GetCount() - 1 plus an interface ID.
        /// FindMatchingIndex throws on failure because it does not preserve the signature.
        /// </summary>
        [ComImport]
        [Guid("A99400F4-3D84-4557-94BA-1242FB2CC9A6")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyEnumTypeList {
            int GetCount();
            IPropertyEnumType GetAt(
                int itype,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid
            );
            [return: MarshalAs(UnmanagedType.Interface)]
            object GetConditionAt(
                int index,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid
            );
            int FindMatchingIndex(PropVariant propvarCmp);
        }
        /// <summary>
        /// GetValue writes into a PropVariant that must already exist, so TryGetPathProperty
        /// allocates one before the call. SetValue and GetValue report failure as an int, while
        /// GetCount, GetAt and Commit throw.
        /// </summary>
        [ComImport]
        [Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertyStore {
            int GetCount();
            PropertyKey GetAt(int iProp);
            [PreserveSig]
            int GetValue(ref PropertyKey key, [Out] PropVariant pv);
            [PreserveSig]
            int SetValue(ref PropertyKey key, PropVariant propvar);
            void Commit();
        }
        /// <summary>
        /// NotifySchemaRefreshed(Guid) calls SchemaRefreshed on each handler it can create, and
        /// ignores the returned HRESULT.
        /// </summary>
        [ComImport]
        [Guid("fa955fd9-38be-4879-a6ce-824cf52d609f")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPropertySystemChangeNotify {
            [PreserveSig]
            int SchemaRefreshed();
        }

        /// <summary>
        /// The values are distinct bits (0, 1 and 2), so the two non-default flags can be combined.
        /// </summary>
        internal enum PERSIST_SPROPSTORE_FLAGS : int {
            FPSPS_DEFAULT = 0,
            FPSPS_READONLY = 1,
            FPSPS_TREAT_NEW_VALUES_AS_DIRTY = 2,
        }

        /// <summary>
        /// The numeric values must match the native PROPBAG2_TYPE constants, because dwType is
        /// marshalled as a plain int.
        /// </summary>
        internal enum PROPBAG2_TYPE : int {
            PROPBAG2_TYPE_UNDEFINED = 0,
            PROPBAG2_TYPE_DATA = 1,
            PROPBAG2_TYPE_URL = 2,
            PROPBAG2_TYPE_OBJECT = 3,
            PROPBAG2_TYPE_STREAM = 4,
            PROPBAG2_TYPE_STORAGE = 5,
            PROPBAG2_TYPE_MONIKER = 6
        }

        /// <summary>
        /// GetFindData uses Marshal.SizeOf of this sequential Unicode layout to size its byte
        /// buffer. Changing a field type or a SizeConst therefore changes how many bytes
        /// FindFirstFile is given.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATA {
            public FileAttributes dwFileAttributes;
            public long ftCreationTime;
            public long ftLastAccessTime;
            public long ftLastWriteTime;
            public long nFileSizeHigh;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// Fixed inline character arrays: 260 characters for the file name and 14 for the
            /// alternate short name. ByValTStr with CharSet.Unicode makes them UTF-16 in the
            /// buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// Opens the handler list under HKEY_LOCAL_MACHINE read-only and returns silently if the
        /// key is absent. Each subkey whose name parses as a GUID is treated as a class ID and
        /// notified, in the order GetSubKeyNames returns them. Names that don't parse are skipped
        /// without error.
        /// </summary>
        public static void NotifySchemaRefreshed() {
            using (var hk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion" +
                    @"\PropertySystem\ChangeNotifyHandlers", false)) {
                if (hk == null) {
                    return;
                }
                foreach (var subKey in hk.GetSubKeyNames()) {
                    Guid guid;
                    if (Guid.TryParse(subKey, out guid)) {
                        NotifySchemaRefreshed(guid);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the handler across all class contexts. If CreateInstance yields null, the
        /// null-conditional call skips the notification, and a failing HRESULT from SchemaRefreshed
        /// is discarded.
        /// </summary>
        public static void NotifySchemaRefreshed(Guid guid) {
            var chg = ShellUtilities.CreateInstance<IPropertySystemChangeNotify>(guid, CLSCTX.CLSCTX_ALL, true);
            chg?.SchemaRefreshed();
        }

        /// <summary>
        /// Enumerates all known properties in the system.
        /// </summary>
        public static IReadOnlyList<PropertyDescription> GetPropertyDescriptions(PROPDESC_ENUMFILTER filter) {
            // The filter picks which registered descriptions are listed. A nonzero HRESULT throws
            // a Win32Exception carrying that code, before any list is built.
            var result = PSEnumeratePropertyDescriptions(filter, typeof(IPropertyDescriptionList).GUID, out var lst);
            if (result != 0) {
                throw new Win32Exception(result);
            }
            // Each native description is wrapped at once, so the returned list is a fixed snapshot
            // of the system's descriptions at the time of the call.
            var list = new List<PropertyDescription>();
            var cnt = lst.GetCount();
            for (int i = 0; i < cnt; i++) {
                var item = new PropertyDescription(lst.GetAt(i, typeof(IPropertyDescription).GUID));
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Turns a property-list string into descriptions paired with their view flags. A null,
        /// empty or whitespace-only string returns an empty list without calling native code.
        /// </summary>
        internal static List<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>> GetPropertyDescriptionList(
                string propList, bool throwOnError) {
            var result = new List<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>();
            if (!string.IsNullOrWhiteSpace(propList)) {
                // Add the "prop:" prefix if it is missing
                if (!propList.StartsWith("prop:", StringComparison.Ordinal)) {
                    propList = "prop:" + propList;
                }
                var state = PSGetPropertyDescriptionListFromString(propList, typeof(IPropertyDescriptionList).GUID, out var descList);
                if (state != 0) {
                    // With throwOnError false, a parse failure returns the empty list. A caller
                    // cannot tell that apart from a blank input.
                    if (!throwOnError) {
                        return result;
                    }
                    throw new Win32Exception(state);
                }
                var cnt = descList.GetCount();
                for (int i = 0; i < cnt; i++) {
                    var item = new PropertyDescription(descList.GetAt(i, typeof(IPropertyDescription).GUID));
                    // ViewFlags is read from each description as it is added, and stored in the
                    // tuple alongside it.
                    result.Add(new Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>(item, item.ViewFlags));
                }
            }
            return result;
        }

        /// <summary>
        /// A null name throws whatever throwOnError says. An unknown name either throws a
        /// ZenteVanCoreException with the native code as its inner Win32Exception, or returns null.
        /// </summary>
        public static PropertyDescription GetPropertyDescription(string canonicalName, bool throwOnError = true) {
            if (canonicalName == null) {
                throw new ArgumentNullException(nameof(canonicalName));
            }
            // The out variable holds a single description, despite its name. It is wrapped
            // directly without going through a list.
            var state = PSGetPropertyDescriptionByName(canonicalName, typeof(IPropertyDescription).GUID, out var descList);
            if (state != 0) {
                if (throwOnError) {
                    throw new ZenteVanCoreException($"SHB0015: Cannot find property with canonical name" +
                        $" '{canonicalName}'. If this belongs to you, please make sure you have registered the" +
                        $" corresponding .propdesc property schema.", new Win32Exception(state));
                }
                return null;
            }
            return new PropertyDescription(descList);
        }

        /// <summary>
        /// Same pattern as the canonical-name lookup, keyed by PropertyKey instead. The key is
        /// passed by ref because the native function takes a pointer to it.
        /// </summary>
        public static PropertyDescription GetPropertyDescription(PropertyKey propertyKey, bool throwOnError = true) {
            var state = PSGetPropertyDescription(ref propertyKey, typeof(IPropertyDescription).GUID, out var descList);
            if (state != 0) {
                if (throwOnError) {
                    throw new ZenteVanCoreException($"SHB0016: Cannot find property with key" +
                        $" '{propertyKey}'. If this belongs to you, please make sure you have registered the" +
                        $" corresponding .propdesc property schema.", new Win32Exception(state));
                }
                return null;
            }
            return new PropertyDescription(descList);
        }

        /// <summary>
        /// Every failure path returns defaultValue: an owned format ID, no property store, a failed
        /// GetValue, or a value that Conversions.TryChangeType cannot turn into T. The using block
        /// disposes the PropVariant on both the conversion-success and conversion-failure paths.
        /// </summary>
        public static T GetPathProperty<T>(string path, PropertyKey property, T defaultValue) {
            if (!TryGetPathProperty(path, false, property, out var val)) {
                return defaultValue;
            }
            using (val) {
                return Conversions.TryChangeType<T>(val.Value, out T result) ? result : defaultValue;
            }
        }

        /// <summary>
        /// Null path throws ArgumentNullException even when throwOnError is false. Every false
        /// return leaves value null, and on success the caller takes ownership of the returned
        /// PropVariant and must dispose it.
        /// </summary>
        internal static bool TryGetPathProperty(string path, bool throwOnError, PropertyKey property, out PropVariant value) {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }
            value = null;
            // Properties whose format ID PropertyStore claims as its own are never read from the
            // shell store. The method returns false without any native call, even when
            // throwOnError is true.
            if (PropertyStore.IsOwnedProperty(property.FormatId)) {
                return false;
            }
            // GPS_BESTEFFORT asks the shell for whatever store it can build for the path. A
            // nonzero HRESULT either throws or returns false, depending on throwOnError.
            int res = SHGetPropertyStoreFromParsingName(path, null, GETPROPERTYSTOREFLAGS.GPS_BESTEFFORT,
                typeof(IPropertyStore).GUID, out var store);
            if (res != 0) {
                if (throwOnError) {
                    throw new Win32Exception(res);
                }
                return false;
            }
            // The variant must exist before GetValue, because the interface marshals it as [Out]
            // into a caller-supplied object.
            var variant = new PropVariant();
            res = store.GetValue(ref property, variant);
            if (res != 0) {
                if (throwOnError) {
                    throw new Win32Exception(res);
                }
                return false;
            }
            // A successful GetValue can still produce an empty variant. Only the public overload
            // below filters that case out.
            value = variant;
            return true;
        }

        public static bool TryGetPathProperty(string path, PropertyKey property, out object value) {
            if (!TryGetPathProperty(path, false, property, out var temp)) {
                value = null;
                return false;
            }
            // An empty variant (VarType 0) or one holding VT_UNKNOWN counts as "not found". The
            // variant is disposed and false is returned, so callers never receive a bare COM
            // object.
            if (temp.VarType == 0 || temp.VarType == PropertyType.VT_UNKNOWN) {
                temp.Dispose();
                value = null;
                return false;
            }
            // Value is read before Dispose, so the returned object is taken while the variant
            // still holds its contents.
            value = temp.Value;
            temp.Dispose();
            return true;
        }

        public static void UnregisterPropertySchema(string filePath) {
            if (filePath == null) {
                throw new ArgumentNullException(nameof(filePath));
            }
            // The path is made absolute first, so a relative name resolves against the process's
            // current directory at call time. Any nonzero HRESULT throws.
            var result = PSUnregisterPropertySchema(Path.GetFullPath(filePath));
            if (result != 0) {
                throw new Win32Exception(result);
            }
        }

        public static void RegisterPropertySchema(string filePath) {
            if (filePath == null) {
                throw new ArgumentNullException(nameof(filePath));
            }
            // Resolved to a full path in the same way as for unregistration. Zero and
            // INPLACE_S_TRUNCATED both return normally, and any other status throws with that
            // code.
            var res = PSRegisterPropertySchema(Path.GetFullPath(filePath));
            switch (res) {
                case 0:
                case INPLACE_S_TRUNCATED:
                    return;
                default:
                    throw new Win32Exception(res);
            }
        }

        public static byte[] GetFindData(string path) {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }
            // The buffer size comes from the managed layout of WIN32_FIND_DATA, and the native
            // call writes the first matching entry into it.
            var rawFindData = new byte[Marshal.SizeOf<WIN32_FIND_DATA>()];
            var handle = FindFirstFile(path, rawFindData);
            // An invalid handle value of -1 means no entry matched or the call failed. Both cases
            // return null, and the last-error code is not read.
            if (handle == new IntPtr(-1)) {
                return null;
            }
            // Only the first match is wanted, so the search handle is closed straight away. When
            // the path contains wildcards, the bytes describe whichever entry FindFirstFile
            // returned first.
            FindClose(handle);
            return rawFindData;
        }
    }
}
