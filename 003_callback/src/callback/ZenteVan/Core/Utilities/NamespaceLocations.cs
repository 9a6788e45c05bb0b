/*
 * Supplies string names for shell and known-folder locations as public constants in a static
 * class. The class does no lookup; each constant only names a location. Every value but one equals
 * its member name. Because the values are const, each one is copied into callers at compile time,
 * so changing a value means rebuilding those callers.
 */
namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Because these are const strings, they can be used in switch case labels and attribute
    /// arguments, where a static readonly field would not compile.
    /// </summary>
    public static class NamespaceLocations
    {
        /// <summary>
        /// The first fifteen constants, AppLocations through UsersLibraries, form a separate group
        /// ahead of the alphabetical run that starts at AccountPictures.
        /// </summary>
        public const string AppLocations = "AppLocations";
        public const string CommonPlaces = "CommonPlaces";
        public const string ControlPanel = "ControlPanel";
        public const string Desktop = "Desktop";
        public const string FontsFolder = "FontsFolder";
        public const string HomeFolderDesktop = "HomeFolderDesktop";
        public const string HomeFolderMobile = "HomeFolderMobile";
        public const string MyComputer = "MyComputer";
        public const string NetworkNeighborhood = "NetworkNeighborhood";
        /// <summary>
        /// This is the only value that differs from its name: a path beneath NetworkNeighborhood.
        /// It is written with an escaped backslash, so the runtime string holds a single backslash
        /// between the two parts.
        /// </summary>
        public const string EntireNetwork = "NetworkNeighborhood\\EntireNetwork";
        public const string PrintersAndFaxes = "PrintersAndFaxes";
        public const string PublishedItems = "PublishedItems";
        public const string RemoteComputer = "RemoteComputer";
        public const string UsersFiles = "UsersFiles";
        public const string UsersLibraries = "UsersLibraries";
        /// <summary>
        /// From here to Windows, the 113 names run in case-insensitive alphabetical order. Keeping
        /// new entries in place makes duplicates easy to spot, since the compiler rejects a
        /// duplicate member name but not a duplicate value.
        /// </summary>
        public const string AccountPictures = "AccountPictures";
        public const string AddNewPrograms = "AddNewPrograms";
        public const string AdminTools = "AdminTools";
        public const string AppDataDesktop = "AppDataDesktop";
        public const string AppDataDocuments = "AppDataDocuments";
        public const string AppDataFavorites = "AppDataFavorites";
        public const string AppDataProgramData = "AppDataProgramData";
        public const string ApplicationShortcuts = "ApplicationShortcuts";
        public const string AppsFolder = "AppsFolder";
        public const string AppUpdates = "AppUpdates";
        public const string CameraRoll = "CameraRoll";
        public const string CDBurning = "CDBurning";
        public const string CommonAdminTools = "CommonAdminTools";
        public const string CommonOEMLinks = "CommonOEMLinks";
        public const string CommonPrograms = "CommonPrograms";
        public const string CommonStartMenu = "CommonStartMenu";
        public const string CommonStartup = "CommonStartup";
        public const string CommonTemplates = "CommonTemplates";
        public const string ConflictFolder = "ConflictFolder";
        public const string ConnectionsFolder = "ConnectionsFolder";
        public const string Contacts = "Contacts";
        public const string Cookies = "Cookies";
        public const string DeviceMetadataStore = "DeviceMetadataStore";
        public const string Documents = "Documents";
        /// <summary>
        /// Plain folder names and their Library variants, such as Documents and DocumentsLibrary,
        /// are separate strings and never compare equal.
        /// </summary>
        public const string DocumentsLibrary = "DocumentsLibrary";
        public const string Downloads = "Downloads";
        public const string Favorites = "Favorites";
        public const string GameTasks = "GameTasks";
        public const string History = "History";
        public const string HomeGroup = "HomeGroup";
        public const string HomeGroupCurrentUser = "HomeGroupCurrentUser";
        public const string ImplicitAppShortcuts = "ImplicitAppShortcuts";
        public const string InternetCache = "InternetCache";
        public const string InternetFolder = "InternetFolder";
        public const string Libraries = "Libraries";
        public const string Links = "Links";
        public const string LocalAppData = "LocalAppData";
        public const string LocalAppDataLow = "LocalAppDataLow";
        public const string LocalizedResourcesDir = "LocalizedResourcesDir";
        public const string Music = "Music";
        public const string MusicLibrary = "MusicLibrary";
        public const string Objects3D = "Objects3D";
        public const string OriginalImages = "OriginalImages";
        public const string PhotoAlbums = "PhotoAlbums";
        public const string Pictures = "Pictures";
        public const string PicturesLibrary = "PicturesLibrary";
        public const string Playlists = "Playlists";
        public const string PrintHood = "PrintHood";
        public const string Profile = "Profile";
        public const string ProgramData = "ProgramData";
        /// <summary>
        /// ProgramFiles and ProgramFilesCommon each come in unsuffixed, X64 and X86 forms; the
        /// suffix is part of the string, so the three forms are distinct values.
        /// </summary>
        public const string ProgramFiles = "ProgramFiles";
        public const string ProgramFilesCommon = "ProgramFilesCommon";
        public const string ProgramFilesCommonX64 = "ProgramFilesCommonX64";
        public const string ProgramFilesCommonX86 = "ProgramFilesCommonX86";
        public const string ProgramFilesX64 = "ProgramFilesX64";
        public const string ProgramFilesX86 = "ProgramFilesX86";
        public const string Programs = "Programs";
        /// <summary>
        /// Public-prefixed names are distinct from their unprefixed counterparts, for example
        /// PublicDocuments versus Documents.
        /// </summary>
        public const string Public = "Public";
        public const string PublicDesktop = "PublicDesktop";
        public const string PublicDocuments = "PublicDocuments";
        public const string PublicDownloads = "PublicDownloads";
        public const string PublicGameTasks = "PublicGameTasks";
        public const string PublicLibraries = "PublicLibraries";
        public const string PublicMusic = "PublicMusic";
        public const string PublicPictures = "PublicPictures";
        public const string PublicRingtones = "PublicRingtones";
        public const string PublicUserTiles = "PublicUserTiles";
        public const string PublicVideos = "PublicVideos";
        public const string QuickLaunch = "QuickLaunch";
        public const string Recent = "Recent";
        public const string RecordedTVLibrary = "RecordedTVLibrary";
        public const string RecycleBinFolder = "RecycleBinFolder";
        public const string ResourceDir = "ResourceDir";
        public const string Ringtones = "Ringtones";
        public const string RoamedTileImages = "RoamedTileImages";
        public const string RoamingAppData = "RoamingAppData";
        public const string RoamingTiles = "RoamingTiles";
        public const string SampleMusic = "SampleMusic";
        public const string SamplePictures = "SamplePictures";
        public const string SamplePlaylists = "SamplePlaylists";
        public const string SampleVideos = "SampleVideos";
        public const string SavedGames = "SavedGames";
        public const string SavedPictures = "SavedPictures";
        public const string SavedPicturesLibrary = "SavedPicturesLibrary";
        public const string SavedSearches = "SavedSearches";
        public const string Screenshots = "Screenshots";
        /// <summary>
        /// SEARCH_CSC and SEARCH_MAPI use upper case with underscores, unlike the other names, so
        /// any case-sensitive comparison must match that spelling exactly.
        /// </summary>
        public const string SEARCH_CSC = "SEARCH_CSC";
        public const string SEARCH_MAPI = "SEARCH_MAPI";
        public const string SearchHistory = "SearchHistory";
        public const string SearchHome = "SearchHome";
        public const string SearchTemplates = "SearchTemplates";
        public const string SendTo = "SendTo";
        public const string SidebarDefaultParts = "SidebarDefaultParts";
        public const string SidebarParts = "SidebarParts";
        /// <summary>
        /// Four SkyDrive names: the plain one plus CameraRoll, Documents and Pictures variants,
        /// each distinct from the unprefixed CameraRoll, Documents and Pictures.
        /// </summary>
        public const string SkyDrive = "SkyDrive";
        public const string SkyDriveCameraRoll = "SkyDriveCameraRoll";
        public const string SkyDriveDocuments = "SkyDriveDocuments";
        public const string SkyDrivePictures = "SkyDrivePictures";
        public const string StartMenu = "StartMenu";
        public const string Startup = "Startup";
        public const string SyncManagerFolder = "SyncManagerFolder";
        public const string SyncResultsFolder = "SyncResultsFolder";
        public const string SyncSetupFolder = "SyncSetupFolder";
        /// <summary>
        /// This constant is named System, so inside this class the bare name System refers to the
        /// constant, not the System namespace; write global::System to reach the namespace here.
        /// </summary>
        public const string System = "System";
        public const string SystemX86 = "SystemX86";
        public const string Templates = "Templates";
        public const string UserPinned = "UserPinned";
        public const string UserProfiles = "UserProfiles";
        public const string UserProgramFiles = "UserProgramFiles";
        public const string UserProgramFilesCommon = "UserProgramFilesCommon";
        public const string Videos = "Videos";
        public const string VideosLibrary = "VideosLibrary";
        public const string Windows = "Windows";
    }
}
