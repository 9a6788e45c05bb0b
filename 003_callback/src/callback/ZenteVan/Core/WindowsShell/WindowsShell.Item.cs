using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using ShellN;
using static ShellN.Extensions;

namespace callback.ZenteVan.Core.WindowsShell
{
	/// <summary>
	/// Provides the Shell item abstraction.
	/// </summary>
	public partial class Item : IWithIdList
	{
		#region Fields

		readonly Lazy<ShellItemIdList> _idList;

		internal readonly IShellItem _item;

		#endregion

		#region Constructors

		internal Item(IShellItem item)
		{
			_item = item;
			// The ID list is fetched only on first access and never throws; the thread-safe Lazy
			// runs the factory at most once, and a null result is cached as well.
			_idList = new Lazy<ShellItemIdList>(() => GetIdList(false), true);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the native item object.
		/// </summary>
		/// <value>
		/// The native object.
		/// </value>
		[Browsable(false)]
		public object NativeObject => _item;

		/// <summary>
		/// Gets the ID list data for the current shell item.
		/// </summary>
		/// <value>
		/// The ID list.
		/// </value>
		public ShellItemIdList IdList => _idList.Value;

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public int Index { get; internal set; }

		/// <summary>
		/// Retrieves the attributes of an item.
		/// </summary>
		/// <value>
		/// The attributes.
		/// </value>
		public SFGAO Attributes { get { _item.GetAttributes((SFGAO)0x7fffffff, out var val); return val; } }

		/// <summary>
		/// Retrieves the reparse point status of the item.
		/// </summary>
		/// <remarks>Also accessible as the 'System.FilePlaceholderStatus' property.</remarks>
		/// <value>
		/// The placeholder status.
		/// </value>
		public PLACEHOLDER_STATES? PlaceholderStatus => TryGetPropertyValue(Core.WindowsPropertySystem.System.FilePlaceholderStatus, out PLACEHOLDER_STATES status) ? status : (PLACEHOLDER_STATES?)null;

		/// <summary>
		/// Gets or sets the sync transfer status.
		/// </summary>
		/// <remarks>Also accessible as the 'System.SyncTransferStatus' property.</remarks>
		/// <value>
		/// The sync transfer status.
		/// </value>
		[ShellBrowsable("ReadOnlyObjectEditor")]
		public SYNC_TRANSFER_STATUS? SyncTransferStatus
		{
			// Only volatile properties are read; a missing store, missing key or value that does
			// not convert all give null.
			get { return GetPropertiesAsDictionary(GETPROPERTYSTOREFLAGS.GPS_VOLATILEPROPERTIESONLY, false)?.TryGetValue(Core.WindowsPropertySystem.System.SyncTransferStatus, out var v) == true && Conversions.TryChangeType<SYNC_TRANSFER_STATUS>(v, out var res) ? res : (SYNC_TRANSFER_STATUS?)null; }
			set
			{
				// A read-write volatile store is needed for the change; when it cannot be opened
				// the assignment is silently ignored.
				var ps = GetPropertiesAsDictionary(GETPROPERTYSTOREFLAGS.GPS_READWRITE | GETPROPERTYSTOREFLAGS.GPS_VOLATILEPROPERTIESONLY, false);
				if (ps == null) return;
				// Assigning null removes the property instead of storing an empty value.
				if (value.HasValue) ps[Core.WindowsPropertySystem.System.SyncTransferStatus] = value.Value;
				else ps.Remove(Core.WindowsPropertySystem.System.SyncTransferStatus);
			}
		}

		/// <summary>
		/// Gets the file attributes.
		/// </summary>
		/// <remarks>Also accessible as the 'System.FileAttributes' property.</remarks>
		/// <value>
		/// The file attributes.
		/// </value>
		public FileAttributes? FileAttributes => TryGetPropertyValue(Core.WindowsPropertySystem.System.FileAttributes, out FileAttributes val) ? val : (FileAttributes?)null;

		/// <summary>
		/// Gets the size.
		/// </summary>
		/// <remarks>Also accessible as the 'System.Size' property.</remarks>
		/// <value>
		/// The size.
		/// </value>
		public long? Size => TryGetPropertyValue(Core.WindowsPropertySystem.System.Size, out long val) ? val : (long?)null;

		/// <summary>
		/// Gets the date of the most recent access.
		/// </summary>
		/// <remarks>Also accessible as the 'System.DateAccessed' property.</remarks>
		/// <value>
		/// The date accessed.
		/// </value>
		public DateTime? DateAccessed => TryGetPropertyValue(Core.WindowsPropertySystem.System.DateAccessed, out DateTime val) ? val : (DateTime?)null;

		/// <summary>
		/// Gets the date of creation.
		/// </summary>
		/// <remarks>Also accessible as the 'System.DateCreated' property.</remarks>
		/// <value>
		/// The date created.
		/// </value>
		public DateTime? DateCreated => TryGetPropertyValue(Core.WindowsPropertySystem.System.DateCreated, out DateTime val) ? val : (DateTime?)null;

		/// <summary>
		/// Gets the date when an item was modified.
		/// </summary>
		/// <remarks>Also accessible as the 'System.DateModified' property.</remarks>
		/// <value>
		/// The date when an item was modified.
		/// </value>
		public DateTime? DateModified => TryGetPropertyValue(Core.WindowsPropertySystem.System.DateModified, out DateTime val) ? val : (DateTime?)null;

		/// <summary>
		/// Determines whether the shell item is a folder.
		/// </summary>
		/// <value>
		///   <c>true</c> if the shell item is a folder; otherwise, <c>false</c>.
		/// </value>
		public bool IsFolder => Attributes.HasFlag(SFGAO.SFGAO_FOLDER);

		/// <summary>
		/// Determines whether the shell item is hidden.
		/// </summary>
		/// <value>
		///   <c>true</c> if the shell item is hidden; otherwise, <c>false</c>.
		/// </value>
		public bool IsHidden => Attributes.HasFlag(SFGAO.SFGAO_HIDDEN);

		/// <summary>
		/// Determines whether the shell item is read only.
		/// </summary>
		/// <value>
		///   <c>true</c> if the shell item is read only; otherwise, <c>false</c>.
		/// </value>
		public bool IsReadOnly => Attributes.HasFlag(SFGAO.SFGAO_READONLY);

		/// <summary>
		/// Determines whether the shell item is an ordinary folder in the file system.
		/// </summary>
		/// <value>
		///   <c>true</c> if the shell item is an ordinary folder in the file system; otherwise, <c>false</c>.
		/// </value>
		public bool IsFileSystemFolder
		{
			get
			{
				// Items with no file system path give null here and are never reported as file
				// system folders.
				var path = SIGDN_FILESYSPATH;
				return path != null && IOUtilities.PathIsDirectory(path);
			}
		}
		#endregion

		#region Name Properties

		/// <summary>
		/// Gets the name of the normal display.
		/// </summary>
		/// <value>
		/// The name of the normal display.
		/// </value>
		public string SIGDN_NORMALDISPLAY { get { _item.GetDisplayName(SIGDN.SIGDN_NORMALDISPLAY, out var val); return val; } }

		/// <summary>
		/// Gets the name of the desktop absolute editing.
		/// </summary>
		/// <value>
		/// The name of the desktop absolute editing.
		/// </value>
		public string SIGDN_DESKTOPABSOLUTEEDITING { get { _item.GetDisplayName(SIGDN.SIGDN_DESKTOPABSOLUTEEDITING, out var val); return val; } }

		/// <summary>
		/// Gets the name of the desktop absolute parsing.
		/// </summary>
		/// <value>
		/// The name of the desktop absolute parsing.
		/// </value>
		public string SIGDN_DESKTOPABSOLUTEPARSING { get { _item.GetDisplayName(SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, out var val); return val; } }

		/// <summary>
		/// Gets the name of the file system path.
		/// </summary>
		/// <value>
		/// The name of the file system path.
		/// </value>
		public string SIGDN_FILESYSPATH { get { _item.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out var val); return val; } }

