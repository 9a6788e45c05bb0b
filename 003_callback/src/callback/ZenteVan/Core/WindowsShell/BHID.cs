/*
 * Holds the Windows Shell bind handler identifiers as named GUIDs: the values given as the handler
 * ID when a shell item is bound to a handler such as an enumerator, property store, stream or
 * thumbnail handler. They are static readonly fields rather than constants because a Guid can't be
 * declared const, so each value is created once, when the class is first used. Callers can compare
 * against them but cannot replace them.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    public static class BHID
    {
        public static readonly Guid BHID_EnumItems = new Guid("94f60519-2850-4924-aa5a-d15e84868039");
        public static readonly Guid BHID_PropertyStore = new Guid("0384e1a4-1523-439c-a4c8-ab911052f586");
        public static readonly Guid BHID_DataObject = new Guid("b8c0bd9f-ed24-455c-83e6-d5390c4fe8c4");
        public static readonly Guid BHID_FilePlaceholder = new Guid("8677dceb-aae0-4005-8d3d-547fa852f825");
        public static readonly Guid BHID_Stream = new Guid("1cebb3ab-7c10-499a-a417-92ca16c4cb83");
        public static readonly Guid BHID_SFUIObject = new Guid("3981e225-f559-11d3-8e3a-00c04f6837d5");
        public static readonly Guid BHID_SFObject = new Guid("3981e224-f559-11d3-8e3a-00c04f6837d5");
        public static readonly Guid BHID_SFViewObject = new Guid("3981e226-f559-11d3-8e3a-00c04f6837d5");
        public static readonly Guid BHID_Storage = new Guid("3981e227-f559-11d3-8e3a-00c04f6837d5");
        public static readonly Guid BHID_LinkTargetItem = new Guid("3981e228-f559-11d3-8e3a-00c04f6837d5");
        public static readonly Guid BHID_StorageEnum = new Guid("4621a4e3-f0d6-4773-8a9c-46e77b174840");
        public static readonly Guid BHID_Transfer = new Guid("d5e346a1-f753-4932-b403-4574800e2498");
        public static readonly Guid BHID_ThumbnailHandler = new Guid("7b2e650a-8e20-4f4a-b09e-6597afc72fb0");
        public static readonly Guid BHID_AssociationArray = new Guid("bea9ef17-82f1-4f60-9284-4f8db75c3be9");
        public static readonly Guid BHID_Filter = new Guid("38d08778-f557-4690-9ebf-ba54706ad8f7");
        public static readonly Guid BHID_EnumAssocHandlers = new Guid("b8ab0b9c-c2ec-4f7a-918d-314900e6280a");
        public static readonly Guid BHID_RandomAccessStream = new Guid("f16fc93b-77ae-4cfe-bda7-a866eea6878d");
        public static readonly Guid BHID_StorageItem = new Guid("404e2109-77d2-4699-a5a0-4fdf10db9837");
    }
}
