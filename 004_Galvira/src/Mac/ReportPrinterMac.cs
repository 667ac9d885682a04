/*
 * Prints a ReportDocument through the AppKit print system. PrintDocument wraps the report in a
 * private NSView sized to the page, builds an NSPrintOperation from it, sets the orientation and
 * runs it. For each page, AppKit calls DrawRect, which looks up the page and asks it to render
 * itself with this view as the IRenderPage target. RenderElement then dispatches each element to a
 * drawing helper. Exceptions from setup and from page drawing are logged, not rethrown.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.Printing;
namespace Galvira.Mac
{

	public static class ReportPrinterMac
	{
		public static void PrintDocument(ReportDocument aReport, ReportPageFormat aReportPageFormat, NSWindow aParentWindow)
		{
			try {
				// Create the Print Document and run it
				PrintDoc aPrintDoc = new PrintDoc(aReport, aReportPageFormat);

				NSPrintOperation aOperation = NSPrintOperation.FromView(aPrintDoc);
			
				// Orientation is set on the operation's print info before running, so it comes
				// only from the page format.
				aOperation.PrintInfo.Orientation = aReportPageFormat.Landscape ? NSPrintingOrientation.Landscape : NSPrintingOrientation.Portrait;
				aOperation.RunOperation();
			}
			catch (Exception e)
			{
				AppBase.App.Singleton.Logging.Exception(e, "ReportPrinterMac.Print");
			}
		}
		
		
		private class PrintDoc : NSView, IRenderPage
		{
			PrintDocument m_aPrintDocument;

			public PrintDoc(ReportDocument aReport, ReportPageFormat aReportPageFormat) : base(new CGRect(0, 0, aReportPageFormat.PageSize.Width, aReportPageFormat.PageSize.Height))
			{
				m_aPrintDocument = aReport.CreatePrintDocument(aReportPageFormat);
			}
			

			/// <summary>
			/// Pages are numbered from 1, so the range starts at 1 with length PageCount.
			/// </summary>
			public override bool KnowsPageRange(ref NSRange aRange)
			{
				aRange = new NSRange(1, m_aPrintDocument.PageCount);
				return true;
			}
			
			
			/// <summary>
			/// Every page uses the whole view, which is one page in size, so each page is drawn
			/// into the same area.
			/// </summary>
			public override CGRect RectForPage(nint pageNumber)
			{
				return new CGRect(CGPoint.Empty, Bounds.Size);
			}
			
			
			public override void DrawRect(CGRect dirtyRect)
			{
				base.DrawRect(dirtyRect);
				try
				{
					NSPrintOperation aOperation = NSPrintOperation.CurrentOperation;
					// CurrentPage is 1-based and Pages is 0-based, hence the minus 1.
					PrintPage aPage = m_aPrintDocument.Pages[(int)aOperation.CurrentPage - 1];
					aPage.RenderPage(this);
				}
				catch (Exception e)
				{
					AppBase.App.Singleton.Logging.Exception(e, "ReportPrinterMac.DrawRect.Printeee");
				}
			}


			/// <summary>
			/// Element types not listed are ignored.
			/// </summary>
			public void RenderElement(PrintPage aPage, PrintElement aElement)
			{
				switch (aElement.ElementType)
				{
					case PrintElementType.enText:
						_PrintText((PrintTextElement)aElement);
						return;
					case PrintElementType.enLine:
						_PrintLine((PrintLineElement)aElement);
						return;
					case PrintElementType.enRectangle:
						_PrintRectangle((PrintRectangleElement)aElement);
						return;
					case PrintElementType.enImage:
						_PrintImage((PrintImageElement)aElement);
						return;
				}
			}
			
			
			
			void _PrintText(PrintTextElement printTextElement)
			{
				// Alpha is forced to 255, so element colours print opaque.
				NSColor aSelectedColor = Color.FromRGBA(printTextElement.Color.R, printTextElement.Color.G, printTextElement.Color.B, 255);
				NSFont aFont = NSFont.FromFontName(printTextElement.Font.Name, (nfloat)printTextElement.FontSize);

				NSDictionary aDotAttributes = NSDictionary.FromObjectsAndKeys( new NSObject[] { aFont, aSelectedColor },
																			   new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor });


				((NSString)printTextElement.Text).DrawAtPoint(new CGPoint(printTextElement.Left, printTextElement.Bottom), aDotAttributes);
			}

			
			void _PrintImage(PrintImageElement aElement)
			{
				NSImage aImage = new NSImage(NSData.FromArray(aElement.Image.Data));
				
				try
				{
					// Top is the upper edge in upward coordinates, so the rect starts at Top -
					// Height. A drawing exception skips this image.
					NSGraphicsContext.CurrentContext.GraphicsPort.DrawImage(new CGRect(new CGPoint(aElement.Left, aElement.Top - aElement.Height), new CGSize(aElement.Width, aElement.Height)), aImage.CGImage);
				}
				catch (Exception)
				{
				}
			}

			
			void _PrintLine(PrintLineElement printLineElement)
			{
				NSColor aPrintColor = Color.FromRGBA(printLineElement.Color.R, printLineElement.Color.G, printLineElement.Color.B, 255);
				aPrintColor.SetFill();
				// Lines are drawn as filled rects: equal X values give a vertical bar, and
				// anything else is a horizontal one. For example, X1 = X2 = 10, Y1 = 100, Y2 = 20
				// and thickness t gives rect (10,20,t,80).
				if (printLineElement.X1 == printLineElement.X2)
				{
					NSGraphics.RectFill(new CGRect(printLineElement.X1, printLineElement.Y2, printLineElement.Thickness, Math.Abs(printLineElement.Y2 - printLineElement.Y1)));
				}
				else
				{
					NSGraphics.RectFill(new CGRect(printLineElement.X1, printLineElement.Y1, Math.Abs(printLineElement.X2 - printLineElement.X1), printLineElement.Thickness));                          
				}
				
			}

			
			void _PrintRectangle(PrintRectangleElement printRectangleElement)
			{
				NSColor aPrintColor = Color.FromRGBA(printRectangleElement.Color.R, printRectangleElement.Color.G, printRectangleElement.Color.B, 255);
				aPrintColor.SetFill();
				// The rect grows upward from Bottom, matching the unflipped view.
				NSGraphics.RectFill(new CGRect(printRectangleElement.Left, printRectangleElement.Bottom , printRectangleElement.Width, printRectangleElement.Height));
			}
		}

	}

}
