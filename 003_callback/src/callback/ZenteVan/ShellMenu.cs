using System;
using System.ComponentModel;
using nsoftware.core;

namespace callback.ZenteVan {
public class ShellMenuErrorEventArgs: EventArgs
{

	internal string Charset;

	/**
	 * The OBSARIO Error code.
	 *
	 * .NET Framework applications can use the ErrorCode as an error code to throw a meaningful exception when required.
	 */
	internal int _ErrorCode;
	public int ErrorCode
	{
		get { return _ErrorCode; }
	}

	/**
	 * A detailed description of the error condition.
	 *
	 * This parameter is the OBSARIO error message.
	*/
	internal string _Description;
	public string Description
	{
		get { return _Description; }
	}

}

public class ShellMenuInvokeMenuEventArgs: EventArgs
{

	internal string Charset;

	/**
	 * The verb of a menu item.
	 *
	 * This parameter is the parameter that was specified in the RegisterMenuItem method.
	 */
	internal string _Verb;
	public string Verb
	{
		get { return _Verb; }
	}

	/**
	 * The user-defined value associated with the menu item.
	 */
	internal long _Context;
	public long Context
	{
		get { return _Context; }
	}

}

public class ShellMenuUpdateMenuEventArgs: EventArgs
{

	internal string Charset;

	/**
	 * The verb of a menu item.
	 *
	 * This parameter is the parameter that was specified in the RegisterMenuItem method.
	 */
	internal string _Verb;
	public string Verb
	{
		get { return _Verb; }
	}

	/**
	 * The user-defined value associated with the menu item.
	 */
	internal long _Context;
	public long Context
	{
		get { return _Context; }
	}

}
/**
 * ShellMenu class for ZenteVan
 **/
[System.ComponentModel.DefaultEvent("OnUpdateMenu")]
[LicenseProvider(typeof(ShellMenuExtraValues))]
public class ShellMenu: Component, IShellmenuEvents {
	private static readonly object licenseManagerLock = new object();
	private static object httpCtx = null;
	private CShellMenu obj = null;
	private object syncObj = null;
	private string rtk;
	private bool rtk_pass;
	private License lob;
	private System.Threading.SynchronizationContext invoker;

	static object GetHttpContext() {
		// Any failure while probing for a context is treated as having none.
		try {return httpCtx != null ? httpCtx : GetHttpContextBase();} catch { return null; }
	}
	static object GetHttpContextBase() {
		// This always returns null, so the custom-context branch in the constructor only runs if
		// httpCtx is set.
		return null;
	}

	/**
	 * The ShellMenu component constructor.
	 *
	 * This is the constructor for the ShellMenu component class.
	 * The component must be initialized before being used.  Refer to the Initialize method for more information.
	 */
	public ShellMenu(): this(null, null) {}

	public ShellMenu(string rtk): this(null, rtk) {}

	public ShellMenu(System.ComponentModel.IContainer container):this(container, null) {}

	internal String licensedId = "00000000";

	/// <summary>
	/// All other constructors end here. An explicit key skips LicenseManager and is checked
	/// immediately.
	/// </summary>
	public ShellMenu(System.ComponentModel.IContainer container, string rtk) {
		if (container != null)
			container.Add(this);
		// Native setup errors are swallowed, so obj may be left null and later calls would then
		// fail on it.
		try {
			syncObj = new object();
			obj = new CShellMenu(this, syncObj);
			obj.SetProduct("ZenteVan");
			obj.SetBuildNumber("9302");
			obj.SetProxyPath("");
			obj.SetScope(1);
		} catch (CoreException) {
		}
		if (rtk != null) {
			this.rtk = rtk;
			RTKCheck();
		}
		else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
			// The swap of CurrentContext must not interleave with other threads. The finally
			// restores the previous context even when validation throws.
			lock (typeof(LicenseManager)) {
				LicenseContext ctx = LicenseManager.CurrentContext;
				try {
					LicenseManager.CurrentContext = new CustomLicenseContext();
					LicenseManager.LockContext(licenseManagerLock);
					LicenseManager.Validate(typeof(ShellMenu), this);
				} catch (Exception) {} finally {
					LicenseManager.UnlockContext(licenseManagerLock);
					LicenseManager.CurrentContext = ctx;
				}
			}
		}
		else {
			// Here the license object is kept so MyDispose can release it.
			lob = LicenseManager.Validate(typeof(ShellMenu), this);
		}
	}

