/*
 * Loads the category icon library once, in the static constructor, and shares it across every
 * call. GetCategoryImage looks up a named image and paints it as a mask in a single color onto a
 * new bitmap of the same size. The one-argument overload uses the theme's secondary text color. A
 * null or empty name, or a name the library returns no image for, yields null.
 */
using System.Drawing;

using Galvira.Telvolix;
using Galvira.FinModel;

namespace Galvira.Banking
{
	//========================================================================================
	/// <summary>
	/// Indexed bitmap resource.
	/// </summary>
	internal static class CategoryIconResource
	{
		//----------------------------------------
		#region Initialization

		static CategoryIconResource()
		{
			g_aCatImageLibrary = new ImageLibraryWin32("BankingCategoryImages.bin", "mdpi");
		}

		#endregion
		//----------------------------------------
		#region Public methods

		public static Bitmap GetCategoryImage(string sIconName)
		{
			return GetCategoryImage(sIconName, MainForm.ShinyTheme.ShinyColorTextSecondary);
		}

		public static Bitmap GetCategoryImage(string sIconName, Color tIconColor)
		{
			Bitmap tBitmap = null;
			if (string.IsNullOrEmpty(sIconName) == false)
			{
				Bitmap tImage = g_aCatImageLibrary.GetImage(sIconName);

				if (tImage != null)
				{
					// A new Bitmap of this size starts fully transparent, so only the masked shape
					// painted below becomes visible.
					tBitmap = new Bitmap(tImage.Width, tImage.Height);
					using (Graphics tGraphics = Graphics.FromImage(tBitmap))
					{
						TelvolixGraphics.DrawMaskImage(tGraphics, tImage, tIconColor, 0, 0);
					}
				}
			}
			return tBitmap;
		}

		#endregion
		//----------------------------------------
		#region Private fields (things to make this efficient)

		private static ImageLibraryWin32 g_aCatImageLibrary;

		public const int ICONSIZE = 16;

		#endregion
	}
}
