namespace callback.ZenteVan {
	using System;
	using System.ComponentModel;
	using System.Threading;
	using nsoftware.core;

	/// <summary>
	///    The ShellOverlays component allows an application to provide overlay icons for the Windows Shell.
	/// </summary>
	/// <remarks>
	/// 	<para>Windows Shell overlay handlers are special objects that Windows queries when displaying the contents of a folder. These objects provide zero or more "overlay" icons, which the Windows Shell will display alongside the default icons it normally displays.</para>
	/// 	<para>Overlay handlers are COM in-process server components in every way. The OverlaysHandler alone can't provide overlay icons to the Windows Shell; it must be installed on the system and registered with the Windows Shell before it can interact with it.</para><b>Use Cases</b><para>* Syncing File System: Providing visual feedback on the sync status of files (green check marks, red X's, etc.).</para><para>* Cloud File System: Indicating whether a file is local or cloud only or both.</para><para>* Security/Encryption: Differentiating encrypted files from plaintext files.</para><para>Any time a custom overlay handler is installed, the user's setup is affected. Although a component like OverlaysHandler will remove the content from certain folders, the actual handler will float in the shell until unloaded and removed. In practice, be very prudent and perform thorough end-to-end tests before deploying applications containing ShellOverlays components.</para> 
	/// </remarks>
	[DefaultEvent("OnUseIcon")]
	[LicenseProvider(typeof(ShellOverlaysExtraValues))] //custom license provider so the runtime key editor is enabled
	public class ShellOverlays : Component, nsoftware.core.IShelloverlaysEvents {
		//initialize the base class with the Shelloverlays config settings ...
		CShellOverlays obj;

		//Object for synchronization of thread-sensitive methods.
		private object syncObj = null;

		//The key used to unlock the component at runtime.
		private string rtk = null;

		//internal, indicates that rtk check passed, as license key check need not be done any more
		private bool rtk_pass = false;
		
		// Used to verify the license at design time.
		private global::System.ComponentModel.License lob = null;

		//License manager protection. Needs to be locked so that there is no
		//possibility of 2 threads creating this control and having them both
		//overwrite eachother's temporary license contexts.
		private static object licenseManagerLock = new Object();

		//Used to get the RuntimeLicense value when in the IDE. This will only be
		//called if LicenseManager.CurrentContext.UsageMode is DesignTime.
		private static object GetHttpContext() {
			try {
				return httpCtx != null ? httpCtx : GetHttpContextBase();
			}
			catch (Exception) {
				return null;
			}
		}

		private static object httpCtx = null;

		private static object GetHttpContextBase() {
				return null;
		}
		/// <summary>
		/// Creates a new ShellOverlays class instance.
		/// </summary>
		public ShellOverlays() : this(null, null) {

		}
		/// <summary>
		/// Creates a new ShellOverlays class instance.
		/// </summary>
		public ShellOverlays(string rtk) : this(null, rtk) {

		}
		/// <summary>
		/// Creates a new ShellOverlays class instance.
		/// </summary>
		public ShellOverlays(System.ComponentModel.IContainer container) : this(container, null) {

		}
		//internal, license id is taken from the license so it can be cached per license server
		internal string licensedId = "00000000";

