/*
 * Wraps a CShellFolder engine object in a designer-friendly component that exposes shell-folder
 * settings as properties, operations as methods and engine callbacks as .NET events. The engine
 * calls the public Fire methods with plain inputs and with single-element arrays for the values it
 * expects back. When handlers are attached, each Fire method copies those values into an
 * event-args object, runs the handlers (marshalled through InvokeThrough when that is set), then
 * writes the possibly changed values back into the arrays. A handler exception is wrapped as
 * CoreException code -1 and stored on the engine as a pending exception, and every event except
 * Error also reports it through OnError. License state (rtk, rtk_pass, licensedId, lob) is set up
 * in the constructor, and RTKCheck runs again before each operation method; engine CoreExceptions
 * from accessors and operations are rethrown as ZenteVanException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using nsoftware.core;

namespace callback.ZenteVan
{
	[DefaultEvent("OnRenameItem")]
	[LicenseProvider(typeof(ShellFolderExtraValues))]
	public class ShellFolder : Component, IShellfolderEvents
	{
		/// <summary>
		/// Static object that GetHttpContext returns when it is not null; nothing in this class
		/// assigns it.
		/// </summary>
		private static object HttpContextObject = null;
		/// <summary>
		/// RTKCheck treats this initial value like an empty id and replaces it with the id derived
		/// from RuntimeLicense the first time a key check passes.
		/// </summary>
		internal string licensedId = "00000000";

		/// <summary>
		/// Returns the cached HttpContextObject, or else whatever GetHttpContextBase yields. Any
		/// exception becomes null, so the constructor's license branching cannot fail at this call.
		/// </summary>
		private static object GetHttpContext()
		{

			try
			{
				if (HttpContextObject != null)
				{
					return HttpContextObject;
				}
				else
				{
					return GetHttpContextBase();
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// With this body, GetHttpContext returns null whenever HttpContextObject is null, so the
		/// constructor's middle license branch is not taken.
		/// </summary>
		private static object GetHttpContextBase()
		{
			return null;
		}
		/// <summary>
		/// Engine that stores every property value and carries out every operation; the accessors,
		/// Fire methods and Dispose all go through it.
		/// </summary>
		private CShellFolder obj;
		/// <summary>
		/// Lock object handed to the engine at construction and locked by InvokeEvent while it
		/// waits for a marshalled handler.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Key text from the constructor or the RuntimeLicense setter, or computed and cached by
		/// the RuntimeLicense getter.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true only after KeyCheck.CheckRuntimeKey returns normally, so a key is checked
		/// once per instance and not on every operation.
		/// </summary>
		private bool rtk_pass;
		/// <summary>
		/// License returned by LicenseManager.Validate on the default construction path; MyDispose
		/// disposes it and clears it.
		/// </summary>
		private License lob;

		/// <summary>
		/// The three convenience constructors all forward to the two-argument one. A null rtk
		/// selects LicenseManager validation instead of a direct key check.
		/// </summary>
		public ShellFolder() : this(null, null) { }
		public ShellFolder(string rtk) : this(null, rtk) { }
		public ShellFolder(IContainer container) : this(container, null) { }

		public ShellFolder(IContainer container, string rtk)
		{
			// Registering with the container lets the container dispose this component together
			// with its other members.
			if (container != null)
				container.Add(this);

			try
			{
				// syncObj must exist before the engine, because the engine is constructed with it.
				syncObj = new object();
				obj = new CShellFolder(this, syncObj);
				// Product name, build number and starting values are set on the engine here: empty
				// strings for DisplayName, IconLocation, Location and ProxyPath, and scope value
				// 1. A CoreException during this setup is swallowed and licensing still runs.
				obj.SetProduct("ZenteVan");
				obj.SetBuildNumber("9302");

				obj.SetDisplayName("");
				obj.SetIconLocation("");
				obj.SetLocation("");
				obj.SetProxyPath("");
				obj.SetScope(1);
			}
			catch (CoreException) {};

			// Three license paths. An explicit rtk goes through RTKCheck. A non-null context
			// object in runtime mode is validated under a temporary CustomLicenseContext.
			// Otherwise standard LicenseManager.Validate runs, which throws LicenseException when
			// no valid license is found.
			if (rtk != null)
			{
				this.rtk = rtk;
				RTKCheck();
			}
			else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
			{
				// CurrentContext is process-wide, so locking on the LicenseManager type keeps
				// concurrent constructors from swapping it at the same time. The previous context
				// is captured so the finally block can put it back.
				lock (typeof(LicenseManager))
				{
					LicenseContext defaultContext = LicenseManager.CurrentContext;
					try
					{
						// Validate on this path uses the temporary context, and neither its result
						// nor its exceptions are kept, so construction continues whatever the
						// outcome.
						LicenseManager.CurrentContext = new CustomLicenseContext();

						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(ShellFolder), this);
					}
					catch (Exception)
					{
					}
					finally
					{
						// Unlocking must come before the restore, because LicenseManager refuses
						// to change CurrentContext while it is locked; the same licenseManagerLock
						// object must be passed to both calls.
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = defaultContext;
					}
				}

			}
			else
				lob = LicenseManager.Validate(typeof(ShellFolder), this);
		}

		/// <summary>
		/// Key object for LockContext/UnlockContext. Being static and readonly, it is the same
		/// instance for every ShellFolder.
		/// </summary>
		private static readonly object licenseManagerLock = new object();

		[ParenthesizePropertyName(true)]
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("OBSARIO Shell 2024 - www.product-vendor.example")]
		public string About
		{
			// The setter discards any value, so this fixed text is always what the property
			// returns.
			get { return "OBSARIO Shell 2024 [Build 9302]"; }
			set { }
		}

		[Category("ShellFolder")]
		[DefaultValue("")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public string RuntimeLicense
		{
			get
			{
				// A non-empty rtk is returned as is. Otherwise a machine key is computed, with any
				// exception ignored, and an empty string is returned if rtk is still null.
				if (rtk != null && rtk.Length > 0) return rtk;
				try
				{
					int rc = 0;
					// The rc code filled in by CheckMachineKey is not examined. The result is
					// cached in rtk, so the next read returns it directly if it is non-empty.
					rtk = KeyCheck.CheckMachineKey(1, typeof(ShellFolder), ref rc);
				}
				catch (Exception)
				{
				}
				return (rtk != null) ? rtk : "";
			}
			set
			{
				// Null and empty values leave rtk unchanged. For a non-empty value rtk is assigned
				// before RTKCheck runs, so it keeps the new value even if the check throws.
				if (value != null && value.Length > 0)
				{
					rtk = value;
					RTKCheck();
				}
				// A value of "-" is non-empty, so it first goes through the assignment and
				// RTKCheck above, and only then is rtk cleared. The next getter call will then
				// compute a machine key.
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// Computed on first call and cached in USE_UTF8: true on any non-Windows OS, false on
		/// Windows.
		/// </summary>
		private static bool useUTF8()
		{
			if (!USE_UTF8.HasValue)
			{
				USE_UTF8 = !(RuntimeInformation.IsOSPlatform(OSPlatform.Windows));
			}
			return (bool)USE_UTF8;
		}

		/// <summary>
		/// Null means the platform test has not run yet.
		/// </summary>
		private static bool ? USE_UTF8 = null;

		/// <summary>
		/// A failing CheckRuntimeKey throws before rtk_pass is set, so the next call checks again.
		/// Once a check passes, later calls skip the check even if rtk has changed since.
		/// </summary>
		private void RTKCheck()
		{
			if (!rtk_pass)
			{
				KeyCheck.CheckRuntimeKey(1, typeof(ShellFolder), rtk);
				rtk_pass = true;
			}
			// Execution only reaches here with rtk_pass true, because the block above sets it
			// whenever CheckRuntimeKey returns.
			if (rtk_pass)
			{
				if(string.IsNullOrEmpty(licensedId) || licensedId.Equals("00000000"))
				{
					// Goes through the RuntimeLicense getter, which returns rtk when it is
					// non-empty and otherwise computes and caches a machine key.
					licensedId = KeyCheck.GetLicenseIdAsHex(RuntimeLicense);
				}
			}
		}

		/// <summary>
		/// One delegate type per event, each taking the matching ShellFolder…EventArgs class.
		/// </summary>
		public delegate void OnCompareItemsHandler(object sender, ShellFolderCompareItemsEventArgs e);
		public delegate void OnDeleteItemHandler(object sender, ShellFolderDeleteItemEventArgs e);
		public delegate void OnDragHandler(object sender, ShellFolderDragEventArgs e);
		public delegate void OnDropHandler(object sender, ShellFolderDropEventArgs e);
		public delegate void OnErrorHandler(object sender, ShellFolderErrorEventArgs e);
		public delegate void OnGetColumnsHandler(object sender, ShellFolderGetColumnsEventArgs e);
		public delegate void OnGetDragDataHandler(object sender, ShellFolderGetDragDataEventArgs e);
		public delegate void OnGetInfoBarHandler(object sender, ShellFolderGetInfoBarEventArgs e);
		public delegate void OnGetInfoTipHandler(object sender, ShellFolderGetInfoTipEventArgs e);
		public delegate void OnGetItemDataHandler(object sender, ShellFolderGetItemDataEventArgs e);
		public delegate void OnGetItemIdHandler(object sender, ShellFolderGetItemIdEventArgs e);
		public delegate void OnGetItemInfoHandler(object sender, ShellFolderGetItemInfoEventArgs e);
		public delegate void OnGetNameLimitsHandler(object sender, ShellFolderGetNameLimitsEventArgs e);
		public delegate void OnGetPropertiesHandler(object sender, ShellFolderGetPropertiesEventArgs e);
		public delegate void OnInvokeMenuHandler(object sender, ShellFolderInvokeMenuEventArgs e);
		public delegate void OnListItemsHandler(object sender, ShellFolderListItemsEventArgs e);
		public delegate void OnMergeMenuBottomHandler(object sender, ShellFolderMergeMenuBottomEventArgs e);
		public delegate void OnMergeMenuHandler(object sender, ShellFolderMergeMenuEventArgs e);
		public delegate void OnMergeMenuTopHandler(object sender, ShellFolderMergeMenuTopEventArgs e);
		public delegate void OnMoveItemHandler(object sender, ShellFolderMoveItemEventArgs e);
		public delegate void OnRenameItemHandler(object sender, ShellFolderRenameItemEventArgs e);

		[Description("Fires when the folder sorts items and needs to compare two items during sorting.")]
		public event OnCompareItemsHandler OnCompareItems;

		/// <summary>
		/// handled and result are one-element in/out arrays. If no handler is attached they are
		/// left untouched, so the engine keeps the defaults it passed in. Otherwise handled[0] and
		/// result[0] end up holding whatever the handlers left in the args.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireCompareItems(string item1Id, string item2Id, string columnFormatId, int columnPropertyId, int options, bool[] handled, int[] result)
		{
			if(OnCompareItems != null)
			{
				ShellFolderCompareItemsEventArgs e = new ShellFolderCompareItemsEventArgs();
				e.Charset = obj.GetCharset();
				e._Item1Id = item1Id;
				e._Item2Id = item2Id;
				e._ColumnFormatId = columnFormatId;
				e._ColumnPropertyId = columnPropertyId;
				e._Options = options;
				e._Handled = handled[0];
				e._Result = result[0];
				try
				{
					// Handlers are posted to InvokeThrough only when it is set and differs from
					// the current context. Posting to the thread's own context and then waiting
					// would block the very thread that has to run the posted call.
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnCompareItems, e);
					else
						OnCompareItems(this, e);
				}
				catch(Exception ex)
				{
					// Handler failures do not propagate to the engine. They become CoreException
					// code -1, are reported through OnError, and are stored on the engine with
					// SetPendingException.
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the CompareItems event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				// The copy-back also runs after a handler exception, so values a handler changed
				// before it threw still reach the engine.
				handled[0] = e._Handled;
				result[0] = e._Result;
			}
		}

		[Description("Fires when an item is deleted.")]
		public event OnDeleteItemHandler OnDeleteItem;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireDeleteItem(string itemId, bool recycle, int[] resultCode)
		{
			if(OnDeleteItem != null)
			{
				ShellFolderDeleteItemEventArgs e = new ShellFolderDeleteItemEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemId = itemId;
				e._Recycle = recycle;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnDeleteItem, e);
					else
						OnDeleteItem(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the DeleteItem event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a drag operation starts or when an item is dragged over another item in the folder.")]
		public event OnDragHandler OnDrag;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireDrag(int taskId, string targetId, int dragType, int keyState, int[] effects, string[] formats, int[] resultCode)
		{
			if(OnDrag != null)
			{
				ShellFolderDragEventArgs e = new ShellFolderDragEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._TargetId = targetId;
				e._DragType = dragType;
				e._KeyState = keyState;
				e._Effects = effects[0];
				e._Formats = formats[0];
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnDrag, e);
					else
						OnDrag(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the Drag event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				effects[0] = e._Effects;
				formats[0] = e._Formats;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a drag operation finishes with a drop over an item or folder or when the clipboard data is pasted into a folder.")]
		public event OnDropHandler OnDrop;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireDrop(int taskId, string targetId, int keyState, int[] effects, string formats, int[] resultCode)
		{
			if(OnDrop != null)
			{
				ShellFolderDropEventArgs e = new ShellFolderDropEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._TargetId = targetId;
				e._KeyState = keyState;
				e._Effects = effects[0];
				e._Formats = formats;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnDrop, e);
					else
						OnDrop(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the Drop event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				effects[0] = e._Effects;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when an unhandled error occurs during an event.")]
		public event OnErrorHandler OnError;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			if(OnError != null)
			{
				ShellFolderErrorEventArgs e = new ShellFolderErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnError, e);
					else
						OnError(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					// ReportEventError is not called here because it would raise OnError again
					// from inside a failed OnError handler. The failure is only stored on the
					// engine.
					obj.SetPendingException(ce);
				}

			}
		}

		[Description("Fires when columns of a folder need to be added.")]
		public event OnGetColumnsHandler OnGetColumns;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetColumns(int taskId, string folderId, int[] resultCode)
		{
			if(OnGetColumns != null)
			{
				ShellFolderGetColumnsEventArgs e = new ShellFolderGetColumnsEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._FolderId = folderId;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetColumns, e);
					else
						OnGetColumns(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetColumns event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a drag operation has started and the component needs to collect data for the drag operation.")]
		public event OnGetDragDataHandler OnGetDragData;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetDragData(int taskId, int format, byte[] buffer, int[] bytesToRead, int[] resultCode)
		{
			if(OnGetDragData != null)
			{
				ShellFolderGetDragDataEventArgs e = new ShellFolderGetDragDataEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._Format = format;
				e._Buffer = buffer;
				e._BytesToRead = bytesToRead[0];
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetDragData, e);
					else
						OnGetDragData(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetDragData event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				bytesToRead[0] = e._BytesToRead;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires to show an information bar for a folder that is about to be displayed.")]
		public event OnGetInfoBarHandler OnGetInfoBar;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetInfoBar(string folderId, string[] infoBarId, string[] text)
		{
			if(OnGetInfoBar != null)
			{
				ShellFolderGetInfoBarEventArgs e = new ShellFolderGetInfoBarEventArgs();
				e.Charset = obj.GetCharset();
				e._FolderId = folderId;
				e._InfoBarId = infoBarId[0];
				e._Text = text[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetInfoBar, e);
					else
						OnGetInfoBar(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetInfoBar event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				infoBarId[0] = e._InfoBarId;
				text[0] = e._Text;
			}
		}

		[Description("Fires when the infotip of an item is about to be displayed.")]
		public event OnGetInfoTipHandler OnGetInfoTip;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetInfoTip(string itemId, string[] infoTip)
		{
			if(OnGetInfoTip != null)
			{
				ShellFolderGetInfoTipEventArgs e = new ShellFolderGetInfoTipEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemId = itemId;
				e._InfoTip = infoTip[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetInfoTip, e);
					else
						OnGetInfoTip(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetInfoTip event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				infoTip[0] = e._InfoTip;
			}
		}

		[Description("Fires when the Windows Shell is reading the contents of an item.")]
		public event OnGetItemDataHandler OnGetItemData;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetItemData(string itemId, long start, int[] length, byte[] buffer, int[] resultCode)
		{
			if(OnGetItemData != null)
			{
				ShellFolderGetItemDataEventArgs e = new ShellFolderGetItemDataEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemId = itemId;
				e._Start = start;
				e._Length = length[0];
				e._Buffer = buffer;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetItemData, e);
					else
						OnGetItemData(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetItemData event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				length[0] = e._Length;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when the system needs the identifier of an item.")]
		public event OnGetItemIdHandler OnGetItemId;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetItemId(string parentId, string displayName, string[] itemId, int[] resultCode)
		{
			if(OnGetItemId != null)
			{
				ShellFolderGetItemIdEventArgs e = new ShellFolderGetItemIdEventArgs();
				e.Charset = obj.GetCharset();
				e._ParentId = parentId;
				e._DisplayName = displayName;
				e._ItemId = itemId[0];
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetItemId, e);
					else
						OnGetItemId(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetItemId event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				itemId[0] = e._ItemId;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when information about an item needs to be retrieved.")]
		public event OnGetItemInfoHandler OnGetItemInfo;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetItemInfo(string itemId, long[] attributes, long[] size, string[] displayName, string[] fileSystemPath, string[] iconPath, int[] iconIndex, int[] resultCode)
		{
			if(OnGetItemInfo != null)
			{
				ShellFolderGetItemInfoEventArgs e = new ShellFolderGetItemInfoEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemId = itemId;
				e._Attributes = attributes[0];
				e._Size = size[0];
				e._DisplayName = displayName[0];
				e._FileSystemPath = fileSystemPath[0];
				e._IconPath = iconPath[0];
				e._IconIndex = iconIndex[0];
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetItemInfo, e);
					else
						OnGetItemInfo(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetItemInfo event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				attributes[0] = e._Attributes;
				size[0] = e._Size;
				displayName[0] = e._DisplayName;
				fileSystemPath[0] = e._FileSystemPath;
				iconPath[0] = e._IconPath;
				iconIndex[0] = e._IconIndex;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires to collect information about naming constraints for items in a folder.")]
		public event OnGetNameLimitsHandler OnGetNameLimits;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetNameLimits(string folderId, int[] maxLength, string[] allowedChars, string[] disallowedChars)
		{
			if(OnGetNameLimits != null)
			{
				ShellFolderGetNameLimitsEventArgs e = new ShellFolderGetNameLimitsEventArgs();
				e.Charset = obj.GetCharset();
				e._FolderId = folderId;
				e._MaxLength = maxLength[0];
				e._AllowedChars = allowedChars[0];
				e._DisallowedChars = disallowedChars[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetNameLimits, e);
					else
						OnGetNameLimits(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetNameLimits event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				maxLength[0] = e._MaxLength;
				allowedChars[0] = e._AllowedChars;
				disallowedChars[0] = e._DisallowedChars;
			}
		}

		[Description("Fires when the properties of an item need to be listed.")]
		public event OnGetPropertiesHandler OnGetProperties;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireGetProperties(int taskId, string itemId, int[] resultCode)
		{
			if(OnGetProperties != null)
			{
				ShellFolderGetPropertiesEventArgs e = new ShellFolderGetPropertiesEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._ItemId = itemId;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnGetProperties, e);
					else
						OnGetProperties(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the GetProperties event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a context menu item is invoked.")]
		public event OnInvokeMenuHandler OnInvokeMenu;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireInvokeMenu(string verb, string folderId)
		{
			if(OnInvokeMenu != null)
			{
				ShellFolderInvokeMenuEventArgs e = new ShellFolderInvokeMenuEventArgs();
				e.Charset = obj.GetCharset();
				e._Verb = verb;
				e._FolderId = folderId;
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnInvokeMenu, e);
					else
						OnInvokeMenu(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the InvokeMenu event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

			}
		}

		[Description("Fires when the contents of a folder are listed.")]
		public event OnListItemsHandler OnListItems;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireListItems(int taskId, string parentId, int flags, int[] resultCode)
		{
			if(OnListItems != null)
			{
				ShellFolderListItemsEventArgs e = new ShellFolderListItemsEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._ParentId = parentId;
				e._Flags = flags;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnListItems, e);
					else
						OnListItems(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the ListItems event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a context menu is shown for one or more items.")]
		public event OnMergeMenuHandler OnMergeMenu;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireMergeMenu(int taskId, string folderId, string existingVerbs, int flags, int[] resultCode)
		{
			if(OnMergeMenu != null)
			{
				ShellFolderMergeMenuEventArgs e = new ShellFolderMergeMenuEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._FolderId = folderId;
				e._ExistingVerbs = existingVerbs;
				e._Flags = flags;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnMergeMenu, e);
					else
						OnMergeMenu(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the MergeMenu event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a context menu is shown for one or more items.")]
		public event OnMergeMenuBottomHandler OnMergeMenuBottom;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireMergeMenuBottom(int taskId, string folderId, string existingVerbs, int flags, int[] resultCode)
		{
			if(OnMergeMenuBottom != null)
			{
				ShellFolderMergeMenuBottomEventArgs e = new ShellFolderMergeMenuBottomEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._FolderId = folderId;
				e._ExistingVerbs = existingVerbs;
				e._Flags = flags;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnMergeMenuBottom, e);
					else
						OnMergeMenuBottom(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the MergeMenuBottom event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when a context menu is shown for one or more items.")]
		public event OnMergeMenuTopHandler OnMergeMenuTop;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireMergeMenuTop(int taskId, string folderId, string existingVerbs, int flags, bool[] showNewMenu, int[] resultCode)
		{
			if(OnMergeMenuTop != null)
			{
				ShellFolderMergeMenuTopEventArgs e = new ShellFolderMergeMenuTopEventArgs();
				e.Charset = obj.GetCharset();
				e._TaskId = taskId;
				e._FolderId = folderId;
				e._ExistingVerbs = existingVerbs;
				e._Flags = flags;
				e._ShowNewMenu = showNewMenu[0];
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnMergeMenuTop, e);
					else
						OnMergeMenuTop(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the MergeMenuTop event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				showNewMenu[0] = e._ShowNewMenu;
				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when an item is moved.")]
		public event OnMoveItemHandler OnMoveItem;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireMoveItem(string itemId, string destId, string destPath, byte[] destPIDL, int[] resultCode)
		{
			if(OnMoveItem != null)
			{
				ShellFolderMoveItemEventArgs e = new ShellFolderMoveItemEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemId = itemId;
				e._DestId = destId;
				e._DestPath = destPath;
				e._DestPIDL = destPIDL;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnMoveItem, e);
					else
						OnMoveItem(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the MoveItem event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		[Description("Fires when an item is renamed.")]
		public event OnRenameItemHandler OnRenameItem;

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireRenameItem(string itemId, string newName, int[] resultCode)
		{
			if(OnRenameItem != null)
			{
				ShellFolderRenameItemEventArgs e = new ShellFolderRenameItemEventArgs();
				e.Charset = obj.GetCharset();
				e._ItemId = itemId;
				e._NewName = newName;
				e._ResultCode = resultCode[0];
				try
				{
					if (this.invoker != null && this.invoker != SynchronizationContext.Current)
						InvokeEvent(OnRenameItem, e);
					else
						OnRenameItem(this, e);
				}
				catch(Exception ex)
				{
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the RenameItem event handler: " + ex.Message);
					this.ReportEventError(ce);
					obj.SetPendingException(ce);
				}

				resultCode[0] = e._ResultCode;
			}
		}

		/// <summary>
		/// lob is nulled after disposal, so a repeated call does not dispose the License twice.
		/// </summary>
		private void MyDispose()
		{
			if (lob != null)
			{
				lob.Dispose();
				lob = null;
			}

			if (obj != null)
				obj.Dispose();
		}

		/// <summary>
		/// base.Dispose runs in finally, so the Component's own cleanup still happens if MyDispose
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				MyDispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Returns 0 when the instant is before 1601 in UTC, otherwise the UTC file time. For
		/// example, a Utc or Unspecified date in year 1600 gives 0. A Local date whose UTC
		/// conversion still falls in 1600 gives 0. A Local date in 2020 passes both tests and
		/// reaches ToFileTimeUtc, which converts it to UTC first.
		/// </summary>
		private static long DateTimeToFileTime(System.DateTime dttm)
		{
			if ((dttm.Kind == DateTimeKind.Local) || (dttm.Year < 1601))
			{
				// Reached for any Local value or any pre-1601 value. Only a Local value whose UTC
				// form is in 1601 or later escapes the zero result.
				if ((dttm.Kind != DateTimeKind.Local) || (dttm.ToUniversalTime().Year < 1601))
				{
					return 0;
				}
			}
			return dttm.ToFileTimeUtc();
		}

		/// <summary>
		/// Null means handlers run directly on the calling thread; it is read and written through
		/// InvokeThrough.
		/// </summary>
		private SynchronizationContext invoker;

		/// <summary>
		/// Raises OnError synchronously on the current thread, even when InvokeThrough is set. It
		/// is called from inside a Fire method's catch block, so an exception from an OnError
		/// handler leaves that Fire method before SetPendingException runs.
		/// </summary>
		private void ReportEventError(CoreException ce)
		{
			if(this.OnError != null)
			{
				ShellFolderErrorEventArgs e = new ShellFolderErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetMessage();
				this.OnError(this, e);
			}
		}

		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[DefaultValue(null)]
		[Browsable(true)]
		public SynchronizationContext InvokeThrough
		{
			// Any SynchronizationContext is accepted; setting it to null restores direct
			// invocation.
			get { return invoker; }
			set { invoker = value; }
		}

		/// <summary>
		/// Runs the handlers on the invoker context and blocks the calling thread until they
		/// finish. Holding syncObj serializes concurrent marshalled events from this component.
		/// </summary>
		private void InvokeEvent(Delegate onEventDelegate, object onEventArgs)
		{
			lock (syncObj)
			{
				bool finished = false;
				// Post is asynchronous, so the flag is the only signal that the handler has run.
				// It is set in finally so the wait also ends when the handler throws.
				invoker.Post(delegate(Object obj)
				{
					try
					{
						onEventDelegate.DynamicInvoke(new object[] {this, onEventArgs});
					}
					finally
					{
						finished = true;
					}
				}
				, null);

				// Polls in 10 ms steps on syncObj until the posted delegate has completed.
				while (!finished)
				{
					CPlatform.Wait(syncObj, 10);
				}
			}
		}

		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Object SyncRoot
		{
			// Both directions go to the engine; the value set here is not the syncObj field that
			// InvokeEvent locks.
			get { return obj.GetSyncObj(); }
			set { obj.SetSyncObj(value); }
		}

		/// <summary>Describes various aspects of the topmost virtual folder behavior.</summary>
		[Category("ShellFolder")]
		[Description("Describes various aspects of the topmost virtual folder behavior.")]
		[DefaultValue(2696937736L)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public long Attributes
		{
			// The CoreException is wrapped in ZenteVanException so callers only deal with the
			// component's own exception type. All the property accessors and methods below follow
			// this pattern.
			get
			{
				try
				{
					return obj.GetAttributes();
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}

			set
			{
				try
				{
					// The same CoreException-to-ZenteVanException wrapping applies to the setter;
					// no range check is done before the value reaches the engine.
					obj.SetAttributes(value);
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Specifies the name used by the Windows Shell when it displays the Namespace Extension.</summary>
		[Category("ShellFolder")]
		[Description("Specifies the name used by the Windows Shell when it displays the Namespace Extension.")]
		[DefaultValue("")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string DisplayName
		{
			get
			{
				try
				{
					return obj.GetDisplayName();
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}

			set
			{
				try
				{
					obj.SetDisplayName(value);
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Contains a collection of items in a drag-and-drop or paste operation.</summary>
		[Category("ShellFolder")]
		[Description("Contains a collection of items in a drag-and-drop or paste operation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public DragItemList DragData
		{
			get
			{
				try
				{
					// Each read builds a new DragItemList around the engine's current drag data
					// rather than returning a cached list.
					return (new DragItemList(obj.GetDragData(), true));
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Specifies the full path to the file with the icon for the namespace extension.</summary>
		[Category("ShellFolder")]
		[Description("Specifies the full path to the file with the icon for the namespace extension.")]
		[DefaultValue("")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string IconLocation
		{
			get
			{
				try
				{
					return obj.GetIconLocation();
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}

			set
			{
				try
				{
					obj.SetIconLocation(value);
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Specifies where the extension is located in the Windows Shell Namespace.</summary>
		[Category("ShellFolder")]
		[Description("Specifies where the extension is located in the Windows Shell Namespace.")]
		[DefaultValue("")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string Location
		{
			get
			{
				try
				{
					return obj.GetLocation();
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}

			set
			{
				try
				{
					obj.SetLocation(value);
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Specifies the path to the native proxy DLL.</summary>
		[Category("ShellFolder")]
		[Description("Specifies the path to the native proxy DLL.")]
		[DefaultValue("")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string ProxyPath
		{
			get
			{
				try
				{
					return obj.GetProxyPath();
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}

			set
			{
				try
				{
					obj.SetProxyPath(value);
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Specifies whether the component is registered for the current user or for all users.</summary>
		[Category("ShellFolder")]
		[Description("Specifies whether the component is registered for the current user or for all users.")]
		[DefaultValue(ShellFolderScopes.isCurrentUser)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ShellFolderScopes Scope
		{
			get
			{
				try
				{
					// The casts between int and ShellFolderScopes do no range checking, so any
					// integer the engine holds is returned as an enum value.
					return (ShellFolderScopes) obj.GetScope();
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}

			set
			{
				try
				{
					obj.SetScope((int) value);
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		/// <summary>Contains a collection of selected Windows Shell items.</summary>
		[Category("ShellFolder")]
		[Description("Contains a collection of selected Windows Shell items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public SelectedItemList SelectedItems
		{
			get
			{
				try
				{
					// As with DragData, each read wraps the engine's current selection in a new
					// SelectedItemList.
					return (new SelectedItemList(obj.GetSelectedItems(), true));
				}
				catch (nsoftware.core.CoreException ex)
				{
					throw (new ZenteVanException(ex, "ShellFolder"));
				}
			}
		}

		public void Activate() {
			// RTKCheck sits outside the try, so a key-check exception reaches the caller
			// unwrapped, not as ZenteVanException. The same holds for every operation method
			// below.
			RTKCheck();
			try {
				obj.Do_Activate();
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void AddColumn(int taskId, string formatId, int propertyId, int flags, string name, int defaultWidth, int viewFlags) {
			RTKCheck();
			try {
				// All arguments are passed to the engine unchanged; validation of widths and
				// flags, if any, happens there.
				obj.Do_AddColumn(taskId, formatId, propertyId, flags, name, defaultWidth, viewFlags);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void AddIconColumn(int taskId, string iconSourceProperty, string iconUIProperty) {
			RTKCheck();
			try {
				obj.Do_AddIconColumn(taskId, iconSourceProperty, iconUIProperty);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void AddMenuItem(int taskId, string verb, string parentVerb, string caption, bool isDefault, bool isEnabled) {
			RTKCheck();
			try {
				obj.Do_AddMenuItem(taskId, verb, parentVerb, caption, isDefault, isEnabled);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void AddProperty(int taskId, string formatId, int propertyId, int propType, long numericValue, System.DateTime dateValue, string stringValue) {
			RTKCheck();
			try {
				// dateValue is passed as a DateTime without conversion; its Kind is handed over
				// unchanged.
				obj.Do_AddProperty(taskId, formatId, propertyId, propType, numericValue, dateValue, stringValue);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public string Config(string configurationString) {
			// These reserved strings are answered before RTKCheck and before the engine is
			// involved, so they work even when the key check would fail.
			if (configurationString == "NodeID") {
				return KeyCheckCore.LIC_GETNODEID();
			}
			if (configurationString == "BuildInfo") {
				return "24.0.9302";
			}
			if (configurationString == "MajorVersion") {
				return "24";
			}
			if (configurationString == "LicenseInfo") {
				return KeyCheck.GetLicenseInfo(1, typeof(ShellFolder), rtk, "");
			}
			// Everything after the prefix is passed on. For example, "SetEditionAndPlat=abc"
			// passes "abc" and returns "" without reaching the engine. A null string skips all
			// these tests and goes to Do_Config.
			if (configurationString != null && configurationString.StartsWith("SetEditionAndPlat=", StringComparison.InvariantCulture)) {
				KeyCheck.SetEditionAndPlat(configurationString.Substring("SetEditionAndPlat=".Length));
				return "";
			}
			// Matches after trimming and ignoring case, and only when an '=' follows the first
			// character. In "UseFIPSCompliantAPI=true" the '=' is at index 19, so the FIPS license
			// check runs and the string still continues on to the engine.
			if (configurationString != null && configurationString.Trim().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
				KeyCheck.CheckFIPSLicense(rtk);
			}
			// Any string not answered above, including the FIPS setting, is passed to the engine
			// after the key check.
			RTKCheck();
			try {
				return obj.Do_Config(configurationString);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void Deactivate() {
			RTKCheck();
			try {
				// Like Activate, this is a direct engine call guarded by RTKCheck.
				obj.Do_Deactivate();
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void HideInfoBar(string folderId, string infoBarId) {
			RTKCheck();
			try {
				// folderId and infoBarId are passed through unchanged to the engine.
				obj.Do_HideInfoBar(folderId, infoBarId);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void Initialize() {
			RTKCheck();
			try {
				obj.Do_Initialize();
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void Install() {
			RTKCheck();
			try {
				obj.Do_Install();
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void ListItem(int taskId, string id, long attributes, long size, string displayName, string fileSystemPath, string iconPath, int iconIndex) {
			RTKCheck();
			try {
				// Same fields that FireGetItemInfo returns (attributes, size, display name, path,
				// icon), passed here as plain values for the given taskId.
				obj.Do_ListItem(taskId, id, attributes, size, displayName, fileSystemPath, iconPath, iconIndex);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public bool RefreshFolder(string itemId, int action, string newId, int refreshView) {
			RTKCheck();
			try {
				// Returns the engine's boolean result unchanged; engine failures become
				// ZenteVanException instead of a false result.
				return obj.Do_RefreshFolder(itemId, action, newId, refreshView);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public bool RefreshItem(string itemId, int action, string newItemId, int refreshView) {
			RTKCheck();
			try {
				// Same pattern as RefreshFolder: the engine's boolean result is returned as is.
				return obj.Do_RefreshItem(itemId, action, newItemId, refreshView);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void RefreshView(string itemId, int refreshView) {
			RTKCheck();
			try {
				// itemId and refreshView go to the engine as given; this method returns nothing.
				obj.Do_RefreshView(itemId, refreshView);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void RegisterSchema(string fileName) {
			RTKCheck();
			try {
				// fileName is handed to the engine without any path check here.
				obj.Do_RegisterSchema(fileName);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void RemoveMenuItem(int taskId, string verb) {
			RTKCheck();
			try {
				// Removes by verb within the given taskId; the engine decides what happens for an
				// unknown verb.
				obj.Do_RemoveMenuItem(taskId, verb);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void ShowInfoBar(string folderId, string infoBarId, string text) {
			RTKCheck();
			try {
				// Counterpart of HideInfoBar, using the same folderId and infoBarId pair plus the
				// text to show.
				obj.Do_ShowInfoBar(folderId, infoBarId, text);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void Uninstall() {
			RTKCheck();
			try {
				// Counterpart of Install; both go straight to the engine after RTKCheck.
				obj.Do_Uninstall();
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

		public void UnregisterSchema(string fileName) {
			RTKCheck();
			try {
				// Counterpart of RegisterSchema, with fileName passed through unchanged.
				obj.Do_UnregisterSchema(fileName);
			}
			catch (nsoftware.core.CoreException ex)
			{
				throw (new ZenteVanException(ex, "ShellFolder" ));
			}
		}

	}
}
