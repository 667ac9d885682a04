/*
 * Prints a report through AppKit by wrapping its print document in a page-sized NSView and running
 * an NSPrintOperation from that view. AppKit asks the view for its page range and page rect, then
 * calls DrawRect for each page. DrawRect looks up the current page and hands it this view as the
 * IRenderPage, and RenderElement draws text, line, rectangle and image elements into the current
 * graphics context. Errors in setup and in page drawing are logged, not rethrown.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using AppBase = Galvira.AppBase;
using Printing = Galvira.Printing;


namespace Galvira.Mac
{
	public static class ReportPrinterMac
	{
		public static void PrintDocument(Printing.ReportDocument aReport, Printing.ReportPageFormat aReportPageFormat, NSWindow aParentWindow)
		{
			try 
			{
				// The view is sized to the page format, so each printed page maps onto the whole
				// view.
				NSPrintOperation aPrintOperation = NSPrintOperation.FromView(new PrintDoc(aReport, aReportPageFormat));
				aPrintOperation.PrintInfo.Orientation = aReportPageFormat.Landscape ? NSPrintingOrientation.Landscape : NSPrintingOrientation.Portrait;
				aPrintOperation.RunOperation();
			} 
			catch (Exception ex)
			{
				AppBase.App.Singleton.Logging.Exception(ex, "ReportPrinterMac.Print");
			}
		}

		private class PrintDoc : NSView, Printing.IRenderPage
		{
			private Printing.PrintDocument m_aPrintDocument;

			public PrintDoc(Printing.ReportDocument aReport, Printing.ReportPageFormat aReportPageFormat) 
					: base(new CGRect(0, 0, aReportPageFormat.PageSize.Width, aReportPageFormat.PageSize.Height))
			{
				m_aPrintDocument = aReport.CreatePrintDocument (aReportPageFormat);
			}

			public override Boolean KnowsPageRange(ref NSRange aRange)
			{
				// Pages are numbered from 1: three pages gives the range 1 to 3.
				aRange = new NSRange(1, m_aPrintDocument.PageCount);
				return true;
			}

			public override CGRect RectForPage(nint pageNumber)
			{
				// Every page uses the full bounds, so the content drawn is chosen by the
				// operation's current page rather than by this rect.
				return new CGRect(CGPoint.Empty, this.Bounds.Size);
			}

			public override void DrawRect(CGRect dirtyRect)
			{
				NSGraphicsContext aContext = NSGraphicsContext.CurrentContext;

				aContext.SaveGraphicsState ();

				base.DrawRect (dirtyRect);

				try
				{
					NSPrintOperation aPrintOperation = NSPrintOperation.CurrentOperation;
					// CurrentPage counts from 1 while Pages is indexed from 0, hence the minus
					// one. The surrounding save and restore keep colors and line widths set while
					// drawing elements from carrying into the next page.
					this.m_aPrintDocument.Pages[(Int32)aPrintOperation.CurrentPage - 1].RenderPage(this);
				} 
				catch (Exception ex)
				{
					AppBase.App.Singleton.Logging.Exception(ex, "ReportPrinterMac.DrawRect.Printeee");
				}

				aContext.RestoreGraphicsState ();
			}

			public void RenderElement(Printing.PrintPage aPage, Printing.PrintElement aElement)
			{
				// Element types not matched here are skipped without drawing.
				switch (aElement.ElementType)
				{
				case Printing.PrintElementType.Text:
					_PrintText((Printing.PrintTextElement)aElement);
					break;
				case Printing.PrintElementType.Line:
					_PrintLine((Printing.PrintLineElement)aElement);
					break;
				case Printing.PrintElementType.Rectangle:
					_PrintRectangle((Printing.PrintRectangleElement)aElement);
					break;
				case Printing.PrintElementType.Image:
					_PrintImage((Printing.PrintImageElement)aElement);
					break;
				}
			}

			private void _PrintText(Printing.PrintTextElement printTextElement)
			{
				NSColor c = Color.FromRGBA(printTextElement.Color.R, printTextElement.Color.G, printTextElement.Color.B, 255);
				NSFont f = NSFont.FromFontName(printTextElement.Font.Name, printTextElement.FontSize);

				var vAttrs = NSDictionary.FromObjectsAndKeys(new NSObject[] { f, c, },
					new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor });

				// The view is not flipped, so y grows upward and text starts at the element's
				// Left/Bottom point; alpha is fixed at 255.
				new NSString(printTextElement.Text).DrawAtPoint(new CGPoint(printTextElement.Left, printTextElement.Bottom), vAttrs);
			}

			private void _PrintImage(Printing.PrintImageElement aElement)
			{
				NSImage aImage = new NSImage(NSData.FromArray(aElement.Image.Data));
				// With y growing upward, an origin at Top minus Height puts the image's upper edge
				// at Top.
				CGRect aRect = new CGRect(new CGPoint(aElement.Left, aElement.Top - aElement.Height), new CGSize(aElement.Width, aElement.Height));

				NSGraphicsContext.CurrentContext.GraphicsPort.DrawImage (aRect, aImage.CGImage);
			}

			private void _PrintLine(Printing.PrintLineElement printLineElement)
			{
				NSGraphicsContext aContext = NSGraphicsContext.CurrentContext;
				Color.FromRGBA (printLineElement.Color.R, printLineElement.Color.G, printLineElement.Color.B, 255).SetStroke ();
				aContext.GraphicsPort.SetLineWidth (printLineElement.Thickness);
				aContext.GraphicsPort.MoveTo(printLineElement.X1, printLineElement.Y1);
				aContext.GraphicsPort.AddLineToPoint (printLineElement.X2, printLineElement.Y2);
				aContext.GraphicsPort.DrawPath(CGPathDrawingMode.Stroke);
			}

			private void _PrintRectangle(Printing.PrintRectangleElement printRectangleElement)
			{
				Color.FromRGBA(printRectangleElement.Color.R, printRectangleElement.Color.G, printRectangleElement.Color.B, 255).SetFill();
				NSGraphics.RectFill(new CGRect(printRectangleElement.Left, printRectangleElement.Bottom, printRectangleElement.Width, printRectangleElement.Height));
			}
		}
	}
}
