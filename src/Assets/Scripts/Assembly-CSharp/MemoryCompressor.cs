using System.IO;
using System.IO.Compression;

// Deflate compression of the save data, buffer to buffer.
public static class MemoryCompressor {
    public static byte[] Compress(byte[] buffer, int length, out int compressedLength) {
        MemoryStream output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionLevel.Optimal)) {
            deflate.Write(buffer, 0, length);
        }
        byte[] compressed = output.ToArray();
        compressedLength = compressed.Length;
        return compressed;
    }

    // Returns the length of the data written to the start of destination.
    public static int Decompress(byte[] source, int start, int length, byte[] destination) {
        using (var deflate = new DeflateStream(new MemoryStream(source, start, length), CompressionMode.Decompress)) {
            return deflate.ReadAtLeast(destination, destination.Length, false);
        }
    }
}
