using System;
using System.IO;

namespace ParseFile
{
	/// <summary>
	/// Reads a byte array as a stream of bit fields, most significant bit first.
	/// </summary>
	public class BitStreamInputStream
	{
		private byte[] data;
		private long bitPosition = 0;
		private int bitFieldSize = 8;

		public BitStreamInputStream(byte[] data)
		{
			this.data = data;
		}

		public void setBitFieldSize(int bits)
		{
			bitFieldSize = bits;
		}

		/// <summary>
		/// Returns the next bitFieldSize bits as a number; reading past the end throws
		/// EndOfStreamException.
		/// </summary>
		public long readBitField()
		{
			if (bitPosition + bitFieldSize > (long)data.Length * 8)
				throw new EndOfStreamException();

			long value = 0;
			for (int i = 0; i < bitFieldSize; i++, bitPosition++)
			{
				int bit = (data[bitPosition >> 3] >> (7 - (int)(bitPosition & 7))) & 1;
				value = (value << 1) | (long)bit;
			}
			return value;
		}
	}
}
