/*
 * Carries a target path and the names of files and folders already there, as overridable settable
 * properties.
 */
using System.Collections.Generic;

namespace callback.ZenteVan.Core.WindowsShell
{
    public class CreateNewItemOptions
    {
        public virtual string TargetPath { get; set; }
        public virtual IEnumerable<string> ExistingFileNames { get; set; }
        public virtual IEnumerable<string> ExistingFolderNames { get; set; }
    }
}
