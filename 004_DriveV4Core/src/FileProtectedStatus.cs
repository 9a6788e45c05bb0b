/*
 * Carries a user id and name for a file's protected status, readable by JSON and MemoryPack
 * serializers.
 */
using System.Text.Json.Serialization;
using MemoryPack;

namespace DriveV4.Core;


[MemoryPackable]
public partial record FileProtectedStatus
{
     [JsonPropertyName("userId")]
     [MemoryPackOrder(1)]
     public long UserId { get; set; }

     [JsonPropertyName("userName")]
     [MemoryPackOrder(2)]
     public string UserName { get; set; }
}
