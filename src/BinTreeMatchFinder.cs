/// <summary>
/// Finds earlier occurrences of the bytes at the current window position by pairing hash-table
/// heads with a binary search tree kept in a cyclic buffer of child links. The hash array holds
/// positions, with 0 meaning empty. In four-byte mode it holds a 1024-entry two-byte table, then a
/// 65536-entry three-byte table, then the main hash at fixHashSize. In two-byte mode it holds only
/// a 65536-entry direct table. GetMatches reports (length, distance - 1) pairs and inserts the
/// position into the tree, and Skip only inserts. Call ConfigureMode before Initialize, and set the
/// input stream before Reset.
/// </summary>
internal sealed class BinTreeMatchFinder : SlidingWindow
{
    #region Variables

    /// <summary>
    /// Slot in son for the current position; it moves with every AdvancePosition and wraps to 0 at
    /// cyclicBufferSize.
    /// </summary>
    private uint cyclicBufferPos;

    /// <summary>
    /// Set to historySize + 1 by Initialize; candidates further back than this are treated as out
    /// of reach.
    /// </summary>
    private uint cyclicBufferSize = 0u;

    private uint matchMaxLen;

    /// <summary>
    /// Two links per cyclic slot: the even entry leads to the subtree of smaller strings and the
    /// odd entry to the subtree of larger strings.
    /// </summary>
    private uint[] son;

    private uint[] hash;

    /// <summary>
    /// Most candidates visited in one tree walk; Initialize sets it to 16 + matchMaxLength / 2.
    /// </summary>
    private uint cutValue = 255u;

    private uint hashMask;

    /// <summary>
    /// Number of hash entries allocated; Reset clears exactly this many.
    /// </summary>
    private uint hashSizeSum = 0u;

    private bool hashArray = true;

    /// <summary>
    /// In two-byte mode the hash value is exact for the first two bytes, so tree comparisons start
    /// at byte 2.
    /// </summary>
    private uint numHashDirectBytes = 0u;

    /// <summary>
    /// Fewer remaining bytes than this and a position is passed over with no hashing, because the
    /// hashes read up to cur + 3 or cur + 2.
    /// </summary>
    private uint minMatchCheck = 4u;

    /// <summary>
    /// 66560 = 1024 + 65536, which places the main hash after the two- and three-byte tables.
    /// </summary>
    private uint fixHashSize = 66560u;

    #endregion

    #region Public members

    public BinTreeMatchFinder()
    {
    }

    internal void ConfigureMode(int numHashBytes)
    {
        // Any value above 2 selects hashed four-byte mode; otherwise the direct two-byte table is
        // used.
        hashArray = numHashBytes > 2;
        if (hashArray)
        {
            numHashDirectBytes = 0u;
            minMatchCheck = 4u;
            fixHashSize = 66560u;
        }
        else
        {
            numHashDirectBytes = 2u;
            minMatchCheck = 3u;
            fixHashSize = 0u;
        }
    }

    internal override void Reset()
    {
        base.Reset();
        // Stale positions from an earlier stream must go, because any non-zero entry is taken as a
        // candidate.
        for (uint num = 0; num < hashSizeSum; ++num)
            hash[num] = 0;
        cyclicBufferPos = 0;
        // Subtracting -1 makes the first position 1, which keeps 0 free as the empty marker;
        // windowStart drops by one with unsigned wraparound, so windowStart + position still
        // indexes byte 0.
        ShiftOffsets(-1);
    }

    internal override void AdvancePosition()
    {
        // Advanced before the base call, which may slide and refill the buffer but never touches
        // this slot counter.
        ++cyclicBufferPos;
        if (cyclicBufferPos >= cyclicBufferSize)
            cyclicBufferPos = 0;
        base.AdvancePosition();
        // ShiftOffsets casts offsets to int, so positions are rebased before they can pass
        // int.MaxValue.
        if (position == int.MaxValue)
            Normalize();
    }

