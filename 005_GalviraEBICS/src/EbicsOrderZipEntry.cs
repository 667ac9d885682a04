using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace Galvira.EBICS
{
    /// <summary>
    /// Represents one entry in a EBICS response order of type "BTD" or similar.
    /// </summary>
    public class EbicsOrderZipEntry
    {
        private string m_sFileName;
        private byte[] m_vbFileData;

        /// <summary>
        /// Initialize instance from a ZipArchiveEntry.
        /// </summary>
        /// <param name="aZipEntry">A ZipEntry</param>
        internal EbicsOrderZipEntry(ZipArchiveEntry aZipEntry)
        {
            m_sFileName = aZipEntry.Name;
            // Entry lengths above int.MaxValue wrap on this cast; the buffer is sized from the
            // declared uncompressed length.
            int nLength = (int)aZipEntry.Length;

            int nCopied = 0;
            m_vbFileData = new byte[nLength];

            using (Stream aZipStream = aZipEntry.Open())
            {
                // Read may return fewer bytes than asked for, so reading repeats until the buffer
                // is full or the stream ends.
                while (nCopied < nLength)
                {
                    int nRead = aZipStream.Read(m_vbFileData, nCopied, nLength - nCopied);
                    if (nRead == 0)
                    {
                        Trace.WriteLine($"{m_sFileName} is shorter than expected {nLength}!");
                        break;
                    }
                    nCopied += nRead;
                }
            }

            // When the stream ends early the data is cut down to the bytes actually read, so
            // FileData.Length always equals the copied count.
            if (nCopied < nLength)
            {
                byte[] vTemp = new byte[nCopied];
                System.Buffer.BlockCopy(m_vbFileData, 0, vTemp, 0, nCopied);
                m_vbFileData = vTemp;
            }
        }

        /// <summary>
        /// This constructor leaves FileData null.
        /// </summary>
        internal EbicsOrderZipEntry(string sFileName)
        {
            m_sFileName = sFileName;
        }

        /// <summary>
        /// Gets the zip entry's file name.
        /// </summary>
        public string FileName => m_sFileName;

        /// <summary>
        /// Gets the zip entry's file content.
        /// </summary>
        public byte[] FileData => m_vbFileData;
    }
}
