/*
 * Decodes an LZMA stream by range decoding. Bit and DirectBits serve the shared model in
 * LzmaCoder, which builds literals and matches from those bits. Decode reads the header, sizes the
 * window from the dictionary field with a floor of 4 KiB, primes the code with five bytes, and
 * loops until the declared size is reached or the end-marker distance appears. Before any bytes
 * are copied, each match is checked against the decoded position, the window size and the declared
 * size.
 */
using System;
using System.IO;

/// <summary>
/// LZMA decoder for standard .lzma streams: 5 property bytes, an 8-byte uncompressed size (all
/// ones when unknown, then an end marker closes the data) and the range-coded data. Output goes
/// through OutputWindow, which also serves as the dictionary.
/// </summary>
internal sealed class LzmaDecoder : LzmaCoder
{
    #region Variables

    private const uint TopValue = 1u << 24;

    private readonly OutputWindow window = new OutputWindow();

    private Stream input;

    private uint range;

    private uint code;

    #endregion

    #region Range decoding

    private uint ReadByte()
    {
        int value = input.ReadByte();
        if (value < 0)
            throw new InvalidDataException("LZMA data is truncated.");
        return (uint)value;
    }

    private void Normalize()
    {
        // Keeps range at or above 2^24: once it falls below that, one more input byte is shifted
        // in, so later splits keep their precision.
        if (range < TopValue)
        {
            range <<= 8;
            code = (code << 8) | ReadByte();
        }
    }

    protected override uint Bit(int index, uint bit)
    {
        // The range is split in proportion to the model's probability of a 0 bit. A code below the
        // split means 0, and Update then adapts that probability.
        uint bound = (range >> NumBitModelTotalBits) * Probability(index);
        if (code < bound)
        {
            range = bound;
            bit = 0u;
        }
        else
        {
            code -= bound;
            range -= bound;
            bit = 1u;
        }
        Normalize();
        return Update(index, bit);
    }

    protected override uint DirectBits(uint value, int count)
    {
        uint result = 0u;
        for (; count > 0; count--)
        {
            range >>= 1;
            uint bit = code >= range ? 1u : 0u;
            // 0 - bit is all ones when bit is 1 and zero when it is 0, so range is subtracted only
            // for a 1 bit, without a branch.
            code -= range & (0u - bit);
            result = (result << 1) | bit;
            Normalize();
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Decompresses one stream from input, starting at its current position, to output.
    /// </summary>
    internal void Decode(Stream input, Stream output)
    {
        this.input = input;
        byte properties = (byte)ReadByte();
        uint dictionary = 0u;
        for (int i = 0; i < 4; i++)
            dictionary |= ReadByte() << (8 * i);
        ulong size = 0uL;
        for (int i = 0; i < 8; i++)
            size |= (ulong)ReadByte() << (8 * i);
        ResetModel(properties);
        uint windowSize = Math.Max(dictionary, 1u << 12);
        window.SetWindowSize(windowSize);
        window.Attach(output, false);
        range = uint.MaxValue;
        code = 0u;
        for (int i = 0; i < 5; i++)
            code = (code << 8) | ReadByte();
        ulong pos = 0uL;
        byte prevByte = 0;
        while (size == ulong.MaxValue || pos < size)
        {
            uint posState = (uint)pos & posStateMask;
            if (!IsMatch(posState, false))
            {
                // The byte found at the last match distance is passed to the literal coder when
                // that much output already exists, and 0 is passed otherwise.
                byte matchByte = pos > reps[0] ? window.GetByte(reps[0]) : (byte)0;
                prevByte = Literal((uint)pos, prevByte, 0, matchByte);
                window.PutByte(prevByte);
                pos++;
                continue;
            }
            uint len = Match(posState, 0u, 0u, 0u);
            if (reps[0] == EndMarkerDistance)
                break;
            // Rejects a distance that reaches before the start of the output or beyond the window,
            // and a match that would run past the declared size.
            if (reps[0] >= pos || reps[0] >= windowSize || pos + len > size)
                throw new InvalidDataException("LZMA data is corrupt.");
            window.CopyMatch(reps[0], len);
            pos += len;
            prevByte = window.GetByte(0u);
        }
        window.Detach();
        this.input = null;
    }
}