    internal void Initialize(uint historySize, uint keepAddBufferBefore, uint matchMaxLength, uint keepAddBufferAfter)
    {
        if (historySize > int.MaxValue - 256)
            throw new System.Exception();
        cutValue = 16u + (matchMaxLength >> 1);
        // Spare space beyond the kept history and lookahead: half their sum plus 256.
        uint num1 = (historySize + keepAddBufferBefore + matchMaxLength + keepAddBufferAfter) / 2u + 256u;
        Configure(historySize + keepAddBufferBefore, matchMaxLength + keepAddBufferAfter, num1);
        matchMaxLen = matchMaxLength;
        uint num2 = historySize + 1u;
        // Links are reallocated only when the history size changes; otherwise the old array is
        // reused.
        if (cyclicBufferSize != num2)
        {
            cyclicBufferSize = num2;
            uint num3 = num2;
            son = new uint[num3 * 2u];
        }
        uint num4 = 65536u;
        if (hashArray)
        {
            // Spreads the top bit of historySize - 1 downward, halves the result, and forces at
            // least 16 low bits. For example, historySize 4194304 gives 0x3FFFFF, then 0x1FFFFF,
            // which leaves 2097152 + 66560 entries in all.
            num4 = historySize - 1u;
            num4 |= num4 >> 1;
            num4 |= num4 >> 2;
            num4 |= num4 >> 4;
            num4 |= num4 >> 8;
            num4 >>= 1;
            num4 |= 65535u;
            if (num4 > 16777216)
                num4 >>= 1;
            hashMask = num4;
            num4 += 1u + fixHashSize;
        }
        if (num4 != hashSizeSum)
        {
            hashSizeSum = num4;
            uint num3 = num4;
            hash = new uint[num3];
        }
    }

    #endregion

    #region LZ (Lempel-Ziv) codings

