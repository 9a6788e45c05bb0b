/*
 * Splits a raw int into the members of several flag enums, listing which flags the value carries.
 */
using System.IO;

namespace DriveV4.Core;

public static class DriveExtensions
{
    public static FileInfo[] GetFileInfoFlags(int value)
    {
        // A member is included only when all of its bits are set, so a zero-valued member always
        // matches and a multi-bit member needs every one of its bits.
        return Enum.GetValues<FileInfo>()
            .Where(flag => (value & (int)flag) == (int)flag)
            .ToArray();
    }

    public static FileAttributes[] GetFileAttributesFlags(int value)
    {
        // Zero yields just the default member; otherwise the zero member is dropped so it does not
        // appear beside the real flags.
        return value == 0
            ? [default]
            : Enum.GetValues<FileAttributes>()
                .Where(flag => (value & (int)flag) == (int)flag)
                .Where(x => x != default)
                .ToArray();
    }

    public static Attributes[] GetAttributesFlags(int value)
    {
        return Enum.GetValues<Attributes>()
            .Where(flag => (value & (int)flag) == (int)flag)
            .ToArray();
    }

    public static DesiredAccessForDirectory[] GetDesiredAccessForDirectoryFlags(int value)
    {
        return Enum.GetValues<DesiredAccessForDirectory>()
            .Where(flag => (value & (int)flag) == (int)flag)
            .ToArray();
    }

    public static DesiredAccessForFile[] GetDesiredAccessForFileFlags(int value)
    {
        return Enum.GetValues<DesiredAccessForFile>()
            .Where(flag => (value & (int)flag) == (int)flag)
            .ToArray();
    }

    public static ShareMode[] GetShareModeFlags(int value)
    {
        return Enum.GetValues<ShareMode>()
            .Where(flag => (value & (int)flag) == (int)flag)
            .ToArray();
    }
}
