namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Predicate taking a JavaFile together with a name string to accept or reject.
	/// </summary>
	interface FilenameFilter {
		bool Accept(JavaFile f, string name);
	}
}
