/*
 * Holds a signed-in user's access and refresh tokens and ids, in a MemoryPack-serializable shape.
 */
using MemoryPack;

namespace DriveV4.Core;

[MemoryPackable(GenerateType.Object)]
public partial class Token
{
    public string? UserAccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public long? UserId { get; set; }
    public string? LoginId { get; set; }
}
