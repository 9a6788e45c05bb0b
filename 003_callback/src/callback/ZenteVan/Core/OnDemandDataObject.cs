using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Ipc;

namespace callback.ZenteVan.Core
{
	/// <summary>Represents a data object that can retrieve or set data on demand.</summary>
	public class OnDemandDataObject : IDisposable
	{
		/// <summary>
		/// Formats added by the application, plus the cookie format and media received through
		/// SetMedium; AddFormat keeps at most one entry for each clipboard id.
		/// </summary>
		private readonly List<OnDemandDataFormat> _formats = new List<OnDemandDataFormat>();
		/// <summary>
		/// Never filled by the code shown, since SetMedium stores FormatWithMedium entries in
		/// _formats through AddFormat; it is cleared and searched along with it.
		/// </summary>
		private readonly List<OnDemandDataFormat.FormatWithMedium> _formatsWithMedium = new List<OnDemandDataFormat.FormatWithMedium>();
		/// <summary>Occurs when a medium for format id supplied.</summary>
		public event EventHandler<OnDemandDataMediumSetEventArgs> MediumSet;

		/// <summary>Occurs when a medium for requested the format id needed.</summary>
		public event EventHandler<OnDemandDataMediumGetEventArgs> MediumGet;

		/// <summary>Occurs when data for the requested format is queried.</summary>
		public event EventHandler<OnDemandDataQueryDataEventArgs> QueryData;

		internal readonly IpcCookie _ipcCookie;

		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="OnDemandDataObject"/> class.</summary>
		/// <param name="addDefaultFormats">Indicates whether to automatically initialize the object with a list of common formats supported by this class. The parameter is <strong>true</strong>, by default.</param>
		public OnDemandDataObject(bool addDefaultFormats = true)
		{
			// The cookie is created first because the cookie format added below needs it; Dispose
			// releases it again.
			_ipcCookie = IpcCookie.Create(this);
			// Stored only; nothing in this class adds default formats based on it.
			AddDefaultFormats = addDefaultFormats;
			AddFormat(new OnDemandDataFormat.OnDemandCookieFormat(_ipcCookie));
		}
		#endregion

		#region Public Properties

		/// <summary>Gets the long value of the cookie used for interop.</summary>
		protected long Cookie => _ipcCookie.Value;

		/// <summary>Gets a value indicating whether the object is initialized with a list of common formats supported by this class.</summary>
		public bool AddDefaultFormats { get; }

		/// <summary>Gets the folder containing the selected items, if any.</summary>
		public ShellFolder Folder { get; internal set; }

		/// <summary>Gets the currently selected items, if any.</summary>
		public IReadOnlyList<ShellItem> Items { get; internal set; }

		/// <summary>Gets the identifier of the parent window used to indicate parenting for possible user interface (UI) elements, if any.</summary>
		public IntPtr Hwnd { get; internal set; }
		#endregion

		#region Public Methods

		/// <summary>Adds a specified format to the current object, replacing any format with the same clipboard format identifier.</summary>
		/// <param name="format">An object that implements <see cref="OnDemandDataFormat" /> to be added to the <strong>OnDemandDataObject</strong> class.</param>
		/// <exception cref="ArgumentNullException"><paramref name="format"/> is <see langword="null"/>.</exception>
		public virtual void AddFormat(OnDemandDataFormat format)
		{
			if (format == null) throw new ArgumentNullException(nameof(format));
			// Removing by clipboard id first means a new format replaces any entry with the same
			// id, whatever its index, aspect or medium.
			RemoveFormat(format.Format);
			_formats.Add(format);
			// OnAdded runs after the insert, so a format can add its partner formats (as file
			// descriptors do) without removing itself.
			format.OnAdded(this);
		}

		/// <summary>
		/// Lists _formats first, then _formatsWithMedium, and that order decides which entry
		/// GetFormat picks when several match.
		/// </summary>
		internal IEnumerable<OnDemandDataFormat> AllFormats
		{
			get
			{
				foreach (var format in _formats)
					yield return format;
				foreach (var format in _formatsWithMedium)
					yield return format;
			}
		}

