using System.IO;
using System.IO.Compression;

namespace Galvira.EBICS
{
    /// <summary>
    /// Zip and unzip functionality for EBICS.
    /// </summary>

    public static class EbicsZipper
    {
        /// <summary>
        /// Compress the given data buffer using the ZLib protocol.
        /// </summary>
        /// <param name="d">
        /// The uncompressed data buffer.
        /// </param>
        /// <returns>
        /// A new data buffer, with compressed data.
        /// </returns>

        public static EbicsDataBuffer Zip(EbicsDataBuffer d)
        {
            EbicsDataBuffer r = new EbicsDataBuffer();

            // This is the two-byte zlib header. 0x7801 is a multiple of 31, which Unzip checks as
            // FCHECK.
            r.AppendByte(0x78);     // Window 7, Deflate method
            r.AppendByte(0x01);     // minimum effort

            MemoryStream aOutStream = new MemoryStream();

            DeflateStream aDeflateStream = new DeflateStream(
                aOutStream, CompressionMode.Compress, true);

            // DeflateStream writes raw deflate data with no header. The zlib header and trailer
            // are added by hand around it.
            aDeflateStream.Write(d.Bytes, d.Offset, d.Length);
            // Disposing the stream flushes the last deflate block. leaveOpen keeps aOutStream
            // usable for ToArray.
            aDeflateStream.Dispose();

            byte[] vBytes = aOutStream.ToArray();

            r.AppendByteArray(vBytes);
            aOutStream.Dispose();

            // append Adler-32 checksum

            int nAdler32 = d.ComputeAdler32();

            // The Adler-32 value of the uncompressed input is appended big-endian, as zlib
            // expects.
            r.AppendByte((byte)((nAdler32 >> 24) & 0xFF));
            r.AppendByte((byte)((nAdler32 >> 16) & 0xFF));
            r.AppendByte((byte)((nAdler32 >> 8) & 0xFF));
            r.AppendByte((byte)(nAdler32 & 0xFF));

            return r;
        }

        /// <summary>
        /// Decompress data that was compressed using the ZLib protocol.
        /// </summary>
        /// <param name="d">
        /// The compressed data buffer.
        /// </param>
        /// <returns>
        /// A new data buffer, with uncompressed data.
        /// </returns>

        public static EbicsDataBuffer Unzip(EbicsDataBuffer d)
        {
            // Six bytes are the minimum: two header bytes plus the four-byte Adler-32 trailer.
            if (d.Length < 6) throw new EbicsException("Unzip: Input too short.");

            // RFC1950, Chapter 2.2:

            byte CMF = d[0];

            if ((CMF & 0x0F) != 8) 
                throw new EbicsException("Unzip: Unsupported CM.");

            if ((CMF & 0xF0) != 0x70) 
                throw new EbicsException("Unzip: Unsupported CINFO.");

            byte FLG = d[1];

            if ((FLG & 0x20) != 0) 
                throw new EbicsException("Unzip: FDICT not supported.");

            // The header bytes read as a big-endian 16-bit number must be divisible by 31.
            if ((((CMF << 8) | FLG) % 31) != 0)
                throw new EbicsException("Unzip: Bad FCHECK value.");

            // Initialize and read MemoryStream from data buffer, do not close:

            MemoryStream aInStream = new MemoryStream(
                d.Bytes, d.Offset + 2, d.Length - 6, false);

            // The stream skips the two header bytes and leaves out the four checksum bytes. The
            // output buffer starts with 256 KiB.
            EbicsDataBuffer r = new EbicsDataBuffer(0x40000);

            // Wrap input stream...

            DeflateStream aDeflateStream = new DeflateStream(
                aInStream, CompressionMode.Decompress);

            // ...and fill output buffer from it using AppendByteStream

            r.AppendByteStream(aDeflateStream, 0);
            aDeflateStream.Dispose();

            // Check Adler-32 checksum

            int nActualChecksum = (d[d.Length - 4] << 24) +
                (d[d.Length - 3] << 16) + (d[d.Length - 2] << 8) + d[d.Length - 1];

            int nExpectedChecksum = r.ComputeAdler32();

            if (nActualChecksum != nExpectedChecksum)
            {
                throw new EbicsException("Unzip: Bad Adler-32 checksum.");
            }

            return r;
        }
    }
}
