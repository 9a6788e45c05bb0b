/*
 * Describes one file to be handed out as a stream, holding its metadata as a FILEDESCRIPTOR along
 * with either a ready Stream or a factory that opens one when needed. The static From* methods
 * fill in the descriptor and, when no factory is passed, install a default opener that depends on
 * the source. Managed callers use GetStream, and native callers get GetNativeStream, a COM IStream
 * adapter that opens the stream on first use and forwards reads, seeks, stat and copy calls to it.
 */
using callback.ZenteVan.Core.WindowsShell;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.Utilities
{
	public class FileStreamDescriptor
	{
		public virtual FILEDESCRIPTOR Descriptor { get; set; }
		public virtual Stream Stream { get; set; }
		public virtual int Index { get; protected internal set; }
		/// <summary>
		/// The factory receives this descriptor and is only consulted while Stream is null.
		/// </summary>
		public virtual Func<FileStreamDescriptor, Stream> GetStreamFunc { get; set; }

		public override string ToString() => Descriptor.ToString();

		public static FileStreamDescriptor FromIdList(IWithIdList idList, Func<FileStreamDescriptor, Stream>? getStreamFunc = null)
		{
			if(idList is null)
				throw new ArgumentNullException(nameof(idList));
			if(idList.IdList is null)
				throw new ArgumentException(default, nameof(idList));

			var d = new FileStreamDescriptor
			{
				Descriptor = FILEDESCRIPTOR.FromIdList(idList),
				GetStreamFunc = getStreamFunc
			};

			// Without a caller factory, a ShellItem yields its content stream, and any other id
			// list is resolved to an Item and opened for reading.
			if(d.GetStreamFunc is null)
				if(idList is ShellItem item)
					d.GetStreamFunc = _ => item.GetContent()?.GetContentStream();
				else
					d.GetStreamFunc = _ => Item.FromIDList(idList, true)?.OpenRead(FileShare.Read, true);

			return d;
		}

		public static FileStreamDescriptor FromFilePath(string filePath)
		{
			if(filePath is null)
				throw new ArgumentNullException(nameof(filePath));

			// No factory is passed, so the default FileStream opener from FromFileInfo applies.
			return FromFileInfo(new(filePath));
		}

		public static FileStreamDescriptor FromFileInfo(FileInfo info, Func<FileStreamDescriptor, Stream>? getStreamFunc = null)
		{
			if(info is null)
				throw new ArgumentNullException(nameof(info));

			var d = new FileStreamDescriptor
			{
				Descriptor = FILEDESCRIPTOR.FromFileInfo(info),
				GetStreamFunc = getStreamFunc
			};

			if(d.GetStreamFunc is null)
				d.GetStreamFunc = _ => new FileStream(info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			return d;
		}

		/// <summary>
		/// The factory result is not stored back into Stream, so each call without a preset Stream
		/// may open a new stream; a null result is returned unless throwIfNull is set.
		/// </summary>
		internal Stream GetStream(bool throwIfNull)
		{
			var s = Stream;

			if(s is not null)
				return s;

			var f = GetStreamFunc;

			if(f is not null)
				s = f.Invoke(this);

			if(s is null && throwIfNull)
				throw new ZenteVanCoreException("SHB0047: The descriptor '" + this + "' must provide a non nullable Stream instance.");

			return s;
		}

		internal System.Runtime.InteropServices.ComTypes.IStream GetNativeStream()
		{
			var s = GetIStream();
			if(s is null)
				throw new ZenteVanCoreException("SHB0043: The descriptor '" + this + "' must provide a non nullable IStream instance.");

			return s;
		}

		/// <summary>
		/// Virtual so subclasses can supply their own IStream; GetNativeStream turns a null result
		/// into an exception.
		/// </summary>
		protected virtual System.Runtime.InteropServices.ComTypes.IStream GetIStream() => new ReadStream(this);

		private class ReadStream : System.Runtime.InteropServices.ComTypes.IStream
		{
			private const int E_NOTIMPL = unchecked((int)0x80004001);

			private readonly FileStreamDescriptor _descriptor;
			private Stream? _stream;

			public ReadStream(FileStreamDescriptor descriptor) => _descriptor = descriptor;

			/// <summary>
			/// Resolved once per adapter on first member access: the preset Stream, else the
			/// factory result, cached in _stream so later calls share one position.
			/// </summary>
			private Stream Stream
			{
				get
				{
					if(_stream is null)
					{
						_stream = _descriptor.Stream;
						if(_stream is null && _descriptor.GetStreamFunc is not null)
							_stream = _descriptor.GetStreamFunc.Invoke(_descriptor);

						if(_stream is null)
							throw new ZenteVanCoreException("SHB0042: The descriptor '" + _descriptor + "' must provide a non nullable Stream instance.");
					}
					return _stream;
				}
			}

			void System.Runtime.InteropServices.ComTypes.IStream.Read(byte[] pv, int cb, IntPtr pcbRead)
			{
				// Reads into pv from offset 0 and reports the actual count, which may be less than
				// cb, only when the caller passed an out pointer.
				var i = Stream.Read(pv, 0, cb);
				if(pcbRead != IntPtr.Zero)
					Marshal.WriteInt32(pcbRead, i);
			}
			void System.Runtime.InteropServices.ComTypes.IStream.Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
			{
				// The cast relies on the COM seek origins 0, 1 and 2 lining up with SeekOrigin
				// Begin, Current and End.
				var l = Stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
				if(plibNewPosition != IntPtr.Zero)
					Marshal.WriteInt64(plibNewPosition, l);
			}
			public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
			{
				var s = Stream;

				var f = (STATFLAG)grfStatFlag;

				// The name is filled in unless the caller passes STATFLAG_NONAME, and the three
				// times come from the descriptor rather than from the stream.
				pstatstg = default;
				pstatstg.type = 2;
				pstatstg.cbSize = s.Length;
				pstatstg.grfMode = 0;
				if(!f.HasFlag(STATFLAG.STATFLAG_NONAME))
					pstatstg.pwcsName = _descriptor.Descriptor.cFileName;
				pstatstg.atime = Conversions.ToFileTime(_descriptor.Descriptor.ftLastAccessTime);
				pstatstg.ctime = Conversions.ToFileTime(_descriptor.Descriptor.ftCreationTime);
				pstatstg.mtime = Conversions.ToFileTime(_descriptor.Descriptor.ftLastWriteTime);
				pstatstg.clsid = _descriptor.Descriptor.clsid;

				// grfMode becomes 2 when the stream can both read and write, 1 when it can only
				// write, and stays 0 when it can only read; with neither capability an IOException
				// is thrown.
				if(s.CanRead && s.CanWrite)
				{
					pstatstg.grfMode |= 0x00000002;
					return;
				}

				if(s.CanRead)
				{
					pstatstg.grfMode |= 0;
					return;
				}

				if(s.CanWrite)
				{
					pstatstg.grfMode |= 0x00000001;
					return;
				}

				throw new IOException();
			}
			public void Commit(int grfCommitFlags) => Stream.Flush();
			public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
			{
				if(pstm is null)
					throw new ArgumentNullException(nameof(pstm));

				long l;
				var s = Stream;

				// Copies up to cb bytes in 81920-byte chunks, and the same count is reported as
				// both read and written.
				using(var target = new StreamOnIStream(pstm))
					l = IOUtilities.CopyTo(s, target, cb, 81920);

				if(pcbRead != IntPtr.Zero)
					Marshal.WriteInt64(pcbRead, l);
				if(pcbWritten != IntPtr.Zero)
					Marshal.WriteInt64(pcbWritten, l);

				// Commits and then fully releases the caller's target, so pstm must not be used
				// after this returns.
				pstm.Commit(0);
				Marshal.FinalReleaseComObject(pstm);
			}
			/// <summary>
			/// Write-side and cloning members fail with E_NOTIMPL.
			/// </summary>
			void System.Runtime.InteropServices.ComTypes.IStream.Write(byte[] pv, int cb, IntPtr pcbWritten) => Marshal.ThrowExceptionForHR(E_NOTIMPL);
			void System.Runtime.InteropServices.ComTypes.IStream.SetSize(long libNewSize) => Marshal.ThrowExceptionForHR(E_NOTIMPL);
			void System.Runtime.InteropServices.ComTypes.IStream.Revert() => Marshal.ThrowExceptionForHR(E_NOTIMPL);
			void System.Runtime.InteropServices.ComTypes.IStream.LockRegion(long libOffset, long cb, int dwLockType) => Marshal.ThrowExceptionForHR(E_NOTIMPL);
			void System.Runtime.InteropServices.ComTypes.IStream.UnlockRegion(long libOffset, long cb, int dwLockType) => Marshal.ThrowExceptionForHR(E_NOTIMPL);
			void System.Runtime.InteropServices.ComTypes.IStream.Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
			{
				ppstm = null;
				Marshal.ThrowExceptionForHR(E_NOTIMPL);
			}
		}
	}
}
