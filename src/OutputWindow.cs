/*
 * Keeps the last windowSize bytes of decoder output in a circular buffer: PutByte and CopyMatch
 * append, GetByte reads back by distance, and Flush writes what is new to the attached stream
 * whenever the buffer wraps and on Detach. SetWindowSize must come first, since it allocates the
 * buffer.
 */
using System;

internal sealed class OutputWindow {
	private uint position;
	private uint flushedPosition;
	private System.IO.Stream stream;
	private byte[] buffer = null;
	private uint windowSize = 0;
	internal uint preloadedSize = 0;
	public OutputWindow() {
	}

	internal void SetWindowSize(uint size) {
		if (windowSize != size) buffer = new byte[size];
		windowSize = size;
		position = 0;
		flushedPosition = 0;
	}

	internal void Attach(System.IO.Stream outStream, bool solid) {
		Detach();
		stream = outStream;
		if (! solid) {
			flushedPosition = 0;
      position = 0;
      preloadedSize = 0;
		}
	}

	internal bool ReadFromStream(System.IO.Stream inStream) {
		long size = inStream.Length;
		// Only the stream's last windowSize bytes are loaded, counted as already flushed so they
		// are not written out again, yet later matches can reach back into them.
		uint chunk = (size < windowSize) ? (uint)size : windowSize;
		preloadedSize = chunk;
		inStream.Position = size - chunk;
		position = flushedPosition = 0;
		while (chunk > 0) {
			uint count = windowSize - position;
			if (count > chunk) count = chunk;
			int read = inStream.Read(buffer, (int)position, (int)count);
			if (read == 0) return false;
			chunk -= (uint)read;
			position += (uint)read;
      flushedPosition += (uint)read;
			if (position == windowSize) position = flushedPosition = 0;
		}
		return true;
	}

	internal void Detach() {
		Flush();
		stream = null;
	}

	internal void Flush() {
		uint size = position - flushedPosition;
		if (size == 0) return;

    stream.Write(buffer, (int)flushedPosition , (int)size);
    if (position >= windowSize) position = 0;
		flushedPosition = position;
	}

	internal void CopyMatch(uint distance, uint length) {
		// Distance 0 is the byte just written; when the subtraction wraps below zero, adding
		// windowSize brings it back, e.g. size 16, position 2, distance 4 gives 13.
		uint source = position - distance - 1;
		if (source >= windowSize) source += windowSize;
		while (length > 0){
			if (source >= windowSize) source = 0;
			buffer[position++] = buffer[source++];
			if (position >= windowSize) Flush();
			length--;
		}
	}

	internal void PutByte(byte value) {
    buffer[position++] = value;

    if (position >= windowSize) Flush();
	}

	internal byte GetByte(uint distance) {
		uint pos = position - distance - 1;
		return (pos < windowSize) ? buffer[pos] : buffer[pos + windowSize];
	}
}