		/// <summary>
		/// Creates a new ShellOverlays class instance.
		/// </summary>
		public ShellOverlays(System.ComponentModel.IContainer container, string rtk) {
			//required for Windows.Forms Class Designer support
			if (container != null)
				container.Add(this);

			//initialize the base class with the Shelloverlays config settings ...
			try {
				// Any CoreException in this block is swallowed, so at design time obj can stay
				// null or be only partly configured.
				syncObj = new Object();
				obj = new CShellOverlays(this, syncObj);
				obj.SetProduct("ZenteVan");
				obj.SetBuildNumber("9302");
				// Empty include and exclude masks and an empty proxy path are the starting values;
				// they match the DefaultValue attributes of those properties.
				obj.SetExcludeMasks("");
				obj.SetIncludeMasks("");
				obj.SetProxyPath("");
			}
			catch (CoreException ex) {  } //This can happen at design-time in e.g. VS, due to missing dependencies in the designer folder
			//check RuntimeKey
			if (rtk != null) {
				this.rtk = rtk;
				RTKCheck();
				return;
			}

			if(GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode==LicenseUsageMode.Runtime ) { 
				//when executed from the ASP.NET host design mode isn't identified properly so we need to
				//hardcode the mode to be DesignTime and create a temp license context to be used
				lock(typeof(System.ComponentModel.LicenseManager)) {
					// The global licence context is swapped for a temporary one and always
					// restored in finally. Locking the LicenseManager type keeps two constructors
					// from overwriting each other's context.
					LicenseContext currentContext = LicenseManager.CurrentContext;
					try {
						LicenseManager.CurrentContext = new CustomLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(ShellOverlays), this);
					}
					catch(Exception e) {
						//declare the license as invalid
						return;
					}
					finally {
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = currentContext;
					}
				}
			}
			else { // design time
				// The licence object is kept so that MyDispose can release it.
				this.lob= LicenseManager.Validate(typeof(ShellOverlays), this);
			}

		}
		///<summary>Information about the component. Click to visit the product web page.</summary>
		[System.ComponentModel.ParenthesizePropertyNameAttribute(true)]
		[System.ComponentModel.DescriptionAttribute("Information about the component. Click to visit the product web page.")]
		[System.ComponentModel.DefaultValueAttribute("OBSARIO Shell 2024 - www.shellvendor.example")]
		public string About {
			get {
				return "OBSARIO Shell 2024 [Build 9302]";
			}
			set { }
		}


