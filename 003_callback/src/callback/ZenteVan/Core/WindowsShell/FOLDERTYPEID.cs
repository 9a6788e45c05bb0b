using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>Folder Type Identifiers (FOLDERTYPEID_) are used to identify the type of contents that a folder or library contains.</summary>
    public static class FOLDERTYPEID
    {
        /// <summary>An invalid folder type.</summary>
        public static readonly Guid FOLDERTYPEID_Invalid = new Guid("{57807898-8c4f-4462-bb63-71042380b109}");

        /// <summary>The generic folder type.</summary>
        public static readonly Guid FOLDERTYPEID_Generic = new Guid("{5c4f28b5-f869-4e84-8e60-f11db97c5cc7}");

        /// <summary>Generic search results.</summary>
        public static readonly Guid FOLDERTYPEID_GenericSearchResults = new Guid("{7fde1a1e-8b31-49a5-93b8-6be14cfa4943}");

        /// <summary>A generic library.</summary>
        public static readonly Guid FOLDERTYPEID_GenericLibrary = new Guid("{5f4eab9a-6833-4f61-899d-31cf46979d49}");

        /// <summary>Used for the document type folder.</summary>
        public static readonly Guid FOLDERTYPEID_Documents = new Guid("{7d49d726-3c21-4f05-99aa-fdc2c9474656}");

        /// <summary>Pictures.</summary>
        public static readonly Guid FOLDERTYPEID_Pictures = new Guid("{b3690e58-e961-423b-b687-386ebfd83239}");

        /// <summary>Music.</summary>
        public static readonly Guid FOLDERTYPEID_Music = new Guid("{94d6ddcc-4a68-4175-a374-bd584a510b78}");

        /// <summary>Videos.</summary>
        public static readonly Guid FOLDERTYPEID_Videos = new Guid("{5fa96407-7e77-483c-ac93-691d05850de8}");

        /// <summary>For the users directory.</summary>
        public static readonly Guid FOLDERTYPEID_UserFiles = new Guid("{CD0FC69B-71E2-46e5-9690-5BCD9F57AAB3}");

        /// <summary>For Win7 user libraries folder.</summary>
        public static readonly Guid FOLDERTYPEID_UsersLibraries = new Guid("{C4D98F09-6124-4fe0-9942-826416082DA9}");

        /// <summary>For the other users folder.</summary>
        public static readonly Guid FOLDERTYPEID_OtherUsers = new Guid("{B337FD00-9DD5-4635-A6D4-DA33FD102B7A}");

        /// <summary>For internet publishing folders.</summary>
        public static readonly Guid FOLDERTYPEID_PublishedItems = new Guid("{7F2F5B96-FF74-41da-AFD8-1C78A5F3AEA2}");

        /// <summary>For the mail and news folders.</summary>
        public static readonly Guid FOLDERTYPEID_Communications = new Guid("{91475fe5-586b-4eba-8d75-d17434b8cdf6}");

        /// <summary>For people contacts folders.</summary>
        public static readonly Guid FOLDERTYPEID_Contacts = new Guid("{de2b70ec-9bf7-4a93-bd3d-243f7881d492}");

        /// <summary>For start menu folders.</summary>
        public static readonly Guid FOLDERTYPEID_StartMenu = new Guid("{ef87b4cb-f2ce-4785-8658-4ca6c63e38c6}");

        /// <summary>Recorded TV.</summary>
        public static readonly Guid FOLDERTYPEID_RecordedTV = new Guid("{5557a28f-5da6-4f83-8809-c2c98a11a6fa}");

        /// <summary>Saved games.</summary>
        public static readonly Guid FOLDERTYPEID_SavedGames = new Guid("{d0363307-28cb-4106-9f23-2956e3e5e0e7}");

        /// <summary>OpenSearch results.</summary>
        public static readonly Guid FOLDERTYPEID_OpenSearch = new Guid("{8faf9629-1980-46ff-8023-9dceab9c3ee3}");

        /// <summary>Search connector results.</summary>
        public static readonly Guid FOLDERTYPEID_SearchConnector = new Guid("{982725ee-6f47-479e-b447-812bfa7d2e8f}");

        /// <summary>Account pictures.</summary>
        public static readonly Guid FOLDERTYPEID_AccountPictures = new Guid("{db2a5d8f-06e6-4007-aba6-af877d526ea6}");

        /// <summary>This folder shows Games</summary>
        public static readonly Guid FOLDERTYPEID_Games = new Guid("{b689b0d0-76d3-4cbb-87f7-585d0e0ce070}");

        /// <summary>Control Panel category view.</summary>
        public static readonly Guid FOLDERTYPEID_ControlPanelCategory = new Guid("{de4f0660-fa10-4b8f-a494-068b20b22307}");

        /// <summary>Control Panel classic view.</summary>
        public static readonly Guid FOLDERTYPEID_ControlPanelClassic = new Guid("{0c3794f3-b545-43aa-a329-c37430c58d2a}");

        /// <summary>Printers Folder.</summary>
        public static readonly Guid FOLDERTYPEID_Printers = new Guid("{2c7bbec6-c844-4a0a-91fa-cef6f59cfda1}");

        /// <summary>Recycle Bin.</summary>
        public static readonly Guid FOLDERTYPEID_RecycleBin = new Guid("{d6d9e004-cd87-442b-9d57-5e0aeb4f6f72}");

        /// <summary>Installed programs.</summary>
        public static readonly Guid FOLDERTYPEID_SoftwareExplorer = new Guid("{d674391b-52d9-4e07-834e-67c98610f39d}");

        /// <summary>Compressed folders.</summary>
        public static readonly Guid FOLDERTYPEID_CompressedFolder = new Guid("{80213e82-bcfd-4c4f-8817-bb27601267a9}");

        /// <summary>networks</summary>
        public static readonly Guid FOLDERTYPEID_NetworkExplorer = new Guid("{25CC242B-9A7C-4f51-80E0-7A2928FEBE42}");

        /// <summary>Saved searches.</summary>
        public static readonly Guid FOLDERTYPEID_Searches = new Guid("{0b0ba2e3-405f-415e-a6ee-cad625207853}");

        /// <summary>Search home.</summary>
        public static readonly Guid FOLDERTYPEID_SearchHome = new Guid("{834d8a44-0974-4ed6-866e-f203d80b3810}");

        /// <summary>Generic storage provider folder.</summary>
        public static readonly Guid FOLDERTYPEID_StorageProviderGeneric = new Guid("{4F01EBC5-2385-41f2-A28E-2C5C91FB56E0}");

        /// <summary>Storage provider documents.</summary>
        public static readonly Guid FOLDERTYPEID_StorageProviderDocuments = new Guid("{DD61BD66-70E8-48dd-9655-65C5E1AAC2D1}");

        /// <summary>Storage provider pictures.</summary>
        public static readonly Guid FOLDERTYPEID_StorageProviderPictures = new Guid("{71D642A9-F2B1-42cd-AD92-EB9300C7CC0A}");

        /// <summary>Storage provider music.</summary>
        public static readonly Guid FOLDERTYPEID_StorageProviderMusic = new Guid("{672ECD7E-AF04-4399-875C-0290845B6247}");

        /// <summary>Storage provider videos.</summary>
        public static readonly Guid FOLDERTYPEID_StorageProviderVideos = new Guid("{51294DA1-D7B1-485b-9E9A-17CFFE33E187}");

        /// <summary>Such as user's "home folder"</summary>
        public static readonly Guid FOLDERTYPEID_Home = new Guid("{24ccb8a6-c45a-477d-b940-3382b9225668}");
    }
}
