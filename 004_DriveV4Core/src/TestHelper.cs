/*
 * Writes a non-public instance field of the static type T, found by name through reflection.
 */
namespace DriveV4.Core;

public static class TestHelper
{
	public static void SetPrivateField<T>(T obj, string fieldName, object value)
	{
		typeof(T).GetField(fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(obj, value);
	}
}
