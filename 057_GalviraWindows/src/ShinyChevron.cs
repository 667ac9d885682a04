/*
 * Builds small chevron icons as frozen DrawingImages. A path string picked by direction is parsed
 * into a geometry, filled with the given brush, and placed on an 18-unit transparent tile by
 * ShinyHelper.CreateDrawingOnTile.
 */
using System.Windows;
using System.Windows.Media;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyChevron/Class/*" />
	public static class ShinyChevron
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyChevron/M[@Name='CreateChevron(ShinyChevronDirection,Brush)']/*" />
		public static DrawingImage CreateChevron(ShinyChevronDirection nDir, Brush aBrush)
		{
			GeometryDrawing aDrawing = new GeometryDrawing();
			aDrawing.Brush = aBrush;
			aDrawing.Geometry = Geometry.Parse(_GetChevronPath(nDir));

			// The tile gives every direction the same 18×18 bounds, even though each path covers
			// only about 8×8 of it.
			return new DrawingImage
			{
				Drawing = ShinyHelper.CreateDrawingOnTile(aDrawing, 18)
			};
		}

		static string _GetChevronPath(ShinyChevronDirection nDir)
		{
			switch (nDir)
			{
				case ShinyChevronDirection.Left:
					return "M 10,5 L 11,6 L 8,9 L 11,12 L 10,13 L 6,9 z";
				case ShinyChevronDirection.Up:
					return "M 9,6 L 13,10 L 12,11 L 9,8 L 6,11 L 5,10 z";
				case ShinyChevronDirection.Right:
					return "M 8,5 L 12,9 L 8,13 L 7,12 L 10,9 L 7,6 z";
				// Any other value, including an undefined enum value, falls here and draws the
				// shape whose tip points down at 9,12.
				default:
					return "M 5,8 L 6,7 L 9,10 L 12,7 L 13,8 L 9,12 z";
			}
		}
	}
}
