/*
 * Describes how an on-demand provider is registered: identity, shell capabilities, and hydration,
 * in-sync and population policies. The constructor captures the current Windows user SID and picks
 * defaults, adding auto-dehydration only on a new enough kernel. FinalProviderName derives the
 * name to register from ProviderName, the IPC server display name and that SID.
 * ComputeEnableFolderIndexing turns the EnableFolderIndexing flag into a per-root answer that
 * depends on the drive type.
 */
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace callback.ZenteVan.Core.Synchronization
{
    public class OnDemandLocalFileSystemRegistration
    {
        public OnDemandLocalFileSystemRegistration()
        {
            EnableFolderIndexing = true;
            AddUserSidToProviderName = true;
            // Read from the process identity when the object is built. If it comes back null,
            // FinalProviderName leaves the name without a SID.
            UserSid = WindowsIdentity.GetCurrent()?.User?.ToString();
            UseUserSidForPathRegistration = true;
            RegisterForShell = true;
            AllowItemAvailability = true;
            AllowSyncStatus = false;
            AllowSyncPause = false;
            AllowSyncRefresh = false;
            AllowPartialFile = true;
            HideShare = true;
            HardLinkPolicy = OnDemandHardLinkPolicy.Allowed;
            // Flags are combined, so any of the three listed creation or write times count toward
            // the in-sync policy.
            InSyncPolicy = OnDemandInSyncPolicy.FileCreationTime | OnDemandInSyncPolicy.DirectoryCreationTime | OnDemandInSyncPolicy.FileLastWriteTime;
            HydrationPolicy = OnDemandHydrationPolicy.Partial;
            HydrationPolicyModifier = OnDemandHydrationPolicyModifier.None;
            // AutoDehydrationAllowed is OR-ed in only for kernel 10.0.17134 or later. On older
            // kernels the modifier stays None.
            if (WindowsUtilities.KernelVersion >= new Version(10, 0, 17134))
            {
                HydrationPolicyModifier |= OnDemandHydrationPolicyModifier.AutoDehydrationAllowed;
            }
            PopulationPolicy = OnDemandPopulationPolicy.AlwaysFull;
        }

        public virtual string UserSid { get; set; }
        public virtual string ProviderName { get; set; }
        public virtual string FinalProviderName
        {
            get
            {
                // A null, empty or whitespace ProviderName falls back to the IPC server's display
                // name.
                string finalProviderName = ProviderName;
                if (string.IsNullOrWhiteSpace(finalProviderName))
                {
                    finalProviderName = IpcServer.Default.DisplayName;
                }
                // Backslashes become dots. For example, "My\Sync" becomes "My.Sync".
                finalProviderName = finalProviderName.Replace("\\", ".");
                if (AddUserSidToProviderName && UserSid != null)
                {
                    // A "{userSid}" placeholder, matched in any case, has every occurrence
                    // replaced by the SID. Otherwise the SID is appended after "!", so "My.Sync"
                    // becomes "My.Sync!S-1-5-21-1".
                    if (finalProviderName.IndexOf("{userSid}", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        finalProviderName = finalProviderName.Replace("{userSid}", UserSid, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        finalProviderName += "!" + UserSid;
                    }
                }
                return finalProviderName;
            }
        }

        public virtual string ProviderVersion { get; set; }
        public virtual string ProviderDisplayName { get; set; }
        public virtual string ProviderIconResource { get; set; }
        public virtual bool RegisterForShell { get; set; }
        public virtual bool AddUserSidToProviderName { get; set; }
        public virtual bool UseUserSidForPathRegistration { get; set; }
        public virtual Action<string, OnDemandLocalFileSystemRegistration, RegistryKey> RegisterFunc { get; set; }
        public virtual bool AllowItemAvailability { get; set; }
        public virtual bool AllowSyncStatus { get; set; }
        public virtual bool AllowSyncPause { get; set; }
        public virtual bool AllowSyncRefresh { get; set; }
        public virtual bool AllowPartialFile { get; set; }
        public virtual bool HideContextMenu { get; set; }
        public virtual bool HideShare { get; set; }
        public virtual bool ShowAsGroup { get; set; }
        public virtual bool EnableFolderIndexing { get; set; }
        public virtual bool Force { get; set; }
        public virtual Guid ThumbnailProviderClsid { get; set; }
        public virtual OnDemandProtectionMode ProtectionMode { get; set; }
        public virtual OnDemandHardLinkPolicy HardLinkPolicy { get; set; }
        public virtual OnDemandHydrationPolicy HydrationPolicy { get; set; }
        public virtual OnDemandHydrationPolicyModifier HydrationPolicyModifier { get; set; }
        public virtual OnDemandInSyncPolicy InSyncPolicy { get; set; }
        public virtual OnDemandPopulationPolicy PopulationPolicy { get; set; }

        /// <summary>
        /// Throws for a null or unrooted path, and returns false whenever EnableFolderIndexing is
        /// off. Otherwise it answers true only when the drive holding the path is a fixed drive.
        /// </summary>
        protected internal virtual bool ComputeEnableFolderIndexing(string rootPath)
        {
            if (rootPath == null)
                throw new ArgumentNullException(nameof(rootPath));
            if (!Path.IsPathRooted(rootPath))
                throw new ArgumentException(null, nameof(rootPath));

            if (!EnableFolderIndexing)
                return false;

            // For "d:\Data\x", root is "d:\". It is compared, ignoring case, with each drive's
            // root directory, such as "D:\".
            string root = Path.GetPathRoot(rootPath);
            try
            {
                // If no drive matches, FirstOrDefault yields null and reading DriveType throws.
                // That lands in the catch below.
                return DriveInfo.GetDrives().FirstOrDefault(d => Conversions.EqualsIgnoreCase(d.RootDirectory.FullName, root, false)).DriveType == DriveType.Fixed;
            }
            catch
            {
                // Any failure, including a failed drive enumeration or no matching drive, leaves
                // indexing enabled.
                return true;
            }
        }
    }
}
