/*
 * Event data for a file dialog share violation; Response is null until a handler sets it to pick
 * the dialog's answer.
 */
using callback.ZenteVan.Core.Utilities;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class ShareViolationFileDialogEventArgs : FileDialogEventArgs
    {
        internal ShareViolationFileDialogEventArgs(
            FileDialogEventType type,
            ShellFolder folder)
            : base(type, folder)
        {
        }

        public WindowsShell.FDE_SHAREVIOLATION_RESPONSE? Response { get; set; }
    }
}