		/// <summary>
		/// Gets the name of the URL.
		/// </summary>
		/// <value>
		/// The name of the URL.
		/// </value>
		public string SIGDN_URL { get { _item.GetDisplayName(SIGDN.SIGDN_URL, out var val); return val; } }

		#endregion

		#region Navigation Properties

		/// <summary>
		/// Gets the parent item.
		/// </summary>
		/// <value>
		/// The parent item.
		/// </value>
		[Browsable(false)]
		public Folder ParentItem
		{
			get
			{
				// Failure to build the Folder wrapper is swallowed and reported as having no
				// parent.
				_item.GetParent(out var p);
				try { return p != null ? new Folder(p) : null; }
				catch { return null; }
			}
		}
		#endregion

		#region NativeObject Access Methods

		/// <summary>
		/// Gets the display name of the item.
		/// </summary>
		/// <param name="type">The display type.</param>
		/// <returns>The display name.</returns>
		public string GetDisplayName(SIGDN type) { _item.GetDisplayName(type, out var val); return val; }

		#endregion

		#region Shell Properties

		/// <summary>
		/// Compares two Item objects.
		/// </summary>
		/// <param name="shellItem">A Shell item.</param>
		/// <param name="comparison">The comparison type.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>A value that indicates the relative order of the objects being compared.</returns>
		/// <exception cref="System.ArgumentException"></exception>
		public int Compares(object shellItem, SICHINTF comparison = SICHINTF.SICHINT_DISPLAY, bool throwOnError = true)
		{
			// An object equal to this instance compares as 0 without calling into the shell.
			if (Equals(shellItem)) return 0;

			// Accepts either a raw IShellItem or a wrapper Item; anything else, including null,
			// raises ArgumentException.
			var item = shellItem as IShellItem;
			if (item == null)
			{
				var sh = shellItem as Item;
				if (sh != null)
				{
					item = sh._item;
				}
				else
				{
					throw new ArgumentException(null, nameof(shellItem));
				}
			}

			// When throwOnError is false and Compare fails, the value of fRes is returned as it
			// stands and may not mean an ordering.
			_item.Compare(item, comparison, out var fRes).ThrowOnError(throwOnError);
			return fRes;
		}
		#endregion

		#region Property
		/// <summary>
		/// Gets the value of a specified property.
		/// </summary>
		/// <typeparam name="T">Expected type of property value.</typeparam>
		/// <param name="key">The property key.</param>
		/// <param name="defaultValue">Value to use when property value is null or not exists.</param>
		/// <returns>Value of the property.</returns>
		public T GetPropertyValue<T>(PropertyKey key, T defaultValue = default) { return TryGetPropertyValue(key, out T val) ? val : defaultValue; }

		/// <summary>
		/// Try to get the value of a specified property.
		/// </summary>
		/// <typeparam name="T">Expected type of property value.</typeparam>
		/// <param name="key">The property key.</param>
		/// <param name="value">Retrieved value.</param>
		/// <returns>Whether value is valid.</returns>
		public bool TryGetPropertyValue<T>(PropertyKey key, out T value)
		{
			// A value that exists but cannot be converted to T also returns false, with value left
			// as the conversion result.
			if (!TryGetPropertyValue(key, out object val))
			{
				value = default(T);
				return false;
			}
			return Conversions.TryChangeType(val, out value);
		}

