using System;

namespace nsoftware.core {
	/// <summary>
	/// The few java.lang.System services the ported code calls.
	/// </summary>
	internal static class JavaSystem {
		/// <summary>
		/// MAX_PATH of the Windows API, in characters.
		/// </summary>
		internal const int MaxPath = 260;

		/// <summary>
		/// System.arraycopy: overlapping ranges of one array are copied as if through a temporary
		/// copy, as Array.Copy does.
		/// </summary>
		internal static void Arraycopy(Array source, int sourceIndex, Array destination, int destinationIndex, int length) {
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		internal static long CurrentTimeMillis() {
			return CPlatform.TimeNow();
		}
	}
}
