/*
 * Turns an object graph into a compact byte array and back. Encode serializes with BinaryFormatter
 * into one memory stream and then LZMA-compresses it into a second one, and Decode undoes these
 * steps in reverse order. Both directions build a fresh formatter that sends Matrix through
 * MatrixSurrogate, so bytes written by Encode are meant to be read by Decode.
 */
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Codec of the cloud files: BinaryFormatter serialization, then LZMA compression.
/// </summary>
internal static class BinaryCodec
{
    internal static byte[] Encode(object value)
    {
        using (MemoryStream serialized = new MemoryStream())
        using (MemoryStream compressed = new MemoryStream())
        {
            CreateFormatter().Serialize(serialized, value);
            // Rewinding lets the encoder read the serialized bytes from the start and not from the
            // end.
            serialized.Position = 0;
            new LzmaEncoder().Encode(serialized, compressed);
            return compressed.ToArray();
        }
    }

    internal static object Decode(byte[] data)
    {
        using (MemoryStream compressed = new MemoryStream(data))
        using (MemoryStream serialized = new MemoryStream())
        {
            new LzmaDecoder().Decode(compressed, serialized);
            serialized.Position = 0;
            return CreateFormatter().Deserialize(serialized);
        }
    }

    /// <summary>
    /// Matrix is not serializable, so it goes through MatrixSurrogate.
    /// </summary>
    private static BinaryFormatter CreateFormatter()
    {
        StreamingContext context = new StreamingContext(StreamingContextStates.All);
        SurrogateSelector selector = new SurrogateSelector();
        selector.AddSurrogate(typeof(Matrix), context, new MatrixSurrogate());
        return new BinaryFormatter(selector, context);
    }
}
