using System;
using System.ComponentModel;

namespace callback.ZenteVan.Core
{
	/// <summary>Provides data for the <see cref="OnDemandDataObject.QueryData"/> event.</summary>
	public class OnDemandDataQueryDataEventArgs : CancelEventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="OnDemandDataQueryDataEventArgs"/> class.</summary>
		/// <param name="format">The format that data is queried for.</param>
		/// <exception cref="ArgumentNullException"><paramref name="format"/> is <see langword="null"/>.</exception>
		public OnDemandDataQueryDataEventArgs(OnDemandDataFormat format)
		{
			// Handlers can always read Format without a null check.
			if (format == null) throw new ArgumentNullException(nameof(format));
			Format = format;
		}

		/// <summary>Gets the format that data is queried for.</summary>
		public OnDemandDataFormat Format { get; }
	}
}
