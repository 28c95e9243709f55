using System;
using System.IO;

/// <summary>
/// Model shared by LzmaEncoder and LzmaDecoder. Every packet is coded by the same methods in both
/// directions: Bit is handed the bit to encode and returns the bit coded, so the encoder passes
/// real values and the decoder passes anything and uses the results. All probabilities live in one
/// array, at the offsets below.
/// </summary>
internal abstract class LzmaCoder
{
    #region Variables

    // Probabilities are 11-bit chances of a 0 bit, updated by 1/32 of the error after each bit.
    protected const int NumBitModelTotalBits = 11;

    private const int NumMoveBits = 5;

    // Offsets into probs. Per-state tables hold 12 states, and the per-position tables 16
    // positions each (the most pb allows).
    private const int IsMatchProbs = 0;
    private const int IsRepProbs = IsMatchProbs + (12 << 4);
    private const int IsRepG0Probs = IsRepProbs + 12;
    private const int IsRepG1Probs = IsRepG0Probs + 12;
    private const int IsRepG2Probs = IsRepG1Probs + 12;
    private const int IsRep0LongProbs = IsRepG2Probs + 12;
    private const int PosSlotProbs = IsRep0LongProbs + (12 << 4);
    // Reverse trees of the footer bits of distances below 128, one per slot 4..13.
    private const int SpecPosProbs = PosSlotProbs + (4 << 6);
    private const int AlignProbs = SpecPosProbs + 114;
    // A length coder: choice, choice2, 16 low trees of 8, 16 mid trees of 8, one high tree of 256.
    private const int LenCoderSize = 2 + (16 << 3) + (16 << 3) + 256;
    private const int LenProbs = AlignProbs + 16;
    private const int RepLenProbs = LenProbs + LenCoderSize;
    private const int LiteralProbs = RepLenProbs + LenCoderSize;

    /// <summary>
    /// Match lengths run from 2 to 273.
    /// </summary>
    internal const uint MatchMaxLen = 273u;

    /// <summary>
    /// A match with this distance marks the end of a stream of unknown size.
    /// </summary>
    internal const uint EndMarkerDistance = uint.MaxValue;

    private ushort[] probs;

    private int literalContextBits;

    private int literalPosBits;

    protected uint posStateMask;

    /// <summary>
    /// 0-6 after a literal, 7-11 after a match, rep or short rep.
    /// </summary>
    protected uint state;

    /// <summary>
    /// The last four distances, minus one, most recent first.
    /// </summary>
    protected uint[] reps = new uint[4];

    #endregion

    #region Model

    /// <summary>
    /// Sets lc, lp and pb from the properties byte, (pb * 5 + lp) * 9 + lc, and clears the model.
    /// </summary>
    protected void ResetModel(byte properties)
    {
        if (properties >= 9 * 5 * 5)
            throw new InvalidDataException("Bad LZMA properties.");
        literalContextBits = properties % 9;
        literalPosBits = properties / 9 % 5;
        posStateMask = (1u << (properties / 45)) - 1u;
        probs = new ushort[LiteralProbs + (0x300 << (literalContextBits + literalPosBits))];
        for (int i = 0; i < probs.Length; i++)
            probs[i] = 1 << (NumBitModelTotalBits - 1);
        state = 0;
        reps[0] = reps[1] = reps[2] = reps[3] = 0;
    }

    protected uint Probability(int index)
    {
        return probs[index];
    }

    /// <summary>
    /// Moves the probability at index towards the bit just coded and returns the bit.
    /// </summary>
    protected uint Update(int index, uint bit)
    {
        uint p = probs[index];
        probs[index] = (ushort)(bit == 0 ? p + (((1u << NumBitModelTotalBits) - p) >> NumMoveBits) : p - (p >> NumMoveBits));
        return bit;
    }

    /// <summary>
    /// Codes one bit with the probability at index.
    /// </summary>
    protected abstract uint Bit(int index, uint bit);

    /// <summary>
    /// Codes the low count bits of value with fixed even chances, highest first.
    /// </summary>
    protected abstract uint DirectBits(uint value, int count);

    #endregion

    #region Symbols

    /// <summary>
    /// Codes numBits of symbol, highest first, through the tree whose nodes are offset + 1 up to
    /// offset + 2^numBits - 1.
    /// </summary>
    private uint Tree(int offset, int numBits, uint symbol)
    {
        uint m = 1u;
        for (int i = numBits - 1; i >= 0; i--)
            m = (m << 1) | Bit(offset + (int)m, (symbol >> i) & 1u);
        return m - (1u << numBits);
    }

    /// <summary>
    /// Like Tree, but lowest bit first.
    /// </summary>
    private uint ReverseTree(int offset, int numBits, uint symbol)
    {
        uint m = 1u;
        uint result = 0u;
        for (int i = 0; i < numBits; i++)
        {
            uint bit = Bit(offset + (int)m, (symbol >> i) & 1u);
            m = (m << 1) | bit;
            result |= bit << i;
        }
        return result;
    }