		/// <summary>Removes all formats from the data object.</summary>
		public virtual void RemoveAllFormats()
		{
			// This also removes the cookie format, so the object can no longer be found through
			// its cookie until one is added again.
			_formats.Clear();
			_formatsWithMedium.Clear();
		}

		/// <summary>Removes a specified format from the data object.</summary>
		/// <param name="format">The name of the clipboard format.</param>
		/// <exception cref="ArgumentNullException"><paramref name="format"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException"><paramref name="format"/> is empty.</exception>
		/// <exception cref="ZenteVanCoreException">The clipboard format was not registered.</exception>
		public void RemoveFormat(string format)
		{
			if (format == null) throw new ArgumentNullException(nameof(format));
			RemoveFormat(ShellDataObjectFormat.RegisterClipboardFormat(format));
		}

		/// <summary>Removes a specified format from the current object.</summary>
		/// <param name="format">A <strong>short</strong> integer value that represents the clipboard format.</param>
		public virtual void RemoveFormat(int format)
		{
			// Loops over copies so entries can be removed while iterating.
			foreach (var f in _formats.ToArray())
				if (f.Format == format)
					_formats.Remove(f);
			foreach (var f in _formatsWithMedium.ToArray())
				if (f.Format == format)
					_formatsWithMedium.Remove(f);
		}

		/// <summary>Raises the <see cref="MediumSet" /> event.</summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">An <see cref="OnDemandDataMediumSetEventArgs" /> that contains the event data.</param>
		protected virtual void OnMediumSet(object sender, OnDemandDataMediumSetEventArgs e)
		{
			MediumSet?.Invoke(sender, e);
		}

		/// <summary>Raises the <see cref="MediumGet" /> event.</summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">An <see cref="OnDemandDataMediumGetEventArgs" /> that contains the event data.</param>
		protected virtual void OnMediumGet(object sender, OnDemandDataMediumGetEventArgs e)
		{
			MediumGet?.Invoke(sender, e);
		}

		/// <summary>Raises the <see cref="QueryData" /> event.</summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="e">An <see cref="OnDemandDataQueryDataEventArgs" /> that contains the event data.</param>
		protected virtual void OnQueryData(object sender, OnDemandDataQueryDataEventArgs e)
		{
			QueryData?.Invoke(sender, e);
		}

		/// <summary>Returns a list with the default formats for the object.</summary>
		/// <param name="direction">A <see cref="DATADIR"/> value that specifies whether to return a list of Get formats, or a list of Set formats: <see cref="DATADIR.DATADIR_GET"/> to retrieve a list of Get formats or <see cref="DATADIR.DATADIR_SET"/> to retrieve a list of Set formats.</param>
		/// <returns>The list of available formats.</returns>
		protected virtual IEnumerable<OnDemandDataFormat> EnumerateFormats(DATADIR direction)
		{
			// Only the get direction lists formats; any other direction gives an empty list.
			if (direction != DATADIR.DATADIR_GET)
				return Enumerable.Empty<OnDemandDataFormat>();
			return AllFormats;
		}

		/// <summary>Determines whether the current object can provide data in a specific format.</summary>
		/// <param name="format">The format that should be checked for being provided by this <strong>OnDemandDataObject</strong> instance; more precisely, the <see cref="OnDemandDataFormat.Format"/>, <see cref="OnDemandDataFormat.Aspect"/>, <see cref="OnDemandDataFormat.Index"/> (if applicable), and <see cref="OnDemandDataFormat.MediumType"/>  are checked for equality.</param>
		/// <returns>If the current object provides a corresponding format, that format's object; otherwise <strong>null</strong>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="format"/> is <see langword="null"/>.</exception>
		protected virtual OnDemandDataFormat GetFormat(OnDemandDataFormat format)
		{
			if (format == null) throw new ArgumentNullException(nameof(format));
			// Formats are listed once, so every search pass below sees the same set.
			var formats = EnumerateFormats(DATADIR.DATADIR_GET)
				.Where(f => f != null).ToList();
			if (formats.Count == 0) return null;
			// A format's own matcher wins over field comparison; FileContents uses this to build a
			// new entry for each requested index.
			foreach (var f in formats)
			{
				var match = f.GetMatchingFormat(format);
				if (match != null)
					return match;
			}
			// The passes relax one field at a time: exact, then any index, then any aspect, then
			// id and medium only, and finally id alone. Within one pass the first listed format
			// wins.
			foreach (var f in formats)
				if (format.Equals(f))
					return f;
			foreach (var f in formats)
				if (format.EqualsButIndex(f))
					return f;
			foreach (var f in formats)
				if (format.EqualsButAspect(f))
					return f;
			foreach (var f in formats)
				if (format.EqualsLoose(f))
					return f;
			foreach (var f in formats)
				if (format.Format == f.Format)
					return f;
			return null;
		}

