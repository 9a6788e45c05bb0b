/*
 * Accepts device fields in snake_case or camelCase. The write-only camelCase setters fill only a
 * still-null value, so a non-null snake_case value wins in either order.
 */
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public class DeviceApplicationResponse
{
	[JsonPropertyName("device_status")]
	public string? DeviceStatus { get; set; }

	[JsonPropertyName("device_token")]
	public string? DeviceToken { get; set; }

	[JsonPropertyName("deviceStatus")]
	public string? DeviceStatusCamelCase { set { DeviceStatus ??= value; } }

	[JsonPropertyName("deviceToken")]
	public string? DeviceTokenCamelCase { set { DeviceToken ??= value; } }
}
