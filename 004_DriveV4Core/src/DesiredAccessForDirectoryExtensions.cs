/*
 * Reports whether a raw directory access mask shares any bit with flag.
 */
namespace DriveV4.Core;

public static class DesiredAccessForDirectoryExtensions
{
    public static bool HasFlag(this int desiredAccess, DesiredAccessForDirectory flag)
    {
        return (desiredAccess & (int)flag) != 0;
    }
}
