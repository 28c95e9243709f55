using System.IO;

/// <summary>
/// <b>RangeEncoder</b> writes range-coded data to a stream for compression.
/// </summary>
internal sealed class RangeEncoder
{
	#region Data Members

	/// <summary>
	/// Renormalizing keeps range at or above 2^24, so at least 24 bits of precision remain for the
	/// next symbol.
	/// </summary>
	private const uint TopValue = 1u << 24;

	private Stream stream;
	/// <summary>
	/// 64 bits wide so a carry out of the 32-bit low value lands in bit 32 for ShiftLow.
	/// </summary>
	internal ulong low;
	internal uint range;
	private uint cacheSize;
	private byte cache;
	private long startPosition;

	#endregion

	#region Stream

	internal void SetStream(Stream pStream)
	{
		stream = pStream;
	}

	internal void ClearStream()
	{
		stream = null;
	}

	/// <summary>
	/// Resets the coder state and remembers the current stream position.
	/// </summary>
	internal void Init()
	{
		// The stream must be set before this, since its Position is read here.
		startPosition = stream.Position;
		low = 0;
		range = uint.MaxValue;
		// One pending byte, the zero cache, is the first byte ShiftLow writes.
		cacheSize = 1;
		cache = 0;
	}

	/// <summary>
	/// Pushes the pending low bytes out to the stream.
	/// </summary>
	internal void FlushData()
	{
		// Five shifts push out the held byte and all four bytes of low.
		for (int i = 0; i < 5; i++)
		{
			ShiftLow();
		}
	}

	internal void Flush()
	{
		stream.Flush();
	}

	internal void Close()
	{
		stream.Close();
	}

	#endregion

	#region Encoding

	/// <summary>
	/// Encodes a symbol given by its start and size within the total frequency.
	/// </summary>
	internal void EncodeWithProbability(uint pStart, uint pSize, uint pTotal)
	{
		// pTotal must be nonzero and pStart + pSize at most pTotal. Example: range 0xFFFFFFFF,
		// total 4, start 1, size 2 gives low += 0x3FFFFFFF and range 0x7FFFFFFE.
		range = range / pTotal;
		low = low + pStart * range;
		range = range * pSize;

		while (range < TopValue)
		{
			range <<= 8;
			ShiftLow();
		}
	}

	/// <summary>
	/// Writes the top byte of the low value, resolving a pending carry.
	/// </summary>
	internal void ShiftLow()
	{
		uint lowPart = (uint)low;
		uint carry = (uint)(low >> 32);

		// A top byte of 0xFF may still receive a carry, so it is held back and counted in
		// cacheSize instead of written.
		if (lowPart < 0xFF000000u || carry == 1u)
		{
			byte pending = cache;
			do
			{
				stream.WriteByte((byte)(pending + carry));
				// Held 0xFF bytes are written as 0x00 when a carry arrives, because the byte cast
				// wraps 0x100.
				pending = 0xFF;
			}
			while (--cacheSize != 0);

			cache = (byte)(lowPart >> 24);
		}

		cacheSize++;
		low = lowPart << 8;
	}

	/// <summary>
	/// Encodes the lowest bits of a value with equal probability, highest bit first.
	/// </summary>
	internal void EncodeDirectBits(uint pValue, int pBitCount)
	{
		for (int i = pBitCount - 1; i >= 0; i--)
		{
			range >>= 1;

			if (((pValue >> i) & 1u) == 1u)
			{
				low += range;
			}

			if (range < TopValue)
			{
				range <<= 8;
				ShiftLow();
			}
		}
	}

	/// <summary>
	/// Encodes a single bit with the given probability.
	/// </summary>
	internal void EncodeBit(uint pProbability, int pBitCount, uint pSymbol)
	{
		// pProbability is the chance of a 0 bit out of 2^pBitCount. With 11 bits, 1024 splits
		// range in half.
		uint bound = (range >> pBitCount) * pProbability;

		if (pSymbol == 0)
		{
			range = bound;
		}
		else
		{
			low += bound;
			range -= bound;
		}

		while (range < TopValue)
		{
			range <<= 8;
			ShiftLow();
		}
	}

	/// <summary>
	/// Returns the number of bytes produced since Init.
	/// </summary>
	internal long GetProcessedSize()
	{
		// Bytes written, plus held bytes, plus 4 for the bytes of low not yet flushed.
		return cacheSize + stream.Position - startPosition + 4;
	}

	#endregion
}
