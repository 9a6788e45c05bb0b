using System;

namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <summary>
    /// Defines the PROPERTYKEY values for the properties in the System property category.
    /// PROPERTYKEY structures for Microsoft-defined properties.
    /// </summary>
    public static partial class System
    {
        /// <summary>
        /// The IBindCtx that is used for an IShellItem to IShellItem2 or IParentAndItem to IParentAndItem2 callback call.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ParsingBindContext => new PropertyKey(new Guid("dfb9a04d-362f-4ca3-b30b-0254b17b5b84"), 100);

        /// <summary>
        /// The display (or GetDisplayName) name of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ParsingName => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 24); // System.ParsingName - PKEY_ParsingName

        /// <summary>
        /// The parsing (or SIGDN_FILESYSPATH) path of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ParsingPath => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 30); // System.ParsingPath - PKEY_ParsingPath

        /// <summary>
        /// The perceived type of the file.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey PerceivedType => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 9); // System.PerceivedType - PKEY_PerceivedType

        /// <summary>
        /// Storage capacity left as a percentage.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey PercentFull => new PropertyKey(new Guid("9b174b35-40ff-11d2-a27e-00c04fc30871"), 5); // System.PercentFull - PKEY_PercentFull

        /// <summary>
        /// The platform the item is associated with.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Platform => new PropertyKey(new Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"), 11); // PKEY_Platform_Name - System.Platform - PKEY_Platform

        /// <summary>
        /// The priority level of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Priority => new PropertyKey(new Guid("9c1fcf74-2d97-41ba-b4ae-cb2e3661a6e4"), 5); // System.Priority - PKEY_Priority

        /// <summary>
        /// The text equivalent of the priority level.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey PriorityText => new PropertyKey(new Guid("d98be98b-b86b-4095-bf52-9d23b2e0a752"), 100);

        /// <summary>
        /// The project an item belongs to.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Project => new PropertyKey(new Guid("39a7f922-477c-48de-8bc8-b28441e342e3"), 100);

        /// <summary>
        /// The provider-specific ID of this item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ProviderItemID => new PropertyKey(new Guid("f21d9941-81f0-471a-adee-4e74b49217ed"), 100);

        /// <summary>
        /// The user rating of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Rating => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 9); // System.Rating - PKEY_Rating

        /// <summary>
        /// The friendly text equivalent of the rating.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey RatingText => new PropertyKey(new Guid("90197ca7-fd8f-4e8c-9da3-b57e1e609295"), 100);

        /// <summary>
        /// If the remote copy of a file is in conflict with the local copy, this is set to the local conflicting file.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey RemoteConflictingFile => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 115);

        /// <summary>
        /// The source ID contributing a search result.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ResultSourceId => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 17);

        /// <summary>
        /// The type of the result.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ResultType => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 20);

        /// <summary>
        /// The variant ID for shell item stores that support both legacy binding through IPersistStream.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SDID => new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), -2147483646);

        /// <summary>
        /// The SFGAO flags for an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SFGAOFlags => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 25);

        /// <summary>
        /// The parent of an item in the namespace hierarchy for an item for an IShellItem2 or IParentAndItem2 callback call.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SearchScope => new PropertyKey(new Guid("cf5751fd-f4b3-443d-b31c-9a34740759ec"), 100);

        /// <summary>
        /// The sensitivity level of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Sensitivity => new PropertyKey(new Guid("f8d3f6ac-4874-42cb-be59-ab454b30716a"), 100);

        /// <summary>
        /// The text equivalent of the sensitivity selection.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SensitivityText => new PropertyKey(new Guid("d0c7f054-3f72-4725-8527-129a577cb269"), 100);

        /// <summary>
        /// The scope of a Share operation.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ShareScope => new PropertyKey(new Guid("ef884c5b-2bfe-41bb-aae5-76eedf4f9902"), 400);

        /// <summary>
        /// The per user user rating of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ShareUserRating => new PropertyKey(new Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 12); // System.ShareUserRating - System.Media.ManualRating - PKEY_ShareUserRating

        /// <summary>
        /// The user that an item is shared with.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SharedWith => new PropertyKey(new Guid("ef884c5b-2bfe-41bb-aae5-76eedf4f9902"), 200);

        /// <summary>
        /// The sharing status of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SharingStatus => new PropertyKey(new Guid("ef884c5b-2bfe-41bb-aae5-76eedf4f9902"), 300);

        /// <summary>
        /// The manual and automatic ratings on an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SimpleRating => new PropertyKey(new Guid("a09f084e-ad41-489f-8076-aa5be3082bca"), 100);

        /// <summary>
        /// The size of a file.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Size => new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 12); // System.Size - PKEY_Size

        /// <summary>
        /// The software that an item was used with.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SoftwareUsed => new PropertyKey(new Guid("14b81da1-0135-4d31-96d9-6cbfc9671a99"), 305);

        /// <summary>
        /// The source item an item was copied from.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SourceItem => new PropertyKey(new Guid("668cdfa5-7a1b-4323-ae4b-e527393a1d81"), 100);

        /// <summary>
        /// The source package for the launched process.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SourcePackageFamilyName => new PropertyKey(new Guid("ffae9db7-1c8d-43ff-818c-84403aa3732d"), 100);

        /// <summary>
        /// The StackThumbnailCacheIds.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StackThumbnailCacheIds => new PropertyKey(new Guid("4596208c-32fa-41d2-9695-af0cb9e8dcfe"), 100);

        /// <summary>
        /// The starting date of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StartDate => new PropertyKey(new Guid("48fd6ec8-8a12-4cdf-a03e-4ec5a511edde"), 100);

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
#pragma warning disable CA1709
        public static PropertyKey Status => new PropertyKey(new Guid("000214a1-0000-0000-c000-000000000046"), 9); // System.Status - PKEY_Sync_ItemStatus

        /// <summary>
        /// The status bar item availability.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StatusBarItemAvailability => new PropertyKey(new Guid("26dc287c-6e3d-4bd3-b2b0-6a26ba2e346d"), 5);

        /// <summary>
        /// The status bar's selected item count.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StatusBarSelectedItemCount => new PropertyKey(new Guid("26dc287c-6e3d-4bd3-b2b0-6a26ba2e346d"), 3);

        /// <summary>
        /// Specifies whether a storage provider's status text should take priority over the automatically approximated progress text.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StatusBarStorageProviderError => new PropertyKey(new Guid("26dc287c-6e3d-4bd3-b2b0-6a26ba2e346d"), 6);

        /// <summary>
        /// The status bar's view item count.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StatusBarViewItemCount => new PropertyKey(new Guid("26dc287c-6e3d-4bd3-b2b0-6a26ba2e346d"), 2);

        /// <summary>
        /// The status icons on the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StatusIcons => new PropertyKey(new Guid("7a55582b-bd8c-4475-b94c-b87a388a7899"), 100);

        /// <summary>
        /// The aggregated custom states from all Storage Provider items. Values stored as an array of strings.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderAggregatedCustomStates => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 124);

        /// <summary>
        /// A caller-specific string describing version information for the file. Might be populated at the discretion of the calling application. Only available from inside fetch data callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderCallerVersionInformation => new PropertyKey(new Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 7);

        /// <summary>
        /// An array of custom states.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderCustomStates => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 120);

        /// <summary>
        /// Aggregate sharing status of item's children. The value is of type STORAGE_PROVIDER_SHARING_STATUS .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderDescendantSharingStatus => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 118);

        /// <summary>
        /// The status of operations in the sync engine. Values stored as a byte array.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderError => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 109);

        /// <summary>
        /// File checksum information. Only available from inside validate data callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFileChecksum => new PropertyKey(new Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 5);

        /// <summary>
        /// An array of STORAGE_PROVIDER_FILE_METADATA_FLAGS . Only available from inside ValidateData callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFileFlags => new PropertyKey(new Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 8);

        /// <summary>
        /// An in-memory id for referencing the file in callbacks. Only available from inside of callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFileIdentifier => new PropertyKey(new Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 3);

        /// <summary>
        /// The file's remote URI, for use by cloud storage providers during update callbacks for either customer support or placeholder recreation. The value is of type String .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFileRemoteUri => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 112);

        /// <summary>
        /// File version information. Only available from inside fetch and validate data callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFileVersion => new PropertyKey(new Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 4);

        /// <summary>
        /// The file version's waterline. Only available from inside validate data callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFileVersionWaterline => new PropertyKey(new Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 6);

        /// <summary>
        /// Fully qualified ID. Generated internally, stored in attribute by the storage provider to accelerate callbacks back into the storage provider. Typically comprised of an ID from STORAGE_PROVIDER_ID , an account ID, and a storage location ID, but can be just be one part of that.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderFullyQualifiedId => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 119);

        /// <summary>
        /// The provider ID. A GUID uniquely identifying the type of storage provider. The value is of type GUID.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderId => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 108);

        /// <summary>
        /// Indicates if the storage provider is connected to the network or toggled into offline mode. The value is of type Boolean.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderNetworkConnected => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 125);

        /// <summary>
        /// The protection mode. The value is of type UINT32. 0 = Personal, Any other value = Enterprise.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderProtectionMode => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 127);

        /// <summary>
        /// The status of the most recent share attempt.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderShareStatuses => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 111);

        /// <summary>
        /// Sharing status for a file. Value is of type STORAGE_PROVIDER_SHARING_STATUS .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderSharingStatus => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 117);

        /// <summary>
        /// Files sync state as set after approximating was done by storage provider. Value is of type STORAGE_PROVIDER_STATE .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderState => new PropertyKey(new Guid("e77e90df-6271-4f5b-834f-2dd1f245dda4"), 3);

        /// <summary>
        /// The status (hydrated etc.) of the storage provider item. The value is of type: STORAGE_PROVIDER_STATUS .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderStatus => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 110);

        /// <summary>
        /// The storage provider's thumbnail size. The value is of type STORAGE_PROVIDER_THUMBNAIL_DIMENSIONS .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderThumbnailDimensions => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 116);

        /// <summary>
        /// The file transfer progress. The ratio of UI.Status used to display progress IU64RATIO.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderTransferProgress => new PropertyKey(new Guid("e77e90df-6271-4f5b-834f-2dd1f245dda4"), 4);

        /// <summary>
        /// Status string as determined by sync engine approximating progress. Value is of type STORAGE_PROVIDER_UI_STATUS .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderUIStatus => new PropertyKey(new Guid("e77e90df-6271-4f5b-834f-2dd1f245dda4"), 2);

        /// <summary>
        /// Indicates if the storage provider is currently experiencing errors. The value is of type Boolean.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageProviderWarningErrorState => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 126);

        /// <summary>
        /// The type of file system that contains an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey StorageSystemType => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 36); // System.FileSystem - System.StorageSystemType - PKEY_FileSystem

        /// <summary>
        /// The subject of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Subject => new PropertyKey(new Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 3); // System.Message.Subject   - System.Subject - PKEY_Subject

        /// <summary>
        /// Byte array of flags that hold the sync status of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SyncAvailabilityFlags => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 130);

        /// <summary>
        /// The sync transfer status.  The value is of type STORAGE_PROVIDER_TRANSFER_STATUS .
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SyncTransferStatus => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 103);

        /// <summary>
        /// Byte array of flags that hold the sync transfer status last reported by the storage provider.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey SyncTransferStatusFlags => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 129);

        /// <summary>
        /// The thumbnail of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Thumbnail => new PropertyKey(new Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 17);

        /// <summary>
        /// The ThumbnailCacheId of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ThumbnailCacheId => new PropertyKey(new Guid("446d16b1-8dad-4870-a748-402ea43d788c"), 100);

        /// <summary>
        /// The ThumbnailCacheId string split into its component parts.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ThumbnailCacheIdParts => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 24);

        /// <summary>
        /// Stream containing the thumbnail of the item. The IStream returned can implement IStreamPersistHandler.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ThumbnailStream => new PropertyKey(new Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 27);

        /// <summary>
        /// The title of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Title => new PropertyKey(new Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 2); // System.Message.Subject - PKEY_Title - System.Title

        /// <summary>
        /// The title of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TitleSortOverride => new PropertyKey(new Guid("f0f7984d-222e-4ad2-82ab-1dd8ea40e57e"), 300);

        /// <summary>
        /// The tooltip of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TooltipThumbnailStream => new PropertyKey(new Guid("446d16b1-8dad-4870-a748-402ea43d788c"), 105);

        /// <summary>
        /// The total file size of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TotalFileSize => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 14); // System.TotalFileSize - PKEY_TotalFileSize

        /// <summary>
        /// Trademarks associated with an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey Trademarks => new PropertyKey(new Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"), 9); // PKEY_Software_Trademark - System.Trademarks - PKEY_Trademarks

        /// <summary>
        /// The order in which to transfer files when syncing is in progress.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TransferOrder => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 106);

        /// <summary>
        /// The absolute path transferred by the StorageProviderTransferCallbacks::FetchData and StorageProviderTransferCallbacks::ValidateData callbacks.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TransferPath => new PropertyKey(new Guid("cebf9b37-26ae-466b-9fe9-c7550c4b0ce8"), 100);

        /// <summary>
        /// Transfer progress within the transfer order for files supported by the storage provider.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TransferPosition => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 104);

        /// <summary>
        /// Transfer progress within the transfer order for files supported by the storage provider.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey TransferSize => new PropertyKey(new Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 105);

        /// <summary>
        /// The host part of a URL.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey UrlHostName => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 4);

        /// <summary>
        /// The scheme name of a URL.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey UrlScheme => new PropertyKey(new Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 3);

        /// <summary>
        /// The display name of the user.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey UserDisplayName => new PropertyKey(new Guid("54b3a473-59aa-445b-aecd-77541ba8b7c9"), 3);

        /// <summary>
        /// The username of the user.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey UserName => new PropertyKey(new Guid("54b3a473-59aa-445b-aecd-77541ba8b7c9"), 2);

        /// <summary>
        /// The profile path of the user.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey UserProfilePath => new PropertyKey(new Guid("54b3a473-59aa-445b-aecd-77541ba8b7c9"), 5);

        /// <summary>
        /// The application ID for the Windows Velocity application that serves this search result.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey VelocityFeatureId => new PropertyKey(new Guid("5567bf77-2be2-4222-befa-d0c9c9cc4b6e"), 2);

        /// <summary>
        /// Verbs that are not supported by an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey VerbRestrictions => new PropertyKey(new Guid("705ccb0f-5a0d-41ea-b2ca-2c9b5cc7db41"), 100);

        /// <summary>
        /// The VolumeId of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey VolumeId => new PropertyKey(new Guid("446d16b1-8dad-4870-a748-402ea43d788c"), 104);

        /// <summary>
        /// The WebDAV path of an item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey WebDavPath => new PropertyKey(new Guid("1804d1fb-9fa4-441d-a536-76468ac43307"), 100);

        /// <summary>
        /// A URL to an HTML rendering of the item.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey WebPreviewUrl => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 23);

        /// <summary>
        /// Name of the folder in which an item resides.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey WhichFolder => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 3); // System.FileName - System.WhichFolder - PKEY_WhichFolder

