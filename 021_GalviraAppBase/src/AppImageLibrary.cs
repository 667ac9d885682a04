/*
 * Loads named images from one resolution subdirectory of a SubFile container found under the app
 * path, and caches them by name. The constructor opens the container and then the resolution
 * directory, and throws if the file cannot be selected or opened or the directory is missing.
 * GetImage checks the cache and otherwise calls LoadImage, which opens the entry as a stream and
 * hands it to the subclass's ReadImage to decode it into TImageType. Subclasses also supply
 * ResolutionDPI, usually through GetResolutionDPI, which scales a base DPI by the resolution name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Galvira.SubFileSystem;


namespace Galvira.AppBase
	{
	public abstract class AppImageLibrary<TImageType> : IDisposable where TImageType : class
		{
		public abstract int				ResolutionDPI
											{ get; }

		public String					Name
											{ get { return m_sFileName; } }

		public bool						Monochrome
											{
											get { return m_fMonochrome; }
											}

		//	----------------------------------------------------------------------
		public AppImageLibrary(String sFileName, String sResolutionName, bool fMonochrome)
			{
			String sImagesFilePath = Path.Combine(App.Singleton.AppPath, sFileName);

			m_aCardImagesFile = new SubFile();
			SubFileResult nResult = m_aCardImagesFile.Select(sImagesFilePath, true);
			if (nResult != SubFileResult.Success)
				throw new Exception("ImageLibrary " + sFileName + " not found!");

			// This checks the result of Open.
			nResult = m_aCardImagesFile.Open("");
			if (nResult != SubFileResult.Success)
				throw new Exception("ImageLibrary " + sFileName + " could not be opened!");

			// Name keeps only the file-name part of the combined path, so folders given in
			// sFileName are not reported.
			m_sFileName = Path.GetFileName(sImagesFilePath);
			m_sResolutionName = sResolutionName;
			m_fMonochrome = fMonochrome;
			m_aResolutionDir = m_aCardImagesFile.RootDir.OpenDirectory(sResolutionName, false);
			if (m_aResolutionDir == null)
				throw new Exception("Image resolution " + sResolutionName + " not found!");
			m_aImageCache = new Dictionary< String, TImageType >();
			}

		//	----------------------------------------------------------------------
		public virtual void Dispose()
			{
			// Clearing the field after disposing makes a second Dispose call a no-op.
			if (m_aCardImagesFile != null)
				{
				m_aCardImagesFile.Dispose();
				m_aCardImagesFile = null;
				}
			}

		//	----------------------------------------------------------------------
		public TImageType GetImage(String sImageName)
			{
			TImageType aImage = default(TImageType);
			if (!String.IsNullOrEmpty(sImageName))
				{
				// Only non-null results are cached, so a name whose entry is missing or fails to
				// decode is looked up again on every call.
				if (!m_aImageCache.TryGetValue(sImageName, out aImage))
					{
					aImage = LoadImage(sImageName);
					if (aImage != null)
						m_aImageCache.Add(sImageName, aImage);
					}
				}
			return aImage;
			}

		//	----------------------------------------------------------------------
		public TImageType LoadImage(String sImageName)
			{
			// Bypasses the cache and reads the entry afresh; an empty name, or an entry the
			// directory cannot open, yields null.
			TImageType aImage = default(TImageType);
			if (!String.IsNullOrEmpty(sImageName))
				{
				var aStream = m_aResolutionDir.OpenRead(sImageName);
				if (aStream != null)
					{
					aImage = ReadImage(aStream);
					aStream.Dispose();
					}
				}
			return aImage;
			}

		//	----------------------------------------------------------------------
		public abstract TImageType ReadImage(Stream aStream);

		//	----------------------------------------------------------------------
		protected String ResolutionName
			{
			get { return m_sResolutionName; }
			}

		public const string RES_MDPI = "mdpi";
		public const string RES_HDPI = "hdpi";
		public const string RES_XHDPI = "xhdpi";
		public const string RES_XXHDPI = "xxhdpi";

		//	----------------------------------------------------------------------
		protected int GetResolutionDPI(int nBaseDPI)
			{
			// Integer arithmetic truncates. With a base of 72, hdpi gives 108, tvdpi 96 and ldpi
			// 54, while a base of 5 at ldpi gives 15 / 4 = 3. Names not listed here fall back to
			// the base value.
			switch (m_sResolutionName)
				{
				case "ldpi":
					return nBaseDPI * 3 / 4;
				case RES_MDPI:
					return nBaseDPI;
				case RES_HDPI:
					return nBaseDPI * 3 / 2;
				case RES_XHDPI:
					return nBaseDPI * 2;
				case RES_XXHDPI:
					return nBaseDPI * 3;
				case "xxxhdpi":
					return nBaseDPI * 4;
				case "tvdpi":
					return nBaseDPI * 4 / 3;
				default:
					return nBaseDPI;
				}
			}

		//	----------------------------------------------------------------------
		private SubFile					m_aCardImagesFile;
		private SubDir					m_aResolutionDir;
		private String					m_sResolutionName;
		private String					m_sFileName;
		private bool					m_fMonochrome;
		private Dictionary< String, TImageType > m_aImageCache;

		//	----------------------------------------------------------------------
		}
	}
