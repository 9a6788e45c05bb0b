namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    public static partial class  System
    {
        /// <summary>
        /// The ID of the acquisition event that produced the file.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey AcquisitionID
        {
            // Each getter builds a new PropertyKey on every read instead of caching one in a
            // static field. It reads no shared state, so concurrent readers need no locking. Two
            // reads yield separately constructed keys, so compare keys by their format ID and
            // property ID, not by identity.
            get
            {
                // The enclosing class is itself named System, so inside it a bare System.Guid
                // would be looked up as a member of this class rather than in the framework
                // namespace. That lookup fails to compile. The global:: prefix starts the lookup
                // at the root namespace, and every getter in this class relies on it.
                return new PropertyKey(new global::System.Guid("65a98875-3c80-40ab-abbc-efdaf77dbee2"), 100);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey AppZoneIdentifier
        {
            get
            {
                // The Guid(string) constructor checks the text only when the getter runs. A
                // mistyped or truncated format ID compiles fine and throws FormatException the
                // first time this property is read.
                return new PropertyKey(new global::System.Guid("502cfeab-47eb-459c-b960-e6d8728f7701"), 102);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ApplicationDefinedProperties
        {
            get
            {
                return new PropertyKey(new global::System.Guid("cdbfc167-337e-41d8-af7c-8c09205429c7"), 100);
            }
        }
        
        /// <summary>
        /// The name of the application that created the item.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ApplicationName
        {
            get
            {
                // This format ID, f29f85e0-..., is the summary information property set from the
                // OLE property standard. In this class it carries IDs 4, 5, 6, 18, 24, 25 and 26.
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 18);
            }
        }
        
        /// <summary>
        /// The name of the person who created the content of the item 
        /// (as distinct from the item's creator). 
        /// In a Word document, this is equivalent to the Author field of the Statistics tab; 
        /// in an MP3 file, Author is equivalent to Contributing Artists in the Details property sheet.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Author
        {
            get
            {
                // Author is ID 4 in the summary information set. Keywords (5) and Comment (6)
                // follow directly, so a one-off change here reaches a neighbouring field.
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 4);
            }
        }
        
        /// <summary>
        /// Win8 and later. The URI returned from IContentIdUriSource::GetContentIdUriFromFileUpdater for conflict resolution.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey CachedFileUpdaterContentIdForConflictResolution
        {
            get
            {
                // This is ID 114, one above CachedFileUpdaterContentIdForStream under the same
                // format ID.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 114);
            }
        }
        
        /// <summary>
        /// Win8 and later. The URI returned from IContentIdUriSource::GetContentIdUriFromFileUpdater for the item's stream.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey CachedFileUpdaterContentIdForStream
        {
            get
            {
                // The stream variant is ID 113, and the conflict-resolution variant is 114. The
                // names sort the other way round, so do not infer the ID from the position in the
                // file.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 113);
            }
        }
        
        /// <summary>
        /// R2 and later. Deduplication identifier to represent a unique image in the camera roll.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey CameraRollDeduplicationId
        {
            get
            {
                return new PropertyKey(new global::System.Guid("75ee72ae-7d5f-482f-9487-f1c46ca819c1"), 100);
            }
        }
        
        /// <summary>
        /// The total capacity of the volume that the item is stored on. 
        /// Note  Do not change this value.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Capacity
        {
            get
            {
                // This format ID 9b174b35-... differs from 9b174b34-... only in the last digit of
                // the first group. Capacity and FreeSpace use the ...35 form. FileOwner,
                // NewMenuAllowedTypes and NewMenuPreferredTypes use the ...34 form. Editing one
                // into the other still parses and yields a different, valid-looking key.
                return new PropertyKey(new global::System.Guid("9b174b35-40ff-11d2-a27e-00c04fc30871"), 3);
            }
        }
        
        /// <summary>
        /// A descriptive category for an item. For example, pictures, business, etc. 
        /// Deprecated and no longer has a UI exposure.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Category
        {
            get
            {
                // This format ID, d5cdd502-..., is the document summary information property set
                // from the OLE property standard. Here it carries IDs 2, 15, 26, 27 and 28.
                return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 2);
            }
        }
        
        /// <summary>
        /// The number associated with a chapter in a digitally delivered show or movie.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ChapterId
        {
            get
            {
                // ChapterId is ID 19 under 1e3ee840-..., well above the 2-to-11 run used by most
                // of this family.
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 19);
            }
        }
        
        /// <summary>
        /// Deprecated and no longer has a UI exposure.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey CheckState
        {
            get
            {
                return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 8);
            }
        }
        
        /// <summary>
        /// The user-authored comment for the item (VT_LPWSTR).
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Comment
        {
            get
            {
                // Comment is ID 6 in the summary information set, directly after Keywords (5) and
                // Author (4).
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 6);
            }
        }
        
        /// <summary>
        /// The name of the company that produced the file--for example, "Microsoft Corporation". 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Company
        {
            get
            {
                // Company is ID 15 in the document summary set, and Category is 2.
                return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 15);
            }
        }
        
        /// <summary>
        /// The name of the computer used for the remote connection. 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ComputerName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 5);
            }
        }
        
        /// <summary>
        /// Deprecated and no longer has a UI exposure.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Condition
        {
            get
            {
                // Condition (100) and ConditionKey (101) share a format ID and differ only in
                // property ID.
                return new PropertyKey(new global::System.Guid("f8245476-2ec6-44be-b2f7-82ec2537fa2e"), 100);
            }
        }
        
        /// <summary>
        /// Deprecated and no longer has a UI exposure.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ConditionKey
        {
            get
            {
                return new PropertyKey(new global::System.Guid("f8245476-2ec6-44be-b2f7-82ec2537fa2e"), 101);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ContainedItems
        {
            get
            {
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 29);
            }
        }
        
        /// <summary>
        /// Win8 and later. The file's content ID.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ContentId
        {
            get
            {
                // ContentId is ID 132, the highest used under fceff153-... in this class.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 132);
            }
        }
        
        /// <summary>
        /// Status of an item. For example, a file might have the status of "Draft", "Reviewed", "Final", etc.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ContentStatus
        {
            get
            {
                // This is ID 27 in the document summary set, between ContentType (26) and Language
                // (28).
                return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 27);
            }
        }
        
        /// <summary>
        /// The MIME type.<br/>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ContentType
        {
            get
            {
                // ContentType (26) and ContentStatus (27) are adjacent under the document summary
                // format ID. Language follows at 28.
                return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 26);
            }
        }
        
        /// <summary>
        /// Win8 and later. The file's content URI.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ContentUri
        {
            get
            {
                // ContentUri (131) and ContentId (132) are adjacent under fceff153-.... Swapping
                // them would exchange a URI for an identifier.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 131);
            }
        }
        
        /// <summary>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ContentUrl
        {
            get
            {
                return new PropertyKey(new global::System.Guid("49691c90-7e17-101a-a91c-08002b2ecda9"), 10);
            }
        }
        
        /// <summary>
        /// The copyright information for the item (VT_LPWSTR).<br/>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Copyright
        {
            get
            {
                return new PropertyKey(new global::System.Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 11);
            }
        }
        
        /// <summary>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey CreatorAppId
        {
            get
            {
                // CreatorAppId (2) and CreatorOpenWithUIOptions (3) share the format ID
                // c2ea046e-....
                return new PropertyKey(new global::System.Guid("c2ea046e-033c-4e91-bd5b-d4942f6bbe49"), 2);
            }
        }
        
        /// <summary>
        /// VT_UI4 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey CreatorOpenWithUIOptions
        {
            get
            {
                return new PropertyKey(new global::System.Guid("c2ea046e-033c-4e91-bd5b-d4942f6bbe49"), 3);
            }
        }
        
        /// <summary>
        /// VT_UI4 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DataObjectFormat
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1e81a3f8-a30f-4247-b9ee-1d0368a9425c"), 2);
            }
        }
        
        /// <summary>
        /// The date and time that the file was last read or written to.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateAccessed
        {
            get
            {
                // This is ID 16 under the same format ID as DateCreated (15) and DateModified
                // (14).
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 16);
            }
        }
        
        /// <summary>
        /// Win8 and later. The date and time that the file was acquired.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateAcquired
        {
            get
            {
                return new PropertyKey(new global::System.Guid("2cbaa8f5-d81f-47ca-b17a-f8d822300131"), 100);
            }
        }
        
        /// <summary>
        /// The date and time that the file was archived.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateArchived
        {
            get
            {
                return new PropertyKey(new global::System.Guid("43f8d7b7-a444-4f87-9383-52271c9b915c"), 100);
            }
        }
        
        /// <summary>
        /// The date and time that a file (for example, a document) was completed. 
        /// Unlike most date properties, the value of this property has no time-of-day and therefore no time zone. 
        /// The value is always displayed in local time; for example, if the value is 12/31/2004, a user in the U.K. will see 12/31/2004, 
        /// while a user in Hawaii will see 12/30/2004.
        /// Not currently supported by the Windows Shell.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateCompleted
        {
            get
            {
                return new PropertyKey(new global::System.Guid("72fab781-acda-43e5-b155-b2434f85e678"), 100);
            }
        }
        
        /// <summary>
        /// The date and time the file was created.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateCreated
        {
            get
            {
                // This key shares its format ID with DateModified and DateAccessed and sits
                // between them at ID 15.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 15);
            }
        }
        
        /// <summary>
        /// The date and time the file was imported to a data source.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateImported
        {
            get
            {
                    // This format ID is written in upper case, while every other key here is lower
                    // case. Guid parsing ignores the case of hex digits, and Guid equality is by
                    // value, so it produces the same Guid as the lower-case spelling. Property ID
                    // 18258 must be kept exactly as written.
                    return new PropertyKey(new global::System.Guid("14B81DA1-0135-4D31-96D9-6CBFC9671A99"), 18258);
            }
        }
        
        /// <summary>
        /// The date and time the file was last saved. Not currently supported by the Windows Shell.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DateModified
        {
            get
            {
                // DateModified (14), DateCreated (15) and DateAccessed (16) are adjacent IDs under
                // the same format ID. A one-digit slip here silently reads or writes a different
                // timestamp.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 14);
            }
        }
        
        /// <summary>
        /// Win8 and later. Needed for grouping by when sorting by Name in search folders.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DefaultGroupOrder
        {
            get
            {
                return new PropertyKey(new global::System.Guid("83914d1a-c270-48bf-b00d-1c4e451b0150"), 100);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DefaultSaveLocationDisplay
        {
            get
            {
                // DefaultSaveLocationDisplay (10) and DefaultSaveLocationIconContainer (11) close
                // the contiguous 2-to-11 range under this format ID.
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 10);
            }
        }
        
        /// <summary>
        /// The ID of the icon container.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DefaultSaveLocationIconContainer
        {
            get
            {
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 11);
            }
        }
        
        /// <summary>
        /// VT_EMPTY 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DelegateIDList
        {
            get
            {
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 32);
            }
        }
        
        /// <summary>
        /// Type: VT_BOOL 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DelegateSourceId
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 11);
            }
        }
        
        /// <summary>
        /// Type: VT_UI4 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DelegationFlags
        {
            get
            {
                // DelegationFlags (9) and DelegateSourceId (11) straddle ItemSourceCLSID (10)
                // under 1e3ee840-....
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 9);
            }
        }
        
        /// <summary>
        /// VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DescriptionID
        {
            get
            {
                // The format ID 28636aa6-... is shared by many keys in this class. They use IDs 0,
                // 1, 2, 4, 5, 6, 8, 11, 12, 22, 23, 26, 29, 31, 32, 33, 34, 35 and 37. A new key
                // under it must take an ID that none of these use.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 2);
            }
        }
        
        /// <summary>
        /// The date and time when the item is due to be completed.
        /// Not currently supported by the Windows Shell.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DueDate
        {
            get
            {
                // A key is the pair of format ID and property ID, so the property ID alone says
                // nothing. DueDate, EndDate, DateArchived, DateAcquired and DateCompleted all use
                // property ID 100. They are told apart only by their format IDs.
                return new PropertyKey(new global::System.Guid("3f8472b5-e0af-4db2-8071-c53fe76ae7ce"), 100);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey DuiControlResource
        {
            get
            {
                return new PropertyKey(new global::System.Guid("ea810849-87ff-4b54-abd6-5b71adf466f8"), 1);
            }
        }
        
        /// <summary>
        /// The date and time when the item is expected to be completed.
        /// Not currently supported by the Windows Shell.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey EndDate
        {
            get
            {
                return new PropertyKey(new global::System.Guid("c75faa05-96fd-49e7-9cb4-9f601082d553"), 100);
            }
        }
        
        /// <summary>
        /// Container for the dynamic properties created by extensions by using 
        /// the IDynamicPropertyInitialize interface 
        /// to add a dynamic property to each item in the namespace.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ExpandoProperties
        {
            get
            {
                return new PropertyKey(new global::System.Guid("6fa20de6-d11c-4d9d-a154-64317628c12d"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. The file's allocation size, shown in the shell as file system.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileAllocationSize
        {
            get
            {
                // This key uses ID 18 under the storage format ID. ID 18 also appears under the
                // summary information format ID for ApplicationName, which is a different key
                // because the format IDs differ.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 18);
            }
        }
        
        /// <summary>
        /// The attributes of the file.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileAttributes
        {
            get
            {
                // This format ID, b725f130-..., is the storage property set of the OLE property
                // standard. In this class it carries IDs 2, 4, 8, 10, 13, 14, 15, 16, 18, 21, 23,
                // 24 and 25. Within one format ID each property ID must stay unique, or two names
                // would address the same property.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 13);
            }
        }
        
        /// <summary>
        /// The file attributes rendered as a list of attribute codes.
        /// The code can be:
        ///     A Archived
        ///     C Compressed
        ///     E Encrypted
        ///     H Hidden
        ///     I Content not indexed
        ///     O Offline
        ///     R Read only
        ///     S System
        ///     T Temporary
        ///     
        /// Only those properties that apply to the file are rendered.
        /// 
        /// E.g., a file that is read-only and hidden would have this property value rendered as "RH".
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileAttributesDisplay
        {
            get
            {
                return new PropertyKey(new global::System.Guid("8d72aca1-0716-419a-9ac1-acb07b18dc32"), 2);
            }
        }
        
        /// <summary>
        /// VT_UI4 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileCount
        {
            get
            {
                // FileCount is ID 12, next to ItemType at 11 under 28636aa6-....
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 12);
            }
        }
        
        /// <summary>
        /// A description of the file.<br/>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileDescription
        {
            get
            {
                // The format ID 0cef7d53-... holds FileDescription (3), FileVersion (4),
                // InternalName (5) and OriginalFileName (6) as a consecutive run.
                return new PropertyKey(new global::System.Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"), 3);
            }
        }
        
        /// <summary>
        /// Win8 and later. The file extension from the parsing name, with no '.' delimiter.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileExtension
        {
            get
            {
                return new PropertyKey(new global::System.Guid("e4f10a3c-49e6-405d-8288-a23bd4eeaa6c"), 100);
            }
        }
        
        /// <summary>
        /// Type: VT_LPWSTR 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileFRN
        {
            get
            {
                // This is ID 21 under the storage format ID, sitting between FileAllocationSize
                // (18) and ItemNameSortOverride (23).
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 21);
            }
        }
        
        /// <summary>
        /// The file index.<br/>
        /// Type: VT_UI8
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileIndex
        {
            get
            {
                // This is ID 8 under the storage format ID. ItemId is also ID 8, but under
                // 1e3ee840-..., so the two are distinct keys.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 8);
            }
        }
        
        /// <summary>
        /// Win8 and later. The file's display name, not including the path.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("41cf5ae0-f75a-4806-bd87-59c7d9248eb9"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileOfflineAvailabilityStatus
        {
            get
            {
                // The format ID fceff153-... carries IDs 100, 101, 107, 113, 114, 128, 131 and 132
                // here. These getters are ordered by name, not by ID, so check the whole set
                // before adding a new one.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 100);
            }
        }
        
        /// <summary>
        /// The owner of the file.<br/>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileOwner
        {
            get
            {
                // This getter uses the ...34 format ID, not the ...35 one used by Capacity and
                // FreeSpace. The two strings differ by a single digit, so check the first group
                // when editing either family.
                return new PropertyKey(new global::System.Guid("9b174b34-40ff-11d2-a27e-00c04fc30871"), 4);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FilePlaceholderStatus
        {
            get
            {
                return new PropertyKey(new global::System.Guid("b2f9b9d6-fec4-4dd5-94d7-8957488c807b"), 2);
            }
        }
        
        /// <summary>
        /// Win8 and later. The reparse point tag.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileReparsePointTag
        {
            get
            {
                return new PropertyKey(new global::System.Guid("3d75e4f5-a391-4952-81f7-c7072fe53025"), 100);
            }
        }
        
        /// <summary>
        /// The version number of the file, or the product version for package files (Windows Installer .msi files).
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FileVersion
        {
            get
            {
                return new PropertyKey(new global::System.Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"), 4);
            }
        }
        
        /// <summary>
        /// Win8 and later. The filter information specified by the driver.
        /// Value type byte[], variant type VT_UI1, VT_VECTOR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FilterInfo
        {
            get
            {
                // The format ID 1e3ee840-... holds IDs 2, 3, 6, 7, 8, 9, 10, 11, 19 and 25 here,
                // spread across unrelated names.
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 2);
            }
        }
        
        /// <summary>
        /// Property of type VT_EMPTY.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FindData
        {
            get
            {
                // FindData uses property ID 0 as a real identifier within this format ID. Code
                // that handles these keys must not treat a zero property ID as meaning "no key".
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 0);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.<br/>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FlagColor
        {
            get
            {
                return new PropertyKey(new global::System.Guid("67df94de-0ca7-4d6f-b792-053a3e4f03cf"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FlagColorText
        {
            get
            {
                return new PropertyKey(new global::System.Guid("45eae747-8e2a-40ae-8cbf-ca52aba6152a"), 100);
            }
        }
        
        /// <summary>
        /// The item's status.<br/>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FlagStatus
        {
            get
            {
                // FlagStatus is (e3e0584c, 12). IsFlagged, IsFlaggedComplete, FlagColor and
                // FlagStatusText each use a different format ID with ID 100.
                return new PropertyKey(new global::System.Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 12);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FlagStatusText
        {
            get
            {
                return new PropertyKey(new global::System.Guid("dc54fd2e-189d-4871-aa01-08c2f57a4abc"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FolderKind
        {
            get
            {
                // FolderKind is ID 101, directly after FileOfflineAvailabilityStatus at 100 under
                // the same format ID.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 101);
            }
        }
        
        /// <summary>
        /// The folder name (not returned for IShellFolder::GetDisplayNameOf when it is called with SHGDN_FOREDITING).
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FolderNameDisplay
        {
            get
            {
                // FolderNameDisplay is ID 25 under the storage format ID. It is separate from
                // ItemFolderNameDisplay at ID 2 under the same format ID.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 25);
            }
        }
        
        /// <summary>
        /// Applies to Windows 7 and later. Specifies whether full-text indexing is being performed on an item because the location is one of those that is always indexed. 
        /// <br/>
        /// <br/>
        /// Type <see langword="&lt;BOOL&gt;" />
        /// ,  VariantType VT_BOOL
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ForceFullText
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1173f62a-2a55-4f62-aed6-8c7112e0f7a3"), 5);
            }
        }
        
        /// <summary>
        /// Total free space on the volume that the item is stored on, in bytes.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FreeSpace
        {
            get
            {
                return new PropertyKey(new global::System.Guid("9b174b35-40ff-11d2-a27e-00c04fc30871"), 2);
            }
        }
        
        /// <summary>
        /// Applies to Windows 7 and later. Full-text indexing for this item is not performed, because the item has failed to be indexed many times. 
        /// <br/>
        /// <br/>
        /// Type <see langword="&lt;UI4&gt;" />
        /// ,  VariantType VT_UI4 (0x0013)
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey FullText
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 6);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey HasLeafContainers
        {
            get
            {
                return new PropertyKey(new global::System.Guid("a11c005a-ff95-4785-8617-beaf92399c3c"), 100);
            }
        }
        
                /// <summary>
        /// Win8 and later.  Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey HasNoAdditionalProperties
        {
            get
            {
                return new PropertyKey(new global::System.Guid("27b381e0-61dd-449c-b739-815e0f031299"), 100);
            }
        }
        
        /// <summary>
        /// Win 8 or later. Shell Property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey HideInGrepSearch
        {
            get
            {
                return new PropertyKey(new global::System.Guid("c6f039e7-f6a4-4185-ae48-07938262c274"), 100);
            }
        }
        
        /// <summary>
        /// VT_UI4 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey HideOnDesktop
        {
            get
            {
                // This is ID 34, and NetworkPlacesDefaultName follows at 35 under the same format
                // ID.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 34);
            }
        }
        
        /// <summary>
        /// The most significant keywords in the item.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey HighKeywords
        {
            get
            {
                // HighKeywords is ID 24, and LowKeywords is 25. The IDs do not follow high,
                // medium, low order.
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 24);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey HomeGroupSharingStatus
        {
            get
            {
                return new PropertyKey(new global::System.Guid("4ac903f8-e780-4e4b-b7b8-4d00a99804fc"), 100);
            }
        }
        
        /// <summary>
        /// The icon index.<br/>
        /// Type: VT_I4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IconIndex
        {
            get
            {
                return new PropertyKey(new global::System.Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 26);
            }
        }
        
        /// <summary>
        /// The icon location path.<br/>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IconPath
        {
            get
            {
                // IconPath (25) and IconIndex (26) are adjacent under 5cbf2787-....
                // IconSecondaryStreamName is 43.
                return new PropertyKey(new global::System.Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 25);
            }
        }
        
        /// <summary>
        /// Win7 or later
        ///  The image's secondary stream name.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IconSecondaryStreamName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("5cbf2787-48cf-4208-b90e-ee5e5d420294"), 43);
            }
        }
        
        /// <summary>
        /// Win8 and later. The file's identity property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IdentityProperty
        {
            get
            {
                return new PropertyKey(new global::System.Guid("a26f4afc-7346-4299-be47-eb1ae613139f"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Reliable Win32 file system path.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ImageParsingName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("d7750ee0-c6a4-48ec-b53e-b87b52e6d073"), 100);
            }
        }
        
        /// <summary>
        /// The item importance as specified by its originator.<br/>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Importance
        {
            get
            {
                // Importance is (e3e0584c, 11). ImportanceText is (a3b29791, 100), a separate key.
                return new PropertyKey(new global::System.Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 11);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ImportanceText
        {
            get
            {
                return new PropertyKey(new global::System.Guid("a3b29791-7713-4e1d-bb40-17db85f01831"), 100);
            }
        }
        
        /// <summary>
        /// The info tip text for a file or directory.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey InfoTipText
        {
            get
            {
                return new PropertyKey(new global::System.Guid("c9944a21-a406-48fe-8225-aec7e24c211b"), 17);
            }
        }
        
        /// <summary>
        /// The internal name of the file--for example, "shell32" for Shell32.dll.<br/>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey InternalName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"), 5);
            }
        }
        
        /// <summary>
        /// Value indicating that a path cannot be found.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey InvalidPathValue
        {
            get
            {
                return new PropertyKey(new global::System.Guid("e5473742-4611-4aaf-9c49-a3417748cbc8"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsAttachment
        {
            get
            {
                return new PropertyKey(new global::System.Guid("f23f425c-71a1-4fa8-922f-678ea4a60408"), 100);
            }
        }
        
        /// <summary>
        /// Win8 or later.  Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsBarricadePage
        {
            get
            {
                return new PropertyKey(new global::System.Guid("98f920d1-51e2-4722-9069-3c4b5cff5165"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. The location of this container is the last user-selected save location. That is, if the nonowner user selects an alternate save location, this bit is placed on that container; otherwise, it is placed on the owner's default save location. 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsDefaultNonOwnerSaveLocation
        {
            get
            {
                // This is ID 5, not 3 or 7. Its sibling save-location flags use the same format ID
                // with those other IDs.
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 5);
            }
        }
        
        /// <summary>
        /// Win8 and later. The location of this container is the last user-selected save location. For single-user libraries, this is the owner's default save location. For multiple-user libraries, this depends on the accessing user's last save location; when another authorized user accesses the library, it's set to that user's last save location.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsDefaultSaveLocation
        {
            get
            {
                // IsDefaultSaveLocation (3), IsDefaultNonOwnerSaveLocation (5) and
                // IsDefaultSaveLocationForDisplay (7) have near-identical names. They are three
                // separate keys under one format ID.
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 3);
            }
        }
        
        /// <summary>
        /// Win8 and later. The location of this container is the last user-selected save location. That is, if the nonowner user selects an alternate save location, this bit is placed on that container; otherwise, it is placed on the owner's default save location. Alternatively, if the read-only library is opened when the user is temporarily offline, this bit is placed on the last-known save location.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsDefaultSaveLocationForDisplay
        {
            get
            {
                // This is ID 7 under 5d76b67f-..., which sits between OwnerSID (6) and
                // IsLocationSupported (8).
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 7);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsDeleted
        {
            get
            {
                return new PropertyKey(new global::System.Guid("5cda5fc8-33ee-4ff3-9094-ae7bd8868c4d"), 100);
            }
        }
        
        /// <summary>
        /// Indicates if the file has had encryption applied to it.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsEncrypted
        {
            get
            {
                  return new PropertyKey(new global::System.Guid("90e5e14e-648b-4826-b2aa-acaf790e3513"), 10);
            }
        }
        
                /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsFlagged
        {
            get
            {
                return new PropertyKey(new global::System.Guid("5da84765-e3ff-4278-86b0-a27967fbdd03"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsFlaggedComplete
        {
            get
            {
                return new PropertyKey(new global::System.Guid("a6f360d2-55f9-48de-b909-620e090a647c"), 100);
            }
        }
        
                /// <summary>
        /// Win8 and later. The IsFolder category.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsFolder
        {
            get
            {
                return new PropertyKey(new global::System.Guid("09329b74-40a3-4c68-bf07-af9a572f607c"), 100);
            }
        }
        
                /// <summary>
        /// Win8 and later. The IsGroup category.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsGroup
        {
            get
            {
                return new PropertyKey(new global::System.Guid("c64a866e-41ae-4c8c-b3d5-dd6dbf70c9c1"), 100);
            }
        }
        
                /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsIncomplete
        {
            get
            {
                return new PropertyKey(new global::System.Guid("346c8bd1-2e6a-4c45-89a4-61b78e8e700f"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsLocationSupported
        {
            get
            {
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 8);
            }
        }
        
        /// <summary>
        /// Win8 and later. The location is pinned to the tree.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsPinnedToNameSpaceTree
        {
            get
            {
                // The format ID 5d76b67f-... covers IDs 2 through 11 without gaps in this class.
                // IsPinnedToNameSpaceTree takes 2.
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 2);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsRead
        {
            get
            {
                return new PropertyKey(new global::System.Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 10);
            }
        }
        
        /// <summary>
        /// Win8 and later. The location is for search only and should be hidden in all file dialogs.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsSearchOnlyItem
        {
            get
            {
                // IsSearchOnlyItem is ID 4, between IsDefaultSaveLocation (3) and
                // IsDefaultNonOwnerSaveLocation (5).
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 4);
            }
        }
        
        /// <summary>
        /// Indicates whether the item can be a target of a send to operation on the Send To command (VT_BOOL).
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsSendToTarget
        {
            get
            {
                // This is ID 33 under 28636aa6-.... HideOnDesktop (34) and DelegateIDList (32) are
                // its immediate neighbours.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 33);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsShared
        {
            get
            {
                return new PropertyKey(new global::System.Guid("ef884c5b-2bfe-41bb-aae5-76eedf4f9902"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey IsSimpleItem
        {
            get
            {
                return new PropertyKey(new global::System.Guid("32bcb03c-7f34-4e3f-bbb2-ebe63629f5e4"), 100);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemAfter
        {
            get
            {
                return new PropertyKey(new global::System.Guid("b9b4b3fc-2b51-4a42-b5d8-324146afcf25"), 6);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemAuthors
        {
            get
            {
                return new PropertyKey(new global::System.Guid("d0a04f0a-462a-48a4-bb2f-3706e88dbd7d"), 100);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemClassType
        {
            get
            {
                return new PropertyKey(new global::System.Guid("048658ad-2db8-41a4-bbb6-ac1ef1207eb1"), 100);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemContext
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 25);
            }
        }
        
        /// <summary>
        /// The date the item was created.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemDate
        {
            get
            {
                return new PropertyKey(new global::System.Guid("f7db74b4-4287-4103-afba-f1b13dcd75cf"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemFolderNameDisplay
        {
            get
            {
                // ItemFolderNameDisplay (b725f130, 2) and FolderNameDisplay (b725f130, 25) share a
                // format ID but are separate keys. ItemFolderPathDisplay uses a different format
                // ID altogether.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 2);
            }
        }
        
        /// <summary>
        /// The folder portion of the path (VT_LPWSTR). For search, this is the item URL.
        /// Win7 or later
        /// Returns the parent portion of the item path.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemFolderPathDisplay
        {
            get
            {
                // This is ID 6 under e3e0584c-..., one below ItemPathDisplay. Its narrow form,
                // ItemFolderPathDisplayNarrow, uses an unrelated format ID with ID 100.
                return new PropertyKey(new global::System.Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 6);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemFolderPathDisplayNarrow
        {
            get
            {
                // This key uses its own format ID with ID 100. It is not derived from
                // ItemFolderPathDisplay's key.
                return new PropertyKey(new global::System.Guid("dabd30ed-0043-4789-a7f8-d013a4736622"), 100);
            }
        }
        
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemId
        {
            get
            {
                // ItemId is ID 8 under 1e3ee840-..., directly after ItemsInStack (7).
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 8);
            }
        }
        
        /// <summary>
        /// The item name.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemName
        {
            // The header macro and the Guid text carry the same value in a different layout.
            // 0x6B8DA074 becomes the first group "6b8da074", and 0x3B5C and 0x43BC become the
            // second and third groups. The bytes 0x88 and 0x6F form the fourth group "886f", and
            // the last six bytes form "0a2cdce00b6f". The trailing 100 is the property ID. Keys
            // copied from a header must follow this layout.
            get
            {
            // From DEFINE_PROPERTYKEY(PKEY_ItemName, 0x6B8DA074, 0x3B5C, 0x43BC, 0x88, 0x6F, 0x0A, 0x2C, 0xDC, 0xE0, 0x0B, 0x6F, 100);         // VT_LPWSTR
                return new PropertyKey(new global::System.Guid("6b8da074-3b5c-43bc-886f-0a2cdce00b6f"), 100);
            }
        }
        
        /// <summary>
        /// The name part of the file.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemNameDisplay
        {
            get
            {
                // ItemNameDisplay (b725f130, 10) is distinct from ItemName (6b8da074, 100) and
                // from ItemNameDisplayWithoutExtension (b725f130, 24). Similar names here do not
                // imply related keys.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 10);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemNameDisplayWithoutExtension
        {
            get
            {
                // This is ID 24 under the storage format ID, next to FolderNameDisplay (25) and
                // ItemNameSortOverride (23).
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 24);
            }
        }
        
        /// <summary>
        /// The prefix of the name of the item.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemNamePrefix
        {
            get
            {
                return new PropertyKey(new global::System.Guid("d7313ff1-a77a-401c-8c99-3dbdd68add36"), 100);
            }
        }
        
        /// <summary>
        /// Display override for SortBy commands, like Album instead of System.Music.AlbumTitle.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemNameSortOverride
        {
            get
            {
                // This is ID 23 under the storage format ID, directly below
                // ItemNameDisplayWithoutExtension (24).
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 23);
            }
        }
        
        /// <summary>
        /// Other participants in a communication.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemParticipants
        {
            get
            {
                return new PropertyKey(new global::System.Guid("d4d0aa16-9948-41a4-aa85-d97ff9646993"), 100);
            }
        }
        
        /// <summary>
        /// Win7 or later
        /// The location of the item.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemPathDisplay
        {
            get
            {
                // ItemPathDisplay (7) and ItemFolderPathDisplay (6) are adjacent under
                // e3e0584c-.... The same format ID also holds IsRead (10), Importance (11) and
                // FlagStatus (12).
                return new PropertyKey(new global::System.Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 7);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemPathDisplayNarrow
        {
            get
            {
                // ItemPathDisplayNarrow is (28636aa6, 8), while ItemPathDisplay is (e3e0584c, 7).
                // The two names pair up, but the keys come from different format IDs.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 8);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemQueryCondition
        {
            get
            {
                return new PropertyKey(new global::System.Guid("f50d2f5d-dda0-48d4-8d2b-e83729fb69a4"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.<br/>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemSearchLocation
        {
            get
            {
                return new PropertyKey(new global::System.Guid("23620678-ccd4-47c0-9963-95a8405678a3"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemSearchLocationHeaderType
        {
            get
            {
                // ItemSearchLocationHeaderType (101) sits directly after ItemSearchLocation (100)
                // under the same format ID.
                return new PropertyKey(new global::System.Guid("23620678-ccd4-47c0-9963-95a8405678a3"), 101);
            }
        }
        
        /// <summary>
        /// The CLSID of the source handler.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemSourceCLSID
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 10);
            }
        }
        
        /// <summary>
        /// VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemSubType
        {
            get
            {
                // ItemSubType is ID 37, the highest ID used under 28636aa6-... in this class.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 37);
            }
        }
        
        /// <summary>
        /// The description of the item's type.
        /// The type is also known as the file name extension or the MIME type.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemType
        {
            get
            {
                // ItemType is (28636aa6, 11). It is a separate key from ItemTypeText (b725f130, 4)
                // despite the shared description.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 11);
            }
        }
        
        /// <summary>
        /// The description of the item's type.
        /// The type is also known as the file name extension or the MIME type.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemTypeText
        {
            get
            {
                // ItemTypeText carries the same summary text as ItemType, but the keys differ.
                // This one is (b725f130, 4), and ItemType is (28636aa6, 11). Choose by key, not by
                // description.
                return new PropertyKey(new global::System.Guid("b725f130-47ef-101a-a5f1-02608c9eebac"), 4);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemUrl
        {
            get
            {
                // ItemUrl (9) and ContentUrl (10) are adjacent under 49691c90-....
                return new PropertyKey(new global::System.Guid("49691c90-7e17-101a-a91c-08002b2ecda9"), 9);
            }
        }
        
        /// <summary>
        /// VT_EMPTY 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ItemsInStack
        {
            get
            {
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 7);
            }
        }
        
        /// <summary>
        /// The keywords associated with a file or item's metadata.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Keywords
        {
            get
            {
                // Keywords is ID 5, while HighKeywords, LowKeywords and MediumKeywords use 24, 25
                // and 26 under the same format ID. These are four separate properties, not one
                // list.
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 5);
            }
        }
        
        /// <summary>
        /// The general kind of a file--for example, a document.<br/>
        /// Win 7 and later
        /// Type: VT_VECTOR | VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Kind
        {
            get
            {
                // Kind is ID 3 under 1e3ee840-..., while KindText has its own format ID with ID
                // 100.
                return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 3);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey KindText
        {
            get
            {
                // KindText is its own key and is separate from Kind, as is also true of
                // FlagStatusText, FlagColorText and ImportanceText.
                return new PropertyKey(new global::System.Guid("f04bef95-c585-4197-a2b7-df46fdc9ee6d"), 100);
            }
        }
        
        /// <summary>
        /// The language of the item.
        /// 
        /// VT_LPWSTR
        /// Formatting flags: PDFF_NOWORDWRAP | PDFF_END_ELLIPSIS
        /// Label: "Language"
        /// Description: "The language of the audio, e.g. English, Russian"
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Language
        {
            get
            {
                // Language is ID 28 in the document summary set, the highest of that family here.
                return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 28);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.<br/>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LastSyncError
        {
            get
            {
                // LastSyncError (107) and LastSyncWarning (128) share this format ID but are not
                // adjacent.
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 107);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.<br/>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LastSyncWarning
        {
            get
            {
                return new PropertyKey(new global::System.Guid("fceff153-e839-4cf3-a9e7-ea22832094b8"), 128);
            }
        }
        
        /// <summary>
        /// Win8 and later. The AppModelId from the file's RecordWriterAppModelIdentity property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LastWriterPackageFamilyName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("502cfeab-47eb-459c-b960-e6d8728f7701"), 101);
            }
        }
        
                /// <summary>
        /// Win8 and later. The library location support status.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LibraryLocationSupportStatus
        {
            get
            {
                // This is ID 9 under 5d76b67f-.... It is unrelated to LibraryLocationsCount and
                // LibraryLocationsList, which use 908696c7-....
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 9);
            }
        }
        
        /// <summary>
        /// VT_I4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LibraryLocationsCount
        {
            get
            {
                // The count (2) and the list (4) are separate keys under 908696c7-.... Reading one
                // does not yield the other.
                return new PropertyKey(new global::System.Guid("908696c7-8f87-44f2-80ed-a8c1c6894575"), 2);
            }
        }
        
        /// <summary>
        /// VT_VECTOR | VT_VARIANT
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LibraryLocationsList
        {
            get
            {
                return new PropertyKey(new global::System.Guid("908696c7-8f87-44f2-80ed-a8c1c6894575"), 4);
            }
        }
        
        /// <summary>
        /// VT_UI4 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ListDescription
        {
            get
            {
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 23);
            }
        }
        
        /// <summary>
        /// vt_lpwstr
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LocationEmptyString
        {
            get
            {
                return new PropertyKey(new global::System.Guid("62d2d9ab-8b64-498d-b865-402d4796f865"), 3);
            }
        }
        
        /// <summary>
        /// The most insignificant keywords in the item.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey LowKeywords
        {
            get
            {
                // LowKeywords is ID 25, which sits between HighKeywords (24) and MediumKeywords
                // (26).
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 25);
            }
        }
        
        /// <summary>
        /// The content's MIME type (VT_LPWSTR).
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey MIMEType
        {
            get
            {
                // MIMEType is (0b63e350, 5) and ContentType is (d5cdd502, 26). Both are described
                // as the MIME type, but they are separate keys.
                return new PropertyKey(new global::System.Guid("0b63e350-9ccc-11d0-bcdb-00805fccce04"), 5);
            }
        }
        
        /// <summary>
        /// The maximum number of items allowed in a container (VT_I4).
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey MaxStackCount
        {
            get
            {
                // MaxStackCount (22) and ListDescription (23) are adjacent under 28636aa6-....
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 22);
            }
        }
        
        /// <summary>
        /// Specifies the medium keywords in the item. Not currently supported by the Windows Shell.<br/>
        /// Type: VT_LPWSTR|VT_VECTOR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey MediumKeywords
        {
            get
            {
                // MediumKeywords is ID 26, the highest of the three keyword-level IDs, even though
                // it is not the last level by name.
                return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 26);
            }
        }
        
        /// <summary>
        /// Mileage information.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey MileageInformation
        {
            get
            {
                return new PropertyKey(new global::System.Guid("fdf84370-031a-4add-9e91-0d775f1c6605"), 100);
            }
        }
        
        /// <summary>
        /// VT_VECTOR 
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey MusicStackThumbnailCacheIds
        {
            get
            {
                return new PropertyKey(new global::System.Guid("733cb147-8b1f-4c48-9966-192fde353c75"), 100);
            }
        }
        
        /// <summary>
        /// Type: VT_BSTR,
        /// 
        /// VT_VECTOR | VT_BSTR, or
        /// 
        /// VT_CLSID
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NamespaceCLSID
        {
            get
            {
                // NamespaceCLSID is ID 6 under 28636aa6-.... The existing comment lists more than
                // one value type, so readers must check the variant type before using the value.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 6);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NetworkLocation
        {
            get
            {
                // NetworkLocation (4) and ComputerName (5) are neighbours under the same format
                // ID.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 4);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NetworkPlacesDefaultName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 35);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NetworkProvider
        {
            get
            {
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 31);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NetworkResource
        {
            get
            {
                // NetworkResource is ID 1 under 28636aa6-..., directly after FindData at 0.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 1);
            }
        }
        
        /// <summary>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NewMenuAllowedTypes
        {
            get
            {
                return new PropertyKey(new global::System.Guid("9b174b34-40ff-11d2-a27e-00c04fc30871"), 10);
            }
        }
        
        /// <summary>
        /// Type: VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NewMenuPreferredTypes
        {
            get
            {
                return new PropertyKey(new global::System.Guid("9b174b34-40ff-11d2-a27e-00c04fc30871"), 8);
            }
        }
        
        /// <summary>
        /// Win8 and later. Shell property.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey NotUserContent
        {
            get
            {
                return new PropertyKey(new global::System.Guid("fcfb52aa-c1e5-4cd8-88bc-f80fd7390f20"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. The offline availability mode of the item.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey OfflineAvailability
        {
            get
            {
                return new PropertyKey(new global::System.Guid("a94688b6-7d9f-4570-a648-e3dfc0ab2b3f"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. Whether the item is offline or online, as used by search folders.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey OfflineStatus
        {
            get
            {
                return new PropertyKey(new global::System.Guid("6d24888f-4718-4bda-afed-ea0fb4386cd8"), 100);
            }
        }
        
        /// <summary>
        /// Win8 and later. The time the item was synced by the offline sync engine, presented in UTC.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey OfflineSyncTime
        {
            get
            {
                return new PropertyKey(new global::System.Guid("4e9cfc01-5d36-406a-83cd-4e7423923604"), 2);
            }
        }
        
        /// <summary>
        /// VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey Order
        {
            get
            {
                // Order is ID 26 under 28636aa6-.... It is unrelated to DefaultGroupOrder, which
                // has its own format ID.
                return new PropertyKey(new global::System.Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 26);
            }
        }
        
        /// <summary>
        /// The original name of the file.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey OriginalFileName
        {
            get
            {
                return new PropertyKey(new global::System.Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"), 6);
            }
        }
        
        /// <summary>
        /// VT_LPWSTR
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey OwnerSID
        {
            get
            {
                // OwnerSID is ID 6 under the library-location format ID, not under a
                // security-related format ID.
                return new PropertyKey(new global::System.Guid("5d76b67f-9b3d-44bb-b6ae-25da4f638a67"), 6);
            }
        }
        
        /// <summary>
        /// Type: VT_UI4
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ParentalRating
        {
            get
            {
                return new PropertyKey(new global::System.Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 21);
            }
        }
        
        /// <summary>
        /// A string containing an explanation of the rating.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ParentalRatingReason
        {
            get
            {
                return new PropertyKey(new global::System.Guid("10984e0a-f9f2-4321-b7ef-baf195af4319"), 100);
            }
        }
        
        /// <summary>
        /// A string identifying the organization that assigned the rating.
        /// </summary>
        /// <returns><c>A PropertyKey</c>. </returns>
        public static PropertyKey ParentalRatingsOrganization
        {
            get
            {
                return new PropertyKey(new global::System.Guid("a7fe0840-1344-46f0-8d37-52ed712a4bf9"), 100);
            }
        }
    }
}
