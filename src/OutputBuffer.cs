/*
 * Collects bytes in a fixed array and writes them to the attached stream when the array fills or
 * FlushBuffer is called, keeping a running total. A stream must be set before the first write can
 * flush.
 */
using System.IO;

internal sealed class OutputBuffer
{
    private byte[] buffer;

    private uint bufferPosition;

    private uint bufferSize;

    private Stream stream;

    private ulong processedBytes;

    internal OutputBuffer(uint capacity)
    {
        buffer = new byte[capacity];
        bufferSize = capacity;
    }

    internal void SetStream(Stream outputStream)
    {
        stream = outputStream;
    }

    internal void FlushOutput()
    {
        stream.Flush();
    }

    internal void CloseStream()
    {
        stream.Close();
    }

    internal void DetachStream()
    {
        stream = null;
    }

    internal void ResetCounters()
    {
        processedBytes = 0uL;
        bufferPosition = 0u;
    }

    internal void WriteByte(byte value)
    {
        buffer[bufferPosition++] = value;
        // With capacity 4, the fourth byte triggers a write of all four.
        if (bufferPosition >= bufferSize)
        {
            FlushBuffer();
        }
    }

    internal void FlushBuffer()
    {
        if (bufferPosition != 0)
        {
            stream.Write(buffer, 0, (int)bufferPosition);
            // The byte count is added only after a successful write, so the total matches what
            // reached the stream.
            processedBytes += bufferPosition;
            bufferPosition = 0u;
        }
    }

    internal ulong GetTotalBytes()
    {
        // The total includes bytes still waiting in the array.
        return processedBytes + bufferPosition;
    }
}