    /// <summary>
    /// Writes (length, distance - 1) pairs into distances, with lengths strictly increasing, and
    /// returns the count of values written, which is twice the pair count. The array must hold
    /// every pair that can be produced.
    /// </summary>
    internal uint GetMatches(uint[] distances)
    {
        uint lenLimit;
        if (position + matchMaxLen <= validBytes)
        {
            lenLimit = matchMaxLen;
        }
        else
        {
            lenLimit = validBytes - position;
            // Near the end of the data the position is consumed without being inserted into the
            // tree.
            if (lenLimit < minMatchCheck)
            {
                AdvancePosition();
                return 0;
            }
        }
        uint offset = 0;
        // Positions at or below this lie outside the cyclic buffer; this test also rejects the
        // empty marker 0.
        uint matchMinPos = (position > cyclicBufferSize) ? (position - cyclicBufferSize) : 0u;
        uint cur = windowStart + position;
        uint maxLen = 1u;
        uint hash2Value = 0u;
        uint hash3Value = 0u;
        uint hashValue;
        if (hashArray)
        {
            uint temp = CrcTables.Table[buffer[cur]] ^ buffer[cur + 1];
            hash2Value = temp & 1023u;
            temp ^= (uint)(buffer[cur + 2] << 8);
            hash3Value = temp & 65535u;
            hashValue = (temp ^ (CrcTables.Table[buffer[cur + 3]] << 5)) & hashMask;
        }
        else
        {
            hashValue = buffer[cur] ^ (uint)(buffer[cur + 1] << 8);
        }
        uint curMatch = hash[fixHashSize + hashValue];
        if (hashArray)
        {
            // Old heads are read before the current position overwrites them.
            uint curMatch2 = hash[hash2Value];
            uint curMatch3 = hash[1024u + hash3Value];
            hash[hash2Value] = position;
            hash[1024u + hash3Value] = position;
            // Only the first byte is compared before a length-2 pair is reported.
            if (curMatch2 > matchMinPos && buffer[windowStart + curMatch2] == buffer[cur])
            {
                distances[offset++] = maxLen = 2u;
                distances[offset++] = position - curMatch2 - 1u;
            }
            if (curMatch3 > matchMinPos && buffer[windowStart + curMatch3] == buffer[cur])
            {
                // When the same position also heads the three-byte bucket, its length-2 pair is
                // replaced, so that one distance is not listed twice.
                if (curMatch3 == curMatch2)
                {
                    offset -= 2u;
                }
                distances[offset++] = maxLen = 3u;
                distances[offset++] = position - curMatch3 - 1u;
                curMatch2 = curMatch3;
            }
            // When the last short candidate is the main hash head, the tree walk will report it
            // with its full length, so its pair is dropped and maxLen is reset.
            if (offset != 0 && curMatch2 == curMatch)
            {
                offset -= 2u;
                maxLen = 1u;
            }
        }
        hash[fixHashSize + hashValue] = position;
        // These are the new node's two open child links; the walk fills them as candidates fall on
        // either side.
        uint ptr0 = (cyclicBufferPos << 1) + 1;
        uint ptr1 = cyclicBufferPos << 1;
        uint len0;
        uint len1 = (len0 = numHashDirectBytes);
        // The direct table guarantees the first two bytes; when the third byte differs, the tree
        // walk cannot report this candidate, so it is reported here at length 2.
        if (numHashDirectBytes != 0
            && curMatch > matchMinPos
            && buffer[windowStart + curMatch + numHashDirectBytes] != buffer[cur + numHashDirectBytes]
        )
        {
            distances[offset++] = maxLen = numHashDirectBytes;
            distances[offset++] = position - curMatch - 1u;
        }
        uint count = cutValue;
        while (true)
        {
            if (curMatch <= matchMinPos || count-- == 0)
            {
                // Leaving both open links at 0 closes the new node's subtrees.
                son[ptr0] = son[ptr1] = 0;
                break;
            }
            uint delta = position - curMatch;
            // This is the candidate's slot counted back from the current one. For example, with
            // cyclicBufferPos 3, delta 5 and size 10, the result is (3 - 5 + 10) << 1 = 16.
            uint cyclicPos = ((delta <= cyclicBufferPos)
                ? (cyclicBufferPos - delta)
                : (cyclicBufferPos - delta + cyclicBufferSize)) << 1;
            uint pby1 = windowStart + curMatch;
            // Every node in the current subtree shares at least the smaller of the two side
            // prefixes with the current string, so comparison can start there.
            uint len = System.Math.Min(len0, len1);
            if (buffer[pby1 + len] == buffer[cur + len])
            {
                while (++len != lenLimit)
                {
                    if (buffer[pby1 + len] != buffer[cur + len])
                        break;
                }
                if (maxLen < len)
                {
                    distances[offset++] = maxLen = len;
                    distances[offset++] = delta - 1u;
                    // A full-length match takes over the candidate's children, and the candidate
                    // leaves the tree in favour of the newer position.
                    if (len == lenLimit)
                    {
                        son[ptr1] = son[cyclicPos];
                        son[ptr0] = son[cyclicPos + 1];
                        break;
                    }
                }
            }
            // A smaller candidate hangs on the even link, and the search continues into its larger
            // subtree; the opposite happens otherwise.
            if (buffer[pby1 + len] < buffer[cur + len])
            {
                son[ptr1] = curMatch;
                ptr1 = cyclicPos + 1;
                curMatch = son[ptr1];
                len1 = len;
            }
            else
            {
                son[ptr0] = curMatch;
                ptr0 = cyclicPos;
                curMatch = son[ptr0];
                len0 = len;
            }
        }
        AdvancePosition();
        return offset;
    }

