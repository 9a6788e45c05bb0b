/*
 * Supplies Windows property-system keys as static read-only properties, grouped into nested static
 * classes under a static class named System, so callers write paths such as System.SAM.Name or
 * System.Search.Rank. Every getter passes a GUID, parsed from its string literal, and an integer
 * id to the PropertyKey constructor. There is no shared state, no caching and no required call
 * order. The getters are expression-bodied, so each read parses the GUID and constructs the key
 * again, and two reads give two separately built keys whose equality depends on how PropertyKey
 * compares them. A malformed GUID literal is not caught when the type loads; the Guid(string)
 * constructor throws FormatException only when that particular property is read.
 */
using System;
namespace callback.ZenteVan.Core.WindowsPropertySystem;

public static partial class System {
    public static partial class PropGroup {
        /// <summary>
        /// Inside the class named System, the simple name System binds to this class before the
        /// System namespace, so a qualified System.Guid would not resolve here. The code therefore
        /// writes Guid unqualified and relies on the using directive above. System, PropGroup and
        /// Software are declared partial, so their members merge with any other partial declaration
        /// of the same class. Every PropGroup key uses id 100 and is told apart only by its GUID;
        /// for example, Camera (de00de32-..., 100) and Video (bebe0920-..., 100) differ only in the
        /// GUID.
        /// </summary>
        public static PropertyKey Camera => 
          new PropertyKey(new Guid("de00de32-547e-4981-ad4b-542f2e9007d8"),100);

        public static PropertyKey Contact => 
          new PropertyKey(new Guid("df975fd3-250a-4004-858f-34e29a3e37aa"),100);

        public static PropertyKey Content => 
          new PropertyKey(new Guid("d0dab0ba-368a-4050-a882-6c010fd19a4f"),100);

        public static PropertyKey Description => 
          new PropertyKey(new Guid("8969b275-9475-4e00-a887-ff93b8b41e44"),100);

        public static PropertyKey FileSystem => 
          new PropertyKey(new Guid("e3a7d2c1-80fc-4b40-8f34-30ea111bdc2e"),100);

        public static PropertyKey GPS => 
          new PropertyKey(new Guid("f3713ada-90e3-4e11-aae5-fdc17685b9be"),100);

        public static PropertyKey General => 
          new PropertyKey(new Guid("cc301630-b192-4c22-b372-9f4c6d338e07"),100);

        public static PropertyKey Image => 
          new PropertyKey(new Guid("e3690a87-0fa8-4a2a-9a9f-fce8827055ac"),100);

        public static PropertyKey Media => 
          new PropertyKey(new Guid("61872cf7-6b5e-4b4b-ac2d-59da84459248"),100);

        public static PropertyKey MediaAdvanced => 
          new PropertyKey(new Guid("8859a284-de7e-4642-99ba-d431d044b1ec"),100);

        public static PropertyKey Message => 
          new PropertyKey(new Guid("7fd7259d-16b4-4135-9f97-7c96ecd2fa9e"),100);

        public static PropertyKey Music => 
          new PropertyKey(new Guid("68dd6094-7216-40f1-a029-43fe7127043f"),100);

        public static PropertyKey Origin => 
          new PropertyKey(new Guid("2598d2fb-5569-4367-95df-5cd3a177e1a5"),100);

        public static PropertyKey PhotoAdvanced => 
          new PropertyKey(new Guid("0cb2bf5a-9ee7-4a86-8222-f01e07fdadaf"),100);

        /// <summary>
        /// This property shares its name with the nested class System.RecordedTV. The property type
        /// is PropertyKey, not RecordedTV, so code placed inside PropGroup that writes RecordedTV
        /// gets this key, not the class. Such code must write System.RecordedTV to reach the class.
        /// </summary>
        public static PropertyKey RecordedTV => 
          new PropertyKey(new Guid("e7b33238-6584-4170-a5c0-ac25efd9da56"),100);

        public static PropertyKey Video => 
          new PropertyKey(new Guid("bebe0920-7671-4c54-a3eb-49fddfc191ee"),100);
    }
    