	private void MyDispose() {
		if (lob != null) {
			lob.Dispose();
			lob = null;
		}
		// The native object is disposed before the base Component, because the finally in Dispose
		// always runs the base call.
		if(obj!= null)obj.Dispose();
	}
	protected override void Dispose(bool disposing) {
		try {
			MyDispose();
		} finally {
			base.Dispose(disposing);
		}
	}

	/**
	 * Information about the component.  Click to visit the product web page.
	 *
	 * Information about the component.  Click to visit the product web page.
	*/
	[ParenthesizePropertyName(true)]
	[Description("Information about the component. Click to visit the product web page.")]
	[DefaultValue("OBSARIO Shell 2024 - www.vendor.example")]
	public string About  {
	  get {return "OBSARIO Shell 2024 [Build 9302]";}
	  // The setter ignores input so the value stays fixed but remains editable in the designer.
	  set {}
	}

	private static long DateTimeToFileTime(DateTime dttm) {
		// Returns 0 for dates before 1601 in UTC, which FILETIME cannot represent. A local time is
		// first converted, so local 1601-01-01 east of UTC also yields 0.
		if((dttm.Kind == DateTimeKind.Local) || (dttm.Year < 1601))
			if((dttm.Kind != DateTimeKind.Local) || (dttm.ToUniversalTime().Year < 1601))
				return 0;

		return dttm.ToFileTimeUtc();
	}
	/**
	 * Runtime license key (derived automatically from the development license).
	 *
	 * This property value is derived from the development license and is not normally set directly by the developer.
	 * It can be set at runtime when the component is deployed to a computer where the development license is missing.
	*/
	[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Browsable(false)]
	[DefaultValue("")]
	[Category("ShellMenu")]
	[Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense  {
		get {
			// A cached key wins. Otherwise the machine key lookup result is cached, even when
			// null, and null is reported as an empty string.
			if (rtk != null && rtk.Length > 0)
				return rtk;
			string result = null;
			try {
				int foundIn = 0;
				rtk=result=KeyCheck.CheckMachineKey(2, typeof(ShellMenu), ref foundIn);
			} catch (Exception) {}
			return result==null? "":result;
		}
		set {
			// Setting "-" first runs RTKCheck with "-" and then clears the cached key. Null or
			// empty values are ignored.
			if (value != null && value.Length > 0) {
				rtk = value;
				RTKCheck();
			}
			if (value == "-")
				rtk = null;
		}
	}
	private void RTKCheck() {
		// The key is checked only once per instance. A throw from CheckRuntimeKey leaves rtk_pass
		// false, so the next operation retries.
		if (!rtk_pass) {
			KeyCheck.CheckRuntimeKey(2, typeof(ShellMenu), rtk);
			rtk_pass = true;
		}
		if (rtk_pass) {
			// The license id is filled only while it still holds its placeholder value.
			if (licensedId == null || String.IsNullOrEmpty(licensedId) || licensedId.Equals("00000000"))
				licensedId = KeyCheck.GetLicenseIdAsHex(RuntimeLicense);
		}
	}
	private static bool useUTF8() {
		// Computed lazily once. UTF-8 is used on every platform except Windows.
		if (USE_UTF8 == null)
			USE_UTF8 = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) ? false : true;
		return (bool)USE_UTF8;
	}
	//---Event Stuff Begin---    
	[DescriptionAttribute("Fires when an unhandled error occurs during an event.")]
	public event OnErrorHandler OnError;
	public delegate void OnErrorHandler(object sender, ShellMenuErrorEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
		// Handlers raised from another thread are marshalled to InvokeThrough. A handler exception
		// is stored as pending on the native object rather than rethrown into native code.
		if (OnError != null) {ShellMenuErrorEventArgs args = new ShellMenuErrorEventArgs();
		    args.Charset = obj.GetCharset();
		    args._ErrorCode = errorCode;
		    args._Description = description;
			try {
			if (invoker != null && invoker != System.Threading.SynchronizationContext.Current)
				InvokeEvent(OnError, args);
			else
				OnError(this, args);
		}catch (Exception anyExc) {
			CoreException anyExc2 = new nsoftware.core.CoreException(anyExc, -1, "An unhandled error occurred in the Error event handler: " + anyExc.Message);
			// Unlike the other events, this one does not call ReportEventError, which avoids
			// re-entering the Error handler that just failed.
			obj.SetPendingException(anyExc2);
		}}

	}