    /// <summary>
    /// Inserts num consecutive positions into the hash heads and the tree with the same walk as
    /// GetMatches, but records no matches.
    /// </summary>
    internal void Skip(uint num)
    {
        do
        {
            uint lenLimit;
            if (position + matchMaxLen <= validBytes)
            {
                lenLimit = matchMaxLen;
            }
            else
            {
                lenLimit = validBytes - position;
                if (lenLimit < minMatchCheck)
                {
                    AdvancePosition();
                    // In this do-while loop, continue still reaches the counter test, so a skipped
                    // position counts toward num.
                    continue;
                }
            }
            uint matchMinPos = (position > cyclicBufferSize) ? (position - cyclicBufferSize) : 0u;
            uint cur = windowStart + position;
            uint hashValue;
            if (hashArray)
            {
                uint temp = CrcTables.Table[buffer[cur]] ^ buffer[cur + 1];
                uint hash2Value = temp & 1023u;
                hash[hash2Value] = position;
                temp ^= (uint)(buffer[cur + 2] << 8);
                uint hash3Value = temp & 65535u;
                hash[1024u + hash3Value] = position;
                hashValue = (temp ^ (CrcTables.Table[buffer[cur + 3]] << 5)) & hashMask;
            }
            else
            {
                hashValue = buffer[cur] ^ (uint)(buffer[cur + 1] << 8);
            }
            uint curMatch = hash[fixHashSize + hashValue];
            hash[fixHashSize + hashValue] = position;
            uint ptr0 = (cyclicBufferPos << 1) + 1;
            uint ptr1 = cyclicBufferPos << 1;
            uint len0;
            uint len1 = (len0 = numHashDirectBytes);
            uint count = cutValue;
            while (true)
            {
                if (curMatch <= matchMinPos || count-- == 0)
                {
                    son[ptr0] = son[ptr1] = 0;
                    break;
                }
                uint delta = position - curMatch;
                uint cyclicPos = ((delta <= cyclicBufferPos)
                    ? (cyclicBufferPos - delta)
                    : (cyclicBufferPos - delta + cyclicBufferSize)) << 1;
                uint pby1 = windowStart + curMatch;
                uint len = System.Math.Min(len0, len1);
                if (buffer[pby1 + len] == buffer[cur + len])
                {
                    while (++len != lenLimit)
                    {
                        if (buffer[pby1 + len] != buffer[cur + len])
                            break;
                    }
                    // With no match list to update, any full-length match ends the walk at once.
                    if (len == lenLimit)
                    {
                        son[ptr1] = son[cyclicPos];
                        son[ptr0] = son[cyclicPos + 1];
                        break;
                    }
                }
                if (buffer[pby1 + len] < buffer[cur + len])
                {
                    son[ptr1] = curMatch;
                    ptr1 = cyclicPos + 1;
                    curMatch = son[ptr1];
                    len1 = len;
                }
                else
                {
                    son[ptr0] = curMatch;
                    ptr0 = cyclicPos;
                    curMatch = son[ptr0];
                    len0 = len;
                }
            }
            AdvancePosition();
        }
        while (--num != 0);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Subtracts subValue from each link, clamping to 0, so links that fall behind the new origin
    /// become empty.
    /// </summary>
    private void NormalizeLinks(uint[] items, uint numItems, uint subValue)
    {
        for (uint num1 = 0; num1 < numItems; ++num1)
        {
            uint num2 = items[num1];
            uint num3 = num2 <= subValue ? 0 : (num2 - subValue);
            items[num1] = num3;
        }
    }

    private void Normalize()
    {
        // Rebases so the current position becomes cyclicBufferSize. For example, 2147483647 -
        // 4194305 = 2143289342 is removed from every offset.
        uint num1 = position - cyclicBufferSize;
        uint num2 = num1;
        NormalizeLinks(son, (uint)(cyclicBufferSize * 2), num2);
        num2 = num1;
        NormalizeLinks(hash, (uint)hashSizeSum, num2);
        ShiftOffsets((int)num1);
    }

    internal void SetDepthLimit(uint depth)
    {
        // Overrides the value that Initialize derived; a later Initialize call replaces it again.
        cutValue = depth;
    }

    #endregion
}
