namespace A {
	using System.IO;

	/// <summary>
	/// Computes a CRC-32 over a stream, using the reversed polynomial 0xEDB88320.
	/// </summary>
	internal sealed class CRC32 {
		#region Constructors

		/// <summary>
		/// Create an instance of the CRC32 class and build its lookup table.
		/// </summary>
		public CRC32()
		{
			// This is the official polynomial used by CRC32 in PKZip.
			// Often the polynomial is shown reversed as 0x04C11DB7.
			uint polynomial = 0xEDB88320;

			unchecked
			{
				_crcTable = new uint[256];

				for (uint j = 0; j < _crcTable.Length; j += 1)
				{
					uint i;
					uint dwCrc = j;

					// Eight shift steps, one per bit of the index byte, give the table entry for
					// that byte.
					for (i = 8; i > 0; i -= 1)
					{
						if ((dwCrc & 1) == 1)
						{
							dwCrc = (dwCrc >> 1) ^ polynomial;
						}
						else
						{
							dwCrc >>= 1;
						}
					}

					_crcTable[j] = dwCrc;
				}
			}
		}

		#endregion


		#region Private Stuff
		private const int BUFFER_SIZE = 8192;
		private uint[] _crcTable;
		private int _totalBytesRead;

		/// <summary>
		/// Indicates the total number of bytes applied to the CRC.
		/// </summary>
		public int TotalBytesRead
		{
			get
			{
				return _totalBytesRead;
			}
		}

		/// <summary>
		/// Calculates the CRC32 for the entire stream and returns it.
		/// </summary>
		public uint GetCrc32(Stream input)
		{
			return GetCrc32AndCopy(input, null);
		}

		/// <summary>
		/// Calculate the CRC32 for the entire stream, and optionally copy
		/// all bytes read from the input stream into the output stream.
		/// </summary>
		public uint GetCrc32AndCopy(Stream input, Stream output)
		{
			unchecked
			{
				// The register starts at all ones and is inverted on return, so an empty stream
				// gives 0.
				uint temp = 0xFFFFFFFF;

				byte[] buffer = new byte[BUFFER_SIZE];
				int readSize = BUFFER_SIZE;

				// Reset on every call, so TotalBytesRead covers only the most recent stream.
				_totalBytesRead = 0;

				int count = input.Read(buffer, 0, readSize);

				// Each block is copied to the output as soon as it is read, before it is hashed.
				if (output != null) output.Write(buffer, 0, count);

				this._totalBytesRead += count;

				while (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						// The low byte of the register XOR the input byte picks a table entry,
						// folding in eight bits at once.
						temp = (temp >> 8) ^ _crcTable[(buffer[i] ^ temp) & 0xff];
					}

					count = input.Read(buffer, 0, readSize);
					if (output != null) output.Write(buffer, 0, count);

					this._totalBytesRead += count;
				}

				return ~temp;
			}
		}
		#endregion
	}
}
