/*
 * Static WPF helpers. One sets focus and retries later through the dispatcher if the first try
 * fails. One writes a control type's default resource to a XAML file. The others place a geometry
 * drawing on a square transparent tile, so small icons share fixed bounds.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyHelper/Class/*" />
	public static class ShinyHelper
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyHelper/M[@Name='ForceFocus(IInputElement)']/*" />
		public static void ForceFocus(this DispatcherObject aDispatcherObject, IInputElement aInputElement)
		{
			// Focus returns false when the element cannot take focus yet, for example before it is
			// loaded or shown.
			bool fDidFocus = aInputElement.Focus();
			if (!fDidFocus)
			{
				// Input priority runs after pending Normal, DataBind, Render and Loaded work, so
				// layout can finish before the second try. Its result is not reported back.
				aDispatcherObject.Dispatcher.InvokeAsync(() =>
				{
					fDidFocus = aInputElement.Focus();
				}, DispatcherPriority.Input);
			}
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyHelper/M[@Name='SaveDefaultTemplate(Type,String)']/*" />
		public static void SaveDefaultTemplate(Type aControlType, string sDirectory = null)
		{
			if (string.IsNullOrEmpty(sDirectory))
			{
				// With no directory given, the file goes to the current user's desktop.
				sDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}

			// The type is the lookup key, so this finds the resource keyed by that type, usually
			// its default style. It throws if there is none.
			var aTemplate = Application.Current.FindResource(aControlType);

			// The file is named after the type, for example Button.xaml. Any existing file of that
			// name is replaced.
			using (XmlTextWriter aXmlWriter = new XmlTextWriter(Path.Combine(sDirectory, aControlType.Name + ".xaml"), Encoding.UTF8))
			{
				aXmlWriter.Formatting = Formatting.Indented;
				XamlWriter.Save(aTemplate, aXmlWriter);
			}
		}

		// Convert a given geometry drawing into a Drawing Group on a SxS tile
		/// <include file="Docs/Api.xdoc" path="Api/ShinyHelper/M[@Name='CreateDrawingOnTile(GeometryDrawing,Int32)']/*" />
		public static DrawingGroup CreateDrawingOnTile(GeometryDrawing aDrawing, int nTileSize)
		{
			// The transparent square comes first, so the group's bounds always span 0 to
			// nTileSize, whatever the drawing covers.
			DrawingGroup aTiledGroup = new DrawingGroup()
			{
				Children = { _CreateTransparentSquareGeometry(nTileSize), aDrawing }
			};

			// Freezing makes the group read-only and usable from other threads; any later change
			// to it throws.
			aTiledGroup.Freeze();

			return aTiledGroup;
		}

		// Draws a transparent tile for background
		static GeometryDrawing _CreateTransparentSquareGeometry(int nSize)
		{
			return new GeometryDrawing()
			{
				Geometry = new RectangleGeometry(new Rect(0, 0, nSize, nSize)),
				Brush = Brushes.Transparent,
			};
		}
	}
}
