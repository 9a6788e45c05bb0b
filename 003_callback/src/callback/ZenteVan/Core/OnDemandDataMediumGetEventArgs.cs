using System;

namespace callback.ZenteVan.Core
{
	/// <summary>Provides data for the <see cref="OnDemandDataObject.MediumGet"/> and <see cref="OnDemandDataFormat.MediumGet"/> events.</summary>
	public class OnDemandDataMediumGetEventArgs : EventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="OnDemandDataMediumGetEventArgs"/> class.</summary>
		/// <param name="dataObject">The data object containing original data.</param>
		/// <param name="format">The format of the medium to be retrieved.</param>
		public OnDemandDataMediumGetEventArgs(OnDemandDataObject dataObject, OnDemandDataFormat format)
		{
			// Both arguments are required, so handlers can use DataObject and Format without null
			// checks.
			if (dataObject == null) throw new ArgumentNullException(nameof(dataObject));
			if (format == null) throw new ArgumentNullException(nameof(format));
			DataObject = dataObject;
			Format = format;
		}

		/// <summary>Gets the data object containing original data.</summary>
		public OnDemandDataObject DataObject { get; }

		/// <summary>Gets the format of the medium to be retrieved.</summary>
		public OnDemandDataFormat Format { get; }

		/// <summary>Gets or sets the storage medium containing data being retrieved.</summary>
		/// <remarks>The event handler should set this property to supply data.</remarks>
		public OnDemandDataMedium Medium { get; set; }
	}
}
