/*
 * Serves an item's data as a read-only stream by calling the owner's FireGetItemData at a tracked
 * position. Read advances the position by the byte count the handler reports. Result code 38 makes
 * Read shrink the size to the current position and return 0, so later reads also return 0. Seek
 * may move past the size but never below zero.
 */
using System;
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.WindowsShell;
using System.IO;

namespace nsoftware.core
{
	internal class CShellSimpleContent : ShellContent
	{
		long _size;
		CShellFolder _owner;
		string _userProvidedId;
		long _position;

		internal long Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
			}
		}

		public CShellSimpleContent(CShellFolder owner, string userProvidedId)
		{
			_owner = owner;
			_userProvidedId = userProvidedId;
		}

        public override long Length { get => _size; }

        public override STGTY Type => STGTY.STGTY_STREAM;

        public override int Read(byte[] array, int count)
		{
			int[] countOut = new int[1];
			// The handler is offered the whole buffer length and writes back how many bytes it
			// filled.
			countOut[0] = array.Length;
			int[] result = new int[1];
			if (_position < _size)
			{
				_owner.FireGetItemData(_userProvidedId, _position, countOut, array, result);
				if (result[0] != 38)
				{
					CShellFolderServer.ValidateResultCode(result[0]);
				}
                else
                {
					_size = _position;
					return 0;
				}
				// For example, position 0 with 4096 bytes returned moves the position to 4096.
				_position += countOut[0];
				return countOut[0];
			}
			return 0;
        }

        public override long? Seek(long offset, SeekOrigin origin)
		{
			long newPosition;
			if (origin == SeekOrigin.Begin)
			{
				newPosition = offset;
			}
			else if (origin == SeekOrigin.Current)
			{
				newPosition = _position + offset;
			}
			else if (origin == SeekOrigin.End)
			{
				// With a size of 1000 and an offset of -100, the new position is 900.
				newPosition = _size + offset;
			}
			else
			{
				newPosition = _position;
			}
			if (newPosition < 0)
			{
				// The position is left unchanged when the request would make it negative.
				_owner._server.ReportErrorAndThrow(87, $"Stream position {newPosition} may not be negative");
				return -1L;
			}
			_position = newPosition;
			return _position;
        }
    }
}
