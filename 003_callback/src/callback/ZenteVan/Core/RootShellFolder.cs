/*
 * Models a shell folder flagged as root, with fixed folder attributes. Its full display and
 * parsing names are computed on first read through overridable hooks that default to the root-name
 * helpers. A second constructor also records a directory's full path as FileSystemPath.
 */
using System;
using System.IO;

using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class RootShellFolder : ShellFolder
    {
        public RootShellFolder(ShellItemIdList idList)
            : base(idList)
        {
            this.Attributes = SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_HASSUBFOLDER | SFGAO.SFGAO_STORAGEANCESTOR;

            // Passing true makes each Lazy thread-safe, so concurrent first reads compute a name
            // once, and overrides of the Get methods run at that point.
            _fullDisplayName = new Lazy<string>(GetFullDisplayName, true);
            _fullParsingName = new Lazy<string>(GetFullParsingName, true);
            this.IsRoot = true;
        }

        public RootShellFolder(ShellItemIdList idList, DirectoryInfo info)
            : this(idList)
        {
            if (info is null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            this.FileSystemPath = info.FullName;
        }

        private readonly Lazy<string> _fullDisplayName;
        public override string FullDisplayName => _fullDisplayName.Value;

        private readonly Lazy<string> _fullParsingName;
        public override string FullParsingName => _fullParsingName.Value;

        protected virtual string GetFullDisplayName() =>
            this.GetRootFullDisplayName();

        protected virtual string GetFullParsingName() =>
            this.GetRootFullParsingName();
    }
}