	[DescriptionAttribute("Fires when an item of the context menu is invoked.")]
	public event OnInvokeMenuHandler OnInvokeMenu;
	public delegate void OnInvokeMenuHandler(object sender, ShellMenuInvokeMenuEventArgs e);

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireInvokeMenu(string verb, long context) {
		if (OnInvokeMenu != null) {ShellMenuInvokeMenuEventArgs args = new ShellMenuInvokeMenuEventArgs();
		    args.Charset = obj.GetCharset();
		    args._Verb = verb;
		    args._Context = context;
			try {
			if (invoker != null && invoker != System.Threading.SynchronizationContext.Current)
				InvokeEvent(OnInvokeMenu, args);
			else
				OnInvokeMenu(this, args);
		}catch (Exception anyExc) {
			CoreException anyExc2 = new nsoftware.core.CoreException(anyExc, -1, "An unhandled error occurred in the InvokeMenu event handler: " + anyExc.Message);
    		// The handler's failure is first reported through OnError, then recorded as pending.
    		ReportEventError(anyExc2);
			obj.SetPendingException(anyExc2);
		}}

	}

	[DescriptionAttribute("Fires when the context menu needs to be updated.")]
	public event OnUpdateMenuHandler OnUpdateMenu;
	public delegate void OnUpdateMenuHandler(object sender, ShellMenuUpdateMenuEventArgs e);

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireUpdateMenu(string verb, long context) {
		if (OnUpdateMenu != null) {ShellMenuUpdateMenuEventArgs args = new ShellMenuUpdateMenuEventArgs();
		    args.Charset = obj.GetCharset();
		    args._Verb = verb;
		    args._Context = context;
			try {
			if (invoker != null && invoker != System.Threading.SynchronizationContext.Current)
				InvokeEvent(OnUpdateMenu, args);
			else
				OnUpdateMenu(this, args);
		}catch (Exception anyExc) {
			CoreException anyExc2 = new nsoftware.core.CoreException(anyExc, -1, "An unhandled error occurred in the UpdateMenu event handler: " + anyExc.Message);
    		ReportEventError(anyExc2);
			obj.SetPendingException(anyExc2);
		}}

	}

	/// <summary>
	/// This raises OnError directly on the current thread, without InvokeThrough marshalling, and
	/// leaves Charset unset.
	/// </summary>
	private void ReportEventError(CoreException ce) {
		if (this.OnError != null) {
			ShellMenuErrorEventArgs ea_Error = new ShellMenuErrorEventArgs();
		    ea_Error._ErrorCode = ce.GetCode();
		    ea_Error._Description = ce.GetMessage();
			OnError(this, ea_Error);
		}
	}

