/*
 * Collects lowercase kind names as string constants, so callers compare against one shared
 * spelling instead of repeating literals.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    public static class KIND
    {
        /// <summary>
        /// Because these are const, their values are copied into each calling assembly at compile
        /// time, so changing one requires rebuilding those callers.
        /// </summary>
        public const string KIND_CALENDAR = "calendar";
        public const string KIND_COMMUNICATION = "communication";
        public const string KIND_CONTACT = "contact";
        public const string KIND_DOCUMENT = "document";
        public const string KIND_EMAIL = "email";
        public const string KIND_FEED = "feed";
        public const string KIND_FOLDER = "folder";
        public const string KIND_GAME = "game";
        public const string KIND_INSTANTMESSAGE = "instantmessage";
        public const string KIND_JOURNAL = "journal";
        public const string KIND_LINK = "link";
        public const string KIND_MOVIE = "movie";
        public const string KIND_MUSIC = "music";
        public const string KIND_NOTE = "note";
        public const string KIND_PICTURE = "picture";
        public const string KIND_PLAYLIST = "playlist";
        public const string KIND_PROGRAM = "program";
        public const string KIND_RECORDEDTV = "recordedtv";
        public const string KIND_SEARCHFOLDER = "searchfolder";
        public const string KIND_TASK = "task";
        public const string KIND_VIDEO = "video";
        public const string KIND_WEBHISTORY = "webhistory";
        /// <summary>
        /// An ordinary entry like the others; nothing in this class maps unmatched strings to it.
        /// </summary>
        public const string KIND_UNKNOWN = "unknown";
    }
}
