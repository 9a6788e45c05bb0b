using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core
{
	/// <summary>Indicates that supplied data in stream contains file descriptors.</summary>
	/// <example>
	/// <code lang="CS">
	/// <![CDATA[
	/// // let args be the OnDemandDataMediumGetEventArgs
	/// if (args.DataObject.Items != null)
	/// {
	///    var formatDescriptors = new OnDemandFileDescriptorsDataFormat(false);
	///    args.DataObject.AddFormat(formatDescriptors);
	/// 
	///    if (formatDescriptors.Equals(args.Format))
	///    {
	///        // get file descriptors for all items in the selection
	///        var descriptors = args.DataObject.Items.Where(i => i != null)
	///            .Select(i => FileStreamDescriptor.FromIdList(i, null));
	///        // generate binary data out of descriptors
	///        args.Medium = new OnDemandDataMedium(
	///            ShellDataObjectFormat.BuildCFSTR_FILEDESCRIPTORWAsByteArray(descriptors, out _finalDescriptors));
	///    }
	/// }
	/// ]]>
	/// </code>
	/// </example>
	public class OnDemandFileDescriptorsDataFormat : OnDemandDataFormat
	{
		/// <summary>
		/// Filled by GetMedium as a side effect; the FileContents entries read it, so descriptors
		/// must be requested before contents.
		/// </summary>
		private IReadOnlyList<FileStreamDescriptor> _finalDescriptors;

		/// <summary>Initializes a new instance of the <see cref="OnDemandFileDescriptorsDataFormat"/> class.</summary>
		/// <param name="addDataObjectItems">A flag that indicates whether to add current data object items to the provided descriptors.</param>
		public OnDemandFileDescriptorsDataFormat(bool addDataObjectItems) : base("FileGroupDescriptorW", TYMED.TYMED_HGLOBAL)
		{
			AddDataObjectItems = addDataObjectItems;
		}

		/// <summary>Gets a value indicating whether to add current data object items to the provided descriptors.</summary>
		public bool AddDataObjectItems { get; }

		private class CFSTR_FILECONTENTSEntryFormat : OnDemandDataFormat
		{
			private readonly OnDemandFileDescriptorsDataFormat _coupledFormat;
			public CFSTR_FILECONTENTSEntryFormat(OnDemandFileDescriptorsDataFormat coupledFormat) : base("FileContents", TYMED.TYMED_ISTREAM)
			{
				_coupledFormat = coupledFormat;
			}

			protected internal override OnDemandDataFormat GetMatchingFormat(OnDemandDataFormat format)
			{
				// Any FileContents request matches, whatever its index, and gets a new entry for
				// that index bound to this descriptor format.
				if (format.Format == Format)
					return new CFSTR_FILECONTENTSIndexFormat(_coupledFormat, format.Index);
				return base.GetMatchingFormat(format);
			}
		}
		private class CFSTR_FILECONTENTSIndexFormat : OnDemandDataFormat
		{
			private readonly OnDemandFileDescriptorsDataFormat _coupledFormat;
			private readonly int _index;
			public CFSTR_FILECONTENTSIndexFormat(OnDemandFileDescriptorsDataFormat coupledFormat, int index) : base("FileContents", TYMED.TYMED_ISTREAM)
			{
				_coupledFormat = coupledFormat;
				_index = index;
			}

			public override OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
			{
				var fd = _coupledFormat._finalDescriptors;
				// A content request before the descriptors are built, or outside their range,
				// gives no medium; for example, with 3 descriptors, index 3 gives null.
				if (fd == null || _index < 0 || _index >= fd.Count)
					return null;
				return new OnDemandDataMedium(fd[_index].GetStream(true));
			}
		}

		/// <summary>Called when the format is added to a data object to let it handle custom initialization, if needed.</summary>
		/// <param name="dataObject">The data object this format is being added to.</param>
		protected internal override void OnAdded(OnDemandDataObject dataObject)
		{
			base.OnAdded(dataObject);
			// Adding the descriptor format also adds its FileContents partner, so both go onto the
			// data object together.
			dataObject.AddFormat(new CFSTR_FILECONTENTSEntryFormat(this));
		}

		/// <summary>Retrieves the medium for the data object.</summary>
		/// <param name="dataObject">The data object to retrieve the medium for.</param>
		/// <returns>The medium for the data.</returns>
		public override OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
		{
			// A medium supplied by a handler takes priority, and then _finalDescriptors is not
			// refreshed.
			var medium = base.GetMedium(dataObject);
			if (medium != null)
				return medium;
			var descriptors = GetDescriptors(dataObject);
			if (descriptors != null)
			{
				var bytes = ShellDataObjectFormat.BuildCFSTR_FILEDESCRIPTORWAsByteArray(descriptors, out _finalDescriptors);
				if (bytes != null && bytes.Length > 0)
					return new OnDemandDataMedium(bytes);
			}
			return null;
		}

		/// <summary>Called to retrieve file descriptors that should be used for the stream contents supplied in the <see cref="OnDemandDataMedium"/>.</summary>
		/// <param name="dataObject">The data object retrieving the descriptors for.</param>
		/// <returns>The <see cref="FileStreamDescriptor"/>s to use. These represent binary data provided by this format instance - see <see cref="GetMedium"/> ancestor method.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="dataObject"/> is <see langword="null"/>.</exception>
		public virtual IEnumerable<FileStreamDescriptor> GetDescriptors(OnDemandDataObject dataObject)
		{
			if (dataObject == null) throw new System.ArgumentNullException(nameof(dataObject));
			// Without AddDataObjectItems the list is empty, and
			// BuildCFSTR_FILEDESCRIPTORWAsByteArray then decides whether any bytes result.
			if (AddDataObjectItems && dataObject.Items != null)
				return dataObject.Items.Where(i => i != null)
				.Select(i => FileStreamDescriptor.FromIdList(i, null));
			return Enumerable.Empty<FileStreamDescriptor>();
		}
	}
}
