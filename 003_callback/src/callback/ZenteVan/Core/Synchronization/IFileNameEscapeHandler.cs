/*
 * Converts file names: reserved names and single invalid characters each become an escape string,
 * and a third call takes a whole file name.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public interface IFileNameEscapeHandler
    {
        string EscapeReservedName(string reservedName);
        string EscapeInvalidChar(char invalidChar);
        string UnescapeFileName(string fileName);
    }
}
