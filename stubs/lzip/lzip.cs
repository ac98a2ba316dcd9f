// Stand-in for the lzip native compression plugin: gzip and deflate through System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class lzip
{
    // The uncompressed size kept in the last four bytes of a gzip stream.
    public static int gzipUncompressedSize(byte[] source)
    {
        if (source == null || source.Length < 18) return 0;
        int n = source.Length;
        return source[n - 4] | source[n - 3] << 8 | source[n - 2] << 16 | source[n - 1] << 24;
    }

    public static int unGzip2(byte[] source, byte[] outBuffer) => unGzip(source, outBuffer, true, true);

    public static int unGzip(byte[] source, byte[] outBuffer, bool hasHeader = true, bool hasFooter = true)
    {
        try
        {
            using (var input = new MemoryStream(source))
            using (Stream z = hasHeader ? (Stream)new GZipStream(input, CompressionMode.Decompress) : new DeflateStream(input, CompressionMode.Decompress))
            {
                int total = 0, read;
                while (total < outBuffer.Length && (read = z.Read(outBuffer, total, outBuffer.Length - total)) > 0) total += read;
                return total;
            }
        }
        catch (InvalidDataException)
        {
            return -1;
        }
    }
}
