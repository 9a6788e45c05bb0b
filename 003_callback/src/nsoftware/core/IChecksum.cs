namespace nsoftware.core
{
	/// <summary>
	/// Running checksum that is fed in chunks and can be read as bytes or as a long.
	/// </summary>
	internal interface IChecksum {

		/**
		 * Updates the current checksum with the specified array of bytes.
		 * 
		 * @param buf
		 *            the buffer to update the checksum with
		 * @param off
		 *            the start of the data used for the update
		 * @param len
		 *            the number of bytes to use for the update
		 */
		void Update(byte[] buf, int off, int len);

		/**
		 * Returns the byte array value of the current checksum.
		 * 
		 * @return the current checksum value
		 */
		byte[] GetValueAsByteArray();

		/**
		 * Returns the current checksum value.
		 * 
		 * @return the current checksum value
		 */
		long GetValue();
	}
}
