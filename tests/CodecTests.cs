/*
 * Checks the compression stack at three levels. BinaryCodec round trips whole objects and should
 * emit a standard LZMA header whose size field is the BinaryFormatter length. LzmaEncoder and
 * LzmaDecoder are driven directly on memory streams. Beneath them, the CRC table, the binary-tree
 * match finder, the sliding input window, the range encoder's carry handling, the block output
 * buffer and the decoder's circular output window are each stepped by hand. Setup calls follow a
 * fixed order: configure, then attach a stream, then reset.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;

public class BinaryCodecTests
{
    [Fact]
    public void EmptyStringRoundTrips()
    {
        // Decode returns object, so each round trip casts back to the type that was encoded.
        Assert.Equal("", (string)BinaryCodec.Decode(BinaryCodec.Encode("")));
    }

    [Fact]
    public void LongRepeatsRoundTripAndShrink()
    {
        // Each line is 33 or 34 characters and there are only 37 variants. The text is 67458
        // characters, so the check at the next assertion needs 3372 bytes or fewer.
        string text = string.Concat(Enumerable.Range(0, 2000).Select(i => "<word><text>cloud" + (i % 37) + "</text></word>\n"));
        byte[] encoded = BinaryCodec.Encode(text);
        Assert.True(encoded.Length * 20 < text.Length, "compressed to " + encoded.Length);
        Assert.Equal(text, (string)BinaryCodec.Decode(encoded));
    }

    [Fact]
    public void RandomBytesRoundTrip()
    {
        // Seeded random bytes barely compress, so this case runs mostly literals; only the round
        // trip is checked, not the size.
        byte[] data = new byte[200 * 1024];
        new Random(7).NextBytes(data);
        Assert.Equal(data, (byte[])BinaryCodec.Decode(BinaryCodec.Encode(data)));
    }

    [Fact]
    public void MatrixRoundTripsThroughSurrogate()
    {
        // The elements include negative and fractional values, so a lost or reordered element
        // would show up in the comparison.
        Matrix matrix = new Matrix(1.5f, -2f, 3f, 4.25f, 50f, -60f);
        Matrix copy = (Matrix)BinaryCodec.Decode(BinaryCodec.Encode(matrix));
        Assert.Equal(matrix.Elements, copy.Elements);
    }

    [Fact]
    public void OutputHasStandardLzmaHeader()
    {
        // The string is serialized separately so its BinaryFormatter length can be compared with
        // the uncompressed-size field of the header.
        string text = new string('x', 5000);
        MemoryStream serialized = new MemoryStream();
        new BinaryFormatter().Serialize(serialized, text);
        byte[] encoded = BinaryCodec.Encode(text);
        // 0x5D is the usual LZMA properties byte: (pb 2 * 5 + lp 0) * 9 + lc 3 = 93.
        Assert.Equal(0x5D, encoded[0]);
        uint dictionary = BitConverter.ToUInt32(encoded, 1);
        // x & (x - 1) clears the lowest set bit, so it is zero only for a power of two; for
        // example 4096 & 4095 = 0.
        Assert.True(dictionary >= 4096 && (dictionary & (dictionary - 1)) == 0, "dictionary " + dictionary);
        // The eight bytes from offset 5 hold the uncompressed length that the header announces.
        Assert.Equal(serialized.Length, BitConverter.ToInt64(encoded, 5));
    }
}

public class LzmaCoderTests
{
    /// <summary>
    /// The encoder may use a smaller dictionary but no larger one than this cap, which defaults to
    /// 4 MiB.
    /// </summary>
    private static byte[] Pack(byte[] data, uint maxDictionary = 1u << 22)
    {
        MemoryStream output = new MemoryStream();
        new LzmaEncoder().Encode(new MemoryStream(data), output, maxDictionary);
        return output.ToArray();
    }

    private static byte[] Unpack(byte[] data)
    {
        MemoryStream output = new MemoryStream();
        new LzmaDecoder().Decode(new MemoryStream(data), output);
        return output.ToArray();
    }

    [Fact]
    public void EmptyInputRoundTrips()
    {
        byte[] packed = Pack(new byte[0]);
        // The 13 header bytes are the properties byte, the 4-byte dictionary size and the 8-byte
        // length; the 5 bytes after them are what a range-encoder flush writes with no symbols
        // coded.
        Assert.Equal(13 + 5, packed.Length);
        Assert.Empty(Unpack(packed));
    }

    [Fact]
    public void DataLongerThanDictionaryRoundTrips()
    {
        // 64 KB dictionary over 600 KB: the match finder slides and the decoder window wraps.
        Random random = new Random(3);
        byte[] data = new byte[600 * 1024];
        // After the first 50000 bytes, about 63 in 64 bytes copy the byte 49999 back. That
        // distance fits in the 65536-byte dictionary, so long matches stay reachable while the
        // window moves on.
        for (int i = 0; i < data.Length; i++)
            data[i] = i < 50000 || random.Next(64) == 0 ? (byte)random.Next(256) : data[i - 49999];
        byte[] packed = Pack(data, 1u << 16);
        // The header must record the capped dictionary, not the 4 MiB default.
        Assert.Equal(1u << 16, BitConverter.ToUInt32(packed, 1));
        Assert.True(packed.Length < data.Length / 2);
        Assert.Equal(data, Unpack(packed));
    }

    [Fact]
    public void DecodesStreamOfXz()
    {
        // Made by xz --format=lzma -9e: unknown size with end marker, short reps, reps 1-3.
        byte[] stream = Convert.FromBase64String("XQAAAAT//////////wA6GEkm+27nqgZjpgmBiQvtglICFaS2HG5ujLUDy6B4+SM6Up8uYDAvxCJ8yLBoohqQM+KwzIDf2vaf/85sQAA=");
        // Comparing the whole text checks that every rep and short-rep copy landed on the right
        // earlier bytes.
        Assert.Equal("tag3 text2 cloud0 tag3 word0 node0 node1 zoom0 path2 path1 path1 word2 cloud0 tag3 word2 tag2",
            Encoding.ASCII.GetString(Unpack(stream)));
    }

    [Fact]
    public void TruncatedStreamThrows()
    {
        byte[] packed = Pack(Encoding.ASCII.GetBytes(new string('a', 100) + "bcdefghijklmnop"));
        // Dropping the last three bytes cuts into the range coder's tail; the decoder is expected
        // to raise InvalidDataException for this.
        Assert.Throws<InvalidDataException>(() => Unpack(packed.Take(packed.Length - 3).ToArray()));
    }
}

public class CoderPartsTests
{
    [Fact]
    public void CrcTableIsStandard()
    {
        // Starts at all ones and inverts at the end, as reflected CRC-32 does; 0xCBF43926 is its
        // well-known check value for "123456789".
        uint crc = uint.MaxValue;
        foreach (byte b in Encoding.ASCII.GetBytes("123456789"))
            crc = CrcTables.Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        Assert.Equal(0xCBF43926u, ~crc);
    }

    [Fact]
    public void MatchFinderReportsRisingLengths()
    {
        BinTreeMatchFinder finder = new BinTreeMatchFinder();
        finder.ConfigureMode(4);
        // A 64-byte history easily covers the 16-byte input, so every earlier position stays
        // searchable.
        finder.Initialize(64, 0, 273, 274);
        finder.SetStream(new MemoryStream(Encoding.ASCII.GetBytes("abcde_abcx_abcde")));
        finder.Reset();
        // GetMatches is called once per position and steps the finder forward, so found[pos] holds
        // the matches seen at pos.
        uint[][] found = new uint[16][];
        for (int pos = 0; pos < 16; pos++)
        {
            // The return value is the count of uints written, two per match, so Take keeps only
            // the filled pairs.
            uint[] distances = new uint[2 * 274];
            found[pos] = distances.Take((int)finder.GetMatches(distances)).ToArray();
        }
        Assert.Empty(found[0]);
        // Pairs of length and distance minus one: "abc" 6 back, then "abcx" 5 back and
        // "abcde" 11 back.
        Assert.Equal(new uint[] { 3, 5 }, found[6]);
        Assert.Equal(new uint[] { 3, 4, 5, 10 }, found[11]);
        // Fewer than 4 bytes left: no lookup.
        Assert.Empty(found[13]);
    }

    [Fact]
    public void SlidingWindowSlidesAndRefills()
    {
        SlidingWindow window = new SlidingWindow();
        window.Configure(4, 4, 8);
        window.SetStream(new MemoryStream(Enumerable.Range(0, 40).Select(i => (byte)i).ToArray()));
        window.Reset();
        // Reset fills the whole 16-byte buffer, which is 4 + 4 + 8, from the 40-byte stream.
        Assert.Equal(16u, window.AvailableBytes());
        for (int i = 0; i < 40; i++)
        {
            Assert.Equal((byte)i, window.PeekByte(0));
            // A slide keeps keepSizeBefore bytes of history plus one.
            if (i >= 5)
                Assert.Equal((byte)(i - 5), window.PeekByte(-5));
            window.AdvancePosition();
        }
        // The buffer is never reallocated; the window moves through the stream by sliding its
        // contents and refilling.
        Assert.Equal(16, window.buffer.Length);
        Assert.NotEqual(0u, window.windowStart);
        Assert.Equal(0u, window.AvailableBytes());
    }

    [Fact]
    public void RangeEncoderPropagatesCarryAndFlushesFiveBytes()
    {
        MemoryStream stream = new MemoryStream();
        RangeEncoder encoder = new RangeEncoder();
        encoder.SetStream(stream);
        encoder.Init();
        // A fresh encoder flushes five zero bytes: the cache byte set up by Init, then four bytes
        // of a zero low.
        encoder.FlushData();
        Assert.Equal(new byte[5], stream.ToArray());

        stream.SetLength(0);
        encoder.Init();
        encoder.low = 0x12345678;
        // Low is set directly to drive ShiftLow. This call writes the zero cache byte left by Init
        // and keeps 0x12 as the new cache.
        encoder.ShiftLow();
        encoder.low = 0xFF000000;
        // A top byte of 0xFF might still take a carry, so it is held back rather than written; the
        // two calls hold two bytes.
        encoder.ShiftLow();
        encoder.low = 0xFF000000;
        encoder.ShiftLow();
        Assert.Equal(new byte[] { 0x00 }, stream.ToArray());
        // The carry raises 0x12 and turns both held 0xFF bytes into 0x00.
        encoder.low = 0x1_05000000;
        // Bit 32 is the carry. The cache is written as 0x12 + 1, each held 0xFF is written as
        // 0x00, and 0x05 becomes the new cache.
        encoder.ShiftLow();
        Assert.Equal(new byte[] { 0x00, 0x13, 0x00, 0x00 }, stream.ToArray());
        // After the shift, low is zero, so the flush writes the cached 0x05 followed by four zero
        // bytes.
        encoder.FlushData();
        Assert.Equal(new byte[] { 0x00, 0x13, 0x00, 0x00, 0x05, 0, 0, 0, 0 }, stream.ToArray());
    }

    [Fact]
    public void OutputBufferWritesFullBlocks()
    {
        MemoryStream stream = new MemoryStream();
        // Bytes reach the stream only in whole blocks of 4. The expected length after n bytes is n
        // / 4 * 4; for example, 6 bytes give 4 and 10 give 8.
        OutputBuffer buffer = new OutputBuffer(4);
        buffer.SetStream(stream);
        buffer.ResetCounters();
        for (int i = 0; i < 10; i++)
        {
            buffer.WriteByte((byte)i);
            Assert.Equal((long)(i + 1) / 4 * 4, stream.Length);
        }
        // The total counts bytes still held in the buffer as well as those written, and flushing
        // does not change it.
        Assert.Equal(10uL, buffer.GetTotalBytes());
        buffer.FlushBuffer();
        Assert.Equal(Enumerable.Range(0, 10).Select(i => (byte)i), stream.ToArray());
        Assert.Equal(10uL, buffer.GetTotalBytes());
    }

    [Fact]
    public void OutputWindowCopiesOverlappingMatchesAcrossWrap()
    {
        MemoryStream stream = new MemoryStream();
        OutputWindow window = new OutputWindow();
        window.SetWindowSize(8);
        window.Attach(stream, false);
        window.PutByte((byte)'a');
        window.PutByte((byte)'b');
        // Distances are passed minus one, so 1 copies from two bytes back. Copying five bytes onto
        // the overlap gives "ab" + "ababa".
        window.CopyMatch(1, 5);
        // GetByte(0) reads the last byte written.
        Assert.Equal((byte)'a', window.GetByte(0));
        // Distance 0 repeats the last 'a' three times, giving 10 bytes in all; this is more than
        // the 8-byte window, so the window wraps.
        window.CopyMatch(0, 3);
        // Seven back from the end of "abababaaaa" starts at index 3, so the four bytes copied are
        // "baba".
        window.CopyMatch(6, 4);
        window.Detach();
        Assert.Equal("abababaaaa" + "baba", Encoding.ASCII.GetString(stream.ToArray()));
    }
}