		/// <summary>
		/// Tries to get the value of a specified property.
		/// </summary>
		/// <param name="key">The property key.</param>
		/// <param name="value">Retrieved value.</param>
		/// <returns>Whether value is valid.</returns>
		public bool TryGetPropertyValue(PropertyKey key, out object value)
		{
			return TryGetPropertyValue(key, GETPROPERTYSTOREFLAGS.GPS_DEFAULT, out value);
		}

		/// <summary>
		/// Tries to get the value of a specified property.
		/// </summary>
		/// <param name="key">The property key.</param>
		/// <param name="flags">Flags.</param>
		/// <param name="value">Retrieved value.</param>
		/// <returns>Whether value is valid.</returns>
		public bool TryGetPropertyValue(PropertyKey key, GETPROPERTYSTOREFLAGS flags, out object value)
		{
			// Errors are never thrown here; a store that cannot be opened gives false.
			return TryGetPropertyValue(GetPropertyStore(_item, flags, false), key, false, out value);
		}

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <value>
		/// The properties.
		/// </value>
		public IReadOnlyList<Property> Properties => GetProperties(GETPROPERTYSTOREFLAGS.GPS_DEFAULT, false);

		/// <summary>
		/// Gets the properties as dictionary.
		/// </summary>
		/// <value>
		/// The properties as dictionary.
		/// </value>
		public IDictionary<PropertyKey, object> PropertiesAsDictionary => GetPropertiesAsDictionary(GETPROPERTYSTOREFLAGS.GPS_DEFAULT, false);

		/// <summary>
		/// Gets the named properties.
		/// </summary>
		/// <value>
		/// The named properties.
		/// </value>
		public IReadOnlyList<NamedProperty> NamedProperties => GetNamedProperties(false);

		/// <summary>
		/// Gets the named properties as dictionary.
		/// </summary>
		/// <value>
		/// The named properties as dictionary.
		/// </value>
		public IDictionary<string, object> NamedPropertiesAsDictionary => GetNamedPropertiesAsDictionary(false);

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <param name="flags">The flags.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.ComponentModel.Win32Exception"></exception>
		public IReadOnlyList<Property> GetProperties(GETPROPERTYSTOREFLAGS flags = GETPROPERTYSTOREFLAGS.GPS_DEFAULT, bool throwOnError = true)
		{
			var ps = GetPropertyStore(_item, flags, throwOnError);
			return GetProperties(ps, false);
		}

		/// <summary>
		/// Gets the properties as dictionary.
		/// </summary>
		/// <param name="flags">The flags.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public IDictionary<PropertyKey, object> GetPropertiesAsDictionary(GETPROPERTYSTOREFLAGS flags = GETPROPERTYSTOREFLAGS.GPS_DEFAULT, bool throwOnError = true) => GetPropertyStore(_item, flags, throwOnError).GetProperties();

		/// <summary>
		/// Gets the named properties.
		/// </summary>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.ComponentModel.Win32Exception"></exception>
		public IReadOnlyList<NamedProperty> GetNamedProperties(bool throwOnError = true)
		{
			var ps = GetNamedPropertyStore(_item, throwOnError);
			return GetNamedProperties(ps, false);
		}

		/// <summary>
		/// Gets the named properties as dictionary.
		/// </summary>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public IDictionary<string, object> GetNamedPropertiesAsDictionary(bool throwOnError = true) => GetNamedPropertyStore(_item, throwOnError).GetProperties();
		#endregion

		#region Thumbnail

		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <param name="flags">The flags.</param>
		/// <param name="preloadBitmap">The bitmap is preloaded, otherwise a HBitmap proxy is returned.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public Thumbnail GetThumbnail(int size = 0, WTS_FLAGS flags = WTS_FLAGS.WTS_NONE, bool preloadBitmap = false, bool throwOnError = true) => Thumbnail.Get(this, size, flags, preloadBitmap, throwOnError);

		#endregion

		#region ContextMenu

		/// <summary>
		/// Gets the new context menu related to this item.
		/// </summary>
		/// <param name="options">Additional building options.</param>
		/// <param name="flags">Flags.</param>
		/// <param name="dataObject">The parent data object.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>An instance of a new shell context menu.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public Menu GetNewMenu(BuildMenuOptions options = BuildMenuOptions.None, CMF flags = CMF.CMF_NORMAL, IDataObject dataObject = null, bool throwOnError = true) { return Menu.NewFromIDList(this, options, flags, dataObject, throwOnError); }
		/// <summary>
		/// Gets the context menu.
		/// </summary>
		/// <param name="options">Additional building options.</param>
		/// <param name="context">The bind context.</param>
		/// <param name="flags">Flags.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>An instance of shell context menu.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public Menu GetContextMenu(BuildMenuOptions options = BuildMenuOptions.None, IBindCtx context = null, CMF flags = CMF.CMF_NORMAL, bool throwOnError = true) { return Menu.ContextFromItem(this, options, context, flags, throwOnError); }

		#endregion

		#region Stream

		/// <summary>
		/// Opens the view associated with an IShellItem.
		/// </summary>
		/// <param name="options">Flags to specify whether the item should be in its own window.</param>
		/// <returns>Whether a new view has been opened.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public int OpenView(OFASI options = OFASI.OFASI_NONE, bool throwOnError = true) => Core.Utilities.Extensions.OpenView(this, options, throwOnError);
				
		/// <summary>
		/// Opens an item in a specified mode and provides access to a stream that reflects its contents.
		/// </summary>
		/// <param name="context">A pointer to an IBindCtx interface, optionally specifying how the item should be opened.</param>
		/// <returns>A stream that reflects the file's contents, set according to the mode parameter.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public IStream OpenNativeStream(IBindCtx context = null, bool throwOnError = true)
		{
			_item.BindToHandler(context, BHID.BHID_Stream, typeof(IStream).GUID, out var ret).ThrowOnError(throwOnError);
			return (IStream)ret;
		}

