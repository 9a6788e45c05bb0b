/*
 * Update kinds numbered 0 to 2, so default(UpdatedType) is Modified.
 */
namespace DriveV4.Core
{
    public enum UpdatedType
    {
        Modified = 0,
        Deleted = 1,
        Moved = 2,
    }
}
