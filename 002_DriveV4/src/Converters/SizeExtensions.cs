/*
 * Formats a byte count in 1024 steps up to GB with at most two decimals; for example 1536 gives
 * "1.5 KB".
 */
namespace DriveV4.Converters;

public static class SizeExtensions
{
    public static string ToHumanReadableBytes(this long bytes)
    {
        if (bytes < 1024)
            return $"{bytes} bytes";
        if (bytes < 1024 * 1024)
            return $"{bytes / 1024d:0.##} KB";
        if (bytes < 1024L * 1024 * 1024)
            return $"{bytes / (1024d * 1024):0.##} MB";

        return $"{bytes / (1024d * 1024 * 1024):0.##} GB";
    }
}