		/// <summary>
		/// Opens an item in a specified mode and provides access to a stream that reflects its contents.
		/// </summary>
		/// <param name="context">A pointer to an IBindCtx interface, optionally specifying how the item should be opened.</param>
		/// <returns>A stream that reflects the file's contents, set according to the mode parameter.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public Stream OpenStream(IBindCtx context = null, bool throwOnError = true)
		{
			var val = OpenNativeStream(context, throwOnError);
			return val == null ? null : new StreamOnIStream(val);
		}

		/// <summary>
		/// Opens an item in a specified mode and provides access to a stream that reflects its contents.
		/// </summary>
		/// <param name="mode">Type of access the calling process requires from the stream.</param>
		/// <param name="access">Mode that determines whether a stream should be readable or writable.</param>
		/// <param name="share">Mode that determines which flags are set in the STGM that is passed when creating the IStream. </param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>A stream that reflects the file's contents, set according to the mode parameter.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public Stream OpenStream(FileMode mode = System.IO.FileMode.Open, FileAccess access = System.IO.FileAccess.Read, FileShare share = System.IO.FileShare.Read, bool throwOnError = true)
		{
			// The shell stream handler is not relied on for CreateNew, so for file-system items an
			// existing path is rejected here with the Win32 already-exists HRESULT.
			if (mode == System.IO.FileMode.CreateNew && Attributes.HasFlag(SFGAO.SFGAO_FILESYSTEM))
			{
				var fn = SIGDN_DESKTOPABSOLUTEPARSING;
				// The desktop absolute parsing name is used as the path, which holds only for
				// file-system items, hence the SFGAO_FILESYSTEM check above.
				if (FileSystemEntry.ExistsByPath(fn)) throw new IOException($@"The file '{fn}' already exists.", unchecked((int)0x800700B7));
			}
			// Mode, access and share are passed to the handler only through the bind context; a
			// null context ends the call with null.
			var ctx = ShellUtilities.CreateBindCtx(mode, access, share, throwOnError);
			if (ctx == null) return null;
			var ret = OpenStream(ctx, throwOnError);
			if (ret == null) return null;
			// Append and Truncate are applied after opening, on the managed stream, since the bind
			// context carries no such positioning.
			if (mode == System.IO.FileMode.Append)
				ret.Seek(0, SeekOrigin.End);
			else if (mode == System.IO.FileMode.Truncate)
				ret.SetLength(0);
			return ret;
		}

		/// <summary>
		/// Opens an item in the specified read mode and provides access to a stream that reflects its contents.
		/// </summary>
		/// <param name="share">Mode that determines which flags are set in the STGM that is passed when creating the IStream. </param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>A stream that reflects the file's contents, set according to the mode parameter.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public Stream OpenRead(FileShare share = FileShare.Read, bool throwOnError = true) { return OpenStream(FileMode.Open, FileAccess.Read, share, throwOnError); }

		/// <summary>
		/// Opens an item in the specified write mode and provides access to a stream that reflects its contents.
		/// </summary>
		/// <param name="share">Mode that determines which flags are set in the STGM that is passed when creating the IStream. </param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>A stream that reflects the file's contents, set according to the mode parameter.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public Stream OpenWrite(FileShare share = FileShare.None, bool throwOnError = true) { return OpenStream(FileMode.OpenOrCreate, FileAccess.Write, share, throwOnError); }

		#endregion

		#region BindToHandler 

		/// <summary>
		/// Calls IShellItem::BindToHandler to retrieve the requested object corresponding to the bind handler ID (BHID).
		/// </summary>
		/// <param name="bhid">The bind handler ID.</param>
		/// <param name="iid">The COM interface type to create.</param>
		/// <param name="context">The bind context.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>Requested object.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public object BindToHandler(Guid bhid, Guid iid, IBindCtx context = null, bool throwOnError = true)
		{
			_item.BindToHandler(context, bhid, iid, out var val).ThrowOnError(throwOnError);
			return val;
		}

		/// <summary>
		/// Calls IShellItem::BindToHandler to retrieve the requested object corresponding to the bind handler ID (BHID).
		/// </summary>
		/// <param name="bhid">The bind handler ID.</param>
		/// <param name="context">The bind context.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public T BindToHandler<T>(Guid bhid, IBindCtx context = null, bool throwOnError = true) { return (T)BindToHandler(bhid, typeof(T).GUID, context, throwOnError); }

		#endregion

		#region IDataObject

		/// <summary>
		/// Gets the IDataObject related to this item.
		/// </summary>
		/// <param name="context">A pointer to a bind context.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>An IDataObject for this item.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public IDataObject GetDataObject(IBindCtx context = null, bool throwOnError = true) { return BindToHandler<IDataObject>(BHID.BHID_DataObject, context, throwOnError); }
		#endregion

		#region Internal

		internal ComMemory GetPidl(bool throwOnError)
		{
			SHGetIDListFromObject(_item, out IntPtr pidl).ThrowOnError(throwOnError);
			// The returned ComMemory takes the pidl; a null pointer returns null, so callers must
			// check before using Pointer.
			return pidl != IntPtr.Zero ? new ComMemory(pidl, 0) : null;
		}

		#endregion

		#region System

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString() { return SIGDN_NORMALDISPLAY; }

		#endregion

		#region Private Methods