    /// <summary>
    /// Codes a length minus 2: 0-7 in the low tree, 8-15 in the mid tree (both chosen by
    /// posState), 16-271 in the high tree.
    /// </summary>
    private uint Length(int offset, uint len, uint posState)
    {
        if (Bit(offset, len >= 8u ? 1u : 0u) == 0)
            return Tree(offset + 2 + ((int)posState << 3), 3, len);
        if (Bit(offset + 1, len >= 16u ? 1u : 0u) == 0)
            return 8u + Tree(offset + 2 + (16 << 3) + ((int)posState << 3), 3, len - 8u);
        return 16u + Tree(offset + 2 + (32 << 3), 8, len - 16u);
    }

    /// <summary>
    /// Codes a distance minus one. The 6-bit slot, chosen by min(len, 5) - 2, gives the top two
    /// bits and the bit count; the bits below come from a reverse tree for distances under 128,
    /// otherwise direct bits then a 4-bit reverse tree. For example, 300 is slot 16: base 256
    /// plus 44, coded as direct bits 2 and align bits 12.
    /// </summary>
    private uint Distance(uint dist, uint len)
    {
        uint slot = 0u;
        while (slot < 63u && DistanceBase(slot + 1u) <= dist)
            slot++;
        slot = Tree(PosSlotProbs + ((int)(Math.Min(len, 5u) - 2u) << 6), 6, slot);
        if (slot < 4u)
            return slot;
        int footerBits = (int)(slot >> 1) - 1;
        uint baseValue = DistanceBase(slot);
        if (slot < 14u)
            return baseValue + ReverseTree(SpecPosProbs + (int)(baseValue - slot) - 1, footerBits, dist - baseValue);
        uint high = DirectBits((dist - baseValue) >> 4, footerBits - 4) << 4;
        return baseValue + high + ReverseTree(AlignProbs, 4, dist - baseValue);
    }

    private static uint DistanceBase(uint slot)
    {
        return slot < 4u ? slot : (2u | (slot & 1u)) << ((int)(slot >> 1) - 1);
    }

    /// <summary>
    /// Codes the flag that tells a literal (false) from a match or rep (true).
    /// </summary>
    protected bool IsMatch(uint posState, bool match)
    {
        return Bit(IsMatchProbs + (int)((state << 4) + posState), match ? 1u : 0u) != 0;
    }

    /// <summary>
    /// Codes a literal at pos after prevByte. After a match the bits are coded against
    /// matchByte, the byte at the rep0 distance, until the first bit that differs.
    /// </summary>
    protected byte Literal(uint pos, byte prevByte, byte symbol, byte matchByte)
    {
        int offset = LiteralProbs + 0x300 * (int)(((pos & ((1u << literalPosBits) - 1u)) << literalContextBits) + ((uint)prevByte >> (8 - literalContextBits)));
        uint m = 1u;
        int i = 7;
        if (state >= 7u)
        {
            for (; i >= 0; i--)
            {
                uint matchBit = ((uint)matchByte >> i) & 1u;
                uint bit = Bit(offset + (int)(((1u + matchBit) << 8) + m), ((uint)symbol >> i) & 1u);
                m = (m << 1) | bit;
                if (bit != matchBit)
                {
                    i--;
                    break;
                }
            }
        }
        for (; i >= 0; i--)
            m = (m << 1) | Bit(offset + (int)m, ((uint)symbol >> i) & 1u);
        state = state < 4u ? 0u : (state < 10u ? state - 3u : state - 6u);
        return (byte)m;
    }

    /// <summary>
    /// Codes what follows IsMatch true and returns the length; reps[0] then holds the distance.
    /// rep 0-3 repeats reps[rep] (length 1 with rep 0 is a short rep), rep 4 is a new match of
    /// distance dist.
    /// </summary>
    protected uint Match(uint posState, uint rep, uint len, uint dist)
    {
        if (Bit(IsRepProbs + (int)state, rep < 4u ? 1u : 0u) == 0)
        {
            len = Length(LenProbs, len - 2u, posState) + 2u;
            dist = Distance(dist, len);
            reps[3] = reps[2];
            reps[2] = reps[1];
            reps[1] = reps[0];
            reps[0] = dist;
            state = state < 7u ? 7u : 10u;
            return len;
        }
        if (Bit(IsRepG0Probs + (int)state, rep == 0u ? 0u : 1u) == 0)
        {
            if (Bit(IsRep0LongProbs + (int)((state << 4) + posState), len == 1u ? 0u : 1u) == 0)
            {
                state = state < 7u ? 9u : 11u;
                return 1u;
            }
        }
        else
        {
            uint distance;
            if (Bit(IsRepG1Probs + (int)state, rep == 1u ? 0u : 1u) == 0)
            {
                distance = reps[1];
            }
            else
            {
                if (Bit(IsRepG2Probs + (int)state, rep == 2u ? 0u : 1u) == 0)
                {
                    distance = reps[2];
                }
                else
                {
                    distance = reps[3];
                    reps[3] = reps[2];
                }
                reps[2] = reps[1];
            }
            reps[1] = reps[0];
            reps[0] = distance;
        }
        state = state < 7u ? 8u : 11u;
        return Length(RepLenProbs, len - 2u, posState) + 2u;
    }