		/// <summary>Returns the data when the specified format is queried.</summary>
		/// <param name="format">The format that data should be retrieved in.</param>
		/// <returns>The medium used to render the data.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="format"/> is <see langword="null"/>.</exception>
		protected virtual OnDemandDataMedium GetMedium(OnDemandDataFormat format)
		{
			if (format == null) throw new ArgumentNullException(nameof(format));
			// With no matching format nothing is asked for, and handlers are not raised.
			var expectedFormat = GetFormat(format);
			if (expectedFormat == null) return null;
			// The event gets the format the caller requested, not the matched entry, so handlers
			// see the real index and aspect.
			var e = new OnDemandDataMediumGetEventArgs(this, format);
			OnMediumGet(this, e);
			if (e.Medium != null) return e.Medium;
			// The matched format's own medium is used only when no object-level handler supplied
			// one.
			return expectedFormat.GetMedium(this);
		}

		/// <summary>Receives a medium for a specific format.</summary>
		/// <param name="format">The format that data should be retrieved in.</param>
		/// <param name="medium">The medium that contains the data.</param>
		/// <exception cref="ArgumentNullException">Any of <paramref name="format"/> or <paramref name="medium"/> is <see langword="null"/>.</exception>
		protected virtual void SetMedium(OnDemandDataFormat format, OnDemandDataMedium medium)
		{
			if (format == null) throw new ArgumentNullException(nameof(format));
			if (medium == null) throw new ArgumentNullException(nameof(medium));
			var e = new OnDemandDataMediumSetEventArgs(format, medium);
			OnMediumSet(this, e);
			// The stored medium replaces any earlier format with the same clipboard id.
			if (!e.Cancel)
				AddFormat(new OnDemandDataFormat.FormatWithMedium(format, medium));
		}
		#endregion

		internal void OnDataObjectEnumFormatEtc(IpcServerDictionaryCommandEventArgs e)
		{
			var direction = e.Input.GetValue("Direction", DATADIR.DATADIR_GET);
			var values = new List<object>();
			foreach (var fmt in EnumerateFormats(direction))
			{
				var d = new IpcDictionary();
				d.SetValue("Format", fmt.Format);
				d.SetValue("Tymed", (int)fmt.MediumType);
				d.SetValue("Index", fmt.Index);
				d.SetValue("Aspect", (int)fmt.Aspect);
				values.Add(d);
			}
			// HResult is left untouched when nothing is listed, so the caller's failure default
			// stands.
			if (values.Count > 0)
			{
				e.Output.SetValue("Formats", values);
				e.HResult = 0;
			}
		}

