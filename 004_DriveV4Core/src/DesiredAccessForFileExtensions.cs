/*
 * Reports whether a raw file access mask shares any bit with flag.
 */
namespace DriveV4.Core;

public static class DesiredAccessForFileExtensions
{
    public static bool HasFlag(this int desiredAccess, DesiredAccessForFile flag)
    {
        return (desiredAccess & (int)flag) != 0;
    }
}