#pragma warning disable CA1709
        /// <summary>
        /// Property key with id 5 in the same format GUID as ResultSourceId (17), ResultType (20),
        /// WebPreviewUrl (23) and ThumbnailCacheIdParts (24). Keys are matched on the GUID and id
        /// pair, so changing the 5 turns this into a different property even though the name stays
        /// the same. Like the other members, the expression body builds a new PropertyKey on every
        /// read and never returns a shared instance.
        /// </summary>
        public static PropertyKey WordWheel => new PropertyKey(new Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 5);

        /// <summary>
        /// Part of the zone identifier file that specifies the URL.
        /// </summary>
#pragma warning disable CA1709
        public static PropertyKey ZoneIdentifier => new PropertyKey(new Guid("502cfeab-47eb-459c-b960-e6d8728f7701"), 100);


        /// <summary>
        /// Defines the PROPERTYKEY values for the properties in the Actions property category
        /// </summary>
        public static class Actions
        {
            /// <summary>
            /// Gets the action name.
            /// </summary>
            /// <value>The action name.</value>
#pragma warning disable CA1709
            public static PropertyKey ActionName => new PropertyKey(new Guid("720eb626-dbe4-4113-835c-9315e1e2ff77"), 2);

            /// <summary>
            /// Gets the activation context.
            /// </summary>
            /// <value>The activation context.</value>
#pragma warning disable CA1709
            public static PropertyKey ActivationContext => new PropertyKey(new Guid("720eb626-dbe4-4113-835c-9315e1e2ff77"), 3);
        }

        /// <summary>
        /// Property keys in the Activity category. Every member here shares the format GUID
        /// c5043536-932e-219e-5fb9-1c2807d7b03e with the ActivityHistory class below, and the
        /// property ids of the two classes interleave in the 600 to 641 range. For example,
        /// Activity uses 600 to 606 while ActivityHistory uses 608, 609 and 611. A new or edited id
        /// therefore has to be checked against both classes, because a repeated GUID and id pair
        /// would make two names resolve to the same property. The class name only groups the keys
        /// and does not change them.
        /// </summary>
        public static class Activity
        {
            /// <summary>
            /// 	Identifies the source account to which this activity is tied. For example, if you are posting a note to Evernote, you could use this property to associate that activity with a specific account. This exposes the identifier used by the remote content provider to identify a specific account.
            /// </summary>
            public static PropertyKey AccountId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 626);

            /// <summary>
            /// 	A URI that should be passed to either a backed app (if AppIdKind is app user model ID) or the shell to launch the provided URI (if AppIdKind is launch URI).
            /// </summary>
            public static PropertyKey ActivationUri => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 640);

            /// <summary>
            /// 	The base64-encoded form of the activity ID. This value is used when querying Connectvity Platform, Shell, and other notification systems. Activity IDs are filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey ActivityId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 620);

            /// <summary>
            /// 	The cached friendly name of the app. Shell should call PackageId.GetPackageFamilyName(), resolve the ms-resource: if any, and cache the resulting name here as a performance optimization to avoid having to resolve ms-resource: paths during sorting operations.
            /// </summary>
            public static PropertyKey AppDisplayName => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 600);

            /// <summary>
            /// 	The kind of value that lives in AppId.  If a desktop app, this value will be ActivationContext. If a Windows Store app, it will be AppUserModelId. If a launch URI, it will be LaunchUri.
            /// </summary>
            public static PropertyKey AppIdKind => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 619);

            /// <summary>
            /// 	The list of up to 5 app IDs that can accept this activation when the activation is invoked (the first in the chain, App ID being the top choice). 
            /// </summary>
            public static PropertyKey AppIdList => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 635);

            /// <summary>
            /// 	The image to show with the activity. This can be a square, wide or adaptive image. Apps handle this in their adaptive content.
            /// </summary>
            public static PropertyKey AppImageUri => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 601);

            /// <summary>
            /// Attribution that is shown (e.g., "Email from Joe") to attribute the provenance of the activity. Provided by app
            /// </summary>
            public static PropertyKey AttributionName => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 623);

            /// 	<summary>
            /// 	The color that should be utilized for application background
            /// 	</summary>
            public static PropertyKey BackgroundColor => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 602);

            /// 	<summary>
            /// 	The hero art (large image) to display with this activity. This can be an adaptive image.
            /// 	</summary>
            public static PropertyKey ContentImageUri => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 603);

            /// 	<summary>
            /// 	The adaptive content for the activity. Conforms to the ActivityContent.xsd
            /// 	</summary>
            public static PropertyKey ContentUri => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 604);

            /// 	<summary>
            /// 	Stores the ContenVisualPropertiesHash for the activity if the activity has adaptive content that uses @mba attribtues.
            /// 	</summary>
            public static PropertyKey ContentVisualPropertiesHash => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 624);

            /// 	<summary>
            /// 	Description of the activity. Provided by the app (provider). 
            /// 	</summary>
            public static PropertyKey Description => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 605);

            /// 	<summary>
            /// 	Text to display (up to 128 chararacters) with the activity.
            /// 	</summary>
            public static PropertyKey DisplayText => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 606);

            /// 	<summary>
            /// 	A URL that should be passed to the system browser to represent this activity.
            /// 	</summary>
            public static PropertyKey FallbackUri => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 641);

            /// 	<summary>
            /// 	Whether the activity has adaptive content -- stored in ContentUri or from OnContentReady.
            /// 	</summary>
            public static PropertyKey HasAdaptiveContent => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 625);

            /// <summary>
            /// Category of the set -- for example, "yoga".
            /// </summary>
            public static PropertyKey SetCategory => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 639);

            /// <summary>
            /// Set ID to represent the set that an activity belongs to, if applicable. Sets can be revisited, so the same set ID may appear in multiple activity collections.
            /// </summary>
            public static PropertyKey SetId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 634);
        }

        /// <summary>
        /// Properties stored on an activity history entry. These are kept in the activity history record and are not user-visible properties for interacting with the user.
        /// </summary>
        public static class ActivityHistory
        {
            /// 	<summary>
            /// 	The date-times, in DAY.MONTH.YEAR format, in which usage of this application is encapsulated by this activity history entry. Filterable using standard AQS/SQL.
            /// 	</summary>
            public static PropertyKey ActiveDays => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 608);

            /// 	<summary>
            /// 	The time duration, in minutes, in which activity has taken pace from this client. Filterable using standard AQS/SQL.
            /// 	</summary>
            public static PropertyKey ActiveDuration => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 609);

            /// 	<summary>
            /// 	The activity ID of the parent activity that was used to generate this activity history record. This is potentially interesting when debugging or auditing the source of this activitiy history record. Filterable using standard AQS/SQL.
            /// 	</summary>
            public static PropertyKey AppActivityId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 611);

            /// 	<summary>
            /// 	The application user model ID that used the reporting client to create this activity. Filterable using standard AQS/SQL.
            /// 	</summary>
            public static PropertyKey AppId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 612);

            /// 	<summary>
            /// 	An array of all day.month.year combinations where this activity history record has had some usage. Filterable using standard AQS/SQL.
            /// 	</summary>
            public static PropertyKey DaysActive => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 627);

            /// <summary>
            /// 	The device ID of the device sending information to the activity collection's to create this situation. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey DeviceId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 614);

            /// 	<summary>
            /// 	The make of the device that is associated with this activity. Filterable using standard AQS/SQL.
            /// 	</summary>
            public static PropertyKey DeviceMake => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 632);

            /// <summary>
            /// 	The model of the device that is associated with this activity. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey DeviceModel => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 633);

            /// <summary>
            /// The name of the device associated with this activity. You may want to consider localizing this value for display when read as part of your activity history shell UX. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey DeviceName => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 613);

            /// <summary>
            /// The form factor of the device that is associated with this activity. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey DeviceType => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 631);

            /// <summary>
            /// The date-time, in ticks, in which this activity ended. Filterable using standard AQS/SQL. This date will always be in UTC.
            /// </summary>
            public static PropertyKey EndTime => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 616);

            /// <summary>
            /// An array of hours, in the current locale day, in which usage of this application is encapsulated by this activity history entry. Filterable using standard AQS/SQL. NOTE: This array is ordered to ensure that the time is recorded in the locale day the current activity is using or ACTIVE on. If this activity is viewed on another device, the current locale may not match. This array is always ordered from left-to-right to represent the start of the day, so in the case of a day that starts a 12am, the daily array index of 0 will always represent the usage of this activity at 12am in the time zone of the device that is using the activity.
            /// </summary>
            public static PropertyKey HoursActive => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 628);

            /// <summary>
            /// A local numeric identifier scoped to the ActivityHistory database used to make performant SQL queries. You should not rely on this value for stability outside of the activity collections interface, as item ids are subject to change based on necessary maintenance of data within the activity collections subsystem. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey Id => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 617);

            /// <summary>
            /// The importance of the activity history entry for feeds: importance = 0 if (Start,End) &lt;&lt; Now; importance = 128 if (Start, End) intersects Now; importance = 255 if Start &gt;&gt; Now
            /// </summary>
            public static PropertyKey Importance => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 637);
            /// <summary>Indicates that the activity is updating set anchor. Provided by app in activity upload operation.</summary>
            public static PropertyKey IsHistoryAttributedToSetAnchor => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 638);

            /// <summary>
            /// Whether the activity history entry was queried from a local device. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey IsLocal => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 630);

            /// <summary>
            ///	The local time, specified in ticks, at which this activity ended. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey LocalEndTime => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 622);

            /// <summary>
            /// 	The local time, specified in ticks, at which this activity started. Filterable using standard AQS/SQL.
            /// </summary>
            public static PropertyKey LocalStartTime => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 621);

            /// <summary>
            /// 	If the original activity generating this input is out-of-band activity, this property will contain the locationActivityId so that you may correlate this history record with the device that produced it.	
            /// </summary>
            public static PropertyKey LocationActivityId => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 629);

            /// <summary>
            /// The date-time, in ticks, in which this activity history entry started. Filterable using standard AQS/SQL. This date will always be in UTC.
            /// </summary>
            public static PropertyKey StartTime => new PropertyKey(new Guid("c5043536-932e-219e-5fb9-1c2807d7b03e"), 618);
        }

        /// <summary>
        /// 	Defines the PROPERTYKEY values for the properties in the Address property category
        /// </summary>
        public static class Address
        {
            /// <summary>
            /// Name of the country. This value is normalized (such as standardized out country name or abbreviations): Italy/Italia instead of Republica Italiana, Mexico/Mexico (instead of Estados Unidos Mexicanos), UnitedKingdom/GreatBritain/UK (instead of Great Britain and Northern Ireland). Doesn't include ZIP code.
            /// </summary>
            public static PropertyKey Country => new PropertyKey(new Guid("c07b4199-e1df-4493-b1e1-de5946fb58f8"), 100);

            /// <summary>
            /// Name of the country. This value is taken from the address source directly (that is, not normalized)
            /// </summary>
            public static PropertyKey CountryCode => new PropertyKey(new Guid("c07b4199-e1df-4493-b1e1-de5946fb58f8"), 101);

            /// <summary>
            /// Name of the state or territory. Doesn't include ZIP code.
            /// </summary>
            public static PropertyKey Region => new PropertyKey(new Guid("c07b4199-e1df-4493-b1e1-de5946fb58f8"), 102);

            /// <summary>
            /// Abbreviated name of the state or territory. Doesn't include ZIP code. Abbreviations are normalized (for instance, NY instead of N.Y., N Y, or New York).
            /// </summary>
            public static PropertyKey RegionCode => new PropertyKey(new Guid("c07b4199-e1df-4493-b1e1-de5946fb58f8"), 103);

            /// <summary>
            /// City, suburb, town, or village of the address. Doesn't include ZIP code.
            /// </summary>
            public static PropertyKey Town => new PropertyKey(new Guid("c07b4199-e1df-4493-b1e1-de5946fb58f8"), 104);
        }

        /// <summary>
        /// Defines the PROPERTYKEY values for the properties in the AppContract property category.
        /// </summary>
        public static class AppContract
        {
            /// <summary>
            /// The list of categories the app item can go into.
            /// </summary>
            public static PropertyKey Category => new PropertyKey(new Guid("f3c9b698-be85-47ce-888f-83874d9abcb4"), 6);

            /// <summary>
            /// A bool indicating if the item is hidden.
            /// </summary>
            public static PropertyKey Hidden => new PropertyKey(new Guid("f3c9b698-be85-47ce-888f-83874d9abcb4"), 3);

            /// <summary>
            /// A bool indicating if this app should be shown in the lists of apps.
            /// </summary>
            public static PropertyKey Pinned => new PropertyKey(new Guid("f3c9b698-be85-47ce-888f-83874d9abcb4"), 2);

            /// <summary>
            /// A number indicating the app's position in a pinned list.
            /// </summary>
            public static PropertyKey PinnedOrder => new PropertyKey(new Guid("f3c9b698-be85-47ce-888f-83874d9abcb4"), 4);

            /// <summary>
            /// An UINT32 indicating the app's relevance for a share.
            /// </summary>
            public static PropertyKey Relevance => new PropertyKey(new Guid("f3c9b698-be85-47ce-888f-83874d9abcb4"), 5);

            /// <summary>
            /// An UINT32 indicating the app's support for a share.
            /// </summary>
            public static PropertyKey SupportedFileTypes => new PropertyKey(new Guid("f3c9b698-be85-47ce-888f-83874d9abcb4"), 7);
        }

        /// <summary>
        /// Defines the PROPERTYKEY values for the properties in the AppUserModel property category.
        /// </summary>
        public static partial class AppUserModel
        {
            /// <summary>
            /// If this item is launched, the App User Model ID, Program, and Arguments appropriate for the type of information being asked for.
            /// </summary>
            public static PropertyKey ActivationContext => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 20);

            /// <summary>
            /// The best choice for shortcuts/tasks/etc. to launch or ignore this item.
            /// </summary>
            public static PropertyKey BestShortcut => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 10);

            /// <summary>
            /// The DestList logo uri to show for this item.
            /// </summary>
            public static PropertyKey DestListLogoUri => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 29);

            /// <summary>
            /// The DestList provided description when generating tasks for this item.
            /// </summary>
            public static PropertyKey DestListProvidedDescription => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 28);

            /// <summary>
            /// The DestList provided grouping name when generating tasks for this item.
            /// </summary>
            public static PropertyKey DestListProvidedGroupName => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 30);

            /// <summary>
            /// The DestList provided title when generating tasks for this item.
            /// </summary>
            public static PropertyKey DestListProvidedTitle => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 27);

            /// <summary>
            /// Prevents apps from being marked as new when they are pinned
            /// </summary>
            public static PropertyKey ExcludeFromShowInNewInstall => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 8);

            /// <summary>
            /// Prevents apps from appearing in the all apps list
            /// </summary>
            public static PropertyKey ExcludedFromLauncher => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 23);

            /// <summary>
            /// A feature that, if installed, may be used to launch this application.
            /// </summary>
            public static PropertyKey FeatureOnDemand => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 35);

            /// <summary>
            /// Gets the host environment.
            /// </summary>
            /// <value>The host environment.</value>
            public static PropertyKey HostEnvironment => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 14);

            /// <summary>
            /// The App User Model ID to specify for an item.
            /// </summary>
            public static PropertyKey ID => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 5);

            /// <summary>
            /// Manner in which an application is installed (reserved - not used)
            /// </summary>
            public static PropertyKey InstalledBy => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 18);

            /// <summary>
            /// Indicates this item is a DestList link
            /// </summary>
            public static PropertyKey IsDestListLink => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 7);

            /// <summary>
            /// Indicates this item is a DestList separator
            /// </summary>
            public static PropertyKey IsDestListSeparator => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 6);

            /// <summary>
            /// Indicates this can be pinned as a 2nd system-defined AppUserModelID
            /// </summary>
            public static PropertyKey IsDualMode => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 11);

            /// <summary>
            /// Gets the package family name from an AppUserModelID PROPIDKEY_AppUserModel_ID representing a Darwin app
            /// </summary>
            public static PropertyKey PackageFamilyName => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 17);

            /// <summary>
            /// Gets the package full name from an AppUserModelID PROPIDKEY_AppUserModel_ID representing a Darwin app
            /// </summary>
            public static PropertyKey PackageFullName => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 21);

            /// <summary>
            /// For a Windows Store app, this property is directory name of the app's installed location as returned by PackageId.Path (the Package Full Name).
            /// For a win32 app, this property is the executable path of the application that owns the window (identical to the process property PKEY_Process_Image).
            /// </summary>
            /// <value>The package install path.</value>
            public static PropertyKey PackageInstallPath => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 15);

            /// <summary>
            /// Gets the package relative application ID from an AppUserModelID PROPIDKEY_AppUserModel_ID
            /// </summary>
            public static PropertyKey PackageRelativeApplicationID => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 22);

            /// <summary>
            /// Gets the parent ID.
            /// </summary>
            /// <value>The parent ID.</value>
            public static PropertyKey ParentID => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 19);

            /// <summary>
            /// Prevents a window from being pinned.
            /// </summary>
            /// <value>The prevent pinning.</value>
            public static PropertyKey PreventPinning => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 9);

            /// <summary>
            /// Gets the record state.
            /// AppResolver cache data is cached per package full name. So if an uninstall happens we need to remove
            /// the per user cache otherwise if a re-install happens to an alternate directory we will use the stale cache.
            /// </summary>
            /// <value>The record state.</value>
            public static PropertyKey RecordState => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 16);
        }
        #pragma warning restore CA1709
    }
}
