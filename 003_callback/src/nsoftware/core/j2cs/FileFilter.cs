/*
 * Predicate deciding whether a given JavaFile is accepted.
 */
namespace nsoftware.core.j2cs
{
	interface FileFilter {
		bool Accept(JavaFile f);
	}
}
