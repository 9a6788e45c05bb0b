using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
	/// <summary>Represents an argument <see cref="FileDialog.ConfirmOverwrite"/> event.</summary>
	public sealed class OverwriteFileDialogEventArgs : FileDialogEventArgs
	{
		/// <summary>
		/// Response stays null until a handler sets it.
		/// </summary>
		internal OverwriteFileDialogEventArgs(FileDialogEventType type, ShellFolder folder) : base(type, folder)
		{
		}

		/// <summary>Gets or sets the response to use for overwriting a file.</summary>
		public FDE_OVERWRITE_RESPONSE? Response { get; set; }
	}
}
