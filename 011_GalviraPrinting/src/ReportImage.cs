using System;
using System.IO;

namespace Galvira.Printing
{
	/// <summary>
	/// An image that can be printed on a page.
	/// </summary>
	public sealed class ReportImage
	{

		#region Construction

		public ReportImage(Stream aJpegStream)
		{
			m_sImageName = _GetNextImageName();

			using (var aMS = new MemoryStream())
			{
				// The whole stream is read from its current position into memory; the caller still
				// owns and closes the stream.
				aJpegStream.CopyTo(aMS);
				m_vbJpegData = aMS.ToArray();
			}

			// If no size marker is found, or the data is not JPEG, both sizes stay zero.
			_FindImageSize();
		}

		public ReportImage(Stream aJpegStream, int nPixelWidth, int nPixelHeight)
		{
			m_sImageName = _GetNextImageName();

			using (var aMS = new MemoryStream())
			{
				aJpegStream.CopyTo(aMS);
				m_vbJpegData = aMS.ToArray();
			}

			m_nPixelWidth = nPixelWidth;
			m_nPixelHeight = nPixelHeight;
		}

		#endregion

		#region Properties

		public string ImageName
		{
			get { return m_sImageName; }
		}

		public byte[] JpegData
		{
			get { return m_vbJpegData; }
		}

		public int PixelWidth
		{
			get { return m_nPixelWidth; }
		}

		public int PixelHeight
		{
			get { return m_nPixelHeight; }
		}

		#endregion

		#region Operations

		/// <summary>
		/// Gets the size of the image by reading it out from the JPEG
		/// data.
		/// </summary>
		private void _FindImageSize()
		{
			// The size is taken from the first Start Of Frame (SOF) marker
			// found in the JPEG data.

			int nIndex = 0;
			int __ReadWord()
			{
				// JPEG words are big-endian: the high byte comes first.
				int nResult = (m_vbJpegData[nIndex] << 8) + m_vbJpegData[nIndex + 1];
				nIndex += 2;
				return nResult;
			}

			const int SOI = 0xFFD8;	// Start Of Image
			const int SOF = 0xFFC0;	// Start Of Frame
			const int SOF2 = 0xFFC2;
			const int SOS = 0xFFDA;	// Start Of SCAN

			// A valid JPEG starts with FFD8.  Otherwise, it's not a JPEG.

			int nWord = __ReadWord();
			if (nWord != SOI) return;

			// We will now be looking for a start of frame marker.  This marker
			// is 0xFFC0 for base JPEG or 0xFFC2 for progressive JPEG.
			// We keep looking as long as at least 7 bytes are left.

			while ((m_vbJpegData.Length - nIndex) >= 7)
			{
				nWord = __ReadWord();
				switch (nWord)
				{
					case SOF:
					case SOF2:
					{
						// Once we see the first SOF, we know the bitmap width and height.

						int nLength = __ReadWord();
						nIndex++;   // Skip the precision

						// In the frame header the height comes before the width.
						m_nPixelHeight = __ReadWord();
						m_nPixelWidth = __ReadWord();

						return;
					}

					case SOS:
					{
						// On a SOS (Start Of Scan) marker, skip four bytes and
						// keep looking.

						nIndex += 4;
						break;
					}

					default:
					{
						// Some other file section that is not needed here.
						// Just read the length and skip that amount

						int nLength = __ReadWord();
						// The length includes its own two bytes, which were just read.
						nIndex += (nLength - 2);

						break;
					}
				}
			}
		}

		private static string _GetNextImageName()
		{
			// The counter is shared by all instances, so the lock keeps names unique when images
			// are made on several threads.
			lock (g_aImageCountLock)
			{
				// Start counting at 1, so Im1, Im2, Im3, etc...
				g_nImageCount++;
				return "Im" + g_nImageCount;
			}
		}

		#endregion

		#region Member variables

		private static object g_aImageCountLock = new object();
		private static int g_nImageCount = 0;

		private string m_sImageName;
		private byte[] m_vbJpegData;
		private int m_nPixelWidth;
		private int m_nPixelHeight;

		#endregion
	}
}
