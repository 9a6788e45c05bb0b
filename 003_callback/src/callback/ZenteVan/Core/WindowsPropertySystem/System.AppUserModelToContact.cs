/*
 * Provides named Windows property keys, each made by pairing a format GUID with a numeric property
 * id. The keys are grouped by category into nested static classes under a class called System.
 * Each member is an expression-bodied getter, so every read parses the GUID string and builds a
 * new PropertyKey; nothing is cached and no state is shared between members. Many keys share one
 * GUID and differ only by id, while others have their own GUID with id 100 or 2, so only the full
 * pair identifies a property.
 */
using System;

namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    public static partial class System
    {
        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-appusermodel-relaunchcommand

        public static partial class AppUserModel
        {
            /// <summary>
            /// Inside this namespace the simple name System refers to the enclosing class, not the
            /// .NET namespace, so code here that needs framework types by full name must write
            /// global::System. Guid works here only through the using directive. All AppUserModel
            /// keys share one GUID. The ids are 2, 3, 4, 12, 13, 25, 26, 31 and 32 here, plus 33
            /// and 34 in PinMigration, and no two are the same. A new key under this GUID needs an
            /// unused id, because reusing one would give two names the same key.
            /// </summary>
            public static PropertyKey RelaunchCommand => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 2);
            /// <summary>
            /// Display name resource (id 4) comes before icon resource (id 3) because members are
            /// ordered by name. Reading the ids down the class in order tells you nothing.
            /// </summary>
            public static PropertyKey RelaunchDisplayNameResource => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 4);
            public static PropertyKey RelaunchIconResource => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 3);
            public static PropertyKey Relevance => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 13);
            /// <summary>
            /// RunFlags uses id 25 and ToastActivatorCLSID uses 26. Ids are not contiguous within
            /// this GUID, so an id's position gives no clue to its neighbours.
            /// </summary>
            public static PropertyKey RunFlags => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 25);
            public static PropertyKey StartPinOption => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 12);
            public static PropertyKey TileUniqueId => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 32);
            public static PropertyKey ToastActivatorCLSID => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 26);
            public static PropertyKey VisualElementsManifestHintPath => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 31);

            /// <summary>
            /// Nesting PinMigration only changes the C# name, as in
            /// System.AppUserModel.PinMigration.Executable. Its keys keep the parent GUID and
            /// continue the ids after TileUniqueId's 32.
            /// </summary>
            public static class PinMigration
            {
                /// <summary>
                /// new Guid(string) runs on every read. A malformed string would throw
                /// FormatException when the property is first accessed, not when the class loads.
                /// </summary>
                public static PropertyKey Executable => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 33);
                public static PropertyKey PackagedAppId => new PropertyKey(new Guid("9f4c2855-9f79-4b39-a8d0-e1d42de1d5f3"), 34);
            }
        }

        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-audio-channelcount
        
        public static class Audio
        {
            /// <summary>
            /// Eight Audio keys share the 64440490 GUID with ids 2 and 4 through 10.
            /// IsVariableBitRate and PeakValue use their own GUIDs with id 100. Moving either onto
            /// the shared GUID would produce a different key.
            /// </summary>
            public static PropertyKey ChannelCount => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 7);
            public static PropertyKey Compression => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 10);
            public static PropertyKey EncodingBitrate => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 4);
            public static PropertyKey Format => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 2);
            /// <summary>
            /// Id 100 is paired with a GUID that no other member here uses, so the GUID alone sets
            /// this key apart.
            /// </summary>
            public static PropertyKey IsVariableBitRate => new PropertyKey(new Guid("e6822fee-8c17-4d62-823c-8e9cfcbd1d5c"), 100);
            public static PropertyKey PeakValue => new PropertyKey(new Guid("2579e5d0-1116-4084-bd9a-9b4f7cb4df5e"), 100);
            /// <summary>
            /// SampleRate (5) and SampleSize (6) are neighbours in the shared id range;
            /// EncodingBitrate takes 4 and Format takes 2.
            /// </summary>
            public static PropertyKey SampleRate => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 5);
            public static PropertyKey SampleSize => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 6);
            public static PropertyKey StreamName => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 9);
            public static PropertyKey StreamNumber => new PropertyKey(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 8);
        }

        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-calendar-duration

        public static class Calendar
        {
            /// <summary>
            /// Every Calendar key has id 100 and its own GUID. A wrong GUID string, not a wrong id,
            /// is what would make two names collide or point at an unrelated property.
            /// </summary>
            public static PropertyKey Duration => new PropertyKey(new Guid("293ca35a-09aa-4dd2-b180-1fe245728a52"), 100);
            public static PropertyKey IsOnline => new PropertyKey(new Guid("bfee9149-e3e2-49a7-a862-c05988145cec"), 100);
            public static PropertyKey IsRecurring => new PropertyKey(new Guid("315b9c8d-80a9-4ef9-ae16-8e746da51d70"), 100);
            public static PropertyKey Location => new PropertyKey(new Guid("f6272d18-cecc-40b1-b26a-3911717aa7bd"), 100);
            /// <summary>
            /// Optional attendee addresses and names are two separate keys with unrelated GUIDs.
            /// The same holds for the required-attendee pair below and for the organizer pair.
            /// </summary>
            public static PropertyKey OptionalAttendeeAddresses => new PropertyKey(new Guid("d55bae5a-3892-417a-a649-c6ac5aaaeab3"), 100);
            public static PropertyKey OptionalAttendeeNames => new PropertyKey(new Guid("09429607-582d-437f-84c3-de93a2b24c3c"), 100);
            public static PropertyKey OrganizerAddress => new PropertyKey(new Guid("744c8242-4df5-456c-ab9e-014efb9021e3"), 100);
            public static PropertyKey OrganizerName => new PropertyKey(new Guid("aaa660f9-9865-458e-b484-01bc7fe3973e"), 100);
            public static PropertyKey ReminderTime => new PropertyKey(new Guid("72fc5ba4-24f9-4011-9f3f-add27afad818"), 100);
            public static PropertyKey RequiredAttendeeAddresses => new PropertyKey(new Guid("0ba7d6c3-568d-4159-ab91-781a91fb71e5"), 100);
            public static PropertyKey RequiredAttendeeNames => new PropertyKey(new Guid("b33af30b-f552-4584-936c-cb93e5cda29f"), 100);
            public static PropertyKey Resources => new PropertyKey(new Guid("00f58a38-c54b-4c40-8696-97235980eae1"), 100);
            public static PropertyKey ResponseStatus => new PropertyKey(new Guid("188c1f91-3c40-4132-9ec5-d8b03b72a8a2"), 100);
            /// <summary>
            /// ShowTimeAs and ShowTimeAsText are separate keys with different GUIDs; neither is
            /// derived from the other.
            /// </summary>
            public static PropertyKey ShowTimeAs => new PropertyKey(new Guid("5bf396d4-5eb2-466f-bde9-2fb3f2361d6e"), 100);
            public static PropertyKey ShowTimeAsText => new PropertyKey(new Guid("53da57cf-62c0-45c4-81de-7610bcefd7f5"), 100);
        }

        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-communication-accountname

        public static class Communication
        {
            /// <summary>
            /// Communication mixes two patterns. AccountName (id 9) and NewsgroupName (id 7) have
            /// their own GUIDs with low ids, and every other key here uses its own GUID with id
            /// 100.
            /// </summary>
            public static PropertyKey AccountName => new PropertyKey(new Guid("e3e0584c-b788-4a5a-bb20-7f5a44c9acdd"), 9);
            public static PropertyKey DateItemExpires => new PropertyKey(new Guid("428040ac-a177-4c8a-9760-f6f761227f9a"), 100);
            public static PropertyKey Direction => new PropertyKey(new Guid("8e531030-b960-4346-ae0d-66bc9a86fb94"), 100);
            public static PropertyKey DirectoryServer => new PropertyKey(new Guid("12ea418f-d8cd-4cdf-9b23-457eaac7ff0d"), 100);
            public static PropertyKey FollowupIconIndex => new PropertyKey(new Guid("83a6347e-6fe4-4f40-ba9c-c4865240d1f4"), 100);
            public static PropertyKey HeaderItem => new PropertyKey(new Guid("c9c34f84-2241-4401-b607-bd20ed75ae7f"), 100);
            public static PropertyKey NewsgroupName => new PropertyKey(new Guid("9c1fcf74-2d97-41ba-b4ae-cb2e3661a6e4"), 7);
            public static PropertyKey PolicyTag => new PropertyKey(new Guid("ec0b4191-ab0b-4c66-90b6-c6637cdebbab"), 100);
            public static PropertyKey SecurityFlags => new PropertyKey(new Guid("8619a4b6-9f4d-4429-8c0f-b996ca59e335"), 100);
            public static PropertyKey Suffix => new PropertyKey(new Guid("807b653a-9e91-43ef-8f97-11ce04ee20c5"), 100);
            /// <summary>
            /// TaskStatus and TaskStatusText, like the other name-plus-Text pairs, are unrelated
            /// GUIDs rather than two ids under one GUID.
            /// </summary>
            public static PropertyKey TaskStatus => new PropertyKey(new Guid("be1a72c6-9a1d-46b7-afe7-afaf8cef4999"), 100);
            public static PropertyKey TaskStatusText => new PropertyKey(new Guid("a6744477-c237-475b-a075-54f34498292a"), 100);
        }

        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-computer-decoratedfreespace

        public static class Computer
        {
            /// <summary>
            /// Computer shares three GUIDs in pairs: 28636aa6 for Description (27) and SimpleName
            /// (10), 5cde9f0e for DomainName (1) and Workgroup (2), and fd9d9fc7 for Processor
            /// (100) and Memory (101). DecoratedFreeSpace alone uses 9b174b35 with id 7.
            /// </summary>
            public static PropertyKey DecoratedFreeSpace => new PropertyKey(new Guid("9b174b35-40ff-11d2-a27e-00c04fc30871"), 7);
            public static PropertyKey Description => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 27);
            public static PropertyKey DomainName => new PropertyKey(new Guid("5cde9f0e-1de4-4453-96a9-56e8832efa3d"), 1);
            public static PropertyKey Memory => new PropertyKey(new Guid("fd9d9fc7-38ec-436d-8fc6-ec39bad301e6"), 101);
            public static PropertyKey Processor => new PropertyKey(new Guid("fd9d9fc7-38ec-436d-8fc6-ec39bad301e6"), 100);
            public static PropertyKey SimpleName => new PropertyKey(new Guid("28636aa6-953d-11d2-b5d6-00c04fd918d0"), 10);
            public static PropertyKey Workgroup => new PropertyKey(new Guid("5cde9f0e-1de4-4453-96a9-56e8832efa3d"), 2);
        }

        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-connectedsearch-activationcommand

        public static class ConnectedSearch
        {
            /// <summary>
            /// Most ConnectedSearch keys share e1ad4953, using ids 2 through 23 and 27 through 32,
            /// none repeated. Two smaller groups share ids 2 to 4: d76e7ba8 (ContractId,
            /// AppMinVersion, AppInstalledState) and e2d40928 (QsCode, JumpList,
            /// VoiceCommandExamples).
            /// </summary>
            public static PropertyKey ActivationCommand => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 18);
            public static PropertyKey AddOpenInBrowserCommand => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 29);
            /// <summary>
            /// AppInstalledState is id 4 and AppMinVersion is id 3 under the same GUID. This is
            /// another place where name order and id order differ.
            /// </summary>
            public static PropertyKey AppInstalledState => new PropertyKey(new Guid("d76e7ba8-dfa6-48e7-9670-d62dfb07206b"), 4);
            public static PropertyKey AppMinVersion => new PropertyKey(new Guid("d76e7ba8-dfa6-48e7-9670-d62dfb07206b"), 3);
            public static PropertyKey ApplicationSearchScope => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 9);
            /// <summary>
            /// AutoComplete is one of many keys here that each have their own GUID with id 2. An id
            /// of 2 therefore says nothing about which group a key belongs to.
            /// </summary>
            public static PropertyKey AutoComplete => new PropertyKey(new Guid("916d17ac-8a97-48af-85b7-867a88fad542"), 2);
            public static PropertyKey BypassViewAction => new PropertyKey(new Guid("dce33a78-aa18-4b3d-b1df-a6621ac8bdd2"), 2);
            public static PropertyKey ChildCount => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 11);
            public static PropertyKey ContractId => new PropertyKey(new Guid("d76e7ba8-dfa6-48e7-9670-d62dfb07206b"), 2);
            public static PropertyKey CopyText => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 28);
            /// <summary>
            /// DeferImagePrefetch has its own GUID, while ImagePrefetchStage and ImageUrl use the
            /// shared e1ad4953 GUID. Similar names do not mean a shared GUID, so copy each pair
            /// exactly.
            /// </summary>
            public static PropertyKey DeferImagePrefetch => new PropertyKey(new Guid("a40294ef-d2b1-40ed-9512-dd3853b431f5"), 2);
            public static PropertyKey DisambiguationId => new PropertyKey(new Guid("f27abe3a-7111-4dda-8cb2-29222ae23566"), 2);
            public static PropertyKey DisambiguationText => new PropertyKey(new Guid("05e932b1-7ca2-491f-bd69-99b4cb266cbb"), 2);
            public static PropertyKey FallbackTemplate => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 4);
            public static PropertyKey HistoryDescription => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 22);
            public static PropertyKey HistoryGlyph => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 23);
            public static PropertyKey HistoryTitle => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 21);
            public static PropertyKey ImagePrefetchStage => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 31);
            public static PropertyKey ImageUrl => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 30);
            public static PropertyKey ImpressionId => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 6);
            public static PropertyKey IsActivatable => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 14);
            public static PropertyKey IsAppAvailable => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 20);
            public static PropertyKey IsHistoryItem => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 19);
            public static PropertyKey IsLocalItem => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 32);
            public static PropertyKey IsVisibilityTracked => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 7);
            public static PropertyKey IsVisibleByDefault => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 13);
            public static PropertyKey ItemSource => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 17);
            /// <summary>
            /// JumpList is id 3 under e2d40928, between QsCode (2) and VoiceCommandExamples (4),
            /// which sit elsewhere in the class because of name order.
            /// </summary>
            public static PropertyKey JumpList => new PropertyKey(new Guid("e2d40928-632c-4280-a202-e0c2ad1ea0f4"), 3);
            public static PropertyKey LinkText => new PropertyKey(new Guid("12fa14f5-c6fe-4545-bce2-1ed6cb6b8422"), 2);
            public static PropertyKey LocalWeights => new PropertyKey(new Guid("79486778-4c6f-4dde-bc53-cd594311af99"), 2);
            public static PropertyKey ParentId => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 10);
            public static PropertyKey QsCode => new PropertyKey(new Guid("e2d40928-632c-4280-a202-e0c2ad1ea0f4"), 2);
            public static PropertyKey ReferrerId => new PropertyKey(new Guid("a8a7a412-1927-4a34-b1d4-45f67cc672fb"), 2);
            public static PropertyKey RegionId => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 16);
            public static PropertyKey RenderingTemplate => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 3);
            public static PropertyKey RequireInstall => new PropertyKey(new Guid("cc158e89-6581-4311-9637-a8da9002f118"), 2);
            public static PropertyKey RequireTemplate => new PropertyKey(new Guid("73389854-0b42-4ea6-bc67-847d430899fd"), 2);
            public static PropertyKey RequiresConsent => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 27);
            public static PropertyKey SuggestionContext => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 15);
            public static PropertyKey SuggestionDetailText => new PropertyKey(new Guid("e9641eff-af25-4db7-947b-4128929f8ef5"), 2);
            public static PropertyKey SuppressLocalHero => new PropertyKey(new Guid("b769d0fe-bc33-421a-8ce6-45add82ec756"), 2);
            public static PropertyKey TelemetryData => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 8);
            public static PropertyKey TelemetryId => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 5);
            public static PropertyKey TopLevelId => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 12);
            /// <summary>
            /// In expressions inside ConnectedSearch, the name Type binds to this property.
            /// Reaching the framework's Type class there needs global::System.Type, since System
            /// alone names the enclosing class.
            /// </summary>
            public static PropertyKey Type => new PropertyKey(new Guid("e1ad4953-a752-443c-93bf-80c7525566c2"), 2);
            public static PropertyKey VoiceCommandExamples => new PropertyKey(new Guid("e2d40928-632c-4280-a202-e0c2ad1ea0f4"), 4);
        }

        // https://learn.microsoft.com/en-us/windows/win32/properties/props-system-contact-accountpicturedynamicvideo
        public static partial class Contact
        {
            /// <summary>
            /// The three account picture keys share 0b8bb018 with ids 2 (dynamic video), 3 (large)
            /// and 4 (small).
            /// </summary>
            public static PropertyKey AccountPictureDynamicVideo => new PropertyKey(new Guid("0b8bb018-2725-4b44-92ba-7933aeb2dde7"), 2);
            public static PropertyKey AccountPictureLarge => new PropertyKey(new Guid("0b8bb018-2725-4b44-92ba-7933aeb2dde7"), 3);
            public static PropertyKey AccountPictureSmall => new PropertyKey(new Guid("0b8bb018-2725-4b44-92ba-7933aeb2dde7"), 4);
            /// <summary>
            /// Anniversary has its own GUID with id 100. Birthday instead shares 176dc63c with
            /// GivenName, at ids 47 and 70, so neighbouring entries do not follow one pattern.
            /// </summary>
            public static PropertyKey Anniversary => new PropertyKey(new Guid("9ad5badb-cea7-4470-a03d-b84e51b9949e"), 100);
            public static PropertyKey AssistantName => new PropertyKey(new Guid("cd102c9c-5540-4a88-a6f6-64e4981c8cd1"), 100);
            public static PropertyKey AssistantTelephone => new PropertyKey(new Guid("9a93244d-a7ad-4ff8-9b99-45ee4cc09af6"), 100);
            public static PropertyKey Birthday => new PropertyKey(new Guid("176dc63c-2688-4e89-8143-a347800f25e9"), 47);
            /// <summary>
            /// BusinessAddress, the unnumbered BusinessAddressCity-style fields, and the numbered
            /// BusinessAddress1 to 3 fields are three distinct sets of keys. Setting one does not
            /// set another.
            /// </summary>
            public static PropertyKey BusinessAddress => new PropertyKey(new Guid("730fb6dd-cf7c-426b-a03f-bd166cc9ee24"), 100);
            /// <summary>
            /// The numbered business address slots under a7b6f596 use five consecutive ids each:
            /// Street = 111 + 5n, then Locality, Region, Country and PostalCode follow at +1 to +4.
            /// For example, slot 2 gives Street 121 and Country 124. Name order lists them as
            /// Country, Locality, PostalCode, Region, Street, so the ids look shuffled.
            /// </summary>
            public static PropertyKey BusinessAddress1Country => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 119);
            public static PropertyKey BusinessAddress1Locality => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 117);
            public static PropertyKey BusinessAddress1PostalCode => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 120);
            public static PropertyKey BusinessAddress1Region => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 118);
            public static PropertyKey BusinessAddress1Street => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 116);
            /// <summary>
            /// Slot 2 Country is 124, which is 111 + 5·2 + 3, matching the pattern.
            /// </summary>
            public static PropertyKey BusinessAddress2Country => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 124);
            public static PropertyKey BusinessAddress2Locality => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 122);
            public static PropertyKey BusinessAddress2PostalCode => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 125);
            public static PropertyKey BusinessAddress2Region => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 123);
            public static PropertyKey BusinessAddress2Street => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 121);
            /// <summary>
            /// Slot 3 Country is 129, the last slot's Country and one below its PostalCode at 130.
            /// </summary>
            public static PropertyKey BusinessAddress3Country => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 129);
            public static PropertyKey BusinessAddress3Locality => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 127);
            public static PropertyKey BusinessAddress3PostalCode => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 130);
            public static PropertyKey BusinessAddress3Region => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 128);
            public static PropertyKey BusinessAddress3Street => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 126);
            /// <summary>
            /// Each unnumbered business address field has its own GUID with id 100. They are not
            /// aliases of the slot 1 keys above.
            /// </summary>
            public static PropertyKey BusinessAddressCity => new PropertyKey(new Guid("402b5934-ec5a-48c3-93e6-85e86a2d934e"), 100);
            public static PropertyKey BusinessAddressCountry => new PropertyKey(new Guid("b0b87314-fcf6-4feb-8dff-a50da6af561c"), 100);
            public static PropertyKey BusinessAddressPostOfficeBox => new PropertyKey(new Guid("bc4e71ce-17f9-48d5-bee9-021df0ea5409"), 100);
            public static PropertyKey BusinessAddressPostalCode => new PropertyKey(new Guid("e1d4a09e-d758-4cd1-b6ec-34a8b5a73f80"), 100);
            public static PropertyKey BusinessAddressState => new PropertyKey(new Guid("446f787f-10c4-41cb-a6c4-4d0343551597"), 100);
            public static PropertyKey BusinessAddressStreet => new PropertyKey(new Guid("ddd1460f-c0bf-4553-8ce4-10433c908fb0"), 100);
            public static PropertyKey BusinessEmailAddresses => new PropertyKey(new Guid("f271c659-7e5e-471f-ba25-7f77b286f836"), 100);
            public static PropertyKey BusinessFaxNumber => new PropertyKey(new Guid("91eff6f3-2e27-42ca-933e-7c999fbe310b"), 100);
            public static PropertyKey BusinessHomePage => new PropertyKey(new Guid("56310920-2491-4919-99ce-eadb06fafdb2"), 100);
            /// <summary>
            /// Business, callback, car and company-main telephone keys are separate GUIDs. Their
            /// Display...PhoneNumbers counterparts below are also separate keys.
            /// </summary>
            public static PropertyKey BusinessTelephone => new PropertyKey(new Guid("6a15e5a0-0a1e-4cd7-bb8c-d2f1b0c929bc"), 100);
            public static PropertyKey CallbackTelephone => new PropertyKey(new Guid("bf53d1c3-49e0-4f7f-8567-5a821d8ac542"), 100);
            public static PropertyKey CarTelephone => new PropertyKey(new Guid("8fdc6dea-b929-412b-ba90-397a257465fe"), 100);
            public static PropertyKey Children => new PropertyKey(new Guid("d4729704-8ef1-43ef-9024-2bd381187fd5"), 100);
            public static PropertyKey CompanyMainTelephone => new PropertyKey(new Guid("8589e481-6040-473d-b171-7fa89c2708ed"), 100);
            public static PropertyKey ConnectedServiceDisplayName => new PropertyKey(new Guid("39b77f4f-a104-4863-b395-2db2ad8f7bc1"), 100);
            public static PropertyKey ConnectedServiceIdentities => new PropertyKey(new Guid("80f41eb8-afc4-4208-aa5f-cce21a627281"), 100);
            public static PropertyKey ConnectedServiceName => new PropertyKey(new Guid("b5c84c9e-5927-46b5-a3cc-933c21b78469"), 100);
            public static PropertyKey ConnectedServiceSupportedActions => new PropertyKey(new Guid("a19fb7a9-024b-4371-a8bf-4d29c3e4e9c9"), 100);
            public static PropertyKey DataSuppliers => new PropertyKey(new Guid("9660c283-fc3a-4a08-a096-eed3aac46da2"), 100);
            public static PropertyKey Department => new PropertyKey(new Guid("fc9f7306-ff8f-4d49-9fb6-3ffe5c0951ec"), 100);
            public static PropertyKey DisplayBusinessPhoneNumbers => new PropertyKey(new Guid("364028da-d895-41fe-a584-302b1bb70a76"), 100);
            public static PropertyKey DisplayHomePhoneNumbers => new PropertyKey(new Guid("5068bcdf-d697-4d85-8c53-1f1cdab01763"), 100);
            public static PropertyKey DisplayMobilePhoneNumbers => new PropertyKey(new Guid("9cb0c358-9d7a-46b1-b466-dcc6f1a3d93d"), 100);
            public static PropertyKey DisplayOtherPhoneNumbers => new PropertyKey(new Guid("03089873-8ee8-4191-bd60-d31f72b7900b"), 100);
            /// <summary>
            /// EmailAddress, EmailAddress2, EmailAddress3 and EmailAddresses are four keys with
            /// unrelated GUIDs. The trailing digit is part of the name, not an index into one key.
            /// </summary>
            public static PropertyKey EmailAddress => new PropertyKey(new Guid("f8fa7fa3-d12b-4785-8a4e-691a94f7a3e7"), 100);
            public static PropertyKey EmailAddress2 => new PropertyKey(new Guid("38965063-edc8-4268-8491-b7723172cf29"), 100);
            public static PropertyKey EmailAddress3 => new PropertyKey(new Guid("644d37b4-e1b3-4bad-b099-7e7c04966aca"), 100);
            public static PropertyKey EmailAddresses => new PropertyKey(new Guid("84d8f337-981d-44b3-9615-c7596dba17e3"), 100);
            public static PropertyKey EmailName => new PropertyKey(new Guid("cc6f4f24-6083-4bd4-8754-674d0de87ab8"), 100);
            public static PropertyKey FileAsName => new PropertyKey(new Guid("f1a24aa7-9ca7-40f6-89ec-97def9ffe8db"), 100);
            public static PropertyKey FirstName => new PropertyKey(new Guid("14977844-6b49-4aad-a714-a4513bf60460"), 100);
            public static PropertyKey FullName => new PropertyKey(new Guid("635e9051-50a5-4ba2-b9db-4ed056c77296"), 100);
            /// <summary>
            /// Gender and GenderValue share 3c8cee58 with ids 100 and 101, unlike most id-100
            /// Contact keys here, which each have their own GUID.
            /// </summary>
            public static PropertyKey Gender => new PropertyKey(new Guid("3c8cee58-d4f0-4cf9-b756-4e5d24447bcd"), 100);
            public static PropertyKey GenderValue => new PropertyKey(new Guid("3c8cee58-d4f0-4cf9-b756-4e5d24447bcd"), 101);
            /// <summary>
            /// GivenName is id 70 under the GUID Birthday uses with id 47, so FirstName and
            /// GivenName are different keys despite similar meaning.
            /// </summary>
            public static PropertyKey GivenName => new PropertyKey(new Guid("176dc63c-2688-4e89-8143-a347800f25e9"), 70);
            public static PropertyKey Hobbies => new PropertyKey(new Guid("5dc2253f-5e11-4adf-9cfe-910dd01e3e70"), 100);
            public static PropertyKey HomeAddress => new PropertyKey(new Guid("98f98354-617a-46b8-8560-5b1b64bf1f89"), 100);
            /// <summary>
            /// HomeAddress1Country uses the business address GUID a7b6f596 with id 104, below the
            /// business range 116 to 130. Any new key under this GUID must avoid all of these ids.
            /// </summary>
            public static PropertyKey HomeAddress1Country => new PropertyKey(new Guid("a7b6f596-d678-4bc1-b05f-0203d27e8aa1"), 104);
        }
    }
}
