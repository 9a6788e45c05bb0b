using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core
{
	/// <summary>Represents a data medium that was either supplied by the application or prepared on demand.</summary>
	public sealed class OnDemandDataMedium
	{
		/// <summary>
		/// Set only for stream media; other processes reach the stream through its cookie instead
		/// of receiving its bytes.
		/// </summary>
		internal IpcStream _ipcStream;
		/// <summary>
		/// Holds the type reported by the sending side; it stays null for media created in this
		/// process.
		/// </summary>
		internal TYMED? _originalMediumType;

		/// <summary>
		/// Only FromDictionary uses this constructor; it fills the fields itself.
		/// </summary>
		private OnDemandDataMedium()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="OnDemandDataMedium"/> class using a specified stream.</summary>
		/// <param name="stream">The stream object.</param>
		/// <param name="disposeStream">Determines whether the specified stream should be disposed of once used. The parameter is <strong>true</strong> by default.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
		/// <remarks>The <strong>MediumType</strong> property is set to <strong>TYMED_ISTREAM</strong> to support all data transfers that use stream objects.</remarks>
		public OnDemandDataMedium(Stream stream, bool disposeStream = true)
		{
			// The stream is passed to IpcStream along with the caller's dispose choice, which
			// decides whether it gets closed after use.
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			Stream = stream;
			MediumType = TYMED.TYMED_ISTREAM;
			_ipcStream = new IpcStream(stream, disposeStream);
		}

		/// <summary>Initializes a new instance of the <see cref="OnDemandDataMedium"/> class using a specified array of bytes.</summary>
		/// <param name="data">The array of bytes.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
		/// <remarks>The <strong>MediumType</strong> property is set to <strong>TYMED_HGLOBAL</strong> to support data that is not a stream or file.</remarks>
		public OnDemandDataMedium(byte[] data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			Data = data;
			MediumType = TYMED.TYMED_HGLOBAL;
		}

		/// <summary>Gets the value from the <see cref="TYMED"/> enumeration that indicates the medium type. Allowed values are: <strong>TYMED_ISTREAM</strong> for data supplied in stream, and <strong>TYMED_HGLOBAL</strong> for any other data.</summary>
		public TYMED MediumType { get; private set; }

		/// <summary>Gets the original value from the <see cref="TYMED"/> enumeration that indicates the medium type.</summary>
		/// <returns>When this medium is retrieved from a provider, returns the originally assigned value from the <see cref="TYMED"/> enumeration; when this medium is created internally, returns the same value as the <see cref="MediumType"/> property.</returns>
		public TYMED OriginalMediumType => _originalMediumType ?? MediumType;

		/// <summary>Gets the stream implementation that contains the data.</summary>
		/// <remarks>The specific implementation depends on the underlying data.</remarks>
		public Stream Stream { get; private set; }

		/// <summary>Gets the data actually moved in the case where the supplied data is complete and does not have to be realized from a stream.</summary>
		public byte[] Data { get; private set; }

		/// <summary>Identifier of the supplied raw data.</summary>
		public string FilePath { get; private set; }

		/// <summary>Indicates whether the file identified by the <see cref="FilePath"/> property is a temporary file.</summary>
		public bool IsTempFile { get; private set; }

		/// <summary>Returns the string representation of the <see cref="MediumType"/> property.</summary>
		/// <returns>A string that represents the <see cref="MediumType"/> property.</returns>
		public override string ToString() => MediumType.ToString();

		/// <summary>
		/// A medium received from another process always ends up as HGLOBAL, whatever type was
		/// sent; that type is kept in _originalMediumType.
		/// </summary>
		internal static OnDemandDataMedium FromDictionary(IpcDictionary dictionary)
		{
			var dataMedium = new OnDemandDataMedium();
			dataMedium._originalMediumType = dictionary.GetValue("MTymed", TYMED.TYMED_NULL);
			dataMedium.Data = dictionary.GetValue<byte[]>("Data", null);
			dataMedium.FilePath = dictionary.GetValue<string>("FilePath", null);
			dataMedium.IsTempFile = dictionary.GetValue("TempFile", false);
			// A temporary file is read only when no inline data came with the medium; a
			// non-temporary path stays a path.
			if (dataMedium.Data == null && dataMedium.FilePath != null && dataMedium.IsTempFile && IOUtilities.FileExists(dataMedium.FilePath))
			{
				// A file that cannot be read leaves Data null instead of failing the whole set
				// request.
				try
				{
					var data = File.ReadAllBytes(dataMedium.FilePath);
					dataMedium.Data = data;
				}
				catch
				{
				}
			}
			dataMedium.MediumType = TYMED.TYMED_HGLOBAL;
			return dataMedium;
		}
	}
}