		ShellItemIdList GetIdList(bool throwOnError)
		{
			SHGetIDListFromObject(_item, out IntPtr val).ThrowOnError(throwOnError);
			// The pidl is handed to ShellItemIdList with int.MaxValue as the length bound; a null
			// pointer yields null instead of an exception.
			return val == IntPtr.Zero ? null : ShellItemIdList.FromPointer(val, int.MaxValue, false);
		}

		internal static bool TryGetPropertyValue(IPropertyStore ps, PropertyKey key, bool throwOnError, out object value)
		{
			value = null;
			// A null store, as returned when throwOnError is false and opening fails, simply
			// yields no value.
			if (ps == null) return false;
			using (var pv = new PropVariant())
			{
				var hr = ps.GetValue(ref key, pv);
				// With throwOnError false, a failed read leaves value null and returns false.
				hr.ThrowOnError(throwOnError);
				if (hr.IsSuccess)
				{
					value = pv.Value;
					return true;
				}
			}

			return false;
		}

		internal static IReadOnlyList<Property> GetProperties(IPropertyStore ps, bool throwOnError, bool sort = true)
		{
			var lst = new List<Property>();
			if (ps != null)
			{
				// If GetCount fails without throwing, iCnt is used as left by the call.
				ps.GetCount(out var iCnt).ThrowOnError(throwOnError);
				for (var i = 0; i < iCnt; i++)
				{
					var hr = ps.GetAt(i, out var pk);
					hr.ThrowOnError(throwOnError);
					if (hr.IsSuccess)
					{
						// The property is added even when its value cannot be read; IsValueValid
						// stays false in that case.
						var prop = new Property(pk);
						lst.Add(prop);
						using (var pv = new PropVariant())
						{
							hr = ps.GetValue(ref pk, pv);
							hr.ThrowOnError(throwOnError);
							if (hr.IsSuccess)
							{
								prop.Value = pv.Value;
								prop.IsValueValid = true;
							}
						}
					}
				}
			}

			// Sorting is on by default; callers that need store order pass false.
			if (sort) lst.Sort();
			return lst;
		}

		internal static IReadOnlyList<NamedProperty> GetNamedProperties(INamedPropertyStore ps, bool throwOnError, bool sort = true)
		{
			var lst = new List<NamedProperty>();
			if (ps != null)
			{
				ps.GetNameCount(out var iCnt).ThrowOnError(throwOnError);
				for (var i = 0; i < iCnt; i++)
				{
					var hr = ps.GetNameAt(i, out var name);
					hr.ThrowOnError(throwOnError);
					if (hr.IsSuccess)
					{
						// As with key properties, names whose value fails to read are kept with
						// IsValueValid false.
						var prop = new NamedProperty(name);
						lst.Add(prop);
						using (var pv = new PropVariant())
						{
							hr = ps.GetNamedValue(name, pv);
							hr.ThrowOnError(throwOnError);
							if (hr.IsSuccess)
							{
								prop.Value = pv.Value;
								prop.IsValueValid = true;
							}
						}
					}
				}
			}

			if (sort) lst.Sort();
			return lst;
		}

		internal static IPropertyStore GetPropertyStore(IShellItem item, GETPROPERTYSTOREFLAGS flags, bool throwOnError)
		{
			object ret;
			// IShellItem2 exposes the store directly and honours the flags; older items fall back
			// to binding the property store handler, which ignores the flags.
			if (item is IShellItem2 item2)
				item2.GetPropertyStore(flags, typeof(IPropertyStore).GUID, out ret).ThrowOnError(throwOnError);
			else
				item.BindToHandler(null, BHID.BHID_PropertyStore, typeof(IPropertyStore).GUID, out ret).ThrowOnError(throwOnError);
			return (IPropertyStore)ret;
		}

		internal static INamedPropertyStore GetNamedPropertyStore(IShellItem item, bool throwOnError)
		{
			// The named store comes from the item's underlying shell folder object, not from the
			// property store handler.
			item.BindToHandler(null, BHID.BHID_SFObject, typeof(INamedPropertyStore).GUID, out var ret).ThrowOnError(throwOnError);
			return (INamedPropertyStore)ret;
		}
		#endregion

		#region IOleCommandTarget

