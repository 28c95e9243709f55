/*
 * Holds input read from a stream in one array, addressing it as windowStart + position. At least
 * keepSizeBefore bytes are kept behind the position and keepSizeAfter bytes ahead of it.
 * AdvancePosition refills the array once position passes positionLimit, and first slides the data
 * toward the front when it passes lastSafePosition. Configure must run before Reset.
 */
using System.IO;

internal class SlidingWindow
{
    private Stream stream;

    private uint positionLimit;

    private bool streamEnded;

    private uint lastSafePosition;

    internal uint windowStart;

    internal uint windowSize;

    internal uint position;

    private uint keepSizeBefore;

    private uint keepSizeAfter;

    internal uint validBytes;

    internal byte[] buffer = null;

    internal void SlideWindow()
    {
        // Keeps keepSizeBefore bytes before the current position plus one extra byte, then moves
        // everything from there to the end of valid data to index 0.
        uint offset = windowStart + position - keepSizeBefore;
        if (offset != 0)
        {
            offset--;
        }
        uint byteCount = windowStart + validBytes - offset;
        for (uint i = 0u; i < byteCount; i++)
        {
            buffer[i] = buffer[offset + i];
        }
        // Moving windowStart down by the copied offset keeps windowStart + position pointing at
        // the same byte.
        windowStart -= offset;
    }

    internal virtual void FillBuffer()
    {
        if (!streamEnded)
        {
            while (true)
            {
                // This is the free space left at the end of the array; a full array ends the fill.
                int num = (int)(windowSize - windowStart - validBytes);
                if (num == 0)
                    return;
                int num2 = stream.Read(buffer, (int)(windowStart + validBytes), num);
                if (num2 == 0)
                {
                    // At end of stream, every valid byte may be reached, but not past
                    // lastSafePosition.
                    positionLimit = validBytes;
                    uint num3 = windowStart + positionLimit;
                    if (num3 > lastSafePosition)
                    {
                        positionLimit = lastSafePosition - windowStart;
                    }
                    streamEnded = true;
                    return;
                }
                validBytes += (uint)num2;
                // The limit stays keepSizeAfter bytes short of the valid data, so the lookahead is
                // always present in the buffer.
                if (validBytes >= position + keepSizeAfter)
                {
                    positionLimit = validBytes - keepSizeAfter;
                }
            }
        }
    }

    private void FreeBuffer()
    {
        buffer = null;
    }

    internal void Configure(uint sizeBefore, uint sizeAfter, uint reserve)
    {
        keepSizeBefore = sizeBefore;
        keepSizeAfter = sizeAfter;
        // The array is reallocated only when the total size changes.
        uint num = sizeBefore + sizeAfter + reserve;
        if (buffer == null || windowSize != num)
        {
            FreeBuffer();
            windowSize = num;
            buffer = new byte[windowSize];
        }
        // Past this index, too little room remains for keepSizeAfter bytes of lookahead, so a
        // slide is needed.
        lastSafePosition = windowSize - sizeAfter;
    }

    internal void SetStream(Stream inputStream)
    {
        stream = inputStream;
    }

    internal void DetachStream()
    {
        stream = null;
    }

    internal virtual void Reset()
    {
        windowStart = 0u;
        position = 0u;
        validBytes = 0u;
        streamEnded = false;
        FillBuffer();
    }

    internal virtual void AdvancePosition()
    {
        position++;
        if (position > positionLimit)
        {
            uint num = windowStart + position;
            if (num > lastSafePosition)
            {
                SlideWindow();
            }
            FillBuffer();
        }
    }

    internal byte PeekByte(int index)
    {
        return buffer[(windowStart + position) + index];
    }

    /// <summary>
    /// Counts up to limit equal bytes between position + index and the data distance + 1 bytes
    /// earlier, taking distances stored minus one as GetMatches reports them. For example, distance
    /// 0 compares with the previous byte.
    /// </summary>
    internal uint CountMatchLength(int index, uint distance, uint limit)
    {
        // Limit is clamped to the valid data only after the stream has ended.
        if (streamEnded)
        {
            if ((long)position + index + limit > (long)(ulong)validBytes)
            {
                limit = validBytes - (uint)((long)(ulong)position + index);
            }
        }
        distance++;
        uint start = windowStart + position + (uint)index;
        uint num = 0u;
        while (num < limit && buffer[start + num] == buffer[start + num - distance])
        {
            num++;
        }
        return num;
    }

    internal uint AvailableBytes()
    {
        return validBytes - position;
    }

    /// <summary>
    /// Subtracts subValue from every offset; a negative value moves them forward, as Reset does
    /// with -1.
    /// </summary>
    internal void ShiftOffsets(int subValue)
    {
        windowStart = (uint)((int)windowStart + subValue);
        positionLimit = (uint)((int)positionLimit - subValue);
        position = (uint)((int)position - subValue);
        validBytes = (uint)((int)validBytes - subValue);
    }
}
