using System;

namespace nsoftware.core.j2cs {
	/// <summary>
	/// Converts between .NET ticks (100 ns since 0001-01-01) and Java times (milliseconds since
	/// 1970-01-01). The kind of the DateTime is not changed: local ticks give a local Java time.
	/// </summary>
	internal static class DateConverter {
		/// <summary>
		/// Ticks of 1970-01-01 00:00.
		/// </summary>
		private const long EPOCH_TICKS = 621355968000000000L;

		internal static long ToJavaFormat(long ticks) {
			return (ticks - EPOCH_TICKS) / 10000;
		}

		internal static long ToCSFormat(long millis) {
			return millis * 10000 + EPOCH_TICKS;
		}
	}
}
