using System;
using System.ComponentModel;

namespace callback.ZenteVan.Core
{
	/// <summary>Provides data for the <see cref="OnDemandDataObject.MediumSet"/> event.</summary>
	public class OnDemandDataMediumSetEventArgs : CancelEventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="OnDemandDataMediumSetEventArgs"/> class.</summary>
		/// <param name="format">The format of the medium being supplied.</param>
		/// <param name="medium">The data medium being supplied.</param>
		public OnDemandDataMediumSetEventArgs(OnDemandDataFormat format, OnDemandDataMedium medium)
		{
			// Handlers always get a format and a medium; setting Cancel keeps the medium from
			// being stored.
			if (format == null) throw new ArgumentNullException(nameof(format));
			if (medium == null) throw new ArgumentNullException(nameof(medium));
			Format = format;
			Medium = medium;
		}

		/// <summary>Gets the format of the medium being supplied.</summary>
		public OnDemandDataFormat Format { get; }

		/// <summary>Gets the data medium being supplied.</summary>
		public OnDemandDataMedium Medium { get; }
	}
}
