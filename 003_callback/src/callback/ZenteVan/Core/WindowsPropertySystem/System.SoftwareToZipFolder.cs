/*
 * Maps readable dotted names to Windows Property System keys. Each key is a pair of a format GUID
 * and an integer property id, passed to the PropertyKey constructor. Nested static classes mirror
 * the dotted names, so System.Sync.ConflictCount reads like the property it builds. Every member
 * is a read-only expression-bodied property with no shared state. Each read parses its GUID string
 * and constructs a new key, so nothing is cached and there is no order of access to respect.
 */
using System;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.WindowsPropertySystem {
	public static partial class System {
		public static partial class Software {
			/// <summary>
			/// Each getter rebuilds its key from scratch, and Guid(string) parses the literal on
			/// every read. A malformed literal therefore throws FormatException only when that
			/// property is read, not at compile time. The global:: prefix is needed because, inside
			/// the enclosing class named System, a bare System.Guid would resolve to that class
			/// rather than to the framework namespace.
			/// </summary>
			public static PropertyKey RegisteredOwner => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 3);
			/// <summary>
			/// The Software keys share one format GUID and differ only in the id. The ids are not
			/// in order (3, 12, 7, 6, 17, 15, 14), so a new key needs a check of the whole list,
			/// including NullPreview below, rather than the next number after the last line.
			/// </summary>
			public static PropertyKey SupportContactName => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 12);
			public static PropertyKey SupportTelephone => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 7);
			public static PropertyKey SupportUrl => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 6);
			public static PropertyKey TasksFileUrl => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 17);
			public static PropertyKey TimesUsed => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 15);
			public static PropertyKey UpdateInfoUrl => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 14);
			/// <summary>
			/// NullPreview reuses the Software format GUID with ids 997 to 999, so these keys live
			/// in the same id space as the members above. A Software key given an id in that range
			/// would produce the same pair as one of these.
			/// </summary>
			public static class NullPreview {
				/// <summary>
				/// Subtitle is 998, Title 999 and TotalSize 997. The id, not the order of
				/// declaration, decides which key is produced.
				/// </summary>
				public static PropertyKey Subtitle => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 998);
				public static PropertyKey Title => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 999);
				public static PropertyKey TotalSize => new PropertyKey(new global::System.Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 997);
			}
		}
		/// <summary>
		/// StartMenu keys share one GUID and use ids 100 through 105, each once. They are listed
		/// alphabetically rather than by id: RunCommand is 101 and Query 102, but Query is declared
		/// first.
		/// </summary>
		public static class StartMenu {
			public static PropertyKey Group => new PropertyKey(new global::System.Guid("4bd13b3d-e68b-44ec-89ee-7611789d4070"), 100);
			public static PropertyKey GroupItem => new PropertyKey(new global::System.Guid("4bd13b3d-e68b-44ec-89ee-7611789d4070"), 103);
			public static PropertyKey IncludeInScope => new PropertyKey(new global::System.Guid("4bd13b3d-e68b-44ec-89ee-7611789d4070"), 104);
			public static PropertyKey Query => new PropertyKey(new global::System.Guid("4bd13b3d-e68b-44ec-89ee-7611789d4070"), 102);
			public static PropertyKey ResultSourceId => new PropertyKey(new global::System.Guid("4bd13b3d-e68b-44ec-89ee-7611789d4070"), 105);
			public static PropertyKey RunCommand => new PropertyKey(new global::System.Guid("4bd13b3d-e68b-44ec-89ee-7611789d4070"), 101);
		}
		/// <summary>
		/// The three Storage keys take ids 2, 3 and 4 under a single GUID.
		/// </summary>
		public static class Storage {
			public static PropertyKey Portable => new PropertyKey(new global::System.Guid("4d1ebee8-0803-4774-9842-b77db50265e9"), 2);
			public static PropertyKey RemovableMedia => new PropertyKey(new global::System.Guid("4d1ebee8-0803-4774-9842-b77db50265e9"), 3);
			public static PropertyKey SystemCritical => new PropertyKey(new global::System.Guid("4d1ebee8-0803-4774-9842-b77db50265e9"), 4);
		}
		/// <summary>
		/// StructuredQuery's own keys and its CustomProperty keys share one GUID and together cover
		/// ids 102 to 112 without repeats: 102 to 104 and 110 to 112 here, 105 to 109 in
		/// CustomProperty. Virtual uses a different GUID, so its ids 102 to 118 are separate keys
		/// even where the numbers match.
		/// </summary>
		public static class StructuredQuery {
			public static PropertyKey After => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 103);
			public static PropertyKey Before => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 102);
			/// <summary>
			/// Inside StructuredQuery and the classes nested in it, the simple names File, Null, Is
			/// and Has bind to these properties, because members of enclosing types are found
			/// before imported namespaces. Code placed in this scope that means a framework type
			/// named File must write it fully qualified with global::.
			/// </summary>
			public static PropertyKey File => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 104);
			public static PropertyKey Has => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 110);
			public static PropertyKey Is => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 111);
			public static PropertyKey Null => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 112);
			/// <summary>
			/// Inside CustomProperty, the simple names Boolean, DateTime and String refer to these
			/// properties, not to the framework types. Any use of those types here needs a global::
			/// qualified name; the bool and string keywords are unaffected.
			/// </summary>
			public static class CustomProperty {
				public static PropertyKey Boolean => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 105);
				public static PropertyKey DateTime => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 109);
				public static PropertyKey FloatingPoint => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 107);
				public static PropertyKey Integer => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 106);
				public static PropertyKey String => new PropertyKey(new global::System.Guid("7036dcfc-69ab-4316-b5ac-50de702447b0"), 108);
			}
			/// <summary>
			/// Virtual keys all use one GUID, with ids from 102 to 118 and none repeated.
			/// Alphabetical listing hides the numbering: Bcc is 102 and Type is 117. Within this
			/// class the simple name Type binds to the property, so System.Type would need global::
			/// qualification here.
			/// </summary>
			public static class Virtual {
				public static PropertyKey About => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 113);
				public static PropertyKey Artist => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 118);
				/// <summary>
				/// Virtual.Bcc and StructuredQuery.Before both carry id 102 but are different keys
				/// because their GUIDs differ. The GUID and id together, never the id alone, name a
				/// property.
				/// </summary>
				public static PropertyKey Bcc => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 102);
				public static PropertyKey Cc => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 103);
				public static PropertyKey DateCreated => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 110);
				public static PropertyKey From => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 104);
				public static PropertyKey IsEncrypted => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 116);
				public static PropertyKey IsRead => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 114);
				public static PropertyKey JournalDuration => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 115);
				public static PropertyKey MessageSize => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 112);
				public static PropertyKey OptionalAttendees => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 108);
				public static PropertyKey Organizer => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 106);
				public static PropertyKey Phone => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 111);
				public static PropertyKey RequiredAttendees => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 107);
				public static PropertyKey Resources => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 109);
				public static PropertyKey To => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 105);
				public static PropertyKey Type => new PropertyKey(new global::System.Guid("e9edd392-0b4c-4cf2-82c0-b0d139666245"), 117);
			}
		}
		/// <summary>
		/// Supplemental keys use ids 2 to 7 under one GUID, each once. AlbumID is 2 and Album is 6,
		/// so names that look related are not numbered next to each other.
		/// </summary>
		public static class Supplemental {
			public static PropertyKey Album => new PropertyKey(new global::System.Guid("0c73b141-39d6-4653-a683-cab291eaf95b"), 6);
			public static PropertyKey AlbumID => new PropertyKey(new global::System.Guid("0c73b141-39d6-4653-a683-cab291eaf95b"), 2);
			public static PropertyKey Location => new PropertyKey(new global::System.Guid("0c73b141-39d6-4653-a683-cab291eaf95b"), 5);
			public static PropertyKey Person => new PropertyKey(new global::System.Guid("0c73b141-39d6-4653-a683-cab291eaf95b"), 7);
			public static PropertyKey ResourceId => new PropertyKey(new global::System.Guid("0c73b141-39d6-4653-a683-cab291eaf95b"), 3);
			public static PropertyKey Tag => new PropertyKey(new global::System.Guid("0c73b141-39d6-4653-a683-cab291eaf95b"), 4);
		}
		/// <summary>
		/// Sync mixes four format GUIDs, so the id alone does not identify a key in this class.
		/// ConflictDescription and EventDescription both use id 4 and differ only in their GUID.
		/// Alphabetical order interleaves the groups, so when adding or editing a Sync key, copy
		/// the GUID from a member of the intended group rather than from the neighbouring line.
		/// </summary>
		public static class Sync {
			public static PropertyKey Comments => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 13);
			public static PropertyKey ConflictCount => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 11);
			/// <summary>
			/// ConflictDescription, ConflictFirstLocation, ConflictSecondLocation,
			/// ConflictUnresolvable, HandlerName and ItemName share one GUID, with ids 4, 6, 7, 10,
			/// 2 and 3.
			/// </summary>
			public static PropertyKey ConflictDescription => new PropertyKey(new global::System.Guid("ce50c159-2fb8-41fd-be68-d3e042e274bc"), 4);
			public static PropertyKey ConflictFirstLocation => new PropertyKey(new global::System.Guid("ce50c159-2fb8-41fd-be68-d3e042e274bc"), 6);
			/// <summary>
			/// ConflictItemFullLocation and ConflictItemShortLocation have a GUID of their own,
			/// with ids 3 and 2. CopyIn has yet another GUID with id 2. Id 2 thus appears under all
			/// four Sync GUIDs: HandlerCollectionID, HandlerName, ConflictItemShortLocation and
			/// CopyIn are four distinct keys.
			/// </summary>
			public static PropertyKey ConflictItemFullLocation => new PropertyKey(new global::System.Guid("b180ad60-ed3f-4d16-bd43-f5b4fcf325a9"), 3);
			public static PropertyKey ConflictItemShortLocation => new PropertyKey(new global::System.Guid("b180ad60-ed3f-4d16-bd43-f5b4fcf325a9"), 2);
			public static PropertyKey ConflictSecondLocation => new PropertyKey(new global::System.Guid("ce50c159-2fb8-41fd-be68-d3e042e274bc"), 7);
			public static PropertyKey ConflictUnresolvable => new PropertyKey(new global::System.Guid("ce50c159-2fb8-41fd-be68-d3e042e274bc"), 10);
			public static PropertyKey Connected => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 16);
			public static PropertyKey Context => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 19);
			public static PropertyKey CopyIn => new PropertyKey(new global::System.Guid("328d8b21-7729-4bfc-954c-902b329d56b0"), 2);
			/// <summary>
			/// The remaining Sync members share the largest group's GUID and use ids from 2 to 30,
			/// each at most once. For example, DateSynchronized is 7, Status 10, Progress 5 and
			/// ProgressPercentage 23.
			/// </summary>
			public static PropertyKey DateSynchronized => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 7);
			public static PropertyKey Enabled => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 14);
			public static PropertyKey ErrorCount => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 12);
			public static PropertyKey EventDescription => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 4);
			public static PropertyKey EventFlags => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 21);
			public static PropertyKey EventLevel => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 20);
			public static PropertyKey GlobalActivityMessage => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 29);
			public static PropertyKey HandlerCollectionID => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 2);
			public static PropertyKey HandlerID => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 3);
			public static PropertyKey HandlerName => new PropertyKey(new global::System.Guid("ce50c159-2fb8-41fd-be68-d3e042e274bc"), 2);
			public static PropertyKey HandlerType => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 8);
			public static PropertyKey HandlerTypeLabel => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 9);
			public static PropertyKey Hidden => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 15);
			public static PropertyKey ItemID => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 6);
			public static PropertyKey ItemName => new PropertyKey(new global::System.Guid("ce50c159-2fb8-41fd-be68-d3e042e274bc"), 3);
			public static PropertyKey ItemState => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 25);
			public static PropertyKey ItemStatusAction => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 28);
			public static PropertyKey ItemStatusDescription => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 27);
			public static PropertyKey ItemStatusText => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 26);
			public static PropertyKey LastSyncedMessage => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 30);
			public static PropertyKey Link => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 17);
			public static PropertyKey Progress => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 5);
			public static PropertyKey ProgressPercentage => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 23);
			public static PropertyKey State => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 24);
			public static PropertyKey Status => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 10);
			public static PropertyKey SyncResults => new PropertyKey(new global::System.Guid("7bd5533e-af15-44db-b8c8-bd6624e1d032"), 22);
		}
		/// <summary>
		/// All three Task keys use id 100, but each has its own GUID, so they are three unrelated
		/// keys; the shared number does not group them. Inside the System class the simple name
		/// Task means this nested class, so System.Threading.Tasks.Task would need full
		/// qualification there.
		/// </summary>
		public static class Task {
			public static PropertyKey BillingInformation => new PropertyKey(new global::System.Guid("d37d52c6-261c-4303-82b3-08b926ac6f12"), 100);
			public static PropertyKey CompletionStatus => new PropertyKey(new global::System.Guid("084d8a0a-e6d5-40de-bf1f-c8820e7c877c"), 100);
			public static PropertyKey Owner => new PropertyKey(new global::System.Guid("08c7cc5f-60f2-4494-ad75-55e3e0b5add0"), 100);
		}
		/// <summary>
		/// Taskbar keys use ids 2 to 6 under one GUID. TabActive is 2 and TabList 3, with the
		/// pinned-website keys at 4 to 6.
		/// </summary>
		public static class Taskbar {
			public static PropertyKey PinnedWebsite => new PropertyKey(new global::System.Guid("57086c23-86c6-478f-afb2-236188c8f47f"), 4);
			public static PropertyKey PinnedWebsiteIconUri => new PropertyKey(new global::System.Guid("57086c23-86c6-478f-afb2-236188c8f47f"), 5);
			public static PropertyKey PinnedWebsiteURL => new PropertyKey(new global::System.Guid("57086c23-86c6-478f-afb2-236188c8f47f"), 6);
			public static PropertyKey TabActive => new PropertyKey(new global::System.Guid("57086c23-86c6-478f-afb2-236188c8f47f"), 2);
			public static PropertyKey TabList => new PropertyKey(new global::System.Guid("57086c23-86c6-478f-afb2-236188c8f47f"), 3);
		}
		/// <summary>
		/// Tile keys share one GUID and use ids between 2 and 25, each once, listed alphabetically.
		/// For example, SmallLogoPath is 2, Background 4, Foreground 5, Square150x150LogoPath 12
		/// and HoloBoundingBox 25. Ids 3 and 6 to 10 do not appear, so a new id needs checking
		/// against the full list.
		/// </summary>
		public static class Tile {
			public static PropertyKey Background => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 4);
			public static PropertyKey BadgeLogoPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 15);
			public static PropertyKey DisplayNameLanguage => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 18);
			public static PropertyKey EncodedTargetPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 23);
			public static PropertyKey FencePost => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 21);
			public static PropertyKey Flags => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 14);
			public static PropertyKey Foreground => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 5);
			public static PropertyKey HoloBoundingBox => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 25);
			public static PropertyKey HoloContent => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 24);
			public static PropertyKey InstallProgress => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 22);
			public static PropertyKey LongDisplayName => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 11);
			public static PropertyKey SmallLogoPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 2);
			public static PropertyKey Square150x150LogoPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 12);
			public static PropertyKey Square310x310LogoPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 19);
			public static PropertyKey Square70x70LogoPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 20);
			public static PropertyKey SuiteDisplayName => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 16);
			public static PropertyKey SuiteSortName => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 17);
			public static PropertyKey Wide310x150LogoPath => new PropertyKey(new global::System.Guid("86d40b4d-9069-443c-819a-2a54090dccec"), 13);
		}
		/// <summary>
		/// Every Video key except Director shares one GUID. Director's GUID differs from that one
		/// in a single hex digit, so a new key copied from Director's line would land under a
		/// different format identifier than its neighbours.
		/// </summary>
		public static class Video {
			public static PropertyKey Compression => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 10);
			public static PropertyKey Director => new PropertyKey(new global::System.Guid("64440492-4c8b-11d1-8b70-080036b11a03"), 20);
			public static PropertyKey EncodingBitrate => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 8);
			public static PropertyKey FourCC => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 44);
			public static PropertyKey FrameHeight => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 4);
			public static PropertyKey FrameRate => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 6);
			public static PropertyKey FrameWidth => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 3);
			public static PropertyKey HorizontalAspectRatio => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 42);
			/// <summary>
			/// IsStereo is 98, Orientation 99 and IsSpherical 100. They sit well above the other
			/// Video ids, which range from 2 to 46.
			/// </summary>
			public static PropertyKey IsSpherical => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 100);
			public static PropertyKey IsStereo => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 98);
			public static PropertyKey Orientation => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 99);
			public static PropertyKey SampleSize => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 9);
			public static PropertyKey StreamName => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 2);
			public static PropertyKey StreamNumber => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 11);
			public static PropertyKey TotalBitrate => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 43);
			public static PropertyKey TranscodedForSync => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 46);
			public static PropertyKey VerticalAspectRatio => new PropertyKey(new global::System.Guid("64440491-4c8b-11d1-8b70-080036b11a03"), 45);
		}
		/// <summary>
		/// FileSystem and IsRoot share one GUID, with ids 4 and 10. Each of the four BitLocker keys
		/// and IsMappedDrive has a GUID of its own: the BitLocker ids are 1717 to 1720 and
		/// IsMappedDrive is 2. Those ids are therefore distinct only together with their GUIDs.
		/// </summary>
		public static class Volume {
			public static PropertyKey BitLockerCanChangePassphraseByProxy => new PropertyKey(new global::System.Guid("a63b464f-2ace-4d83-87ae-abaf011cc6ac"), 1720);
			public static PropertyKey BitLockerCanChangePin => new PropertyKey(new global::System.Guid("c53e42a9-db3c-4bc7-b0f3-83a524adf0ec"), 1719);
			public static PropertyKey BitLockerProtection => new PropertyKey(new global::System.Guid("2d15a9a1-a556-4189-91ad-027458f11a07"), 1717);
			public static PropertyKey BitLockerRequiresAdmin => new PropertyKey(new global::System.Guid("ee31306c-fb9b-4d62-8621-3575d972a9f9"), 1718);
			public static PropertyKey FileSystem => new PropertyKey(new global::System.Guid("9b174b35-40ff-11d2-a27e-00c04fc30871"), 4);
			public static PropertyKey IsMappedDrive => new PropertyKey(new global::System.Guid("149c0b69-2c2d-48fc-808f-d318d78c4636"), 2);
			public static PropertyKey IsRoot => new PropertyKey(new global::System.Guid("9b174b35-40ff-11d2-a27e-00c04fc30871"), 10);
		}
		/// <summary>
		/// Winx holds a single key, id 2 under its own GUID.
		/// </summary>
		public static class Winx {
			public static PropertyKey Hash => new PropertyKey(new global::System.Guid("fb8d2d7b-90d1-4e34-bf60-6eac09922bbf"), 2);
		}
		/// <summary>
		/// Wireless keys use ids 2, 4, 5 and 9 under one GUID. ProfileName is 2 and ConnectionMode
		/// is 9.
		/// </summary>
		public static class Wireless {
			public static PropertyKey ConnectionMode => new PropertyKey(new global::System.Guid("9b34bbb9-949c-488d-9a6d-eeb47c847a2f"), 9);
			public static PropertyKey ProfileName => new PropertyKey(new global::System.Guid("9b34bbb9-949c-488d-9a6d-eeb47c847a2f"), 2);
			public static PropertyKey RadioType => new PropertyKey(new global::System.Guid("9b34bbb9-949c-488d-9a6d-eeb47c847a2f"), 5);
			public static PropertyKey Security => new PropertyKey(new global::System.Guid("9b34bbb9-949c-488d-9a6d-eeb47c847a2f"), 4);
		}
		/// <summary>
		/// ZipFolder keys use ids 2 to 6 under one GUID: Encrypted 2, Method 3, Ratio 4, CRC32 5
		/// and CompressedSize 6. Renaming a member would break callers that use the C# name, but
		/// the key it builds depends only on the GUID and id.
		/// </summary>
		public static class ZipFolder {
			public static PropertyKey CRC32 => new PropertyKey(new global::System.Guid("e88dcce0-b7b3-11d1-a9f0-00aa0060fa31"), 5);
			public static PropertyKey CompressedSize => new PropertyKey(new global::System.Guid("e88dcce0-b7b3-11d1-a9f0-00aa0060fa31"), 6);
			public static PropertyKey Encrypted => new PropertyKey(new global::System.Guid("e88dcce0-b7b3-11d1-a9f0-00aa0060fa31"), 2);
			public static PropertyKey Method => new PropertyKey(new global::System.Guid("e88dcce0-b7b3-11d1-a9f0-00aa0060fa31"), 3);
			public static PropertyKey Ratio => new PropertyKey(new global::System.Guid("e88dcce0-b7b3-11d1-a9f0-00aa0060fa31"), 4);
		}
	}
}