		/// <summary>
		///  Runtime license key (derived automatically from the development license).
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.CategoryAttribute("ShellOverlays")]
		[System.ComponentModel.DescriptionAttribute("Runtime license key (derived automatically from the development license).")]
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			get {
				// An explicit key wins. Otherwise the key is taken from the machine key, and any
				// failure there yields "", never null.
				if (rtk != null && rtk.Length > 0)
					return rtk;
				try {
					int licenseInfo = 0;
					this.rtk = (KeyCheck.CheckMachineKey(5, typeof(ShellOverlays), ref licenseInfo));
				}
				catch(Exception e) { }
				return rtk == null ? "" : rtk;
			}
			set {
				// A non-empty value is stored and checked at once. null or "" leaves the current
				// key in place.
				if (value != null && value.Length > 0) {
					this.rtk = value;
					RTKCheck();
				}

				// "-" has already gone through RTKCheck above, and then clears the stored key so
				// that the getter derives it again.
				if ("-" == value) 
					this.rtk = null;
			}
		}

		/// <summary>
		/// The key is checked only once per instance. rtk_pass is set only when CheckRuntimeKey
		/// returns without throwing, so a failed check is repeated on the next call.
		/// </summary>
		private void RTKCheck() {
			if (!rtk_pass) {
				nsoftware.core.KeyCheck.CheckRuntimeKey(5, typeof(ShellOverlays), rtk);
				rtk_pass = true;
			}

			//pass license id to key checking, so it can associate it with any cached checks (cacheKeyToMask) or its server checks
			if (rtk_pass) {
				// "00000000" is the initial value and means no licence id has been fetched yet.
				// Reading RuntimeLicense here can itself fill rtk from the machine key.
				if (string.IsNullOrEmpty(licensedId) || licensedId.Equals("00000000"))
					this.licensedId = nsoftware.core.KeyCheck.GetLicenseIdAsHex(RuntimeLicense);
			}
		}
		/// <summary>
		/// The licence is released before the core object. lob is nulled so that a repeated Dispose
		/// does not release it twice.
		/// </summary>
		private void MyDispose() {
			if(lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null)
				obj.Dispose();
		}


		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				// base.Dispose runs even if releasing the core object throws.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		///   This helper method allows you to set TimeSpan properties using a DateTime field.
		/// </summary>
		/// <param name="dttm"></param>
		/// <returns></returns>
		private static long DateTimeToFileTime(System.DateTime dttm) {
			// FILETIME cannot hold dates before 1601, and ToFileTimeUtc throws for them, so those
			// dates map to 0. A Local value is tested after conversion to UTC. For example, Local
			// 1601-01-01 00:30 at UTC+2 becomes 1600-12-31 22:30 UTC and gives 0.
			if ((dttm.Kind == DateTimeKind.Local || dttm.Year < 1601) &&
				(dttm.Kind != DateTimeKind.Local || dttm.ToUniversalTime().Year < 1601))
				return 0;
			return dttm.ToFileTimeUtc();
		}


		/// <summary>
		/// Whether UTF-8 is used for this classes configuration and file methods; true on platforms other than Windows.
		/// </summary>
		private static bool? USE_UTF8 = null;
		private static bool useUTF8() {
			// The platform test runs once and is cached for the process. The true fallback below
			// only matters if the cache is still empty.
			if (!USE_UTF8.HasValue) {
				USE_UTF8 = !System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
			}
			return USE_UTF8.GetValueOrDefault(true);
		}

		public delegate void OnErrorHandler(object sender, ShellOverlaysErrorEventArgs e);

		/// <summary>Fires when an unhandled error occurs during an event.</summary>
		[Description("Fires when an unhandled error occurs during an event.")]
		public event OnErrorHandler OnError;

		/// <summary>
		/// This method raises the OnError event.
		/// </summary>

		[EditorBrowsable(EditorBrowsableState.Never)]
		public  void FireError(int errorCode, string description) {
			// With no Error subscriber the error is dropped here.
			if (OnError != null) {
				ShellOverlaysErrorEventArgs e = new ShellOverlaysErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;

				try {
					// Events are marshalled only when a context is set and differs from the
					// current one. Calling straight through on the invoker's own context keeps
					// this thread from waiting on a post that only it could run.
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(OnError, e);
					} else {
						OnError(this, e);
					}
				}
				catch(Exception ex) {
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the Error event handler: " + 
										ex.Message);
					// An exception thrown by the Error handler itself is not reported again
					// through OnError; it is only queued as pending.
					obj.SetPendingException(ce);
	        	}
			}
		}

		public delegate void OnUseIconHandler(object sender, ShellOverlaysUseIconEventArgs e);

		/// <summary>Fires when the Windows Shell queries for overlay icons.</summary>
		[Description("Fires when the Windows Shell queries for overlay icons.")]
		public event OnUseIconHandler OnUseIcon;

		/// <summary>
		/// This method raises the OnUseIcon event.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public  void FireUseIcon(int iconNumber, string filePath, int attributes, bool[] apply) {
			if (OnUseIcon != null) {
				ShellOverlaysUseIconEventArgs e = new ShellOverlaysUseIconEventArgs();
				e.Charset = obj.GetCharset();
				e._IconNumber = iconNumber;
				e._FilePath = filePath;
				e._Attributes = attributes;
				// apply is a one-element array that serves as an in/out slot. The handler's choice
				// is copied back into apply[0] below.
				e._Apply = apply[0];

				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(OnUseIcon, e);
					} else {
						OnUseIcon(this, e);
					}
				}
				catch(Exception ex) {
					CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the UseIcon event handler: " + 
										ex.Message);
					// OnError is called directly here, not through InvokeThrough. The exception is
					// also queued on obj so that it can surface from the core call.
					ReportEventError(ce);
					obj.SetPendingException(ce);
				}
				// This runs even when the handler threw, so apply[0] then holds whatever _Apply
				// was when the exception left the handler.
				apply[0] = e._Apply;
			}
		}

		private void ReportEventError(CoreException ce) {
			if (OnError != null) {
				ShellOverlaysErrorEventArgs e = new ShellOverlaysErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetMessage();
				OnError(this, e);
			}
		}

		SynchronizationContext invoker;

		///<summary>If set to a valid Control, all event calls are synchronized through it.</summary>
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[DefaultValue(null)]
		[Browsable(true)]
		public SynchronizationContext InvokeThrough {
			get { return invoker; }
			set { invoker = value; }
		}

		private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
			lock (syncObj) {
				bool finished = false;
				invoker.Post(delegate(object obj) {
					try{
						onEventDelegate.DynamicInvoke(new object[] {this, onEventArgs});
					} finally { finished = true; }
				}, null);
				// Post returns at once, so this loop waits for the handler to finish before the
				// caller reads the event args back. finished is set in finally, so a throwing
				// handler still ends the wait. The syncObj lock is held for the whole wait.
				while(!finished)
					CPlatform.Wait(syncObj, 10);
			}
		}

		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			// The lock object lives in the core object, so replacing it changes what the core
			// synchronizes on.
			get { return obj.GetSyncObj(); }
			set { obj.SetSyncObj(value); }
		}

		/// <summary>
		/// Specifies one or more path masks used to exclude files and folders from receiving overlay icons.
		/// </summary>
		/// <remarks>
		///   This property specifies a set of file or folder masks used to exclude certain files or folders from receiving overlay icons.
		///   <para/>
		///   Format the property as a semicolon-delimited list of path masks, for example: <i>*.txt;*.doc;*.pdf</i> would 
		///   exclude all files with an extension of .txt, .doc, or .pdf from receiving an overlay icon, without excluding 
		///   any other files from receiving the overlay icons. 
		/// </remarks>		

		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.CategoryAttribute("ShellOverlays")]
		[System.ComponentModel.DescriptionAttribute("Specifies one or more path masks used to exclude files and folders from receiving overlay icons.")]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string ExcludeMasks { 
			get {  
				try {
					return obj.GetExcludeMasks(); 
				} 
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
			set { 
				try {
					obj.SetExcludeMasks(value); 
				} 
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
		}

		/// <summary>
		/// Specifies one or more path masks that define which files and folders are eligible for overlay icons.
		/// </summary>
		/// <remarks>
		///   This property specifies a set of file or folder masks used to limit which files or folders receive overlay icons.
		///   <para/>
		///   Before the shell queries the OverlaysHandler handler for information about an item, it checks the masks contained in this property. 
		///   If the item does not match at least one of the masks, the ShellOverlays component won't try to provide an overlay icon, 
		///   instead the shell component will display the default icon for the item that the shell would normally display.
		///   <para/>
		///   Format the property as a semicolon-delimited list of path masks, for example: <i>*.txt;*.doc;*.pdf</i> would 
		///   cause the OverlaysHandler object to provide icons for files with a file extension of .txt, .doc, or .pdf, and for no other files. 
		///   Filters with a path portion, such as C:\Programs\Shell\*.txt, are supported.
		///   <para/>
		///   When the shell queries an OverlaysHandler object, it first checks this property. 
		///   If the item doesn't match at least one of the masks, the OverlaysHandler component doesn't try to provide an overlay icon;
		///   instead, the Windows Shell will display the default overlay icon for the item. 
		///   This helps to limit the number of code paths that don't succeed in retrieving an icon, since each attempt comes with a performance cost.
		/// </remarks>		

		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.CategoryAttribute("ShellOverlays")]
		[System.ComponentModel.DescriptionAttribute("Specifies one or more path masks that define which files and folders are eligible for overlay icons.")]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string IncludeMasks { 
			get {  
				try {
					return obj.GetIncludeMasks(); 
				} 
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
			set { 
				try {
					obj.SetIncludeMasks(value); 
				} 
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
		}

		/// <summary>
		/// Contains a collection of overlay icon information.
		/// </summary>
		/// <remarks>
		///   This property contains a collection of overlay icons (referenced by filename plus icon number) that composes a prioritized list of 
		///   overlay icons the shell may use.
		///   <para/>
		///   Each element in the list, or row in the collection, describes a different icon, which may or may not be in the same file. 
		///   The icons in the list are evaluated for eligibility based on their priority. 
		///   For each item the shell is considering, it queries for icons in priority sequence, one at a time; 
		///   the first icon eligible for display causes the shell to request it and use it as the overlay for that item. 
		///   (Each icon's member, Apply, determines when that overlay may display.)
		///   <para/>
		///   The Windows Shell queries for at most fifteen (15) icons, so this property will report an error if it contains more than fifteen 
		///   elements (rows in the collection).
		///   <para/>
		///   The member Priority defines the position in the list. Although it's not required to do so, you can assign priority values in the 
		///   same sequence as the rows in the overlay icon collection. In other words, the icon at Priority (row index in the collection) 0 is
		///   queried for availability first, and if it's eligible, the Windows Shell will request it and display it. 
		///   If, however, it's not eligible, the Windows Shell skips to the icon at Priority 1, then to the one at 2, and so on. 
		///   When it finds an eligible icon, it stops searching. 
		///   <para/>
		///   In other words, the first eligible icon in the list will appear in the Windows Shell; all eligible icons after that will not.
		///   Only one overlay icon displays on each file or folder.
		///   <para/>
		///   In most cases, the default element in the list (Index 0) should not be configured with the condition OverlayVisibility.Default,
		///   since this will essentially cause that icon to overshadow any icons with lower priority; in addition, this icon will overshadow 
		///   the default overlay handler that would normally be used by Windows when an item has no icon, an invalid icon, or more than 15 icons.
		///   <para/>
		///   The following are examples of overlay visibility conditions and their effects:
		///   <para/>
		///   * A single icon with the overlay visibility condition of OverlayVisibility.Default assigned at Priority 0 will cause all eligible 
		///   queried items to get that default icon, since there's nothing of higher priority to cause the Windows Shell to evaluate anything 
		///   else.
		///   <para/>
		///   * A single icon with the overlay visibility condition of OverlayVisibility.Default assigned at Priority 8 will cause all eligible 
		///   queried items to get the default Windows Shell overlay icon, since the Windows Shell would evaluate all other priorities first, 
		///   <para/>
		///   and when it finds none that are eligible to display as the overlay, it displays the default overlay handler.
		///   <para/>
		///   <para/>
		///   * A set of icons with the overlay visibility condition of OverlayVisibility.Default occupying priority indices 0 through 14 will 
		///   cause icons to display based on a very specific set of conditions. Item queries for file attributes that match one of the icons
		///   will be granted the respective icon. All other items will be assigned the first icon in the index (the default for Priority 0).
		///   <para/>
		///   In other words, all item queries that don't match one of the file attribute conditions will be granted the file attribute icon by default.
		///   <para/>
		/// </remarks>		

		[System.ComponentModel.CategoryAttribute("ShellOverlays")]
		[System.ComponentModel.DescriptionAttribute("Contains a collection of overlay icon information.")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.BrowsableAttribute(false)]
		public OverlayIconList OverlayIcons { 
			get {
				try {
					// Each read builds a new read-only wrapper over the core list. Adding or
					// removing through the wrapper throws NotSupportedException, while edits to
					// the items themselves go to the shared core objects.
					return new OverlayIconList(obj.GetOverlayIcons(), true);
				}
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
		}

		/// <summary>
		/// Specifies the path to the native proxy DLL.
		/// </summary>
		/// <remarks>
		///   This property specifies the file path to the native proxy DLL that loads within the Windows Shell process space if dynamic linking is desired.
		///   <para/>
		///   The path should be in one of the following formats, where AppName is the name of your product:
		///   <para/>* ProgramFiles\AppName\x86\guidOverlaysProxy.dll
		///   <para/>* ProgramFiles\AppName\x64\guidOverlaysProxy.dll
		///   <para/>
		///   This should usually be the same path you built the overlays proxy to.
		///   <para/>
		///   A getter setter is provided only so this property does not need to be part of the generic dynamic linking boilerplate.
		///   <para/>
		/// </remarks>		
		[System.ComponentModel.DefaultValueAttribute("")]
		[System.ComponentModel.CategoryAttribute("ShellOverlays")]
		[System.ComponentModel.DescriptionAttribute("Specifies the path to the native proxy DLL.")]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string ProxyPath { 
			get {  
				try {
					return obj.GetProxyPath(); 
				} 
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
			set { 
				try {
					obj.SetProxyPath(value); 
				} 
				catch (CoreException e) {
					throw new ZenteVanException(e, "ShellOverlays"); 
				}
			}
		}

		/// <summary>
		/// Activates the OverlaysHandler handler so the Shell can activate it.
		/// </summary>
		/// <remarks>
		///   Begins processing requests from the shell.
		///   <para/>
		///   Call this method when you are ready for the object to start processing requests. You must have a valid license key.
		///   <para/>
		/// </remarks>		
		public void Activate()  {
			// Every shell operation checks the runtime key first. A failed check throws before the
			// core object is touched.
			RTKCheck();
			try {
				obj.Do_Activate();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellOverlays"); 
			}
		}

		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		/// <remarks>
		/// This is a generic method that allows you to set a configuration setting by providing a specific data value, or retrieve the current value of any setting. 
		/// </remarks>
		/// <param name="configurationString"> </param>
		public string Config(string configurationString)  {
			// These fixed keys are answered before any licence check, so they work without a valid
			// key.
			if (configurationString == "NodeID") 
				return KeyCheckCore.LIC_GETNODEID();
			if (configurationString == "BuildInfo") 
				return "24.0.9302";
			if (configurationString == "MajorVersion") 
				return "24";
			if (configurationString == "LicenseInfo") 
				return KeyCheck.GetLicenseInfo(5, typeof(ShellOverlays), rtk, "");


			// The text after "SetEditionAndPlat=" is passed on as-is, and the call returns ""
			// without reaching the core object.
			if (configurationString.StartsWith("SetEditionAndPlat=", StringComparison.InvariantCulture)) {
				nsoftware.core.KeyCheck.SetEditionAndPlat(configurationString.Substring("SetEditionAndPlat=".Length));
				return "";
			}

			// The FIPS licence check runs only for an assignment, that is, when the name is
			// followed by '=' at a position above 0. Reads of the setting skip it.
			if (configurationString != null && configurationString.Trim().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) == true && configurationString.IndexOf('=')>0) {
				nsoftware.core.KeyCheck.CheckFIPSLicense(rtk);
			}
			// All other settings require the runtime key before they reach the core object.
			RTKCheck();
			try {
				return obj.Do_Config(configurationString);
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellOverlays"); 
			}
		}

		/// <summary>
		/// Deactivates the OverlaysHandler object so the Shell can unload it.
		/// </summary>
		/// <remarks>
		///   Stops processing requests from the shell.
		///   <para/>
		///   Call this method when you no longer wish to service requests from the Windows Shell.
		///   <para/>
		/// </remarks>		
		public void Deactivate()  {
			RTKCheck();
			try {
				obj.Do_Deactivate();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellOverlays"); 
			}
		}

		/// <summary>
		/// Performs one-time initialization tasks for the OverlaysHandler component before using it.
		/// </summary>
		/// <remarks>You must call this method once after creating the class instance.
		/// </remarks>		
		public void Initialize()  {
			RTKCheck();
			try {
				obj.Do_Initialize();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellOverlays"); 
			}
		}

		/// <summary>
		/// Installs the OverlaysHandler handler with the Shell.
		/// </summary>
		/// <remarks>
		///   After setting IncludeMasks and ExcludeMasks as needed, call this method to install the OverlaysHandler object.
		///   <para/>
		/// </remarks>		
		public void Install()  {
			RTKCheck();
			try {
				obj.Do_Install();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellOverlays"); 
			}
		}

		/// <summary>
		/// Uninstalls the OverlaysHandler handler from the Shell.
		/// </summary>
		/// <remarks>
		///   Removes the component from the Windows Shell.
		///   <para/>
		///   Call this method to remove the OverlaysHandler component from the Windows Shell.
		///   <para/>
		/// </remarks>		
		public void Uninstall()  {
			RTKCheck();
			try {
				obj.Do_Uninstall();
			} catch (CoreException e) {
				throw new ZenteVanException(e, "ShellOverlays"); 
			}
		}
	} //ShellOverlays

	internal class ShellOverlaysExtraValues : System.ComponentModel.LicenseProvider {
		/// <summary>
		/// A null context yields no licence, which LicenseManager treats as a failure.
		/// </summary>
		public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions) {
			nsoftware.core.NLicense license = null;
			if(context == null) { 
				return null; 
			}
			if(context.UsageMode==System.ComponentModel.LicenseUsageMode.Runtime) { 
					string key = null;
					try {
						// Errors reading the saved key are ignored, and the code falls through to
						// the machine key.
						key = context.GetSavedLicenseKey(type, null);
					}
					catch(Exception) {}
					if(key != null) {
						// The key is passed to NLicense null-terminated in the system default
						// encoding. It is also pushed into RuntimeLicense, which runs the key
						// check on the instance.
						license = new nsoftware.core.NLicense(System.Text.Encoding.Default.GetBytes(key + '\0'));
						((ShellOverlays)instance).RuntimeLicense = key;
					}
					if(license != null) {
						return license;
					}
			}
			if (license == null) {
				string key = null;
				try {
					int licenseInfo = 0;
					key = (KeyCheck.CheckMachineKey(5, type, ref licenseInfo));
				}
				catch(Exception e) {}
				if(key != null) {
					// The machine key is saved into the context so that the designer can write it
					// out as the runtime key.
					context.SetSavedLicenseKey(type, key);
				}
			}

			//this stops the designer, if left out. The IDE seems
			//to store the RuntimeLicense property if we don't store it
			//but don't use it, which results in design time errors.
			return new nsoftware.core.NLicense(null);

		} 
	} //ShellOverlaysExtraValues

}//ZenteVan namespace
