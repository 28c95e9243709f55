using System;

internal sealed class SlidingWindow2 { // LZMA Buffer
	#region Variables
	private uint _m_EnPos;
	private uint _m_DePos;
	private System.IO.Stream _m_OutStream;
	private byte[] _m_DeBuffer = null;
	private uint _m_DeBufferSize = 0;
	internal uint _m_DeUpdates = 0;
	#endregion
	public SlidingWindow2() {
	}

	internal void SetWindowSize(uint P_DicSize) {
		// The buffer is reallocated only when the size changes. Otherwise the old contents stay
		// and only the positions are reset.
		if (_m_DeBufferSize != P_DicSize) _m_DeBuffer = new byte[P_DicSize];
		_m_DeBufferSize = P_DicSize;
		_m_EnPos = 0;
		_m_DePos = 0;
	}

	internal void Attach(System.IO.Stream P_Stream, bool P_Predix) {
		Detach();
		_m_OutStream = P_Stream;
		if (! P_Predix) {
			_m_DePos = 0;
      _m_EnPos = 0;
      _m_DeUpdates = 0;
		}
	}

	internal bool ReadFromStream(System.IO.Stream P_Stream) {
		long size = P_Stream.Length;
		// Only the stream's tail, at most one window, is preloaded. For example, a 10-byte stream
		// with a 4-byte window reads its last 4 bytes.
		uint chunk = (size < _m_DeBufferSize) ? (uint)size : _m_DeBufferSize;
		_m_DeUpdates = chunk;
		P_Stream.Position = size - chunk;
		_m_EnPos = _m_DePos = 0;
		while (chunk > 0) {
			uint easy = _m_DeBufferSize - _m_EnPos;
			if (easy > chunk) easy = chunk;
			int read;
			read = P_Stream.Read(_m_DeBuffer, (int)_m_EnPos, (int)easy);
			if (read == 0) return false;
			chunk -= (uint)read;
			_m_EnPos += (uint)read;
      _m_DePos += (uint)read;
			if (_m_EnPos == _m_DeBufferSize) _m_EnPos = _m_DePos = 0;
		}
		return true;
	}

	internal void Detach() {
		Flush();
		_m_OutStream = null;
	}

	internal void Flush() {
		uint size = _m_EnPos - _m_DePos;
		if (size == 0) return;

    _m_OutStream.Write(_m_DeBuffer, (int)_m_DePos , (int)size);
    if (_m_EnPos >= _m_DeBufferSize) _m_EnPos = 0;
		_m_DePos = _m_EnPos;
	}

	internal void CopyMatch(uint P_Distance, uint P_Len) {
		// Distance is zero-based, so 0 means the previous byte. If the unsigned subtraction wraps
		// below zero, adding the window size brings it back into range.
		uint source = _m_EnPos - P_Distance - 1;
		if (source >= _m_DeBufferSize) source += _m_DeBufferSize;
		while (P_Len > 0){
			if (source >= _m_DeBufferSize) source = 0;
			// Copying one byte at a time lets a match overlap its own output. For example,
			// distance 0 with length 5 repeats the last byte five times.
			_m_DeBuffer[_m_EnPos++] = _m_DeBuffer[source++];
			if (_m_EnPos >= _m_DeBufferSize) Flush();
			P_Len--;
		}
	}

	internal void PutByte(byte P_Byte) {
    _m_DeBuffer[_m_EnPos++] = P_Byte;

    if (_m_EnPos >= _m_DeBufferSize) Flush();
	}

	internal byte GetByte(uint P_Distance) {
		uint pos = _m_EnPos - P_Distance - 1;
		return (pos < _m_DeBufferSize) ? _m_DeBuffer[pos] : _m_DeBuffer[pos + _m_DeBufferSize];
	}
}
