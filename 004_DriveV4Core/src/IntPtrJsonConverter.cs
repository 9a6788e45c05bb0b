/*
 * Reads and writes IntPtr as a JSON integer through a 64-bit value; in a 32-bit process,
 * out-of-range numbers throw when read.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public class IntPtrJsonConverter : JsonConverter<nint>
{
	public override nint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		return new IntPtr(reader.GetInt64());
	}

	public override void Write(Utf8JsonWriter writer, nint value, JsonSerializerOptions options)
	{
		writer.WriteNumberValue(value.ToInt64());
	}
}