		/// <summary>
		/// Queries the state of this item.
		/// </summary>
		/// <param name="commandGroup">The GUID of the command group; can be NULL to specify the standard group.</param>
		/// <param name="commandId">The command identifier to be queried.</param>
		/// <param name="textType">Flags for the text about the command that is requested by the caller.</param>
		/// <param name="bindContext">An IBindCtx interface pointer that represents the host object's binding context. It can be NULL.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>Returns the status of the current command as a combination of the following flags.</returns>
		public Tuple<OLECMDF, OLECMDTEXTF, string> QueryCommandStatus(Guid commandGroup, int commandId, OLECMDTEXTF textType = OLECMDTEXTF.OLECMDTEXTF_NONE, IBindCtx bindContext = null, bool throwOnError = true)
		{
			// Command queries go to the shell folder object bound for the item; a failed bind
			// without throwing returns null.
			var target = BindToHandler<IOleCommandTarget>(BHID.BHID_SFObject, bindContext, throwOnError);
			if (target == null) return null;
			var cmds = new[] { new OLECMD { cmdID = commandId } };
			var cmdText = new OLECMDTEXT { cmdtextf = textType };
			var hr = target.QueryStatus(commandGroup, 1, cmds, ref cmdText);
			hr.ThrowOnError(throwOnError);
			// Only one command is queried; an error HRESULT returns null when not thrown.
			if (hr.IsError) return null;

			string text = null;
			// A second QueryStatus call through the pointer-based interface is needed because the
			// first call passes OLECMDTEXT by value and has no room for the text; the text is read
			// only when the first call reported a non-zero length.
			if (cmdText.cwActual > 0)
			{
				// The same COM object is cast to the pointer-based interface so that the raw
				// buffer can be passed instead of a marshalled structure.
				var target2 = (IOleCommandTargetPtr)target;
				// The buffer holds the OLECMDTEXT header up to rgwz plus cwActual UTF-16
				// characters, two bytes each; for example, with the rgwz offset at 12 and cwActual
				// 20, sz is 12 + 40 = 52 bytes.
				var sz = (int)((IntPtr)Marshal.OffsetOf<OLECMDTEXT>("rgwz") + (int)cmdText.cwActual * 2);
				IntPtr ct = Marshal.AllocCoTaskMem(sz);
				try
				{
					Marshal.WriteInt32(ct, ((IntPtr)Marshal.OffsetOf<OLECMDTEXT>("cmdtextf")).ToInt32(), (int)cmdText.cmdtextf);
					Marshal.WriteInt32(ct, ((IntPtr)Marshal.OffsetOf<OLECMDTEXT>("cwActual")).ToInt32(), cmdText.cwActual);
					// cwBuf is set to cwActual, the buffer capacity in characters.
					Marshal.WriteInt32(ct, ((IntPtr)Marshal.OffsetOf<OLECMDTEXT>("cwBuf")).ToInt32(), cmdText.cwActual);
					hr = target2.QueryStatus(commandGroup, 1, cmds, ct);
					hr.ThrowOnError(throwOnError);
					if (hr.IsError) return null;
					// The text starts at the rgwz offset in the buffer and is read as a
					// null-terminated Unicode string.
					text = Marshal.PtrToStringUni(ct + ((IntPtr)Marshal.OffsetOf<OLECMDTEXT>("rgwz")).ToInt32());
				}
				finally
				{
					// The buffer is freed in every case, including the early return on error and
					// any exception thrown by ThrowOnError.
					Marshal.FreeCoTaskMem(ct);
				}
			}

			return new Tuple<OLECMDF, OLECMDTEXTF, string>(cmds[0].cmdf, cmdText.cmdtextf, text);
		}
		internal static object ExecCommand(IOleCommandTarget target, Guid commandGroup, int commandId, object input, OLECMDEXECOPT options, bool throwOnError = true)
		{
			if (target == null) return null;
			object i;
			// A dictionary input is serialized into the IPC encoding before it crosses the COM
			// boundary; any other input is passed as it is.
			if (input is IDictionary d)
				i = IpcDictionary.FromValue(d).Serialize();
			else
				i = input;
			// The output slot starts as an empty object so that Exec has a variant to fill.
			var h = new object();
			var hr = target.Exec(commandGroup, commandId, options, ref i, ref h);
			hr.ThrowOnError(throwOnError);
			return hr.IsError ? null : ExecRet(h);
		}

		internal static object ExecRet(object ret)
		{
			// Output may come back as a native dictionary object or as encoded bytes; both become
			// a managed dictionary, and bytes that do not decode are returned unchanged.
			if (ret is IpcDictionary.IZenteVanDictionary r) ret = new IpcDictionary(r).ToManagedDictionary();
			else if (ret is byte[] c)
			{
				var d = IpcDictionary.FromValue(c);
				// A null from FromValue means the bytes were not an encoded dictionary, so the raw
				// array is kept.
				if (d != null) ret = d.ToManagedDictionary();
			}

			return ret;
		}

		/// <summary>
		/// Executes the specified command.
		/// </summary>
		/// <param name="commandGroup">The GUID of the command group; can be NULL to specify the standard group.</param>
		/// <param name="commandId">The command identifier to be executed.</param>
		/// <param name="input">Command specific input data.</param>
		/// <param name="options">Optional command parameters.</param>
		/// <param name="bindContext">An IBindCtx interface pointer that represents the host object's binding context. It can be NULL.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>Command specific output data.</returns>
		/// <remarks>Input and output data can be either encoded dictionary or primitive type.<para>Encoded dictionary accept the following types:<list type="bullet"><item>IDictionary</item><item>byte[] that is an encoded dictionary by previous encoding.</item></list></para></remarks>
		public object ExecCommand(Guid commandGroup, int commandId, object input = null, OLECMDEXECOPT options = OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, IBindCtx bindContext = null, bool throwOnError = true)
		{
			// With no input, Exec receives a null pointer through the pointer-based interface, so
			// the handler gets no input variant at all rather than an empty one.
			if (input == null)
			{
				var target = this.BindToHandler<IOleCommandTargetPtr>(BHID.BHID_SFObject, bindContext, throwOnError);
				if (target == null) return null;
				var h = new object();
				var hr = target.Exec(commandGroup, commandId, options, IntPtr.Zero, ref h);
				hr.ThrowOnError(throwOnError);
				return hr.IsError ? null : ExecRet(h);
			}
			return ExecCommand(this.BindToHandler<IOleCommandTarget>(BHID.BHID_SFObject, bindContext, throwOnError), commandGroup, commandId, input, options, throwOnError);
		}
		#endregion

		#region Static

		#region From

		/// <summary>
		/// Gets the item by relative idlist information.
		/// </summary>
		/// <param name="idList">The idlist relative to the desktop.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static Item FromIDList(IWithIdList idList, bool throwOnError = true)
		{
			// A wrapper with no ID list gives null; the temporary pidl is freed once the item has
			// been created.
			if (idList == null || idList.IdList == null) return null;
			using (var mem = idList.ToPIDL())
				return FromIDList(mem.Pointer, throwOnError);
		}