    /// <summary>
    /// Most PropList keys share GUID c9944a21-... and are told apart by id. Under that GUID the ids
    /// run from 2 to 18, with 7, 15 and 17 unused, plus 510 and 511, and each id appears once.
    /// NonPersonal, StatusBar and XPDetailsPanel use other GUIDs. A key added under c9944a21-...
    /// must take an id not used here, or it builds the same pair as an existing key.
    /// </summary>
    public static class PropList {
        public static PropertyKey ConflictPrompt =>
          new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),11);

        public static PropertyKey ContentViewModeForBrowse =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),13);

        public static PropertyKey ContentViewModeForSearch =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),14);

        public static PropertyKey DetailsPaneNullSelect =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),510);

        public static PropertyKey DetailsPaneNullSelectTitle =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),511);

        public static PropertyKey ExtendedTileInfo =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),9);

        public static PropertyKey FileOperationPrompt =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),10);

        public static PropertyKey FullDetails =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),2);

        public static PropertyKey InfoTip =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),4);

        /// <summary>
        /// NonPersonal is the one PropList key that uses id 100, the id every PropGroup key uses.
        /// Its own GUID, 49d1091f-..., keeps it distinct from all of them.
        /// </summary>
        public static PropertyKey NonPersonal =>
           new PropertyKey(new Guid("49d1091f-082e-493f-b23f-d2308aa9668c"),100);

        public static PropertyKey PreviewDetails =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),8);

        public static PropertyKey PreviewTitle =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),6);

        public static PropertyKey QuickTip =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),5);

        public static PropertyKey SetDefaultsFor =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),12);

        /// <summary>
        /// StatusBar uses id 4, the same id as InfoTip, yet it is a different key because its GUID
        /// differs: (c9944a21-..., 4) is InfoTip and (26dc287c-..., 4) is StatusBar. Code that
        /// matched keys on the id alone would treat the two as one.
        /// </summary>
        public static PropertyKey StatusBar =>
           new PropertyKey(new Guid("26dc287c-6e3d-4bd3-b2b0-6a26ba2e346d"),4);

        public static PropertyKey StatusIcons =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),16);

        public static PropertyKey StatusIconsDisplayFlag =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),18);

        public static PropertyKey TileInfo =>
           new PropertyKey(new Guid("c9944a21-a406-48fe-8225-aec7e24c211b"),3);

        /// <summary>
        /// XPDetailsPanel is the only key in this file built with id 0.
        /// </summary>
        public static PropertyKey XPDetailsPanel => 
          new PropertyKey(new Guid("f2275480-f782-4291-bd94-f13693513aec"),0);
    }

    public static class Protocol {
        /// <summary>
        /// SAM.Name and ShareTarget-style duplicates show that member names repeat across classes,
        /// and SAM.Name is a different key: (705d8364-..., 2) against (d9c22960-..., 2). Callers
        /// must keep the enclosing class in the path. With using static on both Protocol and SAM, a
        /// bare Name would be ambiguous.
        /// </summary>
        public static PropertyKey Name =>
           new PropertyKey(new Guid("d9c22960-532c-4bc6-9876-7b12b52593d7"),2);
    }

    /// <summary>
    /// Most keys in this class share GUID 6d748de2-... and use 13 distinct ids between 2 and 18.
    /// NetworkAffiliation, OriginalBroadcastDate, RecordingTime and StationName each have their own
    /// GUID and use id 100.
    /// </summary>
    public static class RecordedTV {
        public static PropertyKey ChannelNumber =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),7);

        public static PropertyKey Credits =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),4);

        public static PropertyKey DateContentExpires =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),15);

        public static PropertyKey EpisodeName =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),2);

        public static PropertyKey IsATSCContent =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),16);

        public static PropertyKey IsClosedCaptioningAvailable =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),12);

        public static PropertyKey IsDTVContent =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),17);

        public static PropertyKey IsHDContent =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),18);

        public static PropertyKey IsRepeatBroadcast =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),13);

        public static PropertyKey IsSAP =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),14);

        /// <summary>
        /// This key uses the common id 100, so it differs from PropGroup.Camera (de00de32-..., 100)
        /// only in its GUID, 2c53c813-....
        /// </summary>
        public static PropertyKey NetworkAffiliation =>
          new PropertyKey(new Guid("2c53c813-fb63-4e22-a1ab-0b331ca1e273"),100);

        public static PropertyKey OriginalBroadcastDate =>
          new PropertyKey(new Guid("4684fe97-8765-4842-9c13-f006447b178c"),100);

        public static PropertyKey ProgramDescription =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),3);

        public static PropertyKey RecordingTime =>
          new PropertyKey(new Guid("a5477f61-7a82-4eca-9dde-98b69b2479b3"),100);

        public static PropertyKey StationCallSign =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),5);

        public static PropertyKey StationName =>
          new PropertyKey(new Guid("1b5439e7-eba1-4af8-bdd7-7af1d4549493"),100);

        public static PropertyKey VideoQuality =>
          new PropertyKey(new Guid("6d748de2-8d38-4cc3-ac60-f009b057c557"),10);
    }

    /// <summary>
    /// Both keys share GUID 9b174b33-.... Members are listed by name, not by id, so DateDeleted (id
    /// 3) appears above DeletedFrom (id 2).
    /// </summary>
    public static class Recycle {
        public static PropertyKey DateDeleted =>
           new PropertyKey(new Guid("9b174b33-40ff-11d2-a27e-00c04fc30871"),3);

        public static PropertyKey DeletedFrom =>
          new PropertyKey(new Guid("9b174b33-40ff-11d2-a27e-00c04fc30871"),2);
    }

    /// <summary>
    /// SAM keys mostly use GUID 705d8364-..., with 41 distinct ids from 2 to 103. Four keys use
    /// other GUIDs. AccountIsDisabledForLogonUI uses 8bf6b9f6-... with id 51, and AccountName uses
    /// 9c1fcf74-... with id 10. AllowedLogon and DontEnumerateForLogon share 7ba3535d-... and use
    /// ids 2 and 3.
    /// </summary>
    public static class SAM {
        public static PropertyKey AccountIsDisabledForLogonUI =>
           new PropertyKey(new Guid("8bf6b9f6-b4f5-482f-a2c2-44bdad2fcfa9"),51);

        /// <summary>
        /// AccountName's id 10 is also HomeDirectory's id. The keys do not collide because
        /// AccountName uses 9c1fcf74-... and HomeDirectory uses 705d8364-....
        /// </summary>
        public static PropertyKey AccountName => 
          new PropertyKey(new Guid("9c1fcf74-2d97-41ba-b4ae-cb2e3661a6e4"),10);

        public static PropertyKey AdminComment =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),14);

        /// <summary>
        /// AllowedLogon and SAM.Name both use id 2, but under 7ba3535d-... and 705d8364-...
        /// respectively, so they are separate keys.
        /// </summary>
        public static PropertyKey AllowedLogon => 
          new PropertyKey(new Guid("7ba3535d-69aa-4525-a938-f3ec79485377"), 2);

        public static PropertyKey BatchLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),38);

        public static PropertyKey CodePage =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),22);

        public static PropertyKey CountryCode =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),21);

        public static PropertyKey DateAccountExpires =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),6);

        public static PropertyKey DateChanged =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),4);

        public static PropertyKey DenyBatchLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),43);

        public static PropertyKey DenyInteractiveLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),41);

        public static PropertyKey DenyNetworkLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),42);

        public static PropertyKey DenyRemoteInteractiveLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),45);

        public static PropertyKey DenyServiceLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),44);

        public static PropertyKey Domain =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),26);

        public static PropertyKey DontEnumerateForLogon => 
          new PropertyKey(new Guid("7ba3535d-69aa-4525-a938-f3ec79485377"), 3);

        public static PropertyKey DontShowInLogonUI =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),46);

        public static PropertyKey FullName =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),9);

        /// <summary>
        /// GroupMembers (102) and ResidualID (103) sit far above the other ids under 705d8364-...,
        /// which otherwise stop at 50. A key added under this GUID must avoid all ids already taken
        /// here, including these two.
        /// </summary>
        public static PropertyKey GroupMembers =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 102);

        public static PropertyKey Groups =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),31);

        public static PropertyKey HomeDirectory =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),10);

        public static PropertyKey HomeDirectoryDrive =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),11);

        public static PropertyKey InteractiveLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),36);

        public static PropertyKey LogonHours =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),20);

        public static PropertyKey Name =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),2);

        public static PropertyKey NetworkLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),37);

        public static PropertyKey Password =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),17);

        public static PropertyKey PasswordCanChange =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),7);

        public static PropertyKey PasswordExpired =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),23);

        public static PropertyKey PasswordHint =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),25);

        public static PropertyKey PasswordIsEmpty =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),50);

        public static PropertyKey PasswordLastSet =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),5);

        public static PropertyKey PasswordMustChange =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),8);

        public static PropertyKey ProfilePath =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),13);

        public static PropertyKey RemoteInteractiveLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),40);

        public static PropertyKey ResidualID => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"), 103);

        public static PropertyKey ScriptPath =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),12);

        public static PropertyKey SecurityID =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),18);

        public static PropertyKey ServiceLogin => 
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),39);

        public static PropertyKey ShellAdminObjectProps =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),47);

        public static PropertyKey Type =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),32);

        public static PropertyKey UserAccountControl =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),19);

        public static PropertyKey UserComment =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),16);

        public static PropertyKey UserPicture =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),24);

        public static PropertyKey Version =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),3);

        public static PropertyKey Workstations =>
          new PropertyKey(new Guid("705d8364-7547-468c-8c88-84860bcbed4c"),15);
    }

    public static class ScanStatus {
        /// <summary>
        /// This class holds one key, under its own GUID dd141766-... with id 9.
        /// </summary>
        public static PropertyKey Profile =>
          new PropertyKey(new Guid("dd141766-313a-4a30-90f0-056a7c968437"),9);
    }

    public static class Search {
        /// <summary>
        /// Search spreads its keys over several GUIDs. Two of them, 0b63e350-... and 0b63e343-...,
        /// differ only in the first group, so pasting one in place of the other silently yields an
        /// unrelated key. AccessCount (9), GatherTime (8) and LastIndexedTotalTime (11) use
        /// 0b63e350-.... IsClosedDirectory, IsFullyContained, the three Provider keys and both
        /// UrlToIndex keys use 0b63e343-....
        /// </summary>
        public static PropertyKey AccessCount =>
          new PropertyKey(new Guid("0b63e350-9ccc-11d0-bcdb-00805fccce04"),9);

        /// <summary>
        /// AutoSummary, QueryFocusedSummary and QueryFocusedSummaryWithFallback share GUID
        /// 560c36c0-... with ids 2, 3 and 4.
        /// </summary>
        public static PropertyKey AutoSummary =>
          new PropertyKey(new Guid("560c36c0-503a-11cf-baa1-00004c752a9a"),2);

        /// <summary>
        /// ClassID (3), LastChangeUSN (9), Contents (19), ShortName (20) and Scope (22) share GUID
        /// b725f130-....
        /// </summary>
        public static PropertyKey ClassID =>
          new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"),3);

        public static PropertyKey Completion =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),22);

        public static PropertyKey ContainerHash =>
          new PropertyKey(new Guid("bceee283-35df-4d53-826a-f36a3eefc6be"),100);

        public static PropertyKey ContentSnippet =>
          new PropertyKey(new Guid("0abe4d16-9384-426b-b41a-eac3c8e0f147"), 2);

        public static PropertyKey Contents =>
          new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"),19);

        public static PropertyKey EntryID =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"), 5);

        public static PropertyKey GatherTime =>
          new PropertyKey(new Guid("0b63e350-9ccc-11d0-bcdb-00805fccce04"),8);

        public static PropertyKey HitCount =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),4);

        public static PropertyKey IsClosedDirectory =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),23);

        public static PropertyKey IsFullyContained =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),24);

        public static PropertyKey LastChangeUSN =>
          new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"),9);

        public static PropertyKey LastIndexedTotalTime =>
          new PropertyKey(new Guid("0b63e350-9ccc-11d0-bcdb-00805fccce04"),11);

        public static PropertyKey ProviderAttributes =>
          new PropertyKey(new Guid("ad763ac7-f1ed-4039-9fb4-b7b84ef33cef"), 2);

        public static PropertyKey ProviderClass =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),25);

        public static PropertyKey ProviderResultLimit =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),27);

        public static PropertyKey ProviderWebDomain =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),26);

        public static PropertyKey QueryFocusedSummary =>
          new PropertyKey(new Guid("560c36c0-503a-11cf-baa1-00004c752a9a"),3);

        public static PropertyKey QueryFocusedSummaryWithFallback =>
          new PropertyKey(new Guid("560c36c0-503a-11cf-baa1-00004c752a9a"),4);

        public static PropertyKey QueryPropertyHits =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"), 21);

        /// <summary>
        /// Rank (id 3) and ResultsRank (id 2) share GUID 49691c90-... and differ only by id. Nine
        /// keys in this class use that GUID, with ids 2, 3, 4, 5, 8, 15, 21, 22 and 28.
        /// </summary>
        public static PropertyKey Rank =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),3);

        public static PropertyKey ResultSetAggregateAttributes =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),28);

        public static PropertyKey ResultsRank =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),2);

        public static PropertyKey ReverseFileName =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),8);

        public static PropertyKey RowID =>
          new PropertyKey(new Guid("49691c90-7e17-101a-a91c-08002b2ecda9"),15);

        public static PropertyKey Scope =>
          new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"),22);

        public static PropertyKey ShortName =>
          new PropertyKey(new Guid("b725f130-47ef-101a-a5f1-02608c9eebac"),20);

        public static PropertyKey Store =>
          new PropertyKey(new Guid("a06992b3-8caf-4ed7-a547-b259e32ac9fc"),100);

        /// <summary>
        /// UrlToIndex (2) and UrlToIndexWithModificationTime (12) share GUID 0b63e343-..., which is
        /// not the 0b63e350-... used by AccessCount.
        /// </summary>
        public static PropertyKey UrlToIndex =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),2);

        public static PropertyKey UrlToIndexWithModificationTime =>
          new PropertyKey(new Guid("0b63e343-9ccc-11d0-bcdb-00805fccce04"),12);
    }

    public static class SecondaryTile {
        /// <summary>
        /// This class holds one key, under its own GUID 09736039-... with id 2.
        /// </summary>
        public static PropertyKey IsUninstalled =>
          new PropertyKey(new Guid("09736039-456b-4219-ba3e-ec573b58cf97"), 2);
    }

    public static class Security {
        /// <summary>
        /// Unlike most classes here, each Security key has its own GUID, with ids 32, 34 and 25.
        /// Neither the GUID nor the id is shared within the class.
        /// </summary>
        public static PropertyKey AllowedEnterpriseDataProtectionIdentities =>
          new PropertyKey(new Guid("38d43380-d418-4830-84d5-46935a81c5c6"),32);

        public static PropertyKey EncryptionOwners =>
          new PropertyKey(new Guid("5f5aff6a-37e5-4780-97ea-80c7565cf535"),34);

        public static PropertyKey EncryptionOwnersDisplay =>
          new PropertyKey(new Guid("de621b8f-e125-43a3-a32d-5665446d632a"),25);
    }

    public static class Setting {
        /// <summary>
        /// All eight Setting keys share GUID 5ab5c75f-..., and ids 2 through 9 are each used once.
        /// HostID is 2, SettingID 3, PageID 4, GroupID 5, Condition 6, Glyph 7, GlyphRtl 8 and
        /// FontFamily 9.
        /// </summary>
        public static PropertyKey Condition =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),6);

        public static PropertyKey FontFamily =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),9);

        public static PropertyKey Glyph =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),7);

        public static PropertyKey GlyphRtl =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),8);

        public static PropertyKey GroupID =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),5);

        public static PropertyKey HostID =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),2);

        public static PropertyKey PageID =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),4);

        public static PropertyKey SettingID =>
          new PropertyKey(new Guid("5ab5c75f-15e1-4d65-924a-04754567243c"),3);
    }

    public static class ShareTarget {
        /// <summary>
        /// This key shares the member name Description with PropGroup.Description, but it is a
        /// different key: (86407db8-..., 2) against (8969b275-..., 100).
        /// </summary>
        public static PropertyKey Description =>
           new PropertyKey(new Guid("86407db8-9df7-48cd-b986-f999adc19731"),2);
    }

    public static class Shell {
        /// <summary>
        /// Shell uses five GUIDs for seven keys. Exclusion and ItemOfflineStatus share 49eb6558-...
        /// with ids 1 and 3. NavPaneRootData and NavPaneRootFilter share 23cdfd25-... with ids 1
        /// and 2. Exclusion and NavPaneRootData both use id 1 and are distinct only through their
        /// GUIDs.
        /// </summary>
        public static PropertyKey Exclusion =>
          new PropertyKey(new Guid("49eb6558-c09c-46dc-8668-1f848c290d0b"),1);

        public static PropertyKey IsDavResource =>
          new PropertyKey(new Guid("0be3fd71-3f87-40e0-aead-0294cf674635"),2);

        public static PropertyKey ItemOfflineStatus =>
          new PropertyKey(new Guid("49eb6558-c09c-46dc-8668-1f848c290d0b"),3);

        public static PropertyKey NavPaneRootData =>
          new PropertyKey(new Guid("23cdfd25-f531-4c84-a129-488d1506820f"),1);

        public static PropertyKey NavPaneRootFilter =>
          new PropertyKey(new Guid("23cdfd25-f531-4c84-a129-488d1506820f"),2);

        public static PropertyKey OmitFromView =>
          new PropertyKey(new Guid("de35258c-c695-4cbc-b982-38b0ad24ced0"),2);

        /// <summary>
        /// SFGAOFlagsStrings, IsDavResource and OmitFromView each have their own GUID and all use
        /// id 2.
        /// </summary>
        public static PropertyKey SFGAOFlagsStrings =>
          new PropertyKey(new Guid("d6942081-d53b-443d-ad47-5e059d9cd27a"),2);
    }

    public static partial class Software {
        /// <summary>
        /// Most Software keys share GUID 841e4f90-..., with ids 2, 4, 5, 8, 9, 10, 11, 13, 16, 18,
        /// 19 and 20, each used once. ProductName and ProductVersion use a different GUID.
        /// </summary>
        public static PropertyKey AppId =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),5);

        public static PropertyKey Comments =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),20);

        public static PropertyKey DateInstalled =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),11);

        public static PropertyKey DateLastUsed =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),16);

        public static PropertyKey HelpLink =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),8);

        public static PropertyKey InstallLocation =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),9);

        public static PropertyKey InstallSource =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),10);

        public static PropertyKey ParentName =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),18);

        public static PropertyKey ProductID =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),19);

        /// <summary>
        /// ProductName (7) and ProductVersion (8) use GUID 0cef7d53-... rather than 841e4f90-....
        /// ProductVersion's id 8 equals HelpLink's id 8, and the two keys stay distinct only
        /// because of that GUID.
        /// </summary>
        public static PropertyKey ProductName =>
          new PropertyKey(new Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"),7);

        public static PropertyKey ProductVersion =>
          new PropertyKey(new Guid("0cef7d53-fa64-11d1-a203-0000f81fedee"),8);

        public static PropertyKey Publisher =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),2);

        public static PropertyKey ReadMeUrl =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),13);

        /// <summary>
        /// RegisteredCompany (841e4f90-..., 4) uses the same id as SAM.DateChanged and
        /// PropList.InfoTip. Only the GUID separates these three keys.
        /// </summary>
        public static PropertyKey RegisteredCompany =>
          new PropertyKey(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"),4);
    }
}