		/// <summary>Retrieves a compatible data medium with the given format for a item with available data in a given medium.</summary>
		/// <param name="format">The format that data should be retrieved in.</param>
		/// <param name="originalMedium">The original data medium without format specified; from <see cref="GetMedium(OnDemandDataFormat)"/> typically.</param>
		/// <returns>The compatible data medium.</returns>
		/// <exception cref="ArgumentNullException">Any of <paramref name="format"/> or <paramref name="originalMedium"/> is <see langword="null"/>.</exception>
		protected virtual OnDemandDataMedium GetCompatibleMedium(OnDemandDataFormat format, OnDemandDataMedium originalMedium)
		{
			if (format == null) throw new ArgumentNullException(nameof(format));
			if (originalMedium == null) throw new ArgumentNullException(nameof(originalMedium));
			// HasFlag treats the format's medium type as a set of allowed media; if the original
			// is in it, no conversion is needed.
			if (format.MediumType.HasFlag(originalMedium.MediumType))
				return originalMedium;
			OnDemandDataMedium result = null;
			switch (originalMedium.MediumType)
			{
				case TYMED.TYMED_HGLOBAL:
					if (format.MediumType.HasFlag(TYMED.TYMED_ISTREAM) && originalMedium.Data != null)
						result = new OnDemandDataMedium(new MemoryStream(originalMedium.Data));
					break;

				case TYMED.TYMED_ISTREAM:
					if (format.MediumType.HasFlag(TYMED.TYMED_HGLOBAL) && originalMedium.Stream != null)
					{
						using (var ms = new MemoryStream())
						{
							// Reads from the stream's current position to the end, so a stream
							// that was already read gives fewer bytes or none.
							originalMedium.Stream.CopyTo(ms);
							result = new OnDemandDataMedium(ms.ToArray());
						}
					}
					break;
			}
			return result;
		}

		internal void OnDataObjectGetData(IpcServerDictionaryCommandEventArgs e)
		{
			var fetc = OnDemandDataFormat.FromDictionary(e.Input);
			if (fetc == null)
				return;
			var medium = GetMedium(fetc);
			if (medium != null)
			{
				// Only stream and HGLOBAL media can travel between processes; any other type is an
				// error, not an empty answer.
				if (medium.MediumType != TYMED.TYMED_ISTREAM && medium.MediumType != TYMED.TYMED_HGLOBAL)
				{
					throw new ZenteVanCoreException("SHB0046: The medium type '" + medium.MediumType +
															 "' for format '" + fetc.Name +
															 "' does not match the supported type(s): TYMED_ISTREAM, TYMED_HGLOBAL.");
				}
				if (!fetc.MediumType.HasFlag(medium.MediumType))
				{
					var newMedium = GetCompatibleMedium(fetc, medium);
					// If the medium cannot be converted, the request fails silently with the
					// default HResult.
					if (newMedium == null)
						return;
					medium = newMedium;
				}
				// Inline bytes go first; a stream is sent by cookie so the other side reads it on
				// demand.
				if (medium.Data != null)
				{
					e.Output.SetValue("Data", medium.Data);
				}
				else if (medium._ipcStream != null)
				{
					e.Output.SetValue("IpcCookie", medium._ipcStream._ipcCookie);
				}
				e.HResult = 0;
			}
		}

		internal void OnDataObjectQueryData(IpcServerDictionaryCommandEventArgs e)
		{
			var fetc = OnDemandDataFormat.FromDictionary(e.Input);
			if (fetc == null)
				return;
			// QueryData handlers are told about the request, but Cancel is not checked; the answer
			// depends only on whether GetFormat finds a match.
			var qde = new OnDemandDataQueryDataEventArgs(fetc);
			OnQueryData(this, qde);
			var exists = GetFormat(fetc) != null;
			if (exists)
				e.HResult = 0;
		}

		internal void OnDataObjectSetData(IpcServerDictionaryCommandEventArgs e)
		{
			var fetc = OnDemandDataFormat.FromDictionary(e.Input);
			if (fetc == null)
				return;
			var medium = OnDemandDataMedium.FromDictionary(e.Input);
			if (medium == null)
				return;
			// HResult is set even when a MediumSet handler cancels storing the medium.
			SetMedium(fetc, medium);
			e.HResult = 0;
		}
		#region IDisposable Support

		private bool _disposedValue = false; // To detect redundant calls

		/// <summary>Releases the unmanaged resources used by this instance and optionally releases the managed resources.</summary>
		/// <param name="disposing"><strong>true</strong> to release both managed and unmanaged resources; <strong>false</strong> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					// Only an explicit Dispose removes the cookie; the finalizer leaves it alone.
					IpcCookie.Remove(_ipcCookie);
				}
				_disposedValue = true;
			}
		}

		/// <summary>Finalizes an instance of the <see cref="OnDemandDataObject"/> class.</summary>
		~OnDemandDataObject()
		{
			Dispose(false);
		}

		/// <summary>Releases all resources used by this instance.</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