	/**
	 * If set to a valid Control, all event calls are synchronized through it.
	 *
	 * This property specifies the synchronization context with which the events from this component should be synchronized.
	 * When set, events raised on another thread are posted to the given context.
	*/
	[Browsable(true)]
	[DefaultValue(null)]
	[Description("If set to a valid Control, all event calls are synchronized through it.")]
	public System.Threading.SynchronizationContext InvokeThrough {
		get { return invoker; }
		set { invoker = value; }
	}
	/// <summary>
	/// Posts the handler to the synchronization context and blocks the caller until it completes,
	/// so the event behaves synchronously. If the context runs on this same blocked thread, the
	/// wait never ends.
	/// </summary>
	private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
	    bool finished;
		lock (syncObj) {
			finished = false;
			invoker.Post(delegate(object obj) {
			try { 
				onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs }); 
			} 
			finally { 
				// The flag is set in finally so the wait also ends when the handler throws. The
				// exception itself is lost inside Post.
				finished = true; 
			} 
			}, null);
		    // poll until finished
		    while (!finished) {
				// The wait polls in 10 ms slices, holding syncObj for the whole wait.
				nsoftware.core.CPlatform.Wait(syncObj, 10);
		    }
		}
	}

	/**
	 * Gets or sets an object that can be used to synchronize access to this component.
	 *
	 * Gets or sets an object that can be used to synchronize access to this component.
	*/
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		get { return obj.GetSyncObj(); }
		set { obj.SetSyncObj(value); }
	}

	/**
	 * Contains a collection of registered menu items.
	 *
	 * Contains a collection of registered menu items.
	 */
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Category("ShellMenu")]
	[Description("Contains a collection of registered menu items.")]
	public MenuItemList MenuItems {
		get {
			try {
				// Each get wraps the native list in a new MenuItemList object.
				return new MenuItemList(obj.GetMenuItems(), true);
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellMenu");
			}
		}
	}

	/**
	 * Specifies the path to the native proxy DLL.
	 *
	 * Specifies the path to the native proxy DLL.
	 */
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[DefaultValue("")]
	[Category("ShellMenu")]
	[Description("Specifies the path to the native proxy DLL.")]
	public string ProxyPath {
		get {
			try {
				return obj.GetProxyPath();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellMenu");
			}
		}
		set {
			try {
				obj.SetProxyPath(value);
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellMenu");
			}
		}
	}

	/**
	 * Specifies whether the component is registered for the current user or for all users.
	 *
	 * Specifies whether the component is registered for the current user or for all users.
	 */
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[DefaultValue(ShellMenuScopes.isCurrentUser)]
	[Category("ShellMenu")]
	[Description("Specifies whether the component is registered for the current user or for all users.")]
	public ShellMenuScopes Scope {
		get {
			try {
				return (ShellMenuScopes)obj.GetScope();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellMenu");
			}
		}
		set {
			try {
				obj.SetScope((int)value);
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellMenu");
			}
		}
	}

	/**
	 * Contains a collection of selected Windows Shell items.
	 *
	 * This collection gives access to the set of Windows Shell items that are selected
	 * when the context menu is shown.
	*/
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Category("ShellMenu")]
	[Description("Contains a collection of selected Windows Shell items.")]
	public SelectedItemList SelectedItems {
		get {
			try {
				// Each get builds a new wrapper, reflecting the current selection.
				return new SelectedItemList(obj.GetSelectedItems(), true);
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellMenu");
			}
		}
	}


	private static Boolean? USE_UTF8;
	/**
	 * Activates the shell menu component.
	 *
	 * This method activates the shell menu component.  Once activated, the contents of the MenuItems list
	 * will appear as menu items in the shell context menu.
	 *
	 * Menu items may be added and removed dynamically while the component is active through the RegisterMenuItem and
	 * UnregisterMenuItem methods.
	 */
	public void Activate() {
		RTKCheck();
		try {
			obj.Do_Activate();
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

	/// <summary>
	/// Fixed queries are answered without the native object or a key check. Every other string goes
	/// through RTKCheck and then to the native Config.
	/// </summary>
	public String Config(String configurationString) {
		if (configurationString == "NodeID")
			return nsoftware.core.KeyCheckCore.LIC_GETNODEID();
		if (configurationString == "BuildInfo")
			return "24.0.9302";
		if (configurationString == "MajorVersion")
			return "24";
		if (configurationString == "LicenseInfo")
			return KeyCheck.GetLicenseInfo(2, typeof(ShellMenu), this.rtk, "");
		// A null configurationString throws here, before the null test on the next condition is
		// reached.
		if (configurationString.StartsWith("SetEditionAndPlat=", StringComparison.InvariantCulture))
			{ KeyCheck.SetEditionAndPlat(configurationString.Substring("SetEditionAndPlat=".Length));return "";}
		// A FIPS setting must contain "=" after its first character to trigger the license check.
		if (configurationString!=null && configurationString.Trim().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=')>0)
			KeyCheck.CheckFIPSLicense(this.rtk);
		RTKCheck();
		try {
			return obj.Do_Config(configurationString);
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

	/**
	 * Deactivates the shell menu component.
	 *
	 * This method deactivates the shell menu component.  Once deactivated, the contents of the MenuItems list
	 * will no longer appear as menu items in the shell context menu.
	 */
	public void Deactivate() {
		RTKCheck();
		try {
			obj.Do_Deactivate();
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

	/**
	 * Initializes the component.
	 *
	 * This method initializes the component.  It must be called before the Activate method.
	 */
	public void Initialize() {
		// This must run before Activate.
		RTKCheck();
		try {
			obj.Do_Initialize();
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

	/**
	 * Installs the component for shell menu functionality.
	 *
	 * This method installs the component for shell menu functionality.
	 */
	public void Install() {
		RTKCheck();
		try {
			obj.Do_Install();
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

	/**
	 * Registers a new menu item.
	 *
	 * This method registers a new menu item identified by the given verb.
	 */
	public void RegisterMenuItem(String verb) {
		RTKCheck();
		try {
			// The verb given here is the one later reported to UpdateMenu and InvokeMenu and the
			// one accepted by UnregisterMenuItem.
			obj.Do_RegisterMenuItem(verb);
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}


	public void Uninstall() {
		RTKCheck();
		try {
			obj.Do_Uninstall();
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

	/**
	 * Unregisters a menu item.
	 *
	 * The verb argument to this method matches the corresponding argument for the RegisterMenuItem method.
	 */
	public void UnregisterMenuItem(String verb) {
		RTKCheck();
		try {
			obj.Do_UnregisterMenuItem(verb);
		} catch (CoreException e) {
			throw new ZenteVanException(e, "ShellMenu");
		}
	}

}
}
