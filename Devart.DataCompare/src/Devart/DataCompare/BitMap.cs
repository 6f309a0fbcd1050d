/*
 * Fixed-length bit set over caller-owned unmanaged memory: bit n lives in byte n/8 at bit n%8.
 * Callers must keep bit indexes in range.
 */
namespace Devart.DataCompare
{
	internal sealed class BitMap
	{
		private unsafe byte* data;

		private int bitCount;

		private int byteCount;

		public unsafe BitMap(byte* data, int bitCount)
		{
			this.data = data;
			this.bitCount = bitCount;
			// Rounds up, so 10 bits need 2 bytes.
			this.byteCount = bitCount + 7 >> 3;
		}

		public unsafe void SetBit(int bit)
		{
			byte* target = this.data + (bit >> 3);
			*target |= (byte)(1 << (bit & 7));
		}

		public unsafe bool TestBit(int bit)
		{
			return (this.data[bit >> 3] & (byte)(1 << (bit & 7))) != 0;
		}

		public unsafe void ClearAll()
		{
			byte* ptr = this.data;
			int i = 0;
			while (i < this.byteCount)
			{
				*ptr = 0;
				i++;
				ptr++;
			}
		}
	}
}
