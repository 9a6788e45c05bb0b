using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core
{
	/// <summary>Provides data for a <see cref="OnDemandDataObject"/>.</summary>
	/// <remarks>
	/// <para><strong>OnDemandDataFormat</strong> Class derivation can be used with the <see cref="OnDemandDataObject.MediumGet"/> and <see cref="OnDemandDataObject.MediumSet"/> Events to expose a non-default data object content or to be more efficient if the data needs more time to be loaded into the data object.</para>
	/// <para>Specific implementations of the <strong>OnDemandDataFormat</strong> class are inner classes that interract with each underlaying clipboard format:</para>
	/// <list type="bullet">
	/// <item><description><strong>OnDemandDataFormat.CF_HDROPFormat</strong> - represents the CF_HDROP format.</description></item>
	/// <item><description><strong>OnDemandDataFormat.CFSTR_SHELLIDLISTFormat</strong> - represents the CFSTR_SHELLIDLIST format.</description></item>
	/// <item><description><strong>OnDemandDataFormat.FormatWithMedium</strong> - represents a format with an already supplied medium.</description></item>
	/// <item><description><strong>OnDemandFileDescriptorsDataFormat.CFSTR_FILECONTENTSEntryFormat</strong> - represents the CFSTR_FILECONTENTS format generalization.</description></item>
	/// <item><description><strong>OnDemandFileDescriptorsDataFormat.CFSTR_FILECONTENTSIndexFormat</strong> - represents the CFSTR_FILECONTENTS format indexed instance.</description></item>
	/// </list>
	/// </remarks>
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
	public class OnDemandDataFormat : IEquatable<OnDemandDataFormat>
	{
		/// <summary>Gets a clipboard format instance of the <strong>OnDemandDataFormat</strong> class for the CF_HDROP standard clipboard format.</summary>
		public static OnDemandDataFormat CF_HDROP { get; } = new CF_HDROPFormat();

		/// <summary>Gets a clipboard format instance of the <strong>OnDemandDataFormat</strong> class for the CFSTR_SHELLIDLIST standard clipboard format.</summary>
		public static OnDemandDataFormat CFSTR_SHELLIDLIST { get; } = new CFSTR_SHELLIDLISTFormat();

		/// <summary>Occurs when the medium is retrieved from a provider.</summary>
		public event EventHandler<OnDemandDataMediumGetEventArgs> MediumGet;

		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="OnDemandDataFormat"/> class for the specified format.</summary>
		/// <param name="format">The name of the clipboard format.</param>
		/// <param name="mediumType">Indicates the medium type for the clipboard format - combined flags of <see cref="TYMED"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="format"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="format"/> is empty.</exception>
		/// <exception cref="ZenteVanCoreException">The clipboard format was not registered.</exception>
		public OnDemandDataFormat(string format, TYMED mediumType) : this(ShellDataObjectFormat.RegisterClipboardFormat(format), mediumType)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="OnDemandDataFormat"/> class for the specified format.</summary>
		/// <param name="format">A <strong>short</strong> integer value that represents the clipboard format. Use a valid registered clipboard format.</param>
		/// <param name="mediumType">Indicates the medium type for the clipboard format - combined flags of <see cref="TYMED"/>.</param>
		public OnDemandDataFormat(int format, TYMED mediumType)
		{
			// An index of -1 and content aspect mean "whole data, normal rendering", the defaults
			// a plain format request uses.
			Format = format;
			Aspect = DVASPECT.DVASPECT_CONTENT;
			Index = -1;
			MediumType = mediumType;
		}
		#endregion

		#region Public Properties
		/// <summary>Gets the format ID for format of data being transferred.</summary>
		public int Format { get; }

		/// <summary>Gets the storage medium of used to transfer the object's data.</summary>
		public TYMED MediumType { get; }

		/// <summary>Gets or sets the part of the format's aspect required.</summary>
		public virtual int Index { get; set; }

		/// <summary>Gets or sets the aspect of the object that is of interest.</summary>
		public virtual DVASPECT Aspect { get; set; }

		/// <summary>Gets the friendly name of the format.</summary>
		public string Name
		{
			get
			{
				// Formats that have no registered name, such as built-in ones, fall back to their
				// number; for example, 15 shows as "15".
				var name = ShellDataObjectFormat.GetClipboardFormatName(Format).Nullify();
				return name ?? Format.ToString();
			}
		}

		#endregion

		#region Public Methods
		/// <summary>Returns a string representation of the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() => Name;

		/// <summary>Called when the format is added to a data object to let it handle custom initialization, if needed.</summary>
		/// <param name="dataObject">The data object this format is being added to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="dataObject"/> is <see langword="null"/>.</exception>
		protected internal virtual void OnAdded(OnDemandDataObject dataObject)
		{
			// The base only checks its argument; derived formats call it first and then add what
			// they need.
			if (dataObject == null) throw new ArgumentNullException(nameof(dataObject));
		}

		/// <summary>Raises the <see cref="MediumGet" /> event.</summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">An <see cref="OnDemandDataMediumGetEventArgs" /> that contains the event data.</param>
		protected virtual void OnMediumGet(object sender, OnDemandDataMediumGetEventArgs e)
		{
			MediumGet?.Invoke(sender, e);
		}

		/// <summary>Called to query if this format matches the one specified.</summary>
		/// <param name="format">The format to check this one against.</param>
		/// <returns>When overridden in a derived class, returns the matching format; otherwise, <strong>null</strong>.</returns>
		protected internal virtual OnDemandDataFormat GetMatchingFormat(OnDemandDataFormat format)
		{
			// Null means "no special match"; the data object then falls back to comparing fields.
			return null;
		}

		/// <summary>Determines whether the specified object is equal to the current object.</summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns><strong><see langword="true" /></strong> if the specified object is equal to the current object; otherwise, <strong><see langword="false" /></strong>.</returns>
		public override bool Equals(object obj) => Equals(obj as OnDemandDataFormat);

		/// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns><strong><see langword="true"/></strong> if the current object is equal to the <paramref name="other"/> parameter; otherwise, <strong><see langword="false"/></strong>.</returns>
		public virtual bool Equals(OnDemandDataFormat other)
		{
			if (other == null) return false;
			// All four fields must agree; GetFormat tries this strict match before looser ones.
			return Format == other.Format && Index == other.Index && Aspect == other.Aspect && MediumType == other.MediumType;
		}

		/// <summary>
		/// Used when any index is acceptable, such as one FileContents format serving every item.
		/// </summary>
		internal bool EqualsButIndex(OnDemandDataFormat other)
		{
			if (other == null) return false;
			return Format == other.Format && Aspect == other.Aspect && MediumType == other.MediumType;
		}

		internal bool EqualsButAspect(OnDemandDataFormat other)
		{
			if (other == null) return false;
			return Format == other.Format && Index == other.Index && MediumType == other.MediumType;
		}

		/// <summary>
		/// Only the format id and medium type must agree; index and aspect are ignored.
		/// </summary>
		internal bool EqualsLoose(OnDemandDataFormat other)
		{
			if (other == null) return false;
			return Format == other.Format && MediumType == other.MediumType;
		}

		/// <summary>
		/// A missing or zero format id means there is no usable request, so null is returned and
		/// the caller stops.
		/// </summary>
		internal static OnDemandDataFormat FromDictionary(IpcDictionary dictionary)
		{
			var format = dictionary.GetValue<int>("Format", 0);
			if (format == 0) return null;
			var tymed = dictionary.GetValue<TYMED>("Tymed", TYMED.TYMED_HGLOBAL);
			return new OnDemandDataFormat(format, tymed)
			{
				Index = dictionary.GetValue("Index", -1),
				Aspect = dictionary.GetValue("Aspect", DVASPECT.DVASPECT_CONTENT)
			};
		}

		/// <summary>Serves as the default hash function.</summary>
		/// <returns>A hash code for the current object.</returns>
		public override int GetHashCode()
		{
			// Only Format is hashed, so formats that differ only in index, aspect or medium still
			// hash alike, which stays consistent with every Equals variant.
			return Format;
		}

		/// <summary>Retrieves the medium for the data object.</summary>
		/// <param name="dataObject">The data object to retrieve the medium for.</param>
		/// <returns>The medium for the data.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataObject"/> is <see langword="null"/>.</exception>
		public virtual OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
		{
			if (dataObject == null) throw new ArgumentNullException(nameof(dataObject));
			// Handlers attached to this format supply the medium; if none sets it, the result is
			// null.
			var e = new OnDemandDataMediumGetEventArgs(dataObject, this);
			OnMediumGet(this, e);
			return e.Medium;
		}
		#endregion

		internal class FormatWithMedium : OnDemandDataFormat
		{
			private readonly OnDemandDataMedium _medium;
			/// <summary>
			/// The medium type comes from the medium, not from the requested format, so the stored
			/// entry describes what is really held.
			/// </summary>
			public FormatWithMedium(OnDemandDataFormat format, OnDemandDataMedium medium) : base(format.Format, medium.MediumType)
			{
				_medium = medium;
			}

			public override OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
			{
				// The stored medium is returned as is, and MediumGet handlers are never raised for
				// it.
				return _medium;
			}
		}

		internal class OnDemandCookieFormat : OnDemandDataFormat
		{
			/// <summary>
			/// The cookie travels as a named format so another process can find this object through
			/// the data it exposes.
			/// </summary>
			public OnDemandCookieFormat(IpcCookie cookie) : base("ZenteVan.Core.Cookie", TYMED.TYMED_HGLOBAL)
			{
				Cookie = cookie;
			}

			public IpcCookie Cookie { get; }

			public override OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
			{
				// The cookie's value travels as its raw bytes, using BitConverter's machine byte
				// order.
				return new OnDemandDataMedium(BitConverter.GetBytes(Cookie.Value));
			}
		}

		private class CF_HDROPFormat : OnDemandDataFormat
		{
			/// <summary>
			/// 15 is the standard clipboard id for CF_HDROP, which needs no registration.
			/// </summary>
			public CF_HDROPFormat() : base(15, TYMED.TYMED_HGLOBAL)
			{
			}

			public override OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
			{
				if (dataObject.Items != null)
				{
					// Items without a file system path are skipped, so purely virtual items add
					// nothing to the drop list.
					var bytes = ShellDataObjectFormat.BuildCF_HDROPAsByteArray(
						dataObject.Items.Select(i => i?.FileSystemPath)
						.Where(p => p != null), null, false);
					// An empty result counts as no data, so the format gives a null medium instead
					// of a zero-length one.
					if (bytes != null && bytes.Length > 0)
						return new OnDemandDataMedium(bytes);
				}
				return null;
			}
		}
		private class CFSTR_SHELLIDLISTFormat : OnDemandDataFormat
		{
			public CFSTR_SHELLIDLISTFormat() : base("Shell IDList Array", TYMED.TYMED_HGLOBAL)
			{
			}

			public override OnDemandDataMedium GetMedium(OnDemandDataObject dataObject)
			{
				if (dataObject.Items != null)
				{
					// Only items that have an identifier list take part.
					var bytes = ShellDataObjectFormat.BuildCFSTR_SHELLIDLISTAsByteArray(dataObject.Items
						.Select(i => i?.IdList)
						.Where(i => i != null));
					if (bytes != null && bytes.Length > 0)
						return new OnDemandDataMedium(bytes);
				}
				return null;
			}
		}
	}
}
