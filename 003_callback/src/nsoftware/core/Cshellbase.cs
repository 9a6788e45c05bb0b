using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
#if !FRAMEWORK20
using System.Runtime.InteropServices.ComTypes;
#else
using System.Runtime.InteropServices.ComTypes;
#endif
using System.Text;
using System.Threading;
using System.Linq.Expressions;
using System.Drawing;
using System.Reflection;

using callback.ZenteVan.Core;
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace nsoftware.core 
{
  /// <summary>
  /// Formats of a selected item's name: fnPath is its file-system path; lower values give the
  /// PIDL as hex.
  /// </summary>
  internal enum FileNameFormats {
    fnPath = 1,
  }

  /// <summary>
  /// Base of the shell components (CShellFolder, CShellMenu, CShellOverlays): the native proxy
  /// they work through (ProxyPath, found by licence id otherwise), the registration scope, the
  /// settings they share (IPC format, how the proxy starts the server) and the helpers for
  /// PIDLs. The derived class gives the runtime key, the licence id and its product GUID.
  /// </summary>
  internal abstract class CShellBase : Cnx {
    /// <summary>
    /// Parent of the installed projects' keys, under HKCU or HKLM; the project key is this name
    /// followed by the product GUID.
    /// </summary>
    protected internal const string ProjectsRegKeyName = NativeProxy.ProjectsKeyName;

    private const int SCOPE_CURRENT_USER = 1;

    protected internal string _pathToDLL = "";
    protected internal bool _perUserInstallation = true;
    private int _scope = SCOPE_CURRENT_USER;
    protected internal string _ipcFormat = null;
    protected internal bool _throwOnDuplicateEndPoint = true;
    protected internal string _serverStartCommandLine = "";
    protected internal string _serverStartOperation = "";
    protected internal string _serverStartArguments = "";
    protected internal string _serverStartWorkingDirectory = "";
    /// <summary>
    /// SW_SHOWNORMAL.
    /// </summary>
    protected internal int _serverStartShowOption = 1;
    /// <summary>
    /// Milliseconds; a negative value means the default of 5 seconds.
    /// </summary>
    protected internal int _serverStartTimeToWait = -1;

    protected internal CShellBase(object syncObj) : base(syncObj) {
    }

    // ***** Implemented by the components

    /// <summary>
    /// The runtime key the component was given.
    /// </summary>
    protected abstract string GetRTK();

    /// <summary>
    /// The licence id the proxy and the product GUID are looked up by.
    /// </summary>
    protected abstract string GetLicenseId();

    public abstract string GetProxyID();

    public abstract string GetProductGUID();

    protected abstract bool IsInstalled();

    // ***** Properties

    public string GetProxyPath() {
      return _pathToDLL;
    }

    public void SetProxyPath(string value) {
      _pathToDLL = value ?? "";
    }

    /// <summary>
    /// 1 registers for the current user (HKCU); any other value for all users (HKLM).
    /// </summary>
    public int GetScope() {
      return _scope;
    }

    public void SetScope(int value) {
      _scope = value;
      _perUserInstallation = value == SCOPE_CURRENT_USER;
    }

    // ***** Methods

    /// <summary>
    /// Hands the runtime key and product to the native proxy, the one at ProxyPath or else the
    /// one of the licence id.
    /// </summary>
    public void Do_Initialize() {
      try {
        if (!string.IsNullOrEmpty(_pathToDLL)) {
          AdjustDllPath();
        }
        ShellFolderServer.Initialize(_pathToDLL, GetRTK(), GetProduct());
      } catch (ZenteVanCoreException e) {
        throw new CoreException(e.Code, e.Message);
      }
    }

    protected internal override string Do_Config(ConfigSetting config) {
      if (config.Matches("ThrowOnDuplicateEndpoint")) {
        if (config.IsQuery()) {
          return "" + _throwOnDuplicateEndPoint;
        }
        _throwOnDuplicateEndPoint = config.GetValueAsBoolean();
      } else if (config.Matches("IPCFormat")) {
        if (config.IsQuery()) {
          return _ipcFormat ?? "";
        }
        _ipcFormat = config.GetValueAsString();
      } else if (config.Matches("ServerStartCommandLine")) {
        if (config.IsQuery()) {
          return _serverStartCommandLine;
        }
        _serverStartCommandLine = config.GetValueAsString();
      } else if (config.Matches("ServerStartOperation")) {
        if (config.IsQuery()) {
          return _serverStartOperation;
        }
        _serverStartOperation = config.GetValueAsString();
      } else if (config.Matches("ServerStartArguments")) {
        if (config.IsQuery()) {
          return _serverStartArguments;
        }
        _serverStartArguments = config.GetValueAsString();
      } else if (config.Matches("ServerStartWorkingDirectory")) {
        if (config.IsQuery()) {
          return _serverStartWorkingDirectory;
        }
        _serverStartWorkingDirectory = config.GetValueAsString();
      } else if (config.Matches("ServerStartShowOption")) {
        if (config.IsQuery()) {
          return "" + _serverStartShowOption;
        }
        _serverStartShowOption = config.GetValueAsInteger();
      } else if (config.Matches("ServerStartTimeToWait")) {
        if (config.IsQuery()) {
          return "" + _serverStartTimeToWait;
        }
        _serverStartTimeToWait = config.GetValueAsInteger();
      } else {
        return base.Do_Config(config);
      }
      return "";
    }

    // ***** Helpers

    /// <summary>
    /// The GUID of the project installed for a licence id: the id of its native proxy, braced
    /// and upper-case ("{...}"), or "" when no proxy of that licence id is found.
    /// </summary>
    public string GetProductGUID(string licenseId) {
      NativeProxy proxy = FindProxy(licenseId);
      return proxy == null ? "" : proxy.ProxyId.ToString("B").ToUpperInvariant();
    }

    /// <summary>
    /// The native proxy of this component's licence id, or null.
    /// </summary>
    protected internal NativeProxy FindProxy() {
      return FindProxy(GetProxyID());
    }

    private static NativeProxy FindProxy(string licenseId) {
      try {
        return NativeProxy.GetByLID(licenseId);
      } catch (ZenteVanCoreException) {
        return null;
      }
    }

    /// <summary>
    /// A ProxyPath naming a folder (the install folder, say) is replaced by the path of the
    /// proxy DLL in it that this process can load: the one of its architecture.
    /// </summary>
    protected internal void AdjustDllPath() {
      if (!Directory.Exists(_pathToDLL)) {
        return;
      }
      NativeProxyArchitecture architecture;
      if (!Enum.TryParse(RuntimeInformation.ProcessArchitecture.ToString(), true, out architecture)) {
        architecture = NativeProxyArchitecture.Invalid;
      }
      _pathToDLL = NativeProxy.GetNativeAssemblyName(architecture, _pathToDLL, true, true);
    }

    /// <summary>
    /// The value of a public property of the component (its RuntimeLicense), as a string; ""
    /// when it has none.
    /// </summary>
    protected static string GetPropertyValue(object component, string propertyName) {
      PropertyInfo property = component.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
      object value = property == null ? null : property.GetValue(component, null);
      return value == null ? "" : value.ToString();
    }

    /// <summary>
    /// Upper-case hex of the bytes; "" for null.
    /// </summary>
    internal static string BinaryToHex(byte[] data) {
      return data == null ? "" : Convert.ToHexString(data);
    }

    /// <summary>
    /// The bytes of a hex string; null when it is empty, of odd length or not hex.
    /// </summary>
    internal static byte[] HexToBinary(string hex) {
      if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0) {
        return null;
      }
      try {
        return Convert.FromHexString(hex);
      } catch (FormatException) {
        return null;
      }
    }

    /// <summary>
    /// The file-system path of an absolute PIDL, into a buffer of MAX_PATH + 1 chars; false
    /// when the item has none.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    internal static extern bool SHGetPathFromIDListW(byte[] pidl, StringBuilder path);
  }

  /// <summary>
  /// Notifier for file system changes. This class is internal and isn't intended to be used directly.
  /// </summary>
  internal class CShellNotify: Cnx
  {
    private readonly IShellnotifyEvents sink = null;

    internal CShellNotify(object sink, object syncObj) : base(syncObj)
    {
      if (sink is IShellnotifyEvents)
        this.sink = (IShellnotifyEvents)sink;
    }

    public override void Dispose(bool disposing)
    {
      Do_Deactivate();

      base.Dispose(disposing);
    }

    private string rootPath = null;
    private string path = null;
    private bool recursive = false;
    private int notifyTypes = 0;

    private ChangeNotifier notifier = null;

    public void Do_Activate()
    {
      if (notifier != null)
        throw new CoreException(61, "SHB0061: This ShellNotify instance has already been activated.");

      ShellItemIdList pidl;
      if (string.IsNullOrEmpty(path))
        pidl = null;
      else if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path))
      {
        pidl = ShellUtilities.GetIdList(path);
        rootPath = path;
      }
      else
      {
        var b = CShellBase.HexToBinary(path);
        if (b != null)
        {
          pidl = new ShellItemIdList(b);
          rootPath = ShellUtilities.GetPath(pidl);
        }
        else
        {
          throw new CoreException(87, "SHB0087: The Path property doesn't contain a valid hex-encoded PIDL.");
        }
      }

      try
      {
        notifier = new ChangeNotifier(pidl, recursive, NotifyTypesToSHCNE(), 100, 
          SHCNRF.SHCNRF_InterruptLevel | SHCNRF.SHCNRF_ShellLevel | SHCNRF.SHCNRF_NewDelivery);
        notifier.Notify += Notifier_Notify;
      }
      catch (ZenteVanCoreException ex)
      {
        throw new CoreException(ex.Code, ex.Message);
      }
      catch (Exception ex)
      {
        throw new CoreException(ex);
      }
    }

    public void Do_Deactivate()
    {
      if (notifier != null)
      {
        // Calling Dispose first might lead to a deadlock if a Notify event is
        // currently being fired.

        var n = notifier;
        notifier = null;

        try
        {
          n.Notify -= Notifier_Notify;
          n.Dispose();
        }
        catch (ZenteVanCoreException ex)
        {
          throw new CoreException(ex.Code, ex.Message);
        }
        catch (Exception ex)
        {
          throw new CoreException(ex);
        }
      }
    }

    protected internal override string Do_Config(ConfigSetting config)
    {
      if (config.GetProperty().ToLowerInvariant() == "notifypath")
      {
        if (config.IsQuery())
        {
          if (rootPath == null)
            return string.Empty;
          else
            return rootPath;
        }
        else
        {
          // No action needed.
          return "";
        }
      }
      return base.Do_Config(config);
    }

    public string GetPath() { return path; }
    public void SetPath(string value) { path = value; }

    public bool GetRecursive() { return recursive; }
    public void SetRecursive(bool value) { recursive = value; }

    public int GetNotifications() { return notifyTypes; }
    public void SetNotifications(int value) { notifyTypes = value; }

    public override void FireError(int errorCode, string description)
    {
      if (sink != null)
        sink.FireError(errorCode, description);
    }

    public void FireItemChanged(byte[] PIDL, string path, byte[] newPIDL, string newPath, int changes)
    {
      if (sink != null)
        sink.FireItemChanged(PIDL, path, newPIDL, newPath, changes);
    }

    public void FireFileCreated(byte[] PIDL, string path)
    {
      if (sink != null)
        sink.FireFileCreated(PIDL, path);
    }

    public void FireFolderCreated(byte[] PIDL, string path)
    {
      if (sink != null)
        sink.FireFolderCreated(PIDL, path);
    }

    public void FireFileDeleted(byte[] PIDL, string path)
    {
      if (sink != null)
        sink.FireFileDeleted(PIDL, path);
    }

    public void FireFolderDeleted(byte[] PIDL, string path)
    {
      if (sink != null)
        sink.FireFolderDeleted(PIDL, path);
    }

    public void FireFileRenamed(byte[] PIDL, string path, byte[] newPIDL, string newPath)
    {
      if (sink != null)
        sink.FireFileRenamed(PIDL, path, newPIDL, newPath);
    }

    public void FireFolderRenamed(byte[] PIDL, string path, byte[] newPIDL, string newPath)
    {
      if (sink != null)
        sink.FireFolderRenamed(PIDL, path, newPIDL, newPath);
    }

    private SHCNE NotifyTypesToSHCNE()
    {
      if (notifyTypes == 0)
        throw new CoreException(87, "SHB0087: The Notifications property is not set to track any notifications.");

      var result = (SHCNE)0;

      if ((notifyTypes & 2) == 2)
      {
        result |= SHCNE.SHCNE_UPDATEDIR;
        result |= SHCNE.SHCNE_UPDATEITEM;
      }

      if ((notifyTypes & 1) == 1)
      {
        result |= SHCNE.SHCNE_CREATE;
        result |= SHCNE.SHCNE_MKDIR;
      }

      if ((notifyTypes & 4) == 4)
      {
        result |= SHCNE.SHCNE_DELETE;
        result |= SHCNE.SHCNE_RMDIR;
      }

      if ((notifyTypes & 16) == 16)
      {
        result |= SHCNE.SHCNE_RENAMEITEM;
        result |= SHCNE.SHCNE_RENAMEFOLDER;
      }

      if ((notifyTypes & 8) == 8)
      {
        result |= SHCNE.SHCNE_ATTRIBUTES;
      }

      return result;
    }

    private void Notifier_Notify(object sender, ChangeNotifyEventArgs e)
    {
      if (e.FileSystemPath1 == null)
        return;

      if (rootPath != null && !e.FileSystemPath1.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
        return;

      var changes = (int)e.Event;
      var path = e.FileSystemPath1;
      var pidl = e.IdList1.Data;

      string newPath = string.Empty;
      byte[] newPidl = null;
      if (e.Event == SHCNE.SHCNE_RENAMEFOLDER || e.Event == SHCNE.SHCNE_RENAMEITEM)
      {
        newPath = e.FileSystemPath2;
        newPidl = e.IdList2.Data;
      }

      FireItemChanged(pidl, path, newPidl, newPath, changes);

      switch (e.Event)
      {
        case SHCNE.SHCNE_CREATE:
          FireFileCreated(pidl, path);
          break;

        case SHCNE.SHCNE_MKDIR:
          FireFolderCreated(pidl, path);
          break;

        case SHCNE.SHCNE_RMDIR:
          FireFolderDeleted(pidl, path);
          break;

        case SHCNE.SHCNE_DELETE:
          FireFileDeleted(pidl, path);
          break;

        case SHCNE.SHCNE_RENAMEITEM:
          FireFileRenamed(pidl, path, newPidl, newPath);
          break;

        case SHCNE.SHCNE_RENAMEFOLDER:
          FireFolderRenamed(pidl, path, newPidl, newPath);
          break;
      }
    }
  }

  /// <summary>
  /// Class representing the ShellOverlays component. This class is internal and isn't intended to be used directly.
  /// </summary>
  internal class CShellOverlays : CShellBase, IDisposable {
    internal const int ICON_COUNT = 10;

    private System.Threading.Mutex _guardMutex = null;
    private System.IO.MemoryMappedFiles.MemoryMappedFile _mmf = null;
    private OverlayIconsServer server = null;
    private List<COverlayIcon> _overlayIcons;
    private string _iconSetName = string.Empty;
    private string _includeMasks = string.Empty;
    private string _excludeMasks = string.Empty;
    private byte[] _reserved = new byte[82];
    private readonly IShelloverlaysEvents sink = null;

    internal CShellOverlays(object sink, object syncObj) : base(syncObj) {
      if (sink is IShelloverlaysEvents)
        this.sink = (IShelloverlaysEvents)sink;
      _overlayIcons = new List<COverlayIcon>();
      for (int i = 0; i < ICON_COUNT; i++)
        _overlayIcons.Add(new COverlayIcon(this));
    }

    public override void Dispose(bool disposing)
    {
      if (disposing)
        Do_Deactivate();

      base.Dispose(disposing);

      if (disposing)
        DisposeSyncObjects();
    }

    private void DisposeSyncObjects()
    {
      if (_mmf != null)
        _mmf.Dispose();
      _mmf = null;

      if (_guardMutex != null)
      {
        _guardMutex.Close();
        _guardMutex.Dispose();
      }
      _guardMutex = null;
    }

    public override string GetProxyID()
    {
      string licenseId = string.Empty;
      if (sink != null)
        licenseId = GetLicenseId();
      return licenseId;
    }

    public override string GetProductGUID() {
      string licenseId = string.Empty;
      if (sink != null)
        licenseId = GetLicenseId();

      return GetProductGUID(licenseId);
    }

    protected override string GetRTK()
    {
      return sink != null ? GetPropertyValue(sink, "RuntimeLicense") : "";
    }

    private void UpdateMMF(bool disableAll)
    {
      if (_guardMutex != null && _mmf != null)
      {
        int now = Environment.TickCount;

        byte[] iconState = new byte[ICON_COUNT];
        for (int i = 0; i < ICON_COUNT; i++)
        {
          var icon = _overlayIcons[i];
          iconState[i] = (byte)((disableAll == false && icon.GetEnabled() && icon.GetIconPath() != null && icon.GetIconPath() != string.Empty) ? 1 : 0);
        }

        _guardMutex.WaitOne();
        try
        {
          BinaryWriter bw = new BinaryWriter(_mmf.CreateViewStream(0, 4096), System.Text.Encoding.Unicode);
          bw.Write(now);
          bw.Write(iconState);
          bw.Write(_reserved);

          if (!string.IsNullOrEmpty(_includeMasks))
          {
            int maxLength = (string.IsNullOrEmpty(_excludeMasks) ? 1000 * 2 : 1000) - 1;

            if (_includeMasks.Length > maxLength)
              bw.Write(_includeMasks.Substring(0, maxLength).ToCharArray());
            else
              bw.Write(_includeMasks.ToCharArray());
          }
          bw.Write('\0');

          if (!string.IsNullOrEmpty(_excludeMasks))
          {
            int maxLength = (string.IsNullOrEmpty(_includeMasks) ? 1000 * 2 : 1000) - 1;

            if (_excludeMasks.Length > maxLength)
              bw.Write(_excludeMasks.Substring(0, maxLength).ToCharArray());
            else
              bw.Write(_excludeMasks.ToCharArray());
          }
          bw.Write('\0');

          bw.Flush();
          bw.Close();
          bw.Dispose();
        }
        finally
        {
          _guardMutex.ReleaseMutex();
        }
      }
    }

    internal void IconChanged(COverlayIcon icon)
    {
      if (Active)
        UpdateMMF(false);
    }

    protected internal override string Do_Config(ConfigSetting config)
    {
      if (config.GetProperty().ToLowerInvariant() == "iconsetname")
      {
        if (config.IsQuery())
        {
          return GetIconSetName();
        }
        else
        {
          SetIconSetName(config.GetValueAsString());
          return "";
        }
      }

      return base.Do_Config(config);
    }

    protected override bool IsInstalled() {
      string guid = GetProductGUID();
      if (guid == null || guid == string.Empty)
        return false;

      try {
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProjectsRegKeyName + guid, false);
        if (key != null) { 
          key.Close();
          return true;
        }
      }
      catch { }
      return false;
    }

    public void Do_Install() {
      if (Active)
        throw new CoreException(61, "SHB0061: This ShellOverlays instance has already been activated.");

      try {
        string licenseId = string.Empty;
        if (sink != null)
          licenseId = KeyCheck.GetLicenseIdAsHex(GetRTK());
        {
          licenseId = GetLicenseId();
        }

        if (!string.IsNullOrEmpty(_pathToDLL)) {
          AdjustDllPath();
        }

        string licenseIdAdjusted = licenseId.Equals("TRIAL") ? "00000000" : licenseId;

        _guardMutex = new System.Threading.Mutex(false, "Local\\OverlayIconMutex_" + licenseIdAdjusted);
        _mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen("Local\\OverlayIconMMF_" + licenseIdAdjusted, 4096);
        UpdateMMF(false);

        if (string.IsNullOrEmpty(_iconSetName))
        {
          if (!string.IsNullOrEmpty(licenseId))
            _iconSetName = $"ZenteVan_{(!string.IsNullOrEmpty(licenseId) ? licenseId + "_" : "")}";
          else
            _iconSetName = $"ZenteVan_{new Random().Next().ToString()}_";
        }

        ShellFolderServer.InstallOverlayIcons(GetRTK(), _pathToDLL, _iconSetName,
          _ipcFormat, _serverStartCommandLine,
          _serverStartOperation, _serverStartArguments, _serverStartWorkingDirectory,
          (uint)_serverStartShowOption, (uint)(_serverStartTimeToWait < 0 ? 5000 : _serverStartTimeToWait));
      } catch (ZenteVanCoreException ex) {
        throw new CoreException(ex.Code, ex.Message);
      } finally {
        UpdateMMF(false);
        DisposeSyncObjects();
      }
    }

    public bool Active {
      get { return server != null; }
    }

    public void Do_Activate() {
      if (server != null)
        throw new CoreException(61, "SHB0061: This ShellOverlays instance has already been activated.");

      server = new OverlayIconsServer();
      server.GetOverlayInfo += OnGetOverlayInfo;
      server.IsMemberOf += OnIsMemberOf;

      OverlayIconsConfiguration config = new OverlayIconsConfiguration();
      config.NativeDllPath = _pathToDLL;
      config.IpcFormat = _ipcFormat;
      config.ThrowOnDuplicateEndPoint = _throwOnDuplicateEndPoint;
      config.NativeProxy = FindProxy();

      if (string.IsNullOrEmpty(config.NativeDllPath) && config.NativeProxy == null)
      {
        ResetServer();
        throw new CoreException(20, "SHB0020: Cannot load native proxy DLL.");
      }

      try
      {
        string licenseId = string.Empty;
        if (sink != null)
          licenseId = KeyCheck.GetLicenseIdAsHex(GetRTK());

        string licenseIdAdjusted = licenseId.Equals("TRIAL") ? "00000000" : licenseId;
        string scope = System.Environment.UserInteractive ? "Local" : "Global";

        _guardMutex = new System.Threading.Mutex(false, scope + "\\OverlayIconMutex_" + licenseIdAdjusted);
        _mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen(scope + "\\OverlayIconMMF_" + licenseIdAdjusted, 4096);
        UpdateMMF(false);
        server.Start(config);
      }
      catch (ZenteVanCoreException ex)
      {
        ResetServer();
        throw new CoreException(ex.Code, ex.Message);
      }
      catch
      {
        ResetServer();
        throw;
      }
    }

    private void ResetServer()
    {
      if (server != null)
      {
        server.GetOverlayInfo -= OnGetOverlayInfo;
        server.IsMemberOf -= OnIsMemberOf;
        server = null;
      }
      DisposeSyncObjects();
    }

    public void Do_Deactivate() {
      if (server == null)
        return;

      try
      {
        UpdateMMF(true);
        server.Stop(ServerStopOptions.WaitForCallsToComplete);
        server = null;
        DisposeSyncObjects();
      }
      catch (ZenteVanCoreException ex)
      {
        throw new CoreException(ex.Code, ex.Message);
      }
    }

    public void Do_Uninstall() {
      try {
        if (!string.IsNullOrEmpty(_pathToDLL)) {
          AdjustDllPath();
        }

        UpdateMMF(true);
        ShellFolderServer.UninstallOverlayIcons(GetRTK(), _pathToDLL);
      }
      catch (ZenteVanCoreException ex) {
        FireError(ex.Code, ex.Message);
      }
      catch (Exception ex) {
        FireError(-1, ex.Message);
      }
    }

    public string GetIconSetName()
    {
      return _iconSetName;
    }

    public void SetIconSetName(string value)
    {
      _iconSetName = value;
    }
	  
    protected override string GetLicenseId()
    {
      string result = ((callback.ZenteVan.ShellOverlays)sink).licensedId;
      if (string.IsNullOrEmpty(result))
        result = "TRIAL";
      return result;
    }

    internal string GetIncludeMasks()
    {
      return _includeMasks;
    }

    internal void SetIncludeMasks(string value)
    {
      _includeMasks = value;
    }

    internal string GetExcludeMasks()
    {
      return _excludeMasks;
    }

    internal void SetExcludeMasks(string value)
    {
      _excludeMasks = value;
    }

    internal System.Collections.IList GetOverlayIcons()
    {
      return this._overlayIcons.ToArray();
    }

    public override void FireError(int errorCode, string description)
    {
      if (sink != null)
        sink.FireError(errorCode, description);
    }

    private void OnIsMemberOf(object sender, OverlayIconsIsMemberOfEventArgs e)
    {
      if (sink != null)
      {
        if (e.IconNumber >= 0 && e.IconNumber < ICON_COUNT)
        {
          COverlayIcon icon = _overlayIcons[e.IconNumber];

          var showIcon = new bool[1] { false };
          sink.FireUseIcon(e.IconNumber, e.Path, e.Attributes, showIcon);

          e.Priority = icon.GetPriority();
          e.Apply = showIcon[0];
          e.Handled = true;
        }
      }
    }

    private void OnGetOverlayInfo(object sender, OverlayIconsGetOverlayInfoEventArgs e)
    {
      if (e.IconNumber >= 0 && e.IconNumber < ICON_COUNT)
      {
        COverlayIcon icon = _overlayIcons[e.IconNumber];

        e.IconPath = icon.GetIconPath();
        e.IconIndex = icon.GetIconIndex();
        e.Handled = true;
      }
    }
  }

  internal class CShellColumnInfo
  {
    internal string Name;
    internal int Flags;
    internal int DefaultWidth;
  }

  internal class CShellIconColumnInfo: CShellColumnInfo
  {
    internal string IconSourcePropDesc;
    internal string IconUIPropDesc;
  }

  internal class CShellIconColumn
  {
    internal PropertyDescription IconSourceProperty = null;
    internal PropertyDescription IconUIProperty = null;
  }

  internal class CShellItemInfo
  {
    internal ShellItem Item = null;
    internal string Id;
    internal string DisplayName;
    internal string FileSystemPath;
    internal long Size = 0;
    internal long Attributes = 0;
    internal string IconPath;
    internal int IconIndex;
    internal int MaxNameLength;
    internal string CharactersAllowed;
    internal string CharactersDisallowed;
  }
    
  internal class CShellMenuItemInfo
  {
    internal string Caption;
    internal string Verb;
    internal string ParentVerb;
    internal bool Enabled = false;
  }

  internal class CShellFolderTask
  {
    internal int Id = 0;
  }

  internal class CShellListShellItemsTask : CShellFolderTask
  {
    internal ShellItem CurrentItem = null;
    internal List<CShellItemInfo> Results = new List<CShellItemInfo>();
  }

  internal class CShellListMenuItemsTask : CShellFolderTask
  {
    internal ShellMenu ExistingMenu = null;
    internal ShellMenu AppendMenu = null;
    internal CShellSimpleFolder Folder = null;
  }

  internal class CShellDragTask : CShellFolderTask
  {
    internal ShellDataObject DataObject { get; set; } = null;
  }

  internal class CShellFolderTasks : Dictionary<int, CShellFolderTask>
  {
    private volatile int _ctr = 1;
    
    public CShellListShellItemsTask AddListShellItemsTask()
    {
      CShellListShellItemsTask result = new CShellListShellItemsTask() { Id = Interlocked.Increment(ref _ctr) };
      this.Add(result.Id, result);
      return result;
    }

    public CShellListMenuItemsTask AddListMenuItemsTask()
    {
      CShellListMenuItemsTask result = new CShellListMenuItemsTask() { Id = Interlocked.Increment(ref _ctr) };
      this.Add(result.Id, result);
      return result;
    }

    public CShellDragTask AddDragTask()
    {
      CShellDragTask result = new CShellDragTask() { Id = Interlocked.Increment(ref _ctr) };
      this.Add(result.Id, result);
      return result;
    }

  }

  internal class CShellSimpleItem: ShellItem
  {
    private CShellFolder _owner;
    private bool _isFileSystemFile = false;
    protected string _userProvidedId = null;
    protected string _name = null;

    public CShellSimpleItem(CShellFolder owner, ShellFolder parent, string userProvidedId)
      : base(parent, new StringKeyShellItemId(userProvidedId))
    {
      this._owner = owner;
      this._userProvidedId = userProvidedId;

      if (parent is CShellSimpleFolder)
        ((CShellSimpleFolder)parent).AddToChildren(this);
    }

    public CShellSimpleItem(CShellFolder owner, ShellFolder parent, string userProvidedId, string fileSystemPath)
      : base(parent, new FileInfo(fileSystemPath))
    {
      this._owner = owner;
      this._userProvidedId = userProvidedId;
      this._isFileSystemFile = true;

      if (parent is CShellSimpleFolder)
        ((CShellSimpleFolder)parent).AddToChildren(this);
    }

    internal string UserProvidedId { get { return _userProvidedId; } set { _userProvidedId = value; } }

    internal void SetAttributes(SFGAO attributes)
    {
      Attributes = attributes;
    }

    internal void SetFileSystemPath(string path)
    {
      FileSystemPath = path;
    }

    internal void SetThumbnail(ShellThumbnail value)
    {
      Thumbnail = value;
    }

    internal void SetItemType(string value)
    {
      ItemType = value;
    }

    internal void SetContentName(string value)
    {
      _name = value;
    }

    public override ShellContent GetContent()
    {
      if (_isFileSystemFile)
        return base.GetContent();

      long size = Size;
      if (size == -1L)
        return null;

      CShellSimpleContent result = new CShellSimpleContent(_owner, _userProvidedId);
      result.Size = size;
      if (!string.IsNullOrEmpty(_name))
        result.Name = _name;

      return result;
    }

    public override bool TryGetPropertyValue(PropertyKey key, out object value)
    {
      if (key.Equals(callback.ZenteVan.Core.WindowsPropertySystem.System.InfoTipText) || key.Equals(callback.ZenteVan.Core.WindowsPropertySystem.System.PropList.InfoTip))
      {
        string[] resultValue = new string[1] { "" };
        _owner.FireGetInfoTip(UserProvidedId, resultValue);
        if (!string.IsNullOrEmpty(resultValue[0]))
        {
          value = resultValue[0];
          return true;
        }
      }

      bool result = base.TryGetPropertyValue(key, out value);

      if (!result && _isFileSystemFile)
      {
        if (key == PropertyStore.TransferMediumItem ||
          key == PropertyStore.IdentityName ||
          key == PropertyStore.PreviewItem ||
          key == PropertyStore.CurrentItem ||
          key == PropertyStore.DelegateItem ||
          key == PropertyStore.DisplayItem ||
          key == PropertyStore.Moniker)
        {
          value = this.FileSystemPath;
          return true;
        }
      }

      return result;
    }
    
    internal void SetIconPropertyValue(string formatGUID, int propertyId, long value)
    {
      if (Parent is CShellSimpleFolder)
      {
        CShellIconColumn column = ((CShellSimpleFolder)Parent).FindIconColumnByUIID(formatGUID, propertyId);
        if (column != null)
        {
          var propertyStore = new MemoryPropertyStore();
          propertyStore.SetValue(callback.ZenteVan.Core.WindowsPropertySystem.System.PropList.StatusIcons, "prop:" + column.IconSourceProperty.CanonicalName);
          propertyStore.SetValue(callback.ZenteVan.Core.WindowsPropertySystem.System.PropList.StatusIconsDisplayFlag, (uint)2); // display both description and the icon.
          propertyStore.SetValue(column.IconSourceProperty, value);
          
          SetPropertyValue(column.IconUIProperty, propertyStore);
        }
        else
          _owner._server.ReportErrorAndThrow(87, $"Property with FormatGUID='{formatGUID}' and PropertyId={propertyId} has not been found");
      }
    }

    protected override void FireCompareItems(ShellItem other, string formatId, int propertyId, int options, bool[] handled, int[] result)
    {
      handled[0] = false;

      string otherUserProvidedId = null;
      if (other is CShellSimpleFolder)
        otherUserProvidedId = ((CShellSimpleFolder)other).UserProvidedId;
      else if (other is CShellSimpleItem)
        otherUserProvidedId = ((CShellSimpleItem)other).UserProvidedId;

      if (otherUserProvidedId == null)
        return;

      _owner.FireCompareItems(_userProvidedId, otherUserProvidedId, formatId, propertyId, options, handled, result);
    }
  }
}