    #endregion
}

/// <summary>
/// LZMA encoder with a lazy parser over BinTreeMatchFinder. Writes a standard .lzma stream: the
/// properties byte 0x5D (lc 3, lp 0, pb 2), the dictionary size and the uncompressed size, 4 and
/// 8 bytes little-endian, then the range-coded data without an end marker.
/// </summary>
internal sealed class LzmaEncoder : LzmaCoder
{
    internal const byte Properties = (2 * 5 + 0) * 9 + 3;

    private readonly RangeEncoder rangeEncoder = new RangeEncoder();

    private readonly BinTreeMatchFinder matchFinder = new BinTreeMatchFinder();

    private readonly uint[] matches = new uint[2 * (MatchMaxLen + 1)];

    protected override uint Bit(int index, uint bit)
    {
        rangeEncoder.EncodeBit(Probability(index), NumBitModelTotalBits, bit);
        return Update(index, bit);
    }

    protected override uint DirectBits(uint value, int count)
    {
        rangeEncoder.EncodeDirectBits(value, count);
        return value;
    }

    /// <summary>
    /// Compresses the rest of input to output. The dictionary is the smallest power of two that
    /// holds the input, from 4 KB up to maxDictionary.
    /// </summary>
    internal void Encode(Stream input, Stream output, uint maxDictionary = 1u << 22)
    {
        long size = input.Length - input.Position;
        uint dictionary = 1u << 12;
        while (dictionary < size && dictionary < maxDictionary)
            dictionary <<= 1;
        output.WriteByte(Properties);
        for (int i = 0; i < 4; i++)
            output.WriteByte((byte)(dictionary >> (8 * i)));
        for (int i = 0; i < 8; i++)
            output.WriteByte((byte)(size >> (8 * i)));
        ResetModel(Properties);
        rangeEncoder.SetStream(output);
        rangeEncoder.Init();
        matchFinder.ConfigureMode(4);
        matchFinder.Initialize(dictionary, 16u, MatchMaxLen, MatchMaxLen + 1u);
        matchFinder.SetStream(input);
        matchFinder.Reset();
        uint dist = 0u;
        uint len = size > 0 ? ReadMatches(out dist) : 0u;
        for (uint pos = 0u; pos < size;)
        {
            // The match finder stands one byte past pos, so index -1 is the byte at pos.
            uint posState = pos & posStateMask;
            uint available = Math.Min(matchFinder.AvailableBytes() + 1u, MatchMaxLen);
            byte current = matchFinder.PeekByte(-1);
            byte prevByte = pos > 0u ? matchFinder.PeekByte(-2) : (byte)0;
            byte matchByte = pos > reps[0] ? matchFinder.PeekByte(-(int)reps[0] - 2) : (byte)0;
            uint repIndex = 0u;
            uint repLen = 0u;
            for (uint i = 0u; pos > 0u && i < 4u; i++)
            {
                uint l = matchFinder.CountMatchLength(-1, reps[i], available);
                if (l > repLen)
                {
                    repLen = l;
                    repIndex = i;
                }
            }
            uint step = 1u;
            uint ahead = 1u;
            if (repLen >= 2u && repLen + 1u >= len)
            {
                // A rep costs much less than a new distance, so it wins unless the match is 2
                // or more longer.
                IsMatch(posState, true);
                step = Match(posState, repIndex, repLen, 0u);
            }
            else if (len >= 3u || (len == 2u && dist < 128u))
            {
                // Lazy step: if the next byte starts a longer match, this byte goes as a literal.
                uint nextDist;
                uint nextLen = ReadMatches(out nextDist);
                ahead = 2u;
                if (nextLen > len)
                {
                    IsMatch(posState, false);
                    Literal(pos, prevByte, current, matchByte);
                    pos++;
                    len = nextLen;
                    dist = nextDist;
                    continue;
                }
                IsMatch(posState, true);
                step = Match(posState, 4u, len, dist);
            }
            else
            {
                IsMatch(posState, false);
                Literal(pos, prevByte, current, matchByte);
            }
            pos += step;
            if (step > ahead)
                matchFinder.Skip(step - ahead);
            if (pos < size)
                len = ReadMatches(out dist);
        }
        rangeEncoder.FlushData();
        matchFinder.DetachStream();
        rangeEncoder.ClearStream();
    }

    /// <summary>
    /// Finds the matches at the current position and moves past it. Returns the longest length,
    /// or 0, and its distance minus one.
    /// </summary>
    private uint ReadMatches(out uint dist)
    {
        uint count = matchFinder.GetMatches(matches);
        dist = count > 0u ? matches[count - 1u] : 0u;
        return count > 0u ? matches[count - 2u] : 0u;
    }
}
