using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities {
	/// <summary>
	/// Represents a registered COM server class.
	/// </summary>
	public class ComServer {
		#region Class Data

		/// <summary>
		/// Per-user and machine registrations both surface through HKEY_CLASSES_ROOT, but this
		/// constant is not read by any code shown here; lookups build their paths from the "CLSID"
		/// literal instead.
		/// </summary>
		private const string _clsidRegistryKey = @"Software\Classes\CLSID";

		/// <summary>
		/// Enumerating every CLSID is expensive, so the list is built once on first access to All
		/// and reused for the process lifetime; later registry changes are not picked up.
		/// </summary>
		private static readonly Lazy<IReadOnlyList<ComServer>> _all =
			new Lazy<IReadOnlyList<ComServer>>(GetAll, isThreadSafe: true);

		#endregion

		#region Object Model

		/// <summary>
		/// Initializes a new instance of the <see cref="ComServer"/> class.
		/// </summary>
		/// <param name="clsid">
		/// The COM class identifier.
		/// </param>
		public ComServer(Guid clsid)
		{
			ClassId = clsid;
			// On a 64-bit OS the class may be registered in either or both views, so each view is
			// probed separately and the two flags are recorded independently.
			if(Environment.Is64BitOperatingSystem) {
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64))
				using(RegistryKey key = baseKey.OpenSubKey(Path.Combine(@"CLSID", ClassId.ToString("B")), false)) {
					InRegistry64 = (key != null);
				}
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32))
				using(RegistryKey key = baseKey.OpenSubKey(Path.Combine(@"CLSID", ClassId.ToString("B")), false)) {
					InRegistry32 = (key != null);
				}
			} else {
				// A 32-bit OS has a single view, so only InRegistry32 is set and InRegistry64
				// always stays false there.
				using(RegistryKey key = Registry.ClassesRoot.OpenSubKey(Path.Combine(@"CLSID", ClassId.ToString("B")), false)) {
					InRegistry32 = (key != null);
				}
			}
		}

		/// <summary>
		/// Creates a <see cref="ComServer" /> for a registered COM class identifier.
		/// </summary>
		/// <param name="clsid">
		/// The COM class identifier.
		/// </param>
		/// <returns>
		/// The COM server, or <see langword="null" /> if the class is not registered.
		/// </returns>
		public static ComServer FromClsid(Guid clsid)
		{
			var com = new ComServer(clsid);
			// Unregistered classes yield null rather than an object whose every property would
			// read as empty.
			if(!com.InRegistry) {
				return null;
			}
			// Shell folder classes are returned as the FolderSettings subtype, so callers may
			// receive a derived instance from this factory.
			if(com.IsShellFolder) {
				return new FolderSettings(clsid);
			}
			return com;
		}

		/// <summary>
		/// Checks whether COM registration is available for the specified mode.
		/// </summary>
		/// <param name="mode">
		/// The registration mode.
		/// </param>
		/// <param name="throwOnError">
		/// If set to <see langword="true"/>, an error will be thrown if
		/// registration is not available.
		/// </param>
		/// <returns>
		/// <see langword="true" /> if registration is available; otherwise,
		/// <see langword="false" />.
		/// </returns>
		public static bool CheckComRegistrationIsAvailable(RegistrationMode mode, bool throwOnError = true)
		{
			// Per-user registration is rejected only when UAC is reported disabled; machine-wide
			// mode always passes.
			if((mode == RegistrationMode.User) && !DiagnosticsInformation.IsUACEnabled()) {
				if(throwOnError) {
					throw new ZenteVanCoreException("SHB0050: UAC is disabled on this sytem, so COM per-user registration is not supported.");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Enumerates the HKEY_CLASSES_ROOT keys at the specified path, in the
		/// 64-bit and 32-bit registry views where applicable.
		/// </summary>
		/// <param name="path">
		/// The path to the registry key.
		/// </param>
		/// <returns>
		/// The existing registry keys.
		/// </returns>
		public static IEnumerable<RegistryKey> EnumerateClassesRootKeys(string path)
		{
			if(path == null) {
				throw new ArgumentNullException(nameof(path));
			}
			// The 64-bit view is yielded before the 32-bit one, so callers that stop at the first
			// key prefer the 64-bit registration.
			if(Environment.Is64BitOperatingSystem) {
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64))
				using(RegistryKey key = baseKey.OpenSubKey(path, false)) {
					if(key != null) {
						// Each yielded key is disposed by the using block when the iterator
						// resumes or is disposed, so callers must finish with a key before
						// advancing.
						yield return key;
					}
				}
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32))
				using(RegistryKey key = baseKey.OpenSubKey(path, false)) {
					if(key != null) {
						yield return key;
					}
				}
			} else {
				using(RegistryKey key = Registry.ClassesRoot.OpenSubKey(path, false)) {
					if(key != null) {
						yield return key;
					}
				}
			}
		}

		/// <summary>
		/// Gets the COM class identifier.
		/// </summary>
		/// <value>
		/// The unique identifier for the COM class.
		/// </value>
		public Guid ClassId { get; }

		/// <summary>
		/// Gets a value indicating whether this instance exists in the registry.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if this instance is in the registry;
		///	otherwise, <see langword="false" />.
		/// </value>
		public bool InRegistry
		{
			// On a 32-bit OS this reduces to InRegistry32, because InRegistry64 is never set
			// there.
			get { return InRegistry64 || InRegistry32; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance exists in the 32-bit
		/// portion of the registry on a 64-bit system.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if this instance is in the 32-bit portion
		/// of the registry; otherwise, <see langword="false" />.
		/// </value>
		public bool InRegistry32 { get; }

		/// <summary>
		/// Gets a value indicating if this instance exists in the 64-bit
		/// portion of the registry on a 64-bit system.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if this instance is in the 64-bit portion
		///	of the registry; otherwise, <see langword="false" />.
		/// </value>
		public bool InRegistry64 { get; }

		/// <summary>
		/// Gets the COM class display name (stored as a key unnamed value).
		/// </summary>
		/// <value>
		/// The class display name.
		/// </value>
		public string DisplayName
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					// A null name reads the key's unnamed default value; a non-string value yields
					// null.
					return (key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the registry path to this instance.
		/// </summary>
		/// <value>
		/// The Regedit.exe Favorites-compatible registry path.
		/// </value>
		public string RegeditPath {
			// Path.Combine inserts the Windows separator, giving a path such as
			// Computer\HKEY_CLASSES_ROOT\CLSID\{...} with the braced "B" GUID format.
			get { return Path.Combine(@"Computer\HKEY_CLASSES_ROOT\CLSID", ClassId.ToString("B")); }
		}

		/// <summary>
		/// Gets the COM class display name, resolving indirect strings.
		/// </summary>
		/// <value>
		/// The resolved class display name.
		/// </value>
		public string DisplayNameString
		{
			get { return ShellUtilities.LoadIndirectString(DisplayName, 1024); }
		}

		/// <summary>
		/// Gets the COM class information string (stored as an
		///	<see cref="RegistryKey" /> named value).
		/// </summary>
		/// <value>
		/// The class information string.
		/// </value>
		public string InfoTip
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return (key?.GetValue("InfoTip") as string);
				}
			}
		}

		/// <summary>
		/// Gets the COM class information string, resolving indirect strings.
		/// </summary>
		/// <value>
		/// The resolved class information string.
		/// </value>
		public string InfoTipString
		{
			get { return ShellUtilities.LoadIndirectString(InfoTip, 1024); }
		}

		/// <summary>
		/// Gets the COM class localized string (stored as an
		/// <see cref="RegistryKey" /> named value).
		/// </summary>
		/// <value>
		/// The localized string.
		/// </value>
		public string LocalizedString
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return (key?.GetValue("LocalizedString") as string);
				}
			}
		}

		/// <summary>
		/// Gets the COM class localized string, resolving indirect strings.
		/// </summary>
		/// <value>
		/// The resolved localized string.
		/// </value>
		public string LocalizedStringString
		{
			get { return ShellUtilities.LoadIndirectString(LocalizedString, 1024); }
		}

		/// <summary>
		/// Gets a value indicating whether the COM class is a shell folder.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if the class is a shell folder;
		/// otherwise, <see langword="false" />.
		/// </value>
		public bool IsShellFolder
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("ShellFolder")) {
					return (key != null);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the COM class is marked as
		/// programmable.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if the COM class has a Programmable key;
		///	otherwise, <see langword="false" />.
		/// </value>
		public bool Programmable
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("Programmable")) {
					return (key != null);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the COM class can be instantiated
		///	inside a compound document.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if the COM class can be instantiated
		///	inside a compound document; otherwise, <see
		/// langword="false" />.
		/// </value>
		public bool Insertable
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("Insertable")) {
					return (key != null);
				}
			}
		}

		/// <summary>
		/// Gets the sort order index of the COM class or zero if one is not set.
		/// </summary>
		/// <value>
		/// The sort order index of the COM class or zero if one is not set.
		/// </value>
		public int SortOrderIndex
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					if(key == null) {
						return 0;
					}
					object value = key.GetValue("SortOrderIndex");
					// Only a DWORD value, which the registry returns as int, is honoured; any
					// other type falls back to zero.
					return ((value is int) ? (int)value : 0);
				}
			}
		}

		/// <summary>
		/// Gets the description identifier of the COM class. This value is used
		/// to decide how to display the description when showing class information.
		/// </summary>
		/// <value>
		/// The description identifier of the COM class.
		/// </value>
		public SHDID DescriptionID
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					if(key == null) {
						return SHDID.SHDID_UNKNOWN;
					}
					object value = key.GetValue("DescriptionID");
					// Any int is cast without checking that it is a defined SHDID member.
					return ((value is int) ? (SHDID)(int)value : SHDID.SHDID_UNKNOWN);
				}
			}
		}

		/// <summary>
		/// Gets the unique identifier of the COM class’ AppId, if it has one.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the unique identifier of
		/// the COM class’ AppId, if it has one.
		/// </value>
		public Guid? AppId
		{
			get { return GetValueAsGuid("AppId"); }
		}

		/// <summary>
		/// Gets the class identifier of the component the current COM class has
		/// been configured to emulate, if any.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the class identifier of
		/// the component the current COM class has been configured to emulate,
		/// if any.
		/// </value>
		public Guid? TreatAs
		{
			get { return GetKeyDefaultValueAsGuid("TreatAs"); }
		}

		/// <summary>
		/// Gets the class identifier of the component the current COM class has
		/// been configured to automatically convert to, if any.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the class identifier of
		/// the component the current COM class has been configured to automatically
		/// convert to, if any.
		/// </value>
		public Guid? AutoConvertTo
		{
			get { return GetKeyDefaultValueAsGuid("AutoConvertTo"); }
		}

		/// <summary>
		/// Gets the identifier of the type library containing the current COM
		///	class, if the class is defined by a type library.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the identifier of the
		///	type library containing the current COM class, if it is defined by
		///	a type library.
		/// </value>
		public Guid? TypeLib
		{
			get { return GetKeyDefaultValueAsGuid("TypeLib"); }
		}
		/// <summary>
		/// Gets the COM class default persistent handler, if any.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class default
		///	persistent handler, if any.
		/// </value>
		public Guid? PersistentHandler
		{
			get { return GetKeyDefaultValueAsGuid("PersistentHandler"); }
		}

		/// <summary>
		/// Gets the COM class data object drop handler.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class data object
		///	drop handler, if any.
		/// </value>
		public Guid? DropHandler
		{
			get { return GetKeyDefaultValueAsGuid(@"shellex\DropHandler"); }
		}

		/// <summary>
		/// Gets the COM class property handler.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class property
		///	handler, if any.
		/// </value>
		public Guid? PropertyHandler
		{
			get { return GetKeyDefaultValueAsGuid(@"shellex\PropertyHandler"); }
		}

		/// <summary>
		/// Gets the COM class icon handler.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class icon handler, if any.
		/// </value>
		public Guid? IconHandler
		{
			get { return GetKeyDefaultValueAsGuid(@"shellex\IconHandler"); }
		}

		/// <summary>
		/// Gets the COM class shell link handler.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class shell link
		///	handler, if any.
		/// </value>
		public Guid? ShellLink
		{
			// The shellex subkey for a handler is named after the interface IID in braced form.
			get { return GetKeyDefaultValueAsGuid(@"shellex\" + typeof(ShellN.IShellLinkW).GUID.ToString("B")); }
		}

		/// <summary>
		/// Gets the COM class thumbnail provider.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class thumbnail
		///	provider, if any.
		/// </value>
		public Guid? ThumbnailProvider
		{
			get { return GetKeyDefaultValueAsGuid(@"shellex\" + typeof(ShellN.IThumbnailProvider).GUID.ToString("B")); }
		}

		/// <summary>
		/// Gets the COM class preview handler.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class preview
		///	handler, if any.
		/// </value>
		public Guid? PreviewHandler
		{
			get { return GetKeyDefaultValueAsGuid(@"shellex\" + typeof(ShellN.IPreviewHandler).GUID.ToString("B")); }
		}

		/// <summary>
		/// Gets the COM class query info (infotip) handler.
		/// </summary>
		/// <value>
		/// A <see cref="Nullable{Guid}" /> containing the COM class query info
		/// (infotip) handler, if any.
		/// </value>
		public Guid? QueryInfo
		{
			get { return GetKeyDefaultValueAsGuid(@"shellex\" + typeof(ShellN.IQueryInfo).GUID.ToString("B")); }
		}

		/// <summary>
		/// Gets the Programmatic Identifier (ProgId) of the COM class, if any.
		/// </summary>
		/// <value>
		/// The Programmatic Identifier (ProgId) of the COM class, if any.
		/// </value>
		public string ProgId
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("ProgId")) {
					// Nullify is applied so that an empty default value is reported the same way
					// as a missing one.
					return Conversions.Nullify(key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the Version of the COM class, if any.
		/// </summary>
		/// <value>
		/// The Version of the COM class, if any.
		/// </value>
		public string Version
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("Version")) {
					return Conversions.Nullify(key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the version-independent Programmatic Identifier (ProgId) of
		///	the COM class, if any.
		/// </summary>
		/// <value>
		/// The version-independent Programmatic Identifier (ProgId) of the COM
		///	class, if any.
		/// </value>
		public string VersionIndependentProgID
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("VersionIndependentProgID")) {
					return Conversions.Nullify(key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the path to the COM server, if any.
		/// </summary>
		/// <value>
		/// The path to the COM server, if any.
		/// </value>
		public string ServerPath
		{
			get
			{
				string path;
				// In-process servers take priority over local servers; .NET classes registered
				// without a server path are reported as mscoree.dll.
				if((path = Conversions.Nullify(InProcServerPath)) != null) {
					return path;
				}
				if((path = Conversions.Nullify(LocalServerPath)) != null) {
					return path;
				}
				// The presence of a managed Class value under InProcServer32 is what marks a .NET
				// component here.
				if(DotNetClass != null) {
					return "mscoree.dll";
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the path to the in-process COM server, if any.
		/// </summary>
		/// <value>
		/// The path to the in-process COM server, if any.
		/// </value>
		public string InProcServerPath
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey(@"InProcServer32")) {
					return (key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the path to the in-process COM handler, if any.
		/// </summary>
		/// <value>
		/// The path to the in-process COM handler, if any.
		/// </value>
		public string InProcHandlerPath
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey(@"InprocHandler32")) {
					return (key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the path to the local COM server, if any.
		/// </summary>
		/// <value>
		/// The path to the local COM server, if any.
		/// </value>
		public string LocalServerPath
		{
			get
			{
				// LocalServer32 is preferred; the older LocalServer key is read only when
				// LocalServer32 does not exist, even if LocalServer32 exists with no value.
				using(RegistryKey key = OpenClassIdKey(@"LocalServer32")) {
					if(key != null) {
						return (key?.GetValue(null) as string);
					}
				}
				using(RegistryKey key = OpenClassIdKey(@"LocalServer")) {
					if(key != null) {
						return (key?.GetValue(null) as string);
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Gets the threading model of the COM class, if it is an in-process component.
		/// </summary>
		/// <value>
		/// The  threading model of the COM class, if it is an in-process component.
		/// </value>
		public string ThreadingModel
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("InProcServer32")) {
					return (key?.GetValue("ThreadingModel") as string);
				}
			}
		}

		/// <summary>
		/// Gets the .NET assembly identity of the COM class, if it is a .NET
		/// assembly component.
		/// </summary>
		/// <value>
		/// The .NET assembly identity of the COM class, if it is a .NET assembly
		/// component.
		/// </value>
		public string DotNetAssembly
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("InProcServer32")) {
					return (key?.GetValue("Assembly") as string);
				}
			}
		}

		/// <summary>
		/// Gets the .NET managed class identity of the COM class, if it is a
		/// .NET assembly component.
		/// </summary>
		/// <value>
		/// The .NET managed class identity of the COM class, if it is a .NET
		/// assembly component.
		/// </value>
		public string DotNetClass
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("InProcServer32")) {
					return (key?.GetValue("Class") as string);
				}
			}
		}

		/// <summary>
		/// Gets the .NET runtime version of the COM class, if it is a .NET
		/// assembly component.
		/// </summary>
		/// <value>
		/// The .NET runtime version of the COM class, if it is a .NET assembly
		/// component.
		/// </value>
		public string RuntimeVersion
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("InProcServer32")) {
					return (key?.GetValue("RuntimeVersion") as string);
				}
			}
		}

		/// <summary>
		/// Gets the associated file type's default icon path.
		/// </summary>
		/// <value>
		/// The default icon path.
		/// </value>
		public string DefaultIcon
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("DefaultIcon")) {
					return (key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the associated file type's toolbox icon path.
		/// </summary>
		/// <value>
		/// The toolbox icon path.
		/// </value>
		public string ToolBoxBitmap32
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("ToolBoxBitmap32")) {
					return (key?.GetValue(null) as string);
				}
			}
		}

		/// <summary>
		/// Gets the flags containing editing options, if set.
		/// </summary>
		/// <value>
		/// The flags containing editing options, if set.
		/// </value>
		public FILETYPEATTRIBUTEFLAGS EditFlags
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return GetValue<FILETYPEATTRIBUTEFLAGS>(key, "EditFlags", FILETYPEATTRIBUTEFLAGS.FTA_None);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether to never show the Filename Extensions option in Folder Options and Explorer.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the Filename Extensions option in Folder Options and Explorer is permanently disabled; otherwise, <see langword="false"
		///		/> .
		/// </value>
		public bool NeverShowExt
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return GetValue<bool>(key, "NeverShowExt", false);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether to always show the Filename Extensions option in Folder Options and Explorer.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the Filename Extensions option in Folder Options and Explorer is always enabled; otherwise, <see langword="false"
		///		/> .
		/// </value>
		public bool AlwaysShowExt
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return GetValue<bool>(key, "AlwaysShowExt", false);
				}
			}
		}

		/// <summary>
		/// Gets the friendly type name of the associated file type.
		/// </summary>
		/// <value>
		/// The friendly type name of the associated file type.
		/// </value>
		public string FriendlyTypeName
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return GetValue<string>(key, "FriendlyTypeName", null);
				}
			}
		}

		/// <summary>
		/// Gets the friendly type name of the associated file type, resolving indirect strings.
		/// </summary>
		/// <value>
		/// The resolved friendly type name of the associated file type.
		/// </value>
		public string FriendlyTypeNameString
		{
			get { return ShellUtilities.LoadIndirectString(FriendlyTypeName, 1024); }
		}

		/// <summary>
		/// Gets the class identifier of a COM class that identifies this object as one that is not openable using drag and drop (drag and drop cannot perform open operations).
		/// </summary>
		/// <value>
		/// The class identifier of a COM class that identifies this object as one that is not openable using drag and drop (taken from the “NoOpen” named value).
		/// </value>
		/// <remarks>
		/// The file type associated with the object is not included in the Open With list. If a class identifier is specified, it is used as the displayed description (if present, DisplayName is used). Also, if a friendly name is specified, it can be retrieved by calling <see cref="NoOpenString" />.
		/// </remarks>
		public string NoOpen
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					return GetValue<string>(key, "NoOpen", null);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether to disable the isolated process hosting, since .NET class libraries cannot be isolated.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the isolated process hosting is disabled, since .NET class libraries cannot be isolated; otherwise, <see langword="false"
		///		/> .
		/// </value>
		public bool DisableProcessIsolation
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey()) {
					// Any non-zero DWORD counts as disabled; a missing value reads as 0.
					return GetValue<int>(key, "DisableProcessIsolation", 0) != 0;
				}
			}
		}

		/// <summary>
		/// Gets the friendly name of the object that identifies this object as one that is not openable using drag and drop (drag and drop cannot perform open operations), resolving indirect strings. 
		/// </summary>
		/// <value>
		/// The resolved friendly name of the object that identifies this object as one that is not openable using drag and drop (drag and drop cannot perform open operations) (from the "NoOpen" named value).
		/// </value>
		/// <remarks>
		/// The file type associated with the object is not included in the Open With list.
		/// </remarks>
		public string NoOpenString
		{
			get { return ShellUtilities.LoadIndirectString(NoOpen, 1024); }
		}

		/// <summary>
		/// Gets the unique identifier of the COM class to use when creating an instance.
		/// </summary>
		/// <value>
		/// A Nullable<see cref="Guid" /> Structure containing the unique identifier of the COM class to use when creating an instance.
		/// </value>
		/// <remarks>
		/// If no class identifier is present a null value is returned.
		/// </remarks>
		public Guid? InstanceClsid
		{
			get
			{
				using(RegistryKey key = OpenClassIdKey("Instance")) {
					if(key == null) {
						return null;
					}
					var guid = key.GetValue("CLSID") as string;
					if(guid == null) {
						return null;
					}
					Guid clsid;
					// A CLSID value that is not parseable as a GUID is treated as absent rather
					// than raising an error.
					if(!Guid.TryParse(guid, out clsid)) {
						return null;
					}
					return clsid;
				}
			}
		}

		/// <summary>
		/// Gets the best available display name.
		/// </summary>
		/// <value>
		/// The best available display name, or
		/// <see cref="T:System.Guid.ToString(System.String)" /> if all else fails.
		/// </value>
		public virtual string ResolvedDisplayName {
			get {
				// Resolving an indirect string can throw, so each source is tried in isolation and
				// failures fall through to the next source.
				try {
					string name = Conversions.Nullify(LocalizedStringString);
					if(name != null) {
						return name;
					}
				} catch {
					// Ignore errors.
				}
				try {
					string name = Conversions.Nullify(DisplayNameString);
					if(name != null) {
						return name;
					}
				} catch {
					// Ignore errors.
				}
				// The braced GUID is the final fallback, so this property never returns null.
				return ClassId.ToString("B");
			}
		}

		/// <summary>
		/// Creates an instance of the specified COM class and returns the
		/// requested interface.
		/// </summary>
		/// <param name="iid">
		/// The reference identifier for the interface to return.
		/// </param>
		/// <param name="context">
		/// The execution context of the code that controls the newly created
		/// object. This parameter can have a value of 1, 2, 4, or 16.
		/// The default value is CLSCTX_ALL.
		/// </param>
		/// <param name="throwOnError">
		/// If set to <see langword="true"/>, an error will be thrown if the
		/// instance could not be created.
		/// </param>
		/// <returns>
		/// The requested interface, if successful; otherwise, if
		/// <paramref name="throwOnError"/> is false and the instance could
		/// not be created, <see langword="null"/>.
		/// </returns>
		public object CreateInstance(Guid iid, CLSCTX context = CLSCTX.CLSCTX_ALL, bool throwOnError = true)
		{
			return ShellUtilities.CreateInstance(ClassId, iid, context, throwOnError);
		}

		/// <summary>
		/// Creates an instance of the specified COM class and returns the
		/// requested interface.
		/// </summary>
		/// <typeparam name="T">
		/// The interface type.
		/// </typeparam>
		/// <param name="context">
		/// The execution context of the code that controls the newly created
		/// object. This parameter can have a value of 1, 2, 4, or 16.
		/// The default value is CLSCTX_ALL.
		/// </param>
		/// <param name="throwOnError">
		/// If set to <see langword="true"/>, an error will be thrown if the
		/// instance could not be created.
		/// </param>
		/// <returns>
		/// The requested interface, if successful; otherwise, if
		/// <paramref name="throwOnError"/> is false and the instance could
		/// not be created, <see langword="null"/>.
		/// </returns>
		public T CreateInstance<T>(CLSCTX context = CLSCTX.CLSCTX_ALL, bool throwOnError = true)
		{
			return ShellUtilities.CreateInstance<T>(ClassId, context, throwOnError);
		}

		#endregion

		#region Framework Member Overrides

		/// <summary>
		/// Returns a <see cref="string" /> that represents the current <see cref="object" />.
		/// </summary>
		/// <returns>
		/// A <see cref="string" /> that represents the current <see cref="object" />,
		/// or <see cref="T:System.Guid.ToString(System.String)" /> if all else fails.
		/// </returns>
		public override string ToString()
		{
			// Unlike ResolvedDisplayName, this uses the raw, unresolved strings, so indirect
			// references may appear as-is.
			string name = Conversions.Nullify(LocalizedString) ?? Conversions.Nullify(DisplayName);
			if(name == null) {
				name = ClassId.ToString("B");
			}
			return name;
		}

		#endregion

		#region Collections

		/// <summary>
		/// Gets all registered COM servers.
		/// </summary>
		/// <value>
		/// All registered COM servers.
		/// </value>
		public static IReadOnlyList<ComServer> All
		{
			get { return _all.Value; }
		}

		private static IReadOnlyList<ComServer> GetAll()
		{
			// Keyed by CLSID so that a class present in both registry views is listed only once,
			// taking the first view enumerated, which is the 64-bit one.
			var list = new Dictionary<Guid, ComServer>();
			foreach(RegistryKey key in EnumerateClassesRootKeys(@"CLSID")) {
				if(key == null) {
					continue;
				}
				try {
					foreach(string clsid in key.GetSubKeyNames()) {
						Guid clsidGuid;
						if(Guid.TryParse(clsid, out clsidGuid) && !list.ContainsKey(clsidGuid)) {
							ComServer com = FromClsid(clsidGuid);
							if(com != null) {
								list.Add(clsidGuid, com);
							}
						}
					}
				} finally {
					// Disposing here is in addition to the iterator's own using block, which also
					// disposes the key.
					key.Dispose();
				}
			}
			// Sorted by the raw DisplayName; classes without one have a null name and sort first.
			return list.Values.OrderBy(k => k.DisplayName).ToList().AsReadOnly();
		}

		#endregion

		#region Instance Methods

		/// <summary>
		/// Gets a list of implemented category identifiers.
		/// </summary>
		/// <value>
		/// A list of implemented category identifiers.
		/// </value>
		public IReadOnlyList<Guid> ImplementedCategories
		{
			get
			{
				var list = new List<Guid>();
				using(RegistryKey key = OpenClassIdKey(@"Implemented Categories")) {
					if(key != null) {
						foreach(string name in key.GetSubKeyNames()) {
							Guid guid;
							if(Guid.TryParse(name, out guid)) {
								list.Add(guid);
							}
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Opens the registry key for the COM class identifier.
		/// </summary>
		/// <param name="path">
		/// The path to the registry key. If <see langword="null" />, the
		///	returned <see cref="RegistryKey" /> references the COM class identifier
		///	itself.
		/// </param>
		/// <param name="writable">
		/// <see langword="true" /> if the returned <see cref="RegistryKey" />
		///	should be read-write access; otherwise, <see langword="false" /> if
		///	read-only access is desired.
		/// </param>
		public virtual RegistryKey OpenClassIdKey(string path = null, bool writable = false)
		{
			string subkey;
			if(string.IsNullOrWhiteSpace(path)) {
				subkey = Path.Combine(@"CLSID", ClassId.ToString("B"));
			} else {
				subkey = Path.Combine(@"CLSID", ClassId.ToString("B"), path);
			}
			// A 32-bit process is redirected to the 32-bit view by default, so a 64-bit
			// registration must be opened explicitly through the 64-bit view.
			if(InRegistry64 && (IntPtr.Size == 4)) {
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64)) {
					// The returned subkey stays valid after the base key is disposed, and the
					// caller owns and must dispose it.
					return baseKey.OpenSubKey(subkey, writable);
				}
			} else if(InRegistry32 && (IntPtr.Size == 8)) {
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32)) {
					return baseKey.OpenSubKey(subkey, writable);
				}
			} else {
				return Registry.ClassesRoot.OpenSubKey(subkey, writable);
			}
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Gets the value of a HKEY_CLASSES_ROOT registry key value with a name.
		/// </summary>
		/// <typeparam name="T">
		/// The type of value.
		/// </typeparam>
		/// <param name="path">
		/// The path to the registry key.
		/// </param>
		/// <param name="valueName">
		/// The name of the value. If <see langword="null"/> (the default)
		///	the unnamed or default value of the key is retrieved.
		/// </param>
		/// <param name="defaultValue">
		/// The default value to return if there is no value set. If not
		///	specified, <c>default(<typeparamref name="T"/>)</c> is used.
		/// </param>
		/// <returns>
		/// The value if found; otherwise, <paramref name="defaultValue"/>.
		/// </returns>
		/// <remarks>
		/// If HKEY_CLASSES_ROOT contains both 32-bit and 64-bit versions of the specified path, both locations are checked.
		/// </remarks>
		public static T GetClassesRootValue<T>(string path, string valueName = null, T defaultValue = default(T))
		{
			if(path == null) {
				throw new ArgumentNullException(nameof(path));
			}

			foreach(RegistryKey key in EnumerateClassesRootKeys(path)) {
				if(key == null) {
					continue;
				}
				try {
					object value = key.GetValue(valueName);
					// Any string value is read as true for a bool, even an empty one or "0".
					if((typeof(T) == typeof(bool)) && (value is string)) {
						// string is not a bool.
						return (T)(object)true;
					}
					T result;
					if(Conversions.TryChangeType<T>(value, out result)) {
						return result;
					}
					// Only the first existing view is consulted; if its value is missing or fails
					// conversion, the other view is not tried.
					return defaultValue;
				} finally {
					key.Dispose();
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Gets the value of a registry key value with a name.
		/// </summary>
		/// <typeparam name="T">
		/// The type of value.
		/// </typeparam>
		/// <param name="key">
		/// The <see cref="RegistryKey" /> to query.
		/// </param>
		/// <param name="valueName">
		/// The name of the value. If <see langword="null"/> (the default)
		///	the unnamed or default value of the key is retrieved.
		/// </param>
		/// <param name="defaultValue">
		/// The default value to return if there is no value set. If not
		///	specified, <c>default(<typeparamref name="T"/>)</c> is used.
		/// </param>
		/// <returns>
		/// The value if found; otherwise, <paramref name="defaultValue"/>.
		/// </returns>
		public static T GetValue<T>(RegistryKey key, string valueName = null, T defaultValue = default(T))
		{
			if(key == null) {
				return defaultValue;
			}
			object value = key.GetValue(valueName);
			if((typeof(T) == typeof(bool)) && (value is string)) {
				// string is not a bool.
				return (T)(object)true;
			}
			return Conversions.ChangeType<T>(value, defaultValue);
		}

		/// <summary>
		/// Gets the value of an named HKEY_CLASSES_ROOT\CLSID COM registry value as a <see cref="Guid" />.
		/// </summary>
		/// <param name="valueName">
		/// The name of the value. If <see langword="null"/> (the default)
		///	the unnamed or default value of the key is retrieved.
		/// </param>
		/// <returns>
		/// The value if found; otherwise, <see langword="null"/>.
		/// </returns>
		protected Guid? GetValueAsGuid(string valueName = null)
		{
			using(RegistryKey key = OpenClassIdKey()) {
				return GetValueAsGuid(key, valueName);
			}
		}

		/// <summary>
		/// Gets the value of a named HKEY_CLASSES_ROOT\CLSID subkey unnamed (default) value as a <see cref="Guid" />.
		/// </summary>
		/// <param name="keyName">
		/// The name of the key.
		/// </param>
		/// <returns>
		/// The value if found; otherwise, <see langword="null"/>.
		/// </returns>
		protected Guid? GetKeyDefaultValueAsGuid(string keyName)
		{
			if(keyName == null) {
				throw new ArgumentNullException(nameof(keyName));
			}
			using(RegistryKey key = OpenClassIdKey(keyName)) {
				return GetValueAsGuid(key);
			}
		}

		/// <summary>
		/// Gets the value of a HKEY_CLASSES_ROOT registry key value with a name as a <see cref="Guid" />.
		/// </summary>
		/// <param name="path">
		/// The path to the registry key. If <see langword="null" />, the
		///	returned <see cref="RegistryKey" /> is HKEY_CLASSES_ROOT itself.
		/// </param>
		/// <param name="valueName">
		/// The name of the value. If <see langword="null"/> (the default)
		///	the unnamed or default value of the key is retrieved.
		/// </param>
		/// <returns>
		/// The value if found; otherwise, <see langword="null"/>.
		/// </returns>
		/// <remarks>
		/// If HKEY_CLASSES_ROOT contains both 32-bit and 64-bit versions of the specified path, both locations are checked.
		/// </remarks>
		public static Guid? GetClassesRootValueAsGuid(string path, string valueName = null)
		{
			if(path == null) {
				throw new ArgumentNullException(nameof(path));
			}

			foreach(RegistryKey key in EnumerateClassesRootKeys(path)) {
				if(key == null) {
					continue;
				}
				try {
					// Returns from the first existing view even when its value is null, so the
					// 32-bit view is never checked after a 64-bit key is found.
					return GetValueAsGuid(key, valueName);
				} finally {
					key.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the value of a registry key value with a name as a <see cref="Guid" />.
		/// </summary>
		/// <param name="key">
		/// The <see cref="RegistryKey" /> to query.
		/// </param>
		/// <param name="valueName">
		/// The name of the value. If <see langword="null"/> (the default)
		///	the unnamed or default value of the key is retrieved.
		/// </param>
		/// <returns>
		/// The value if found; otherwise, <see langword="null"/>.
		/// </returns>
		public static Guid? GetValueAsGuid(RegistryKey key, string valueName = null)
		{
			if(key == null) {
				return null;
			}
			var guid = key.GetValue(valueName) as string;
			if(guid == null) {
				return null;
			}
			Guid clsid;
			if(!Guid.TryParse(guid, out clsid)) {
				return null;
			}
			return clsid;
		}

		#endregion
	}
}
