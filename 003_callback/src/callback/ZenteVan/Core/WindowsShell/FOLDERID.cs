using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>GUIDs by which the per-user and common shell folders are known.</summary>
    public static class FOLDERID
    {
        /// <summary>
        /// Saved Games
        /// {4c5c32ff-bb9d-43b0-b5b4-2d72e54eaaa4}
        /// </summary>
        public static readonly Guid FOLDERID_SavedGames = new Guid("4c5c32ff-bb9d-43b0-b5b4-2d72e54eaaa4");

        /// <summary>
        /// Common Files folder under the Program Files directory that matches the bitness of the
        /// calling process.
        /// </summary>
        public static readonly Guid FOLDERID_ProgramFilesCommon = new Guid("f7f1ed05-9f6d-47a2-aaae-29d317c6f066");
        /// <summary>
        /// Per-user counterpart of the common Common Files folder. It is resolved per user, not per
        /// machine.
        /// </summary>
        public static readonly Guid FOLDERID_UserProgramFilesCommon = new Guid("bcbd3057-ca5c-4622-b42d-bc56db0ae516");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Templates.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Templates.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Templates = new Guid("a63293e8-664e-48db-a079-df759e0509f7");

        /// <summary>
        /// Libraries
        /// {A302545D-DEFF-464B-ABE8-61C8648D939B}
        /// </summary>
        public static readonly Guid FOLDERID_UsersLibraries = new Guid("a302545d-deff-464b-abe8-61c8648d939b");

        /// <summary>
        /// Screenshots
        /// Default: %USERPROFILE%\Pictures\Screenshots
        /// {B7BEDE81-DF94-4682-A7D8-57A52620B86F}
        /// </summary>
        public static readonly Guid FOLDERID_Screenshots = new Guid("b7bede81-df94-4682-a7d8-57a52620b86f");

        /// <summary>
        /// The file-system Desktop of the current user. This is not the virtual namespace root that
        /// the shell also calls the desktop.
        /// </summary>
        public static readonly Guid FOLDERID_Desktop = new Guid("b4bfcc3a-db2c-424c-b029-7fe99a87c641");
        /// <summary>
        /// Documents folder inside the roaming application data tree. It is a different known
        /// folder from FOLDERID_Documents.
        /// </summary>
        public static readonly Guid FOLDERID_AppDataDocuments = new Guid("7be16610-1f7f-44ac-bff0-83e15f2ffca1");
        /// <summary>
        /// Same GUID as FOLDERID_OneDrive further down, so a lookup by GUID cannot tell these two
        /// fields apart. Either name resolves to the same known folder.
        /// </summary>
        public static readonly Guid FOLDERID_SkyDrive = new Guid("a52bba46-e9e1-435f-b3d9-28daa648c0f6");
        /// <summary>
        /// Parent folder that holds every user profile.
        /// </summary>
        public static readonly Guid FOLDERID_UserProfiles = new Guid("0762d272-c50a-4bb0-a382-697dcd729b80");

        /// <summary>
        /// AccountPictures
        /// {008ca0b1-55b4-4c56-b8a8-4de4b299d3be}
        /// Default: %APPDATA%\Microsoft\Windows\AccountPictures
        /// </summary>
        public static readonly Guid FOLDERID_AccountPictures = new Guid("008ca0b1-55b4-4c56-b8a8-4de4b299d3be");

        /// <summary>
        /// Holds shortcuts that the system creates implicitly for applications.
        /// </summary>
        public static readonly Guid FOLDERID_ImplicitAppShortcuts = new Guid("bcb5256f-79f6-4cee-b725-dc34e402fd46");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Links.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\Links.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Links = new Guid("bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968");

        /// <summary>
        /// Virtual search folder. It has no fixed file-system path.
        /// </summary>
        public static readonly Guid FOLDERID_SEARCH_MAPI = new Guid("98ec0e18-2098-4d44-8644-66979315a281");
        /// <summary>
        /// Library, not a plain folder. Compare with FOLDERID_Music, which is the physical Music
        /// folder.
        /// </summary>
        public static readonly Guid FOLDERID_MusicLibrary = new Guid("2112ab0a-c86a-4ffe-a368-0de96e47012e");
        /// <summary>
        /// Per-user game tasks. FOLDERID_PublicGameTasks is the shared counterpart.
        /// </summary>
        public static readonly Guid FOLDERID_GameTasks = new Guid("054fae61-4dd8-4787-80b6-090220c4b700");
        /// <summary>
        /// Physical per-user Music folder. FOLDERID_PublicMusic is the shared counterpart.
        /// </summary>
        public static readonly Guid FOLDERID_Music = new Guid("4bd8d571-6d19-48d3-be97-422220080e43");
        public static readonly Guid FOLDERID_PublicMusic = new Guid("3214fab5-9757-4298-bb61-92a9deaa44ff");
        /// <summary>
        /// Virtual HomeGroup root. FOLDERID_HomeGroupCurrentUser names the current user's node
        /// under it.
        /// </summary>
        public static readonly Guid FOLDERID_HomeGroup = new Guid("52528a6b-b9e3-4add-b60d-588c2dba842d");
        /// <summary>
        /// Roaming Tiles holds tile data. FOLDERID_RoamedTileImages is a separate known folder for
        /// the images.
        /// </summary>
        public static readonly Guid FOLDERID_RoamingTiles = new Guid("00bcfc5a-ed94-4e48-96a1-3f6217f21990");
        /// <summary>
        /// Shortcuts the user has pinned.
        /// </summary>
        public static readonly Guid FOLDERID_UserPinned = new Guid("9e3995ab-1f9c-4f13-b827-48b24b6c7174");

        /// <summary>
        /// {D20BEEC4-5CA8-4905-AE3B-BF251EA09B53}
        /// </summary>
        public static readonly Guid FOLDERID_NetworkFolder = new Guid("d20beec4-5ca8-4905-ae3b-bf251ea09b53");
        /// <summary>
        /// Shared libraries folder. FOLDERID_UsersLibraries and FOLDERID_Libraries are the per-user
        /// forms.
        /// </summary>
        public static readonly Guid FOLDERID_PublicLibraries = new Guid("48daf80b-e6cf-4f4e-b800-0e69d84ee384");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\PrintHood.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Printer Shortcuts.</para>
        /// </summary>
        public static readonly Guid FOLDERID_PrintHood = new Guid("9274bd8d-cfd1-41c3-b35e-b13f55a758f4");

        /// <summary>
        /// CurrentAppMods
        /// {3db40b20-2a30-4dbe-917e-771dd21dd099}
        /// </summary>
        public static readonly Guid FOLDERID_CurrentAppMods = new Guid("3db40b20-2a30-4dbe-917e-771dd21dd099");

        /// <summary>
        /// {8983036C-27C0-404B-8F08-102D10DCFD74}
        /// </summary>
        public static readonly Guid FOLDERID_SendTo = new Guid("8983036c-27c0-404b-8f08-102d10dcfd74");

        /// <summary>
        /// <para>Windows Vista and later  %windir%\Fonts.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Fonts = new Guid("fd228cb7-ae11-4ae3-864c-16f3910ab8fe");
        /// <summary>
        /// 32-bit Program Files. On a 32-bit system it resolves to the same path as
        /// FOLDERID_ProgramFiles.
        /// </summary>
        public static readonly Guid FOLDERID_ProgramFilesX86 = new Guid("7c5a40ef-a0fb-4bfc-874a-c0f2e0b9fa8e");
        /// <summary>
        /// Virtual Applications folder. It has no file-system path, so path-based APIs cannot
        /// resolve it.
        /// </summary>
        public static readonly Guid FOLDERID_AppsFolder = new Guid("1e87508d-89c2-42f0-8a7e-645a0f50ca58");
        /// <summary>
        /// Physical Documents folder. FOLDERID_DocumentsLibrary names the library that includes it.
        /// </summary>
        public static readonly Guid FOLDERID_Documents = new Guid("fdd39ad0-238f-46af-adb4-6c85480369c7");
        /// <summary>
        /// 32-bit Common Files folder, the counterpart of FOLDERID_ProgramFilesCommonX64.
        /// </summary>
        public static readonly Guid FOLDERID_ProgramFilesCommonX86 = new Guid("de974d24-d9c6-4d3e-bf91-f4455120b917");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\All Users\Start Menu.</para>
        /// <para>Windows Vista and later  C:\ProgramData\Microsoft\Windows\Start Menu.</para>
        /// </summary>
        public static readonly Guid FOLDERID_CommonStartMenu = new Guid("a4115719-d62e-491d-aa7c-e74b8be3b067");
        /// <summary>
        /// Physical Pictures folder. FOLDERID_PicturesLibrary is the library form.
        /// </summary>
        public static readonly Guid FOLDERID_Pictures = new Guid("33e28130-4e1e-4676-835a-98395c3bc3bb");
        /// <summary>
        /// Virtual Internet folder with no file-system path.
        /// </summary>
        public static readonly Guid FOLDERID_InternetFolder = new Guid("4d9f7874-4e0c-4904-967b-40b0d20c3e4b");
        /// <summary>
        /// Holds original copies of edited images.
        /// </summary>
        public static readonly Guid FOLDERID_OriginalImages = new Guid("2c36c0aa-5812-4b87-bfd0-4cd0dfb19b39");
        /// <summary>
        /// Virtual folder that lists sync results.
        /// </summary>
        public static readonly Guid FOLDERID_SyncResultsFolder = new Guid("289a9a43-be44-4057-a41b-587a76d7e7f9");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Start Menu\Programs\Startup.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Startup = new Guid("b97d20bb-f46a-4c97-ba10-5e3608430854");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Start Menu.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Start Menu.</para>
        /// </summary>
        public static readonly Guid FOLDERID_StartMenu = new Guid("625b53c3-ab48-4ec1-ba1f-a1ef4146fc19");

        /// <summary>
        /// {9E52AB10-F80D-49DF-ACB8-4330F5687855}
        /// </summary>
        public static readonly Guid FOLDERID_CDBurning = new Guid("9e52ab10-f80d-49df-acb8-4330f5687855");

        /// <summary>
        /// SavedPicturesLibrary
        /// {E25B5812-BE88-4bd9-94B0-29233477B6C3}
        /// </summary>
        public static readonly Guid FOLDERID_SavedPicturesLibrary = new Guid("e25b5812-be88-4bd9-94b0-29233477b6c3");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Windows\SysWOW64.</para>
        /// </summary>
        public static readonly Guid FOLDERID_SystemX86 = new Guid("d65231b0-b2f1-4857-a4ce-a8e7c6ea7d27");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Application Data\Microsoft\Internet Explorer\Quick Launch.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Internet Explorer\Quick Launch.</para>
        /// </summary>
        public static readonly Guid FOLDERID_QuickLaunch = new Guid("52a4f021-7b75-48a9-9f6b-4b87a210bc8f");
        /// <summary>
        /// Per-user Program Files. It does not depend on process bitness, unlike
        /// FOLDERID_ProgramFilesX86.
        /// </summary>
        public static readonly Guid FOLDERID_UserProgramFiles = new Guid("5cd7aee2-2219-4a67-b85d-6c9ce15660cb");
        /// <summary>
        /// System resource directory. FOLDERID_LocalizedResourcesDir is its localized counterpart.
        /// </summary>
        public static readonly Guid FOLDERID_ResourceDir = new Guid("8ad10c31-2adb-4296-a8f7-e4701232c972");
        /// <summary>
        /// Development files folder.
        /// </summary>
        public static readonly Guid FOLDERID_DevelopmentFiles = new Guid("dbe8e08e-3053-4bbc-b183-2a7b2b191e59");

        /// <summary>
        /// {82A5EA35-D9CD-47C5-9629-E15D2F714E6E}
        /// </summary>
        public static readonly Guid FOLDERID_CommonStartup = new Guid("82a5ea35-d9cd-47c5-9629-e15d2f714e6e");

        /// <summary>
        /// AllAppMods
        /// {7ad67899-66af-43ba-9156-6aad42e6c596}
        /// </summary>
        public static readonly Guid FOLDERID_AllAppMods = new Guid("7ad67899-66af-43ba-9156-6aad42e6c596");

        /// <summary>
        /// Physical Videos folder. FOLDERID_VideosLibrary is the library form.
        /// </summary>
        public static readonly Guid FOLDERID_Videos = new Guid("18989b1d-99b5-455b-841c-ab7c74e4ddfc");

        /// <summary>
        /// {E555AB60-153B-4D17-9F04-A5FE99FC15EC}
        /// </summary>
        public static readonly Guid FOLDERID_PublicRingtones = new Guid("e555ab60-153b-4d17-9f04-a5fe99fc15ec");

        /// <summary>
        /// Captures folder for applications.
        /// </summary>
        public static readonly Guid FOLDERID_AppCaptures = new Guid("edc0fe71-98d8-4f4a-b920-c8dc133cb165");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Start Menu\Programs.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Start Menu\Programs.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Programs = new Guid("a77f5d77-2e2b-44c3-a6a2-aba601054a51");
        /// <summary>
        /// Recorded calls folder.
        /// </summary>
        public static readonly Guid FOLDERID_RecordedCalls = new Guid("2f8b40c2-83ed-48ee-b383-a1f157ec6f9a");

        /// <summary>
        /// CommonStartMenuPlaces
        /// {A440879F-87A0-4F7D-B700-0207B966194A}
        /// </summary>
        public static readonly Guid FOLDERID_CommonStartMenuPlaces = new Guid("a440879f-87a0-4f7d-b700-0207b966194a");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\Searches.</para>
        /// </summary>
        public static readonly Guid FOLDERID_SavedSearches = new Guid("7d1d3a04-debb-4115-95cf-2f29da2920da");
        /// <summary>
        /// Virtual Add New Programs folder in Control Panel with no file-system path.
        /// </summary>
        public static readonly Guid FOLDERID_AddNewPrograms = new Guid("de61d971-5ebc-4f02-a3a9-6c82895e5c04");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\LocalLow.</para>
        /// </summary>
        public static readonly Guid FOLDERID_LocalAppDataLow = new Guid("a520a1a4-1780-4ff6-bd18-167343c5af16");

        /// <summary>
        /// {A52BBA46-E9E1-435F-B3D9-28DAA648C0F6}
        /// </summary>
        public static readonly Guid FOLDERID_OneDrive = new Guid("a52bba46-e9e1-435f-b3d9-28daa648c0f6");

        /// <summary>
        /// VideosLibrary
        /// {491E922F-5643-4af4-A7EB-4E7A138D8174}
        /// Default: %AppData%\Microsoft\Windows\Libraries
        /// </summary>
        public static readonly Guid FOLDERID_VideosLibrary = new Guid("491e922f-5643-4af4-a7eb-4e7a138d8174");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\NetHood.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Network Shortcuts.</para>
        /// </summary>
        public static readonly Guid FOLDERID_NetHood = new Guid("c5abbf53-e17f-4121-8900-86626fc2c973");

        /// <summary>
        /// {D9DC8A3B-B784-432E-A781-5A1130A75963}
        /// </summary>
        public static readonly Guid FOLDERID_History = new Guid("d9dc8a3b-b784-432e-a781-5a1130a75963");

        /// <summary>
        /// {EE32E446-31CA-4ABA-814F-A5EBD2FD6D5E}
        /// </summary>
        public static readonly Guid FOLDERID_SEARCH_CSC = new Guid("ee32e446-31ca-4aba-814f-a5ebd2fd6d5e");
        /// <summary>
        /// Windows installation directory. FOLDERID_System and FOLDERID_SystemX86 lie beneath it.
        /// </summary>
        public static readonly Guid FOLDERID_Windows = new Guid("f38bf404-1d43-42f2-9305-67de0b28fc23");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\All Users\Templates.</para>
        /// <para>Windows Vista and later  C:\ProgramData\Microsoft\Windows\Templates.</para>
        /// </summary>
        public static readonly Guid FOLDERID_CommonTemplates = new Guid("b94237e7-57ac-4347-9151-b08c6c32d1f7");

        /// <summary>
        /// {9B74B6A3-0DFD-4F11-9E78-5F7800F2E772}
        /// </summary>
        public static readonly Guid FOLDERID_HomeGroupCurrentUser = new Guid("9b74b6a3-0dfd-4f11-9e78-5f7800f2e772");

        /// <summary>
        /// <para>Windows XP  Unsupported.</para>
        /// <para>Windows Vista and later  %SYS DRV%\Users\%USERNAME%\Pictures.</para>
        /// </summary>
        public static readonly Guid FOLDERID_LocalPictures = new Guid("0ddd015d-b06c-45d5-8c4c-f59713854639");

        /// <summary>
        /// SyncManagerFolder
        /// {43668BF8-C14E-49B2-97C9-747784D784B7}
        /// </summary>
        public static readonly Guid FOLDERID_SyncManagerFolder = new Guid("43668bf8-c14e-49b2-97c9-747784d784b7");

        /// <summary>
        /// SyncSetupFolder
        /// {0F214138-B1D3-4a90-BBA9-27CBC0C5389A}
        /// </summary>
        public static readonly Guid FOLDERID_SyncSetupFolder = new Guid("0f214138-b1d3-4a90-bba9-27cbc0c5389a");

        /// <summary>
        /// PicturesLibrary
        /// {A990AE9F-A03B-4E80-94BC-9912D7504104}
        /// </summary>
        public static readonly Guid FOLDERID_PicturesLibrary = new Guid("a990ae9f-a03b-4e80-94bc-9912d7504104");
        /// <summary>
        /// Per-user Downloads. FOLDERID_PublicDownloads is shared, and FOLDERID_LocalDownloads is
        /// the local form.
        /// </summary>
        public static readonly Guid FOLDERID_Downloads = new Guid("374de290-123f-4565-9164-39c4925e467b");

        /// <summary>
        /// ControlPanelFolder
        /// {82A74AEB-AEB4-465C-A014-D097EE346D63}
        /// </summary>
        public static readonly Guid FOLDERID_ControlPanelFolder = new Guid("82a74aeb-aeb4-465c-a014-d097ee346d63");
        /// <summary>
        /// 64-bit Common Files folder. Only 64-bit Windows has this folder.
        /// </summary>
        public static readonly Guid FOLDERID_ProgramFilesCommonX64 = new Guid("6365d5a7-0f0d-45e5-87f6-0da56b6a4f7d");
        /// <summary>
        /// Shared Downloads folder under the Public profile.
        /// </summary>
        public static readonly Guid FOLDERID_PublicDownloads = new Guid("3d644c9b-1fb8-4f30-9b45-f670235f79c0");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Playlists.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\My Playlists.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Playlists = new Guid("de92c1c7-837f-4f69-a3bb-86e631204a23");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  %SKYDRIVE%\Pictures\Camera Roll.</para>
        /// </summary>
        public static readonly Guid FOLDERID_SkyDriveCameraRoll = new Guid("767e6811-49cb-4273-87c2-20f355e1085b");
        /// <summary>
        /// Local form of Documents, kept separate from FOLDERID_Documents.
        /// </summary>
        public static readonly Guid FOLDERID_LocalDocuments = new Guid("f42ee2d3-909f-4907-8871-4c22fc0bf756");
        /// <summary>
        /// Sample pictures folder.
        /// </summary>
        public static readonly Guid FOLDERID_SamplePictures = new Guid("c4900540-2379-4c75-844b-64e6faf8716b");
        /// <summary>
        /// Shared game tasks, the counterpart of FOLDERID_GameTasks.
        /// </summary>
        public static readonly Guid FOLDERID_PublicGameTasks = new Guid("debf2536-e1a8-4c59-b6a2-414586476aea");

        /// <summary>
        /// PublicUserTiles
        /// {0482af6c-08f1-4c34-8c90-e17ec98b1e17}
        /// </summary>
        public static readonly Guid FOLDERID_PublicUserTiles = new Guid("0482af6c-08f1-4c34-8c90-e17ec98b1e17");
        /// <summary>
        /// 3D Objects folder in the user profile.
        /// </summary>
        public static readonly Guid FOLDERID_Objects3D = new Guid("31c0dd25-9439-4f12-bf41-7ff4eda38722");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Local\Microsoft\Windows\ConnectedSearch\History.</para>
        /// </summary>
        public static readonly Guid FOLDERID_SearchHistory = new Guid("0d4c3db6-03a3-462f-a0e6-08924c41b5d4");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\Contacts.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Contacts = new Guid("56784854-c6cb-462b-8169-88e350acb882");
        /// <summary>
        /// Virtual Control Panel folder for changing or removing programs, with no file-system
        /// path.
        /// </summary>
        public static readonly Guid FOLDERID_ChangeRemovePrograms = new Guid("df7266ac-9274-4867-8d55-3bd661de872d");
        /// <summary>
        /// Root of the current user's profile. Most per-user folders in this class lie beneath it.
        /// </summary>
        public static readonly Guid FOLDERID_Profile = new Guid("5e6c858f-0e22-4760-9afe-ea3317b67173");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\All Users\Start Menu\Programs.</para>
        /// <para>Windows Vista and later  C:\ProgramData\Microsoft\Windows\Start Menu\Programs.</para>
        /// </summary>
        public static readonly Guid FOLDERID_CommonPrograms = new Guid("0139d44e-6afe-49f2-8690-3dafcae6ffb8");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Desktop.</para>
        /// </summary>
        public static readonly Guid FOLDERID_AppDataDesktop = new Guid("b2c5e279-7add-439f-b28c-c41fe1bbf672");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Favorites.</para>
        /// </summary>
        public static readonly Guid FOLDERID_AppDataFavorites = new Guid("7cfbefbc-de1f-45aa-b843-a542ac536cc9");

        /// <summary>
        /// LocalDownloads
        /// {7d83ee9b-2244-4e70-b1f5-5393042af1e4}
        /// Default: %USERPROFILE%\Downloads
        /// </summary>
        public static readonly Guid FOLDERID_LocalDownloads = new Guid("7d83ee9b-2244-4e70-b1f5-5393042af1e4");

        /// <summary>
        /// {F3CE0F7C-4901-4ACC-8648-D5D44B04EF8F}
        /// </summary>
        public static readonly Guid FOLDERID_UsersFiles = new Guid("f3ce0f7c-4901-4acc-8648-d5d44b04ef8f");
        /// <summary>
        /// Virtual Recycle Bin folder. It merges per-volume storage, so it has no single path.
        /// </summary>
        public static readonly Guid FOLDERID_RecycleBinFolder = new Guid("b7534046-3ecb-4c18-be4e-64cd4cb7d6ac");

        /// <summary>
        /// LocalVideos
        /// {35286a68-3c57-41a1-bbb1-0eae73d76c95}
        /// Default: %USERPROFILE%\Videos
        /// </summary>
        public static readonly Guid FOLDERID_LocalVideos = new Guid("35286a68-3c57-41a1-bbb1-0eae73d76c95");

        /// <summary>
        /// {D0384E7D-BAC3-4797-8F14-CBA229B392B5}
        /// </summary>
        public static readonly Guid FOLDERID_CommonAdminTools = new Guid("d0384e7d-bac3-4797-8f14-cba229b392b5");

        /// <summary>
        /// PhotoAlbums
        /// {69D2CF90-FC33-4FB7-9A0C-EBB0F0FCB43C}
        /// </summary>
        public static readonly Guid FOLDERID_PhotoAlbums = new Guid("69d2cf90-fc33-4fb7-9a0c-ebb0f0fcb43c");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Start Menu\Programs\Administrative Tools.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Administrative Tools.</para>
        /// </summary>
        public static readonly Guid FOLDERID_AdminTools = new Guid("724ef170-a42d-4fef-9f26-b60e846fba4f");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\ProgramData.</para>
        /// </summary>
        public static readonly Guid FOLDERID_AppDataProgramData = new Guid("559d40a3-a036-40fa-af61-84cb430a4d34");

        /// <summary>
        /// Camera Roll
        /// {2B20DF75-1EDA-4039-8097-38798227D5B7}
        /// </summary>
        public static readonly Guid FOLDERID_CameraRollLibrary = new Guid("2b20df75-1eda-4039-8097-38798227d5b7");

        /// <summary>
        /// {2B0F765D-C0E9-4171-908E-08A611B84FF6}
        /// </summary>
        public static readonly Guid FOLDERID_Cookies = new Guid("2b0f765d-c0e9-4171-908e-08a611b84ff6");

        /// <summary>
        /// PublicDesktop
        /// {C4AA340D-F20F-4863-AFEF-F87EF2E6BA25}
        /// Default: C:\Users\Public\Desktop
        /// </summary>
        public static readonly Guid FOLDERID_PublicDesktop = new Guid("c4aa340d-f20f-4863-afef-f87ef2e6ba25");

        /// <summary>
        /// RoamedTileImages
        /// {AAA8D5A5-F1D6-4259-BAA8-78E7EF60835E}
        /// </summary>
        public static readonly Guid FOLDERID_RoamedTileImages = new Guid("aaa8d5a5-f1d6-4259-baa8-78e7ef60835e");

        /// <summary>
        /// <para>Windows XP  Unsupported.</para>
        /// <para>Windows Vista and later  %USERPROFILE%\Music.</para>
        /// </summary>
        public static readonly Guid FOLDERID_LocalMusic = new Guid("a0c69a99-21c8-4671-8703-7934162fcf1d");

        /// <summary>
        /// {62AB5D82-FDC1-4DC3-A9DD-070D1D495D97}
        /// </summary>
        public static readonly Guid FOLDERID_ProgramData = new Guid("62ab5d82-fdc1-4dc3-a9dd-070d1d495d97");

        /// <summary>
        /// DeviceMetadataStore
        /// {5CE4A5E9-E4EB-479D-B89F-130C02886155}
        /// </summary>
        public static readonly Guid FOLDERID_DeviceMetadataStore = new Guid("5ce4a5e9-e4eb-479d-b89f-130c02886155");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  %USERPROFILE%\Pictures\Camera Roll.</para>
        /// </summary>
        public static readonly Guid FOLDERID_CameraRoll = new Guid("ab5fb87b-7ce2-4f83-915d-550846c9537b");

        /// <summary>
        /// {A3918781-E5F2-4890-B3D9-A7E54332328C}
        /// </summary>
        public static readonly Guid FOLDERID_ApplicationShortcuts = new Guid("a3918781-e5f2-4890-b3d9-a7e54332328c");
        /// <summary>
        /// Virtual Printers folder with no file-system path.
        /// </summary>
        public static readonly Guid FOLDERID_PrintersFolder = new Guid("76fc4e2d-d6ad-4519-a663-37bd56068185");

        /// <summary>
        /// <para>Windows Vista and later  C:\Users\Public.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Public = new Guid("dfdf76a2-c82a-4d63-906a-5644ac457385");

        /// <summary>
        /// SkyDriveMusic
        /// {C3F2459E-80D6-45DC-BFEF-1F769F2BE730}
        /// Default: %SKYDRIVE%\Music
        /// </summary>
        public static readonly Guid FOLDERID_SkyDriveMusic = new Guid("c3f2459e-80d6-45dc-bfef-1f769f2be730");

        /// <summary>
        /// SamplePlaylists
        /// {15CA69B3-30EE-49C1-ACE1-6B5EC372AFB5}
        /// Default: C:\Users\Public\Music\Sample Playlists
        /// </summary>
        public static readonly Guid FOLDERID_SamplePlaylists = new Guid("15ca69b3-30ee-49c1-ace1-6b5ec372afb5");

        /// <summary>
        /// {7B396E54-9EC5-4300-BE0A-2482EBAE1A26}
        /// </summary>
        public static readonly Guid FOLDERID_SidebarDefaultParts = new Guid("7b396e54-9ec5-4300-be0a-2482ebae1a26");

        /// <summary>
        /// {A75D362E-50FC-4fb7-AC2C-A8BEAA314493}
        /// </summary>
        public static readonly Guid FOLDERID_SidebarParts = new Guid("a75d362e-50fc-4fb7-ac2c-a8beaa314493");

        /// <summary>
        /// {CAC52C1A-B53D-4edc-92D7-6B2E8AC19434}
        /// </summary>
        public static readonly Guid FOLDERID_Games = new Guid("cac52c1a-b53d-4edc-92d7-6b2e8ac19434");

        /// <summary>
        /// {190337d1-b8ca-4121-a639-6d472d16972a}
        /// </summary>
        public static readonly Guid FOLDERID_SearchHome = new Guid("190337d1-b8ca-4121-a639-6d472d16972a");

        /// <summary>
        /// AppUpdates
        /// {a305ce99-f527-492b-8b1a-7e76fa98d6e4}
        /// </summary>
        public static readonly Guid FOLDERID_AppUpdates = new Guid("a305ce99-f527-492b-8b1a-7e76fa98d6e4");

        /// <summary>
        /// {2A00375E-224C-49DE-B8D1-440DF7EF3DDC}
        /// </summary>
        public static readonly Guid FOLDERID_LocalizedResourcesDir = new Guid("2a00375e-224c-49de-b8d1-440df7ef3ddc");

        /// <summary>
        /// Libraries
        /// {1B3EA5DC-B587-4786-B4EF-BD1DC332AEAE}
        /// Default: %APPDATA%\Microsoft\Windows\Libraries
        /// </summary>
        public static readonly Guid FOLDERID_Libraries = new Guid("1b3ea5dc-b587-4786-b4ef-bd1dc332aeae");

        /// <summary>
        /// {ED4824AF-DCE4-45A8-81E2-FC7965083634}
        /// </summary>
        public static readonly Guid FOLDERID_PublicDocuments = new Guid("ed4824af-dce4-45a8-81e2-fc7965083634");

        /// <summary>
        /// DevicesEverythingFolder
        /// {1C2AC1DC-4358-4b6c-9733-AF21156576F0}
        /// </summary>
        public static readonly Guid FOLDERID_Device = new Guid("1c2ac1dc-4358-4b6c-9733-af21156576f0");

        /// <summary>
        /// DocumentsLibrary
        /// {7b0db17d-9cd2-4a93-9733-46cc89022e7c}
        /// Default: %AppData%\Microsoft\Windows\Libraries
        /// </summary>
        public static readonly Guid FOLDERID_DocumentsLibrary = new Guid("7b0db17d-9cd2-4a93-9733-46cc89022e7c");

        /// <summary>
        /// Ringtones
        /// {C870044B-F49E-4126-A9C3-B52A1FF411E8}
        /// </summary>
        public static readonly Guid FOLDERID_Ringtones = new Guid("c870044b-f49e-4126-a9c3-b52a1ff411e8");

        /// <summary>
        /// {B6EBFB86-6907-413C-9AF7-4FC2ABF07CC5}
        /// </summary>
        public static readonly Guid FOLDERID_PublicPictures = new Guid("b6ebfb86-6907-413c-9af7-4fc2abf07cc5");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Application Data.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Roaming.</para>
        /// </summary>
        public static readonly Guid FOLDERID_RoamingAppData = new Guid("3eb685db-65f9-4cf6-a03a-e3ef65729f3d");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Favorites.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\Favorites.</para>
        /// </summary>
        public static readonly Guid FOLDERID_Favorites = new Guid("1777f761-68ad-4d8a-87bd-30b759fa33dd");

        /// <summary>
        /// ConflictFolder
        /// {4bfefb45-347d-4006-a5be-ac0cb0567192}
        /// </summary>
        public static readonly Guid FOLDERID_ConflictFolder = new Guid("4bfefb45-347d-4006-a5be-ac0cb0567192");

        /// <summary>
        /// ComputerFolder
        /// {0AC0837C-BBF8-452A-850D-79D08E667CA7}
        /// </summary>
        public static readonly Guid FOLDERID_ComputerFolder = new Guid("0ac0837c-bbf8-452a-850d-79d08e667ca7");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Local Settings\Temporary Internet Files.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Local\Microsoft\Windows\Temporary Internet Files.</para>
        /// </summary>
        public static readonly Guid FOLDERID_InternetCache = new Guid("352481e8-33be-4251-ba85-6007caedcf9d");

        /// <summary>
        /// RetailDemo
        /// {12D4C69E-24AD-4923-BE19-31321C43A767}
        /// </summary>
        public static readonly Guid FOLDERID_RetailDemo = new Guid("12d4c69e-24ad-4923-be19-31321c43a767");

        /// <summary>
        /// {AE50C081-EBD2-438A-8655-8A092E34987A}
        /// </summary>
        public static readonly Guid FOLDERID_Recent = new Guid("ae50c081-ebd2-438a-8655-8a092e34987a");

        /// <summary>
        /// SavedPictures
        /// {3B193882-D3AD-4eab-965A-69829D1FB59F}
        /// Default: %USERPROFILE%\Pictures\Saved Pictures
        /// </summary>
        public static readonly Guid FOLDERID_SavedPictures = new Guid("3b193882-d3ad-4eab-965a-69829d1fb59f");

        /// <summary>
        /// RecordedTVLibrary
        /// {1A6FDBA2-F42D-4358-A798-B74D745926C5}
        /// Default: %PUBLIC%\RecordedTV.library-ms
        /// </summary>
        public static readonly Guid FOLDERID_RecordedTVLibrary = new Guid("1a6fdba2-f42d-4358-a798-b74d745926c5");

        /// <summary>
        /// SkyDrivePictures
        /// {339719B5-8C47-4894-94C2-D8F77ADD44A6}
        /// </summary>
        public static readonly Guid FOLDERID_SkyDrivePictures = new Guid("339719b5-8c47-4894-94c2-d8f77add44a6");

        /// <summary>
        /// {7E636BFE-DFA9-4D5E-B456-D7B39851D8A9}
        /// </summary>
        public static readonly Guid FOLDERID_SearchTemplates = new Guid("7e636bfe-dfa9-4d5e-b456-d7b39851d8a9");

        /// <summary>
        /// PublicVideos
        /// {2400183A-6185-49FB-A2D8-4A392A602BA3}
        /// Default: C:\Users\Public\Videos
        /// </summary>
        public static readonly Guid FOLDERID_PublicVideos = new Guid("2400183a-6185-49fb-a2d8-4a392a602ba3");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  C:\ProgramData\Microsoft\Windows\Start Menu\Programs (All Users).</para>
        /// </summary>
        public static readonly Guid FOLDERID_StartMenuAllPrograms = new Guid("f26305ef-6948-40b9-b255-81453d09c785");
        /// <summary>
        /// Common folder for OEM links.
        /// </summary>
        public static readonly Guid FOLDERID_CommonOEMLinks = new Guid("c1bae2d0-10df-4334-bedd-7aa20b227a9d");
        /// <summary>
        /// Program Files for the bitness of the calling process. FOLDERID_ProgramFilesX86 and
        /// FOLDERID_ProgramFilesX64 name each bitness explicitly.
        /// </summary>
        public static readonly Guid FOLDERID_ProgramFiles = new Guid("905e63b6-c1bf-494e-b29c-65b732d3d21a");

        /// <summary>
        /// SampleVideos
        /// {859EAD94-2E85-48AD-A71A-0969CB56A6CD}
        /// Default: C:\Users\Public\Videos\Sample Videos
        /// </summary>
        public static readonly Guid FOLDERID_SampleVideos = new Guid("859ead94-2e85-48ad-a71a-0969cb56a6cd");

        /// <summary>
        /// SampleMusic
        /// {B250C668-F57D-4EE1-A63C-290EE7D1AA1F}
        /// Default: C:\Users\Public\Music\Sample Music
        /// </summary>
        public static readonly Guid FOLDERID_SampleMusic = new Guid("b250c668-f57d-4ee1-a63c-290ee7d1aa1f");

        /// <summary>
        /// SkyDriveDocuments
        /// {24D89E24-2F19-4534-9DDE-6A6671FBB8FE}
        /// </summary>
        public static readonly Guid FOLDERID_SkyDriveDocuments = new Guid("24d89e24-2f19-4534-9dde-6a6671fbb8fe");

        /// <summary>
        /// <para>Windows XP  Not applicable.</para>
        /// <para>Windows Vista and later  \Program Files on 64-bit systems.</para>
        /// </summary>
        public static readonly Guid FOLDERID_ProgramFilesX64 = new Guid("6d809377-6af0-444b-8957-a3773f02200e");

        /// <summary>
        /// {6F0CD92B-2E97-45D1-88FF-B0D186B8DEDD}
        /// </summary>
        public static readonly Guid FOLDERID_ConnectionsFolder = new Guid("6f0cd92b-2e97-45d1-88ff-b0d186b8dedd");

        /// <summary>
        /// <para>Windows XP  C:\Documents and Settings\{UserName}\Local Settings\Application Data.</para>
        /// <para>Windows Vista and later  C:\Users\{UserName}\AppData\Local.</para>
        /// </summary>
        public static readonly Guid FOLDERID_LocalAppData = new Guid("f1b32785-6fba-4fcf-9d55-7b8e7f157091");

        /// <summary>
        /// <para>Windows XP  C:\Windows\System32.</para>
        /// <para>Windows Vista and later  C:\Windows\system32.</para>
        /// </summary>
        public static readonly Guid FOLDERID_System = new Guid("1ac14e77-02e7-4e5d-b744-2eb1ae5198b7");
    }
}
