using System;

namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <summary>
    /// Represents the Windows property system.
    /// </summary>
    public static partial class System
    {
        /// <summary>
        /// Represents generic properties.
        /// </summary>
        public static partial class Generic
        {
            /// <summary>
            /// A date and time value of the type System.DateTime.
            /// </summary>
            public static PropertyKey DateTime => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 14);

            /// <summary>
            /// A floating point number of the type System.Single.
            /// </summary>
            public static PropertyKey FloatingPoint => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 16);

            /// <summary>
            /// An integer of the type System.Int32.
            /// </summary>
            public static PropertyKey Integer => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 13);

            /// <summary>
            /// A string of the type System.String.
            /// </summary>
            public static PropertyKey String => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 12);
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        public static class History
        {
            /// <summary>
            /// The code page in which the URL is encoded for download.
            /// </summary>
            public static PropertyKey CodePage => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 6);
            /// <summary>
            /// The most recent date and time when the property changed.
            /// </summary>
            public static PropertyKey DateChanged => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 39);
            /// <summary>
            /// The directory under which the downloaded file is to be placed.
            /// </summary>
            public static PropertyKey DownloadLocation => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 10);
            /// <summary>
            /// The optimum download size for the Favorite.
            /// </summary>
            public static PropertyKey DownloadSize => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 11);
            /// <summary>
            /// A signature for the icon of the Favorite.
            /// </summary>
            public static PropertyKey FavoriteIconHash => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 42);
            /// <summary>
            /// The key for the favorite icon in the Favorites Icon Cache.
            /// </summary>
            public static PropertyKey FavoriteIconKey => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 12);
            /// <summary>
            /// The flags.
            /// </summary>
            public static PropertyKey Flags => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 40);
            /// <summary>
            /// The bits of the shortcut icon.
            /// </summary>
            public static PropertyKey IconBits => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 24);
            /// <summary>
            /// The modified date of the preferred icon.
            /// </summary>
            public static PropertyKey IconDate => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 27);
            /// <summary>
            /// An indication that an item is a download from the Internet.
            /// </summary>
            public static PropertyKey IsDownload => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 9);
            /// <summary>
            /// An indication that an item is a Favorite.
            /// </summary>
            public static PropertyKey IsFavorite => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 13);
            /// <summary>
            /// An indication that the item is a feed.
            /// </summary>
            public static PropertyKey IsFeed => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 18);
            /// <summary>
            /// An indication that the item is located in the history list.
            /// </summary>
            public static PropertyKey IsHistory => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 8);
            /// <summary>
            /// An indication that an item is available offline.
            /// </summary>
            public static PropertyKey IsOfflineFavorite => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 14);
            /// <summary>
            /// An indication that an item is pinned to a panel.
            /// </summary>
            public static PropertyKey IsPinnedFavorite => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 15);
            /// <summary>
            /// An indication that the item is located in the root folder in the History view.
            /// </summary>
            public static PropertyKey IsTopLevel => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 17);
            /// <summary>
            /// An indication that the item was typed into the Address Bar.
            /// </summary>
            public static PropertyKey IsTypedUrl => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 16);
            /// <summary>
            /// The keywords.
            /// </summary>
            public static PropertyKey Keywords => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 19);
            /// <summary>
            /// The points required to visit the location of the Favorite.
            /// </summary>
            public static PropertyKey Points => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 28);
            /// <summary>
            /// The number of items in the folder selection.
            /// </summary>
            public static PropertyKey SelectionCount => new PropertyKey(new Guid("1ce0d6bc-536c-4600-b0dd-7e0c66b350d5"), 8);
            /// <summary>
            /// The sessions in which the item was visited.
            /// </summary>
            public static PropertyKey Sessions => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 29);
            /// <summary>
            /// A string containing subscription cookie information.
            /// </summary>
            public static PropertyKey SubscriptionCookie => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 33);
            /// <summary>
            /// The host name of the URL of the history entry.
            /// </summary>
            public static PropertyKey TargetUrlHostName => new PropertyKey(new Guid("1ce0d6bc-536c-4600-b0dd-7e0c66b350d5"), 9);
            /// <summary>
            /// A master bitmask of the installed handlers and updates to the installed handlers for the location of the favorite.
            /// </summary>
            public static PropertyKey Tracking => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 34);
            /// <summary>
            /// Extra URL information for the item.
            /// </summary>
            public static PropertyKey UrlExtraInfo => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 5);
            /// <summary>
            /// The FNV1 hash value for the URL.
            /// </summary>
            public static PropertyKey UrlHash => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 1);
            /// <summary>
            /// The user-defined description for the Favorite.
            /// </summary>
            public static PropertyKey UserDescription => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 22);
            /// <summary>
            /// The user-defined keywords for the Favorite.
            /// </summary>
            public static PropertyKey UserKeywords => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 20);
            /// <summary>
            /// The number of times the item was visited.
            /// </summary>
            public static PropertyKey VisitCount => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 7);
            /// <summary>
            /// The update indicator for the item.
            /// </summary>
            public static PropertyKey Watch => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 41);
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        public static class Home
        {
            /// <summary>
            /// The grouping.
            /// </summary>
            public static PropertyKey Grouping => new PropertyKey(new Guid("30c8eef4-a832-41e2-ab32-e3c3ca28fd29"), 2);
            /// <summary>
            /// An indication that the item is pinned to the top.
            /// </summary>
            public static PropertyKey IsPinned => new PropertyKey(new Guid("30c8eef4-a832-41e2-ab32-e3c3ca28fd29"), 4);
            /// <summary>
            /// The folder path display name.
            /// </summary>
            public static PropertyKey ItemFolderPathDisplay => new PropertyKey(new Guid("30c8eef4-a832-41e2-ab32-e3c3ca28fd29"), 6);
            /// <summary>
            /// The order number of the item.
            /// </summary>
            public static PropertyKey SortOrder => new PropertyKey(new Guid("30c8eef4-a832-41e2-ab32-e3c3ca28fd29"), 3);

            /// <summary>
            /// Represents a set of properties.
            /// </summary>
            public static class PropList
            {
                /// <summary>
                /// The sorting information.
                /// </summary>
                public static PropertyKey Sort => new PropertyKey(new Guid("30c8eef4-a832-41e2-ab32-e3c3ca28fd29"), 5);
            }
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        public static class Identity
        {
            /// <summary>
            /// Provides the extra data that may be needed in this identity. This data is implemented by the identity provider.
            /// </summary>
            public static PropertyKey Blob => new PropertyKey(new Guid("8c3b93a4-baed-1a83-9a32-102ee313f6eb"), 100);
            /// <summary>
            /// The display name of this identity, suitable for display to users.
            /// </summary>
            public static PropertyKey DisplayName => new PropertyKey(new Guid("7d683fc9-d155-45a8-bb1f-89d19bcb792f"), 100);
            /// <summary>
            /// The token that uniquely identifies the user on the internet and which can be passed from one computer to another.
            /// </summary>
            public static PropertyKey InternetSid => new PropertyKey(new Guid("6d6d5d49-265d-4688-9f4e-1fdd33e7cc83"), 100);
            /// <summary>
            /// An indication that this identity is for the current user.
            /// </summary>
            public static PropertyKey IsMeIdentity => new PropertyKey(new Guid("a4108708-09df-4377-9dfc-6d99986d5a67"), 100);
            /// <summary>
            /// The context, if any, for the Key Provider that provides protection for this identity's data.
            /// </summary>
            public static PropertyKey KeyProviderContext => new PropertyKey(new Guid("a26f4afc-7346-4299-be47-eb1ae613139f"), 17);
            /// <summary>
            /// The name of the Key Provider that provides protection for this identity's data.
            /// </summary>
            public static PropertyKey KeyProviderName => new PropertyKey(new Guid("a26f4afc-7346-4299-be47-eb1ae613139f"), 16);
            /// <summary>
            /// The logon status of the user. For example, if the user signed in or out.
            /// </summary>
            public static PropertyKey LogonStatusString => new PropertyKey(new Guid("f18dedf3-337f-42c0-9e03-cee08708a8c3"), 100);
            /// <summary>
            /// The email address of the primary account that this identity belongs to.
            /// </summary>
            public static PropertyKey PrimaryEmailAddress => new PropertyKey(new Guid("fcc16823-baed-4f24-9b32-a0982117f7fa"), 100);
            /// <summary>
            /// The SID of the primary account that this identity belongs to.
            /// </summary>
            public static PropertyKey PrimarySid => new PropertyKey(new Guid("2b1b801e-c0c1-4987-9ec5-72fa89814787"), 100);
            /// <summary>
            /// Provides the extra data that may be needed in this identity. This data is implemented by the identity provider.
            /// </summary>
            public static PropertyKey ProviderData => new PropertyKey(new Guid("a8a74b92-361b-4e9a-b722-7c4a7330a312"), 100);
            /// <summary>
            /// The GUID of the identity provider.
            /// </summary>
            public static PropertyKey ProviderID => new PropertyKey(new Guid("74a7de49-fa11-4d3d-a006-db7e08675916"), 100);
            /// <summary>
            /// A canonical domain followed by a single backward slash and the user name for this identity, otherwise known as the "Down Level Account Name."
            /// </summary>
            public static PropertyKey QualifiedUserName => new PropertyKey(new Guid("da520e51-f4e9-4739-ac82-02e0a95c9030"), 100);
            /// <summary>
            /// A unique identifier for this identity, generated by the identity provider.
            /// </summary>
            public static PropertyKey UniqueID => new PropertyKey(new Guid("e55fc3b0-2b60-4220-918e-b21e8bf16016"), 100);
            /// <summary>
            /// A simple user name: no email, no domain, just the name.
            /// </summary>
            public static PropertyKey UserName => new PropertyKey(new Guid("c4322503-78ca-49c6-9acc-a68e2afd7b6b"), 100);
        }

        /// <summary>
        /// Represents an identity provider.
        /// </summary>
        /// <remarks>
        /// <see href="https://docs.microsoft.com/en-gb/windows/win32/properties/props-system-identity"/>
        /// </remarks>
        public static class IdentityProvider
        {
            /// <summary>
            /// The name of the identity provider.
            /// </summary>
            public static PropertyKey Name => new PropertyKey(new Guid("b96eff7b-35ca-4a35-8607-29e3a54c46ea"), 100);
            /// <summary>
            /// The picture of the identity provider.
            /// </summary>
            public static PropertyKey Picture => new PropertyKey(new Guid("2425166f-5642-4864-992f-98fd98f294c3"), 100);
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        public static class Image
        {
            /// <summary>
            /// The number of bits per pixel. Data type is UInt32.
            /// </summary>
            public static PropertyKey BitDepth => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 7);
            /// <summary>
            /// Metadata tag EXIF:0xa001.
            /// </summary>
            public static PropertyKey ColorSpace => new PropertyKey(new Guid("14b81da1-0135-4d31-96d9-6cbfc9671a99"), 40961);
            /// <summary>
            /// The compressed bit rate, in bits per pixel.
            /// </summary>
            public static PropertyKey CompressedBitsPerPixel => new PropertyKey(new Guid("364b6fa9-37ab-482a-be2b-ae02f60d4318"), 100);
            /// <summary>
            /// The denominator for the compressed bit rate, in bits per pixel.
            /// </summary>
            public static PropertyKey CompressedBitsPerPixelDenominator => new PropertyKey(new Guid("1f8844e1-24ad-4508-9dfd-5326a415ce02"), 100);
            /// <summary>
            /// The numerator for the compressed bit rate, in bits per pixel.
            /// </summary>
            public static PropertyKey CompressedBitsPerPixelNumerator => new PropertyKey(new Guid("d21a7148-d32c-4624-8900-277210f79c0f"), 100);
            /// <summary>
            /// The compression used. Typical values are "JPEG", "RLE", "LZW", and "CCITT3".
            /// </summary>
            public static PropertyKey Compression => new PropertyKey(new Guid("14b81da1-0135-4d31-96d9-6cbfc9671a99"), 259);
            /// <summary>
            /// A text description of the compression type used in the image.
            /// </summary>
            public static PropertyKey CompressionText => new PropertyKey(new Guid("3f08e66f-2f44-4bb9-a682-ac35d2562322"), 100);
            /// <summary>
            /// The copyright information for the image.
            /// </summary>
            public static PropertyKey Copyright => new PropertyKey(new Guid("14b81da1-0135-4d31-96d9-6cbfc9671a99"), 33432);
            /// <summary>
            /// The width and height of the image, expressed as a string using the format "&lt;width&gt; x &lt;height&gt;".
            /// </summary>
            public static PropertyKey Dimensions => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 13);
            /// <summary>
            /// Horizontal resolution, in pixels per unit.
            /// </summary>
            public static PropertyKey HorizontalResolution => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 5);
            /// <summary>
            /// The width of the image, in pixels. This does not include any padding.
            /// </summary>
            public static PropertyKey HorizontalSize => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 3);
            /// <summary>
            /// The globally unique identifier of the image.
            /// </summary>
            public static PropertyKey ImageID => new PropertyKey(new Guid("10dabe05-32aa-4c29-bf1a-63e2d220587f"), 100);
            /// <summary>
            /// Metadata tag EXIF:927c.
            /// </summary>
            public static PropertyKey PropertyBag => new PropertyKey(new Guid("14b81da1-0135-4d31-96d9-6cbfc9671a99"), 40096);
            /// <summary>
            /// The unit of measure for the horizontal resolution and vertical resolution. Typical values are "PixelsPerInch" and "PixelsPerMeter".
            /// </summary>
            public static PropertyKey ResolutionUnit => new PropertyKey(new Guid("19b51fa6-1f92-4a5c-ab48-7df0abd67444"), 100);
            /// <summary>
            /// Vertical resolution, in pixels per unit.
            /// </summary>
            public static PropertyKey VerticalResolution => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 6);
            /// <summary>
            /// The height of the image, in pixels. This does not include any padding.
            /// </summary>
            public static PropertyKey VerticalSize => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 4);
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        public static class ItemCustomState
        {
            /// <summary>
            /// A vector containing a pointer to instances of ItemCustomStateIconReferenceProperties.
            /// </summary>
            public static PropertyKey IconReferences => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 123);
            /// <summary>
            /// A vector containing instances of nonunique unsigned integers.
            /// </summary>
            public static PropertyKey StateList => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 121);
            /// <summary>
            /// A property of the type VT_CF that contains a clipboard format and a vector of instances of ItemCustomStateProperties.
            /// </summary>
            public static PropertyKey Values => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 122);
        }

        /// <summary>
        /// Represents a task or job.
        /// </summary>
        /// <remarks>
        /// <see href="https://docs.microsoft.com/en-gb/windows/win32/properties/props-system-journal"/>
        /// </remarks>
        public static class Journal
        {
            /// <summary>
            /// The contact information.
            /// </summary>
            public static PropertyKey Contacts => new PropertyKey(new Guid("dea7c82c-1d89-4a66-9427-a4e3debabcb1"), 100);
            /// <summary>
            /// The type of journal entry.
            /// </summary>
            public static PropertyKey EntryType => new PropertyKey(new Guid("95beb1fc-326d-4644-b396-cd3ed90e6ddf"), 100);
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        /// <remarks>
        /// <see href="https://docs.microsoft.com/en-gb/windows/win32/properties/props-system-logon"/>
        /// </remarks>
        public static class LOGON
        {
            /// <summary>
            /// The name of the authentication package.
            /// </summary>
            public static PropertyKey AuthenticationPackage => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 201);
            /// <summary>
            /// The name of the client.
            /// </summary>
            public static PropertyKey ClientName => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 207);
            /// <summary>
            /// The DNS domain name.
            /// </summary>
            public static PropertyKey DnsDomainName => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 205);
            /// <summary>
            /// The locally unique identifier (LUID).
            /// </summary>
            public static PropertyKey LUID => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 200);
            /// <summary>
            /// The name of the logon server.
            /// </summary>
            public static PropertyKey LogonServer => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 204);
            /// <summary>
            /// The time of logon.
            /// </summary>
            public static PropertyKey LogonTime => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 203);
            /// <summary>
            /// The logon status information.
            /// </summary>
            public static PropertyKey Status => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 209);
            /// <summary>
            /// The Terminal Services session identifier.
            /// </summary>
            public static PropertyKey TSSession => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 202);
            /// <summary>
            /// The user principal name (UPN).
            /// </summary>
            public static PropertyKey UPN => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 206);
            /// <summary>
            /// The name of the WinStation.
            /// </summary>
            /// <remarks>
            /// WinStation is a logical context in which a user application runs in the Microsoft Windows NT family operating system. 
            /// It represents the basic unit of GUI interaction for the connection manager, the login window, and any WinStation-aware applications.
            /// </remarks>
            public static PropertyKey WinStationName => new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 208);
        }

        /// <summary>
        /// Represents a set of properties.
        /// </summary>
        public static class Launcher
        {
            /// <summary>
            /// The state of the app. For example, running, not running, or in error state.
            /// </summary>
            public static PropertyKey AppState => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 7);
            /// <summary>
            /// The ID of the group to which a pinned item belongs.
            /// </summary>
            public static PropertyKey GroupID => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 3);
            /// <summary>
            /// The index for where to show the item in the taskbar or AppBar, if pinned.
            /// </summary>
            public static PropertyKey Order => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 2);
            /// <summary>
            /// The path to the splash screen image for applications pinned to the taskbar. 
            /// This property is not shown in any column header.
            /// </summary>
            public static PropertyKey SplashScreenImagePath => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 10);
            /// <summary>
            /// The size of the tile representing a pinned item.
            /// </summary>
            public static PropertyKey TileSize => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 8);
            /// <summary>
            /// The view mode for an app's window.
            /// </summary>
            /// <returns>View mode</returns>
            public static PropertyKey ViewID => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 6);
            /// <summary>
            /// The App User Model ID (AppUserModelID) for a Windows Store app.
            /// </summary>
            public static PropertyKey WinStoreCategoryId => new PropertyKey(new Guid("0ded77b3-c614-456c-ae5b-285b38d7b01b"), 21);
        }

        /// <summary>
        /// Holds the layout keys, which all share one format identifier and use property numbers
        /// 500 through 504. The members are listed by name, not by number, so the numbers run 500,
        /// 501, 504, 502, 503 down the class. A key is the pair of format identifier and number,
        /// and changing either value makes the getter name a different shell property. Both values
        /// therefore have to be taken together from the same property definition. Each getter
        /// builds a new PropertyKey and parses its Guid string on every read. Code that reads a key
        /// many times in a loop can keep it in a local variable.
        /// </summary>
        public static class LayoutPattern
        {
            /// <summary>
            /// The content view mode of the Browse user interface to use when a folder is browsed.
            /// </summary>
            public static PropertyKey ContentViewModeForBrowse => new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"), 500);
            /// <summary>
            /// The content view mode of the Browse user interface to use when a folder is searched.
            /// </summary>
            public static PropertyKey ContentViewModeForSearch => new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"), 501);
            /// <summary>
            /// The grouping criteria.
            /// </summary>
            public static PropertyKey Group => new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"), 504);
            /// <summary>
            /// Placeholder for implementing future customization features.
            /// </summary>
            public static PropertyKey PlaceHolder => new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"), 502);
            /// <summary>
            /// The view mode to use when a set of item tiles is shown.
            /// </summary>
            public static PropertyKey TilesViewMode => new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"), 503);
        }

        /// <summary>
        /// Represents a set of properties for a Link object.
        /// </summary>
        public static class Link
        {
            /// <summary>
            /// Gets the argument string that is passed to the application launched by the Link object.
            /// </summary>
            public static PropertyKey Arguments => new PropertyKey(new Guid("436f2667-14e2-4feb-b30a-146c53b5b674"), 100);
            /// <summary>
            /// The comment associated with the link.
            /// </summary>
            public static PropertyKey Comment => new PropertyKey(new Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25"), 5);
            /// <summary>
            /// The date and time at which the URL was last accessed.
            /// </summary>
            public static PropertyKey DateVisited => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 23);
            /// <summary>
            /// The Description property is used to set and get the text description for the favorite(shortcut).
            /// </summary>
            public static PropertyKey Description => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 21);
            /// <summary>
            /// Shares its format identifier with TargetUrlHostName (number 5) and TargetUrlPath
            /// (number 6) below, and takes number 2 of that set. Other keys in this file also use
            /// number 2, such as TargetExtension, TargetParsingPath and LzhFolder.CompressedSize.
            /// Their format identifiers differ, so they are separate properties. The number alone
            /// never identifies a key.
            /// </summary>
            public static PropertyKey FeedItemLocalId => new PropertyKey(new Guid("8a2f99f9-3c37-465d-a8d7-69777a246d0c"), 2);
            /// <summary>
            /// The shortcut key that can be used to quickly access the item. This key is a combination of the Alt, Shift, and CTRL keys plus a letter or digit. 
            /// The following letters and digits are valid: A through Z and 0 through 9. 
            /// Use &amp;H to generate the HOTKEYF_ALT flag, &amp;H4 for CTRL, &amp;H2 for SHIFT, and &amp;H10 for EXT.
            /// </summary>
            /// <remarks>
            /// For example, if the HotKey member of this structure contains the value &amp;H41 ("A"), SHIFT+ALT+A is the shortcut key for the item. 
            /// Alt, Shift, and CTRL cannot be used as shortcut key. 
            /// Such combinations interfere with normal typing and interaction with the console display using mouse actions.
            /// </remarks>
            public static PropertyKey HotKey => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 36);
            /// <summary>
            /// Identifies a console shortcut's show state. The start-up application can use this value as a hint when positioning the application's initial window. 
            /// See WINDOW_STYLES for a list of valid values.
            /// </summary>
            public static PropertyKey ShowCmd => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 37);
            /// <summary>
            /// A string containing status information that can be read from the URL property of the Link between updates specified by the Watch property setting. 
            /// For more information, see the SetWatchFlags method and CWATCHINFOFLAG Enumeration.
            /// </summary>
            public static PropertyKey Status => new PropertyKey(new Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25"), 3);
            /// <summary>
            /// The only key in this file with this format identifier. Its number 2 matches several
            /// other keys here, but only the full pair is compared when the shell looks a property
            /// up. Copying the number without the Guid would point at another property.
            /// </summary>
            public static PropertyKey TargetExtension => new PropertyKey(new Guid("7a7d76f4-b630-4bd7-95ff-37cc51a975c9"), 2);
            /// <summary>
            /// The target of the link, using the format to support only the file system through the GetPath method. 
            /// You can use the SFGAOF flags from the GetAttributesOf IShellFolder Interface interface method to retrieve the flags.
            /// </summary>
            public static PropertyKey TargetParsingPath => new PropertyKey(new Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25"), 2);
            /// <summary>
            /// The target of the Shortcut, using the same format of GetAttributesOf Desktop folders. 
            /// Unlike PKEY_Link_TargetParsingPath, this can be used to get values for the Link objects.
            /// </summary>
            public static PropertyKey TargetSFGAOFlags => new PropertyKey(new Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25"), 8);
            /// <summary>
            /// A separate property from TargetSFGAOFlags above, because both the format identifier
            /// and the number differ (3 here, 8 there). Reading one where the other is meant
            /// returns a different property's value, or none at all.
            /// </summary>
            public static PropertyKey TargetSFGAOFlagsStrings => new PropertyKey(new Guid("d6942081-d53b-443d-ad47-5e059d9cd27a"), 3);
            /// <summary>
            /// The URL of the link.
            /// </summary>
            public static PropertyKey TargetUrl => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 2);
            /// <summary>
            /// Has the same name as History.TargetUrlHostName but is a different key. This one is
            /// number 5 under the format identifier it shares with FeedItemLocalId, while the
            /// History one is number 9 under another identifier. The two are not interchangeable,
            /// so use the class whose key the consumer of the value expects.
            /// </summary>
            public static PropertyKey TargetUrlHostName => new PropertyKey(new Guid("8a2f99f9-3c37-465d-a8d7-69777a246d0c"), 5);
            /// <summary>
            /// Number 6 in the same set as TargetUrlHostName (5) and FeedItemLocalId (2). Numbers 3
            /// and 4 of this set are not used in this class.
            /// </summary>
            public static PropertyKey TargetUrlPath => new PropertyKey(new Guid("8a2f99f9-3c37-465d-a8d7-69777a246d0c"), 6);
            /// <summary>
            /// This member identifies the time duration during which the mark will be active. 
            /// The time membership set as WhatsNew must be 2 or more weeks before the present date.
            /// </summary>
            public static PropertyKey WhatsNew => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 38);
            /// <summary>
            /// The initial working directory for a shortcut item.
            /// </summary>
            public static PropertyKey WorkingFolderPath => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 35);
        }

        /// <summary>
        /// All four keys share one format identifier and take the numbers 2 through 5, so they
        /// differ only in the number. A wrong number still forms a valid key and reads a sibling
        /// property instead of failing. Member order is not number order: CRC16 is 3,
        /// CompressedSize is 2, Method is 4 and Ratio is 5.
        /// </summary>
        public static class LzhFolder
        {
            /// <summary>
            /// The cyclic redundancy check (CRC) value.
            /// </summary>
            public static PropertyKey CRC16 => new PropertyKey(new Guid("4f289a46-2bbb-4ae8-9eda-e5e034707a71"), 3);

            /// <summary>
            /// Number 2 of the set. According to Ratio's description, this value is the numerator
            /// of that percentage. For example, a compressed size of 400 against an original size
            /// of 1000 gives a Ratio of 400 / 1000 * 100 = 40.
            /// </summary>
            public static PropertyKey CompressedSize => new PropertyKey(new Guid("4f289a46-2bbb-4ae8-9eda-e5e034707a71"), 2);
            /// <summary>
            /// Represents the compression method.
            /// </summary>
            public static PropertyKey Method => new PropertyKey(new Guid("4f289a46-2bbb-4ae8-9eda-e5e034707a71"), 4);
            /// <summary>
            /// Represents the ratio between compressed and original size, expressed as a percentage (compressed size over original size * 100).
            /// </summary>
            public static PropertyKey Ratio => new PropertyKey(new Guid("4f289a46-2bbb-4ae8-9eda-e5e034707a71"), 5);
        }

        /// <summary>
        /// Contains a list of PropertyKey values.
        /// </summary>
        public static class Media
        {
            /// <summary>
            /// The Web site of the author.
            /// </summary>
            public static PropertyKey AuthorUrl => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 32);
            /// <summary>
            /// The average level.
            /// </summary>
            public static PropertyKey AverageLevel => new PropertyKey(new Guid("09edd5b6-b301-43c5-9990-d00302effd46"), 100);
            /// <summary>
            /// The primary class identifier.
            /// </summary>
            public static PropertyKey ClassPrimaryID => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 13);
            /// <summary>
            /// The secondary class identifier.
            /// </summary>
            public static PropertyKey ClassSecondaryID => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 14);
            /// <summary>
            /// The collection group identifier.
            /// </summary>
            public static PropertyKey CollectionGroupID => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 24);
            /// <summary>
            /// The collection identifier.
            /// </summary>
            public static PropertyKey CollectionID => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 25);
            /// <summary>
            /// The content distributor.
            /// </summary>
            public static PropertyKey ContentDistributor => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 18);
            /// <summary>
            /// The content identifier.
            /// </summary>
            public static PropertyKey ContentID => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 26);
            /// <summary>
            /// The creator application.
            /// </summary>
            public static PropertyKey CreatorApplication => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 27);
            /// <summary>
            /// The creator application version.
            /// </summary>
            public static PropertyKey CreatorApplicationVersion => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 28);
            /// <summary>
            /// The DVD identifier.
            /// </summary>
            public static PropertyKey DVDID => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 15);
            /// <summary>
            /// The date that the content was encoded.
            /// </summary>
            public static PropertyKey DateEncoded => new PropertyKey(new Guid("2e4b640d-5019-46d8-8881-55414cc5caa0"), 100);
            /// <summary>
            /// The date that the content was released.
            /// </summary>
            public static PropertyKey DateReleased => new PropertyKey(new Guid("de41cc29-6971-4290-b472-f59f2e2f31e2"), 100);
            /// <summary>
            /// The profile identifier.
            /// </summary>
            public static PropertyKey DlnaProfileID => new PropertyKey(new Guid("cfa31b45-525d-4998-bb44-3f7d81542fa4"), 100);
            /// <summary>
            /// The length of the item.
            /// </summary>
            public static PropertyKey Duration => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 3);
            /// <summary>
            /// The encoder.
            /// </summary>
            public static PropertyKey EncodedBy => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 36);
            /// <summary>
            /// The encoder settings.
            /// </summary>
            public static PropertyKey EncodingSettings => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 37);
            /// <summary>
            /// The episode number.
            /// </summary>
            public static PropertyKey EpisodeNumber => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 100);
            /// <summary>
            /// The frame count not defined by the source, such as the TIFF FrameCount property.
            /// </summary>
            public static PropertyKey FrameCount => new PropertyKey(new Guid("6444048f-4c8b-11d1-8b70-080036b11a03"), 12);
            /// <summary>
            /// The MCDI.
            /// </summary>
            public static PropertyKey MCDI => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 16);
            /// <summary>
            /// The metadata content provider.
            /// </summary>
            public static PropertyKey MetadataContentProvider => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 17);
            /// <summary>
            /// The producer.
            /// </summary>
            public static PropertyKey Producer => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 22);
            /// <summary>
            /// The promotion URL.
            /// </summary>
            public static PropertyKey PromotionUrl => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 33);
            /// <summary>
            /// The protection type.
            /// </summary>
            public static PropertyKey ProtectionType => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 38);
            /// <summary>
            /// The provider rating.
            /// </summary>
            public static PropertyKey ProviderRating => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 39);
            /// <summary>
            /// The provider style.
            /// </summary>
            public static PropertyKey ProviderStyle => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 40);
            /// <summary>
            /// The publisher.
            /// </summary>
            public static PropertyKey Publisher => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 30);
            /// <summary>
            /// The season number.
            /// </summary>
            public static PropertyKey SeasonNumber => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 101);
            /// <summary>
            /// The series name.
            /// </summary>
            public static PropertyKey SeriesName => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 42);
            /// <summary>
            /// The encoding status of the media.
            /// </summary>
            public static PropertyKey Status => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 7);
            /// <summary>
            /// The subtitle.
            /// </summary>
            public static PropertyKey SubTitle => new PropertyKey(new Guid("56a3372e-ce9c-11d2-9f0e-006097c686f6"), 38);
            /// <summary>
            /// The subscription content identifier.
            /// </summary>
            public static PropertyKey SubscriptionContentId => new PropertyKey(new Guid("9aebae7a-9644-487d-a92c-657585ed751a"), 100);
            /// <summary>
            /// The thumbnail image stored in a large file location.
            /// </summary>
            public static PropertyKey ThumbnailLargePath => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 47);
            /// <summary>
            /// The thumbnail image stored at a large remote URI location.
            /// </summary>
            public static PropertyKey ThumbnailLargeUri => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 48);
            /// <summary>
            /// The thumbnail image stored in a small file location.
            /// </summary>
            public static PropertyKey ThumbnailSmallPath => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 49);
            /// <summary>
            /// The thumbnail image stored on a small remote URI location.
            /// </summary>
            public static PropertyKey ThumbnailSmallUri => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 50);
            /// <summary>
            /// The unique file identifier.
            /// </summary>
            public static PropertyKey UniqueFileIdentifier => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 35);
            /// <summary>
            /// An indication whether to use automatic metadata information.
            /// </summary>
            public static PropertyKey UserNoAutoInfo => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 41);
            /// <summary>
            /// The URL of the Web site of the user.
            /// </summary>
            public static PropertyKey UserWebUrl => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 34);
            /// <summary>
            /// The writer.
            /// </summary>
            public static PropertyKey Writer => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 23);
            /// <summary>
            /// The year the item was released.
            /// </summary>
            public static PropertyKey Year => new PropertyKey(new Guid("56a3372e-ce9c-11d2-9f0e-006097c686f6"), 5);
        }

        /// <summary>
        /// Contains a list of PropertyKey values.
        /// </summary>
        public static partial class Message
        {
            /// <summary>
            /// The contents of the message's attachments.
            /// </summary>
            public static PropertyKey AttachmentContents => new PropertyKey(new Guid("3143bf7c-80a8-4854-8880-e2e40189bdd0"), 100);
            /// <summary>
            /// The attachment items in the older attachments field.
            /// </summary>
            public static PropertyKey AttachmentNames => new PropertyKey(new Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 21);
            /// <summary>
            /// The BCC address.
            /// </summary>
            public static PropertyKey BccAddress => new PropertyKey(new Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 2);
            /// <summary>
            /// The BCC name.
            /// </summary>
            public static PropertyKey BccName => new PropertyKey(new Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 3);
            /// <summary>
            /// The CC address.
            /// </summary>
            public static PropertyKey CcAddress => new PropertyKey(new Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 4);
            /// <summary>
            /// The CC name.
            /// </summary>
            public static PropertyKey CcName => new PropertyKey(new Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 5);
        }
    }
}