		/// <summary>
		/// Gets the item by relative idlist information.
		/// </summary>
		/// <param name="idList">The idlist relative to the desktop.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static Item FromIDListNoFolder(IWithIdList idList, bool throwOnError = true)
		{
			if (idList == null || idList.IdList == null) return null;
			using (var mem = idList.ToPIDL())
				return FromIDListNoFolder(mem.Pointer, throwOnError);
		}

		/// <summary>
		/// Gets the item by relative idlist information.
		/// </summary>
		/// <param name="pidl">The idlist relative to the desktop.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static Item FromIDListNoFolder(IntPtr pidl, bool throwOnError = true)
		{
			// A null pidl is rejected before the shell call, whatever throwOnError says.
			if (pidl == IntPtr.Zero) throw new ArgumentException(null, nameof(pidl));
			SHCreateItemFromIDList(pidl, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			// noFolder true keeps the result a plain Item even when the target is a folder.
			return FromNativeObject(val, true);
		}

		/// <summary>
		/// Gets the item by relative idlist information.
		/// </summary>
		/// <param name="pidl">The idlist relative to the desktop.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public static Item FromIDList(IntPtr pidl, bool throwOnError = true)
		{
			if (pidl == IntPtr.Zero) throw new ArgumentException(null, nameof(pidl));
			SHCreateItemFromIDList(pidl, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			return FromNativeObject(val);
		}

		/// <summary>
		/// Gets none wrapped instance of IShellObject by relative idlist information.
		/// </summary>
		/// <param name="idList">The idlist relative to the desktop.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public static object GetNativeItemFromIDList(IWithIdList idList, bool throwOnError = true)
		{
			if (idList == null || idList.IdList == null) return null;
			using (var mem = idList.ToPIDL())
				return GetNativeItemFromIDList(mem.Pointer, throwOnError);
		}

		/// <summary>
		/// Gets none wrapped instance of IShellObject by relative idlist information.
		/// </summary>
		/// <param name="pidl">The idlist relative to the desktop.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static object GetNativeItemFromIDList(IntPtr pidl, bool throwOnError = true)
		{
			if (pidl == IntPtr.Zero) throw new ArgumentException(null, nameof(pidl));
			SHCreateItemFromIDList(pidl, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			return val;
		}

		/// <summary>
		/// Gets the item in knowns folders by known folder identifier.
		/// </summary>
		/// <param name="knownFolderId">The known folder identifier.</param>
		/// <param name="name">The child's display name.</param>
		/// <param name="flags">The creation flags.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static Item FromItemInKnownFolderNoFolder(Guid knownFolderId, string name = null, KNOWN_FOLDER_FLAG flags = KNOWN_FOLDER_FLAG.KF_FLAG_DEFAULT, bool throwOnError = true)
		{
			SHCreateItemInKnownFolder(knownFolderId, flags, name, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			return FromNativeObject(val, true);
		}

		/// <summary>
		/// Gets the item in knowns folders by known folder identifier.
		/// </summary>
		/// <param name="knownFolderId">The known folder identifier.</param>
		/// <param name="name">The child's display name.</param>
		/// <param name="flags">The creation flags.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public static Item FromItemInKnownFolder(Guid knownFolderId, string name = null, KNOWN_FOLDER_FLAG flags = KNOWN_FOLDER_FLAG.KF_FLAG_DEFAULT, bool throwOnError = true)
		{
			SHCreateItemInKnownFolder(knownFolderId, flags, name, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			return FromNativeObject(val);
		}

		/// <summary>
		/// Gets the item by parsing it's full path or display name.
		/// </summary>
		/// <param name="name">The full path or display name.</param>
		/// <param name="context">A bind context.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static Item FromParsingNameNoFolder(string name, IBindCtx context = null, bool throwOnError = true)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
			SHCreateItemFromParsingName(name, context, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			return FromNativeObject(val, true);
		}

		/// <summary>
		/// Gets the item by parsing it's full path or display name.
		/// </summary>
		/// <param name="name">The full path or display name.</param>
		/// <param name="context">A bind context.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		public static Item FromParsingName(string name, IBindCtx context = null, bool throwOnError = true)
		{
			if (name == null) throw new ArgumentNullException("name");
			SHCreateItemFromParsingName(name, context, typeof(IShellItem).GUID, out var val).ThrowOnError(throwOnError);
			return FromNativeObject(val);
		}

		/// <summary>
		/// Creates an empty item containing the specified name.
		/// </summary>
		/// <param name="name">The name of the file that is being created.</param>
		/// <param name="mode">Access mode.</param>
		/// <param name="length">The desired size of the file</param>
		/// <param name="attributes">The initial attributes to set.</param>
		/// <param name="lastWriteTime">The last write time of file.</param>
		/// <param name="bindContextConfig">The bind context config action.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public static Item Create(string name, STGM? mode = null, long? length = null, FileAttributes? attributes = null, DateTime? lastWriteTime = null, DateTime? creationTime = null, DateTime? lastAccessTime = null, Action<IBindCtx> bindContextConfig = null, bool throwOnError = true)
		{
			// The bind context carries the requested size, attributes and times, so parsing the
			// name with it creates the file.
			if (name == null) throw new ArgumentNullException(nameof(name));
			var ctx = ShellUtilities.CreateBindCtx(name, mode, length, attributes, lastWriteTime, creationTime, lastAccessTime, throwOnError);
			// The caller may adjust the bind context after the standard values are set and before
			// parsing.
			bindContextConfig?.Invoke(ctx);
			return FromParsingName(name, ctx, throwOnError);
		}

		/// <summary>
		/// Returns that storage item from this shell item
		/// </summary>
		/// <returns>A storage item</returns>
		/// <remarks> The storage item can represent a file as IStorageFile or a folder as
		/// 	IStorageFolder
		/// </remarks>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public object GetStorageItem(bool throwOnError = true)
		{
			STORAGEITEM_FROM_SHELLITEM_CREATE_OPTIONS options = new STORAGEITEM_FROM_SHELLITEM_CREATE_OPTIONS();
			// The options structure is passed in its default state; the returned object is
			// requested as IUnknown.
			CreateStorageItemFromShellItem(_item, ref options, ShellUtilities.IID_IUnknown, out object val).ThrowOnError(throwOnError);
			return val;
		}

		/// <summary>
		/// Create a shell item from a particular CLSID
		/// </summary>
		/// <param name="clsid"><see cref="Guid"/> of the class to create.</param>
		/// <param name="noFolder">Does not initialize any <see cref="Folder"/>.</param>
		/// <param name="context">Specifies the context in which a local server is to be run.</param>
		/// <param name="throwOnError">if set to <c>true</c> throw an exception when an error is returned.</param>
		/// <returns>Requested shell item</returns>
		/// <exception cref="System.ComponentModel.Win32Exception"></exception>
		/// <exception cref="System.Runtime.InteropServices.COMException"></exception>
		public static Item FromClsid(Guid clsid, bool noFolder = false, CLSCTX context = CLSCTX.CLSCTX_ALL, bool throwOnError = true)
		{
			var val = ShellUtilities.CreateInstance(clsid, typeof(IShellItem).GUID, context, throwOnError);
			return val != null ? FromNativeObject(val, noFolder) : null;
		}

		/// <summary>
		/// Creates instance from native <see cref="IShellItem2"/> object without <seealso cref="Folder"/> embedded instances.
		/// </summary>
		/// <param name="obj">A native <see cref="IShellItem2"/> object instance.</param>
		/// <param name="noFolder">Does not initialize any <see cref="Folder"/>.</param>
		/// <returns><see cref="Item"/>; <c>null</c> if <paramref name="obj"/> not which type supported.</returns>
		public static Item FromNativeObject(object obj, bool noFolder = false)
		{
			var i = obj as Item;
			// An object that is already a wrapper is returned as it is, ignoring noFolder.
			if (i != null) return i;

			// Data objects are resolved without throwing and always with folder wrapping allowed.
			if (obj is IDataObject) return FromDataObject(obj, DATAOBJ_GET_ITEM_FLAGS.DOGIF_DEFAULT, false);
			if (obj is IShellFolder f) return FromShellFolder(f, noFolder);
			// An object of no supported type becomes null through the as cast and so yields null.
			return FromItem(obj as IShellItem, noFolder);
		}

		/// <summary>
		/// Retrieves an item by data object.
		/// </summary>
		/// <param name="dataObject">The System::Runtime::InteropServices::ComTypes::IDataObject that represents an item.</param>
		/// <param name="options">A DATAOBJ_GET_ITEM_FLAGS value.</param>
		/// <param name="noFolder">if set to <c>true</c> [no folder].</param>
		/// <returns>item</returns>
		public static Item FromDataObject(object dataObject, DATAOBJ_GET_ITEM_FLAGS options = DATAOBJ_GET_ITEM_FLAGS.DOGIF_DEFAULT, bool noFolder = false)
		{
			if (!(dataObject is IDataObject d)) return null;
			// The HRESULT is not checked; a failure leaves item null, which gives null.
			SHGetItemFromDataObject(d, options, typeof(IShellItem).GUID, out object item);
			return FromItem(item as IShellItem, noFolder);
		}

		/// <summary>
		/// Gets the item by shell folder instance.
		/// </summary>
		/// <param name="shellFolder">The shell folder instance.</param>
		/// <param name="noFolder">Does not initialize any <see cref="Folder"/>.</param>
		/// <returns><see cref="Item"/>; <c>null</c> if <paramref name="shellFolder"/> not which type supported.</returns>
		public static Item FromShellFolder(object shellFolder, bool noFolder = false)
		{
			if (!(shellFolder is IShellFolder sf)) return null;
			// A fresh shell item object is initialised from the folder so that the folder can be
			// handled like any other item.
			var si = new ShellUtilities.ShellItem();
			if (!((object)si is IInitializeWithFolder iwi)) return null;
			iwi.Initialize(sf);
			return FromNativeObject(si, noFolder);
		}

		internal static Item FromItem(IShellItem item, bool noFolder)
		{
			if (item == null) return null;
			if (noFolder) return new Item(item);
			// Only the folder bit is queried, since it is the only one that decides the wrapper
			// type.
			item.GetAttributes(SFGAO.SFGAO_FOLDER, out SFGAO f);
			if (!f.HasFlag(SFGAO.SFGAO_FOLDER))
				return new Item(item);
            try
            {
				// If the Folder wrapper cannot be built, the item is lost and null is returned
				// rather than a plain Item.
				return new Folder(item);
			}
			catch 
			{
				return null;
			}
		}

		internal static Item FromParentAndItem(IShellFolder folder, IWithIdList idList, bool noFolder, bool throwOnError)
		{
			// A missing ID list passes a null child pointer to the shell call.
			if (idList == null || idList.IdList == null) return FromParentAndItem(folder, IntPtr.Zero, noFolder, throwOnError);
			using (var mem = idList.ToPIDL())
				return FromParentAndItem(folder, mem.Pointer, noFolder, throwOnError);
		}

		internal static Item FromParentAndItem(IShellFolder folder, IntPtr child, bool noFolder, bool throwOnError)
		{
			// No parent pidl is given, so the parent is identified by the folder object alone.
			SHCreateItemWithParent(IntPtr.Zero, folder, child, typeof(IShellItem).GUID, out object item).ThrowOnError(throwOnError);
			return FromItem((IShellItem)item, noFolder);
		}

        #endregion

		#endregion
	}
}
