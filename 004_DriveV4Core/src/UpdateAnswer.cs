/*
 * Update answer codes where None is zero and the default, and Error is -1.
 */
namespace DriveV4.Core
{
    public enum UpdateAnswer
    {
        Error = -1,
        None = 0,
        Updated = 1,
        Cancel = 2,
        ForceButCancel = 3,
        DetectedNewerVersion = 4,
    }
}
