/*
 * Wraps a native shell change monitor as a designer component. The constructor creates the core
 * object, gives it the default Notifications, Path and Recursive values, and validates a license
 * either from a given key or through LicenseManager, which calls ShellNotifyExtraValues. Each
 * public operation runs RTKCheck before forwarding to the core object and turns any CoreException
 * into a ZenteVanException. The core object receives this component as its event sink. The Fire
 * methods fill event-argument objects and call handlers directly or, when InvokeThrough is set,
 * post them to that SynchronizationContext and block until they finish.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using nsoftware.core;

namespace callback.ZenteVan {
  /// <summary>
  /// Licensing is checked by ShellNotifyExtraValues when LicenseManager.Validate runs in the
  /// constructor; OnItemChanged is the event a designer opens by default.
  /// </summary>
  [LicenseProvider(typeof(ShellNotifyExtraValues))]
  [DefaultEvent("OnItemChanged")]
  public class ShellNotify : Component, IShellnotifyEvents {
    /// <summary>
    /// Core object that holds the monitor state, created in the constructor and disposed in
    /// MyDispose; stays null if its own construction throws, because that CoreException is
    /// swallowed.
    /// </summary>
    private CShellNotify obj;
    /// <summary>
    /// Lock object shared with the core object; InvokeEvent always locks this field, not whatever
    /// SyncRoot returns.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Runtime key: passed to the constructor, set through RuntimeLicense, or cached by the
    /// RuntimeLicense getter from the machine key lookup.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Set only after CheckRuntimeKey returns without throwing, so a successful check is not
    /// repeated for this instance.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// License from LicenseManager.Validate on the default constructor path; disposed and cleared
    /// in MyDispose, and left null when a key is passed in or the alternate context path is taken.
    /// </summary>
    private License lob = null;
    /// <summary>
    /// Target context for event marshalling; null means handlers run on the thread that raised the
    /// event.
    /// </summary>
    private SynchronizationContext invoker = null;

    /// <summary>
    /// Token passed to LockContext and UnlockContext, so CurrentContext cannot be changed by others
    /// until the matching unlock with the same object.
    /// </summary>
    private static readonly object licenseManagerLock = new object();
    private static object httpCtx = null;

    /// <summary>
    /// Returns httpCtx when set, else the base lookup; any exception counts as no context.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return httpCtx ?? GetHttpContextBase();
      } catch {
        // Not ASP.NET
        return null;
      }
    }

    private static object GetHttpContextBase() {
      return null;
    }

    public ShellNotify()
      : this(null, null) {
    }

    public ShellNotify(string rtk)
      : this(null, rtk) {
    }

    public ShellNotify(IContainer container)
      : this(container, null) {
    }
    internal String licensedId = "00000000";

    /// <summary>
    /// Order matters: the core object is created and configured before any license check, and a
    /// CoreException during setup is ignored, leaving obj null or only partly configured.
    /// </summary>
    public ShellNotify(IContainer container, string rtk) {
      if (container != null) {
        container.Add(this);
      }
      try {
        syncObj = new object();
        obj = new CShellNotify(this, syncObj);
        
        obj.SetProduct("ZenteVan");
        
        obj.SetBuildNumber("9302");
        
        
        // This value and the Path and Recursive values below match the DefaultValue attributes on
        // those properties, so a designer treats them as unchanged.
        obj.SetNotifications(131103);
        obj.SetPath("");
        obj.SetRecursive(true);
      }
      catch (CoreException e) {
        
      }
      // Do not move this above the try-catch block (RTK).
      if (rtk != null) {
        this.rtk = rtk;
        
        RTKCheck();
        // Returning here skips LicenseManager entirely, so lob stays null and the given key alone
        // is checked.
        return;
      }
      // Alternate path: the shared LicenseManager state is swapped under a lock on its type,
      // validated against a CustomLicenseContext, and always restored in the finally block, even
      // after the early returns.
      if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // We need to do extra checks to validate against
        //  the current executing framework.
        lock (typeof(LicenseManager)) {
          LicenseContext oldContext = LicenseManager.CurrentContext;
          try {
            LicenseManager.CurrentContext = new CustomLicenseContext();
            LicenseManager.LockContext(licenseManagerLock);
            LicenseManager.Validate(typeof(ShellNotify), this);
            return;
          } catch (System.Exception ex) {
            // Validation failures on this path are swallowed, and the License result is not kept
            // in lob.
            return;
          } finally {
            LicenseManager.UnlockContext(licenseManagerLock);
            LicenseManager.CurrentContext = oldContext;
          }
        }
      }

      // Default path: LicenseManager asks ShellNotifyExtraValues for a license, and the result is
      // kept in lob for disposal.
      lob = LicenseManager.Validate(typeof(ShellNotify), this);
    }

    /// <summary>
    /// Information about the component. Click to visit the product web page.
    /// </summary>
    [DefaultValue("OBSARIO Shell 2024 - www.shellvendor.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    public string About {
      // Fixed text; the setter discards assignments, so designer serialization cannot change it.
      get { return "OBSARIO Shell 2024 [Build 9302]"; }
      set { }
    }

    /// <summary>
    /// Runtime license key (derived automatically from the development license).
    /// </summary>
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Category("ShellNotify")]
    [Browsable(false)]
    [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      // An explicitly set key wins. Otherwise the machine key lookup result is cached in rtk. A
      // lookup exception leaves rtk as it was, and callers get an empty string rather than null.
      get {
        try {
        int pass = 0;
        if (rtk != null && rtk.Length > 0)
          return rtk;
        else
          rtk = KeyCheck.CheckMachineKey(4, typeof(ShellNotify), ref pass);
        } catch (Exception ex) {
        }
        return (rtk == null) ? "" : rtk;
      }
      // Setting "-" first stores it and runs RTKCheck like any other nonempty value, then clears
      // rtk. A null or empty value changes nothing.
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
          RTKCheck();
        }
        if (value == "-") {
          rtk = null;
        }
      }
    }

    /// <summary>
    /// The key check repeats until one call succeeds. If CheckRuntimeKey throws, rtk_pass stays
    /// false and the exception reaches the caller, such as Activate, Config, Deactivate or the
    /// RuntimeLicense setter.
    /// </summary>
    private void RTKCheck() {
      if (rtk_pass == false) {
        nsoftware.core.KeyCheck.CheckRuntimeKey(4, typeof(ShellNotify), rtk);
        rtk_pass = true;
      }
      if (rtk_pass == true) {
        // Fills licensedId only while it is empty or still holds its initial value; reading
        // RuntimeLicense here may run and cache a machine key lookup.
        if (string.IsNullOrEmpty(licensedId) || licensedId.Equals("00000000")) {
          licensedId = nsoftware.core.KeyCheck.GetLicenseIdAsHex(RuntimeLicense);
        }
      }
    }

    /// <summary>
    /// The license is disposed first and lob is cleared, so a repeated dispose skips it.
    /// </summary>
    private void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) {
        obj.Dispose();
      }
    }

    /// <summary>
    /// MyDispose runs inside try, so base.Dispose still runs if disposing the license or the core
    /// object throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Returns 0 for values that fall before 1601 in UTC, where ToFileTimeUtc would throw. For
    /// example, a Utc value in 1600 returns 0, an Unspecified value in 2020 passes both tests
    /// straight to ToFileTimeUtc, and a Local value returns 0 only if its UTC conversion lands
    /// before 1601.
    /// </summary>
    private static long DateTimeToFileTime(DateTime dttm) {
      if (dttm.Kind == DateTimeKind.Local || dttm.Year < 1601) {
        if (dttm.Kind != DateTimeKind.Local || dttm.ToUniversalTime().Year < 1601) {
          return 0;
        }
      }
      return dttm.ToFileTimeUtc();
    }
    private static bool? USE_UTF8;

    /// <summary>
    /// Cached on the first call: true on any platform other than Windows, false on Windows.
    /// </summary>
    private static bool useUTF8()   {
      if (!USE_UTF8.HasValue)       {
        USE_UTF8 = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
      }

      return USE_UTF8.Value;
    }

    public delegate void OnErrorHandler(object sender, ShellNotifyErrorEventArgs e);
    /// <summary>
    /// Fires when an unhandled error occurs during an event.
    /// </summary>
    [Description("Fires when an unhandled error occurs during an event.")]
    public event OnErrorHandler OnError;
    /// <summary>
    /// Raised by the core object with an error. A handler exception here is only stored as pending
    /// and is not passed to ReportEventError, because OnError is the handler that just failed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        ShellNotifyErrorEventArgs e = new ShellNotifyErrorEventArgs();
        // Each Fire method copies the core object's charset into its argument object before
        // calling handlers.
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          
          // Marshals through InvokeEvent only when a target context is set and differs from the
          // current one; otherwise handlers run synchronously here.
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnError, e);
          } else {
            OnError(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnFileCreatedHandler(object sender, ShellNotifyFileCreatedEventArgs e);
    /// <summary>
    /// Fires when a file is created.
    /// </summary>
    [Description("Fires when a file is created.")]
    public event OnFileCreatedHandler OnFileCreated;
    /// <summary>
    /// The PIDL array is stored by reference in the argument object, not copied.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireFileCreated(byte[] PIDL, string path) {
      if (OnFileCreated != null) {
        ShellNotifyFileCreatedEventArgs e = new ShellNotifyFileCreatedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnFileCreated, e);
          } else {
            OnFileCreated(this, e);
          }
        }
        catch (Exception ex)  {
          // Handler failures are wrapped with code -1, raised again through OnError and then
          // stored on the core object as a pending exception; the same steps follow in each Fire
          // method below.
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the FileCreated event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnFileDeletedHandler(object sender, ShellNotifyFileDeletedEventArgs e);
    /// <summary>
    /// Fires when a file is deleted.
    /// </summary>
    [Description("Fires when a file is deleted.")]
    public event OnFileDeletedHandler OnFileDeleted;
    /// <summary>
    /// Same flow as FireFileCreated, with its own argument type and handler.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireFileDeleted(byte[] PIDL, string path) {
      if (OnFileDeleted != null) {
        ShellNotifyFileDeletedEventArgs e = new ShellNotifyFileDeletedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnFileDeleted, e);
          } else {
            OnFileDeleted(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the FileDeleted event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnFileRenamedHandler(object sender, ShellNotifyFileRenamedEventArgs e);
    /// <summary>
    /// Fires when a file is renamed.
    /// </summary>
    [Description("Fires when a file is renamed.")]
    public event OnFileRenamedHandler OnFileRenamed;
    /// <summary>
    /// Both the old and new PIDL and path are passed to handlers as received.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireFileRenamed(byte[] PIDL, string path, byte[] newPIDL, string newPath) {
      if (OnFileRenamed != null) {
        ShellNotifyFileRenamedEventArgs e = new ShellNotifyFileRenamedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        e._NewPIDL = newPIDL;
        e._NewPath = newPath;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnFileRenamed, e);
          } else {
            OnFileRenamed(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the FileRenamed event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnFolderCreatedHandler(object sender, ShellNotifyFolderCreatedEventArgs e);
    /// <summary>
    /// Fires when a folder is created.
    /// </summary>
    [Description("Fires when a folder is created.")]
    public event OnFolderCreatedHandler OnFolderCreated;
    /// <summary>
    /// Same flow as FireFileCreated, with its own argument type and handler.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireFolderCreated(byte[] PIDL, string path) {
      if (OnFolderCreated != null) {
        ShellNotifyFolderCreatedEventArgs e = new ShellNotifyFolderCreatedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnFolderCreated, e);
          } else {
            OnFolderCreated(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the FolderCreated event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnFolderDeletedHandler(object sender, ShellNotifyFolderDeletedEventArgs e);
    /// <summary>
    /// Fires when a folder is deleted.
    /// </summary>
    [Description("Fires when a folder is deleted.")]
    public event OnFolderDeletedHandler OnFolderDeleted;
    /// <summary>
    /// Same flow as FireFileCreated, with its own argument type and handler.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireFolderDeleted(byte[] PIDL, string path) {
      if (OnFolderDeleted != null) {
        ShellNotifyFolderDeletedEventArgs e = new ShellNotifyFolderDeletedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnFolderDeleted, e);
          } else {
            OnFolderDeleted(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the FolderDeleted event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnFolderRenamedHandler(object sender, ShellNotifyFolderRenamedEventArgs e);
    /// <summary>
    /// Fires when a folder is renamed.
    /// </summary>
    [Description("Fires when a folder is renamed.")]
    public event OnFolderRenamedHandler OnFolderRenamed;
    /// <summary>
    /// Both the old and new PIDL and path are passed to handlers as received.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireFolderRenamed(byte[] PIDL, string path, byte[] newPIDL, string newPath) {
      if (OnFolderRenamed != null) {
        ShellNotifyFolderRenamedEventArgs e = new ShellNotifyFolderRenamedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        e._NewPIDL = newPIDL;
        e._NewPath = newPath;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnFolderRenamed, e);
          } else {
            OnFolderRenamed(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the FolderRenamed event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    public delegate void OnItemChangedHandler(object sender, ShellNotifyItemChangedEventArgs e);
    /// <summary>
    /// Fires when any item is changed.
    /// </summary>
    [Description("Fires when any item is changed.")]
    public event OnItemChangedHandler OnItemChanged;
    /// <summary>
    /// Carries old and new identities plus the combined changes flags, passed to handlers
    /// unchanged.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public void FireItemChanged(byte[] PIDL, string path, byte[] newPIDL, string newPath, int changes) {
      if (OnItemChanged != null) {
        ShellNotifyItemChangedEventArgs e = new ShellNotifyItemChangedEventArgs();
        e.Charset = obj.GetCharset();
        e._PIDL = PIDL;
        e._Path = path;
        e._NewPIDL = newPIDL;
        e._NewPath = newPath;
        e._Changes = changes;
        try {
          
          if (invoker != null & invoker != SynchronizationContext.Current) {
            InvokeEvent((Delegate)OnItemChanged, e);
          } else {
            OnItemChanged(this, e);
          }
        }
        catch (Exception ex)  {
          CoreException ce = new CoreException(ex, -1, "An unhandled error occurred in the ItemChanged event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetPendingException(ce);
        }
      }
    }

    /// <summary>
    /// Calls OnError directly on the current thread, bypassing InvokeThrough, and leaves Charset
    /// unset on the arguments.
    /// </summary>
    private void ReportEventError(CoreException ce) {
      if (OnError != null) {
        ShellNotifyErrorEventArgs e = new ShellNotifyErrorEventArgs();
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetMessage();
        OnError(this, e);
      }
    }

    /// <summary>
    /// If set to a valid Control, all event calls are synchronized through it.
    /// </summary>
    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public SynchronizationContext InvokeThrough {
      get { return invoker; }
      // Takes effect on the next Fire call; setting null restores direct invocation.
      set { invoker = value; }
    }

    /// <summary>
    /// Posts the handler call to the target context and blocks the raising thread until it has run.
    /// The lock on syncObj makes concurrent raises wait their turn. The finally sets finished even
    /// when the handler throws, so the wait loop ends. Because Post runs the callback
    /// asynchronously, a handler exception, wrapped by DynamicInvoke, does not return to the Fire
    /// method's catch.
    /// </summary>
    private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        invoker.Post((obj) => {
          try {
            onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
          }
          finally {
            finished = true;
          }
        }, null);

        // Waits on syncObj with a timeout of 10, then checks the flag again.
        while (!finished) {
          CPlatform.Wait(syncObj, 10);
        }
      }
    }

    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      // Reads and writes go straight to the core object's sync object, not to the syncObj field.
      get { return obj.GetSyncObj(); }
      set { obj.SetSyncObj(value); }
    }

    /// <summary>
    /// Specifies which changes to monitor.
    /// </summary>
    [DefaultValue(131103)]
    [Browsable(true)]
    [Description("Specifies which changes to monitor.")]
    [Category("ShellNotify")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public int Notifications {
      // Forwarded to the core object; a CoreException becomes a ZenteVanException tagged
      // "ShellNotify", as in Path, Recursive and the public methods below.
      get {
        try {
          return obj.GetNotifications();
        } catch (CoreException ex) {
          throw new ZenteVanException(ex, "ShellNotify");
        }
      }
      set {
        try {
          obj.SetNotifications(value);

        } catch (CoreException ex) {
          throw new ZenteVanException(ex, "ShellNotify");
        }
      }
    }

    /// <summary>
    /// Specifies the path or namespace item to monitor.
    /// </summary>
    [DefaultValue("")]
    [Browsable(true)]
    [Description("Specifies the path or namespace item to monitor.")]
    [Category("ShellNotify")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string Path {
      get {
        try {
          return obj.GetPath();
        } catch (CoreException ex) {
          throw new ZenteVanException(ex, "ShellNotify");
        }
      }
      set {
        try {
          obj.SetPath(value);

        } catch (CoreException ex) {
          throw new ZenteVanException(ex, "ShellNotify");
        }
      }
    }

    /// <summary>
    /// Specifies whether changes in subfolders should be monitored.
    /// </summary>
    [DefaultValue(true)]
    [Browsable(true)]
    [Description("Specifies whether changes in subfolders should be monitored.")]
    [Category("ShellNotify")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public bool Recursive {
      get {
        try {
          return obj.GetRecursive();
        } catch (CoreException ex) {
          throw new ZenteVanException(ex, "ShellNotify");
        }
      }
      set {
        try {
          obj.SetRecursive(value);

        } catch (CoreException ex) {
          throw new ZenteVanException(ex, "ShellNotify");
        }
      }
    }

    ///<summary>
    /// Activates monitoring.
    /// </summary>
    /// <remarks>
    /// Monitoring starts only after calling this method.
    /// 
    /// See the Path and Recursive properties for specifying the object(s) to monitor.
    /// </remarks>
    public void Activate() {
      
      // The key check runs before the core call, so a failing key throws before monitoring starts.
      RTKCheck();
      
      try {
        obj.Do_Activate();
      } catch (CoreException ex) {
            throw new ZenteVanException(ex, "ShellNotify");
      }
    }

    /// <summary>
    /// The first four keys are exact, case-sensitive matches answered here, without a key check or
    /// the core object.
    /// </summary>
    public string Config(string configurationString)    {
      if (configurationString == "NodeID")      {
        return KeyCheckCore.LIC_GETNODEID();
      }
      if (configurationString == "BuildInfo")      {
        return "24.0.9302";
      }
      if (configurationString == "MajorVersion")      {
        return "24";
      }
      if (configurationString == "LicenseInfo")      {
        return KeyCheck.GetLicenseInfo(4, typeof(ShellNotify), rtk, "");
      }
      // The text after the prefix is passed on and an empty string is returned. For example,
      // "SetEditionAndPlat=X" passes "X".
      if (configurationString != null && configurationString.StartsWith("SetEditionAndPlat=", StringComparison.InvariantCulture))       {
        KeyCheck.SetEditionAndPlat(configurationString.Substring("SetEditionAndPlat=".Length));
        return "";
      }
      // Only a setting form triggers the FIPS license check. Leading spaces are trimmed and case
      // is ignored, but an '=' must appear after the first character. So
      // "UseFIPSCompliantAPI=true" is checked, while "UseFIPSCompliantAPI" alone is not.
      if (configurationString != null && configurationString.Trim().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
        nsoftware.core.KeyCheck.CheckFIPSLicense(rtk);
      }
      // Every other string, including null, reaches the core object after the key check.
      RTKCheck();
      try {
        return obj.Do_Config(configurationString);
      } catch (CoreException ex) {
            throw new ZenteVanException(ex, "ShellNotify");
      }
    }

    ///<summary>
    /// Stops monitoring.
    /// </summary>
    /// <remarks>
    /// Call this method to stop monitoring and release memory.
    /// </remarks>
    public void Deactivate() {
      
      // Checked like Activate, so a failed key check also stops Deactivate before the core call.
      RTKCheck();
      
      try {
        obj.Do_Deactivate();
      } catch (CoreException ex) {
            throw new ZenteVanException(ex, "ShellNotify");
      }
    }
  }

  /// <summary>
  /// License provider for ShellNotify; it follows the same steps as the other ExtraValues providers
  /// but passes its own argument to CheckMachineKey.
  /// </summary>
  internal class ShellNotifyExtraValues : LicenseProvider {
    /// <summary>
    /// At runtime, a saved key becomes the license and is pushed into the instance through
    /// RuntimeLicense, which runs RTKCheck. Otherwise, any machine key found is saved in the
    /// context, and an empty license is returned. Only a null context yields null.
    /// </summary>
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      NLicense lic = null;

      if (context == null)
        return null;

      // We need to cache the key.
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string cachedKey = null;
        try {
          cachedKey = context.GetSavedLicenseKey(type, null);
        } catch (Exception ex) {
        }
        if (cachedKey != null) {
            // The key is encoded with the platform default encoding, with a trailing NUL appended.
            lic = new NLicense(System.Text.Encoding.Default.GetBytes(cachedKey + "\0"));
            ((ShellNotify)instance).RuntimeLicense = cachedKey;
        }
        if (lic != null)
          return lic;
      }
      if (lic == null) {
        string key = null;
        int pass = 0;
        try {
          // Lookup exceptions are swallowed, leaving key null so nothing is saved.
          key = KeyCheck.CheckMachineKey(4, type, ref pass);
        } catch (Exception ex) {
        }
        if (key != null) {
          context.SetSavedLicenseKey(type, key);
        }
      }
      return new NLicense(null);
    }
  }
}
