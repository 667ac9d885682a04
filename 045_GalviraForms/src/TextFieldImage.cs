/*
 * A text field whose cell is a TextFieldImageCell with a square bezel, so setting LeftImage, which
 * reads and writes the cell's image, draws an icon left of the text.
 */
using System;
using AppKit;
using CoreGraphics;

namespace Galvira.Forms
{
	public class TextFieldImage : NSTextField
	{
		public TextFieldImage() :
			base()
		{
			this.Cell = new TextFieldImageCell("str");

			//see: BezelType @ https://developer.apple.com/library/content/documentation/Cocoa/Reference/ApplicationKit/Classes/NSTextFieldCell_Class/index.html#//apple_ref/doc/constant_group/Bezel_Types
			this.Cell.BezelStyle = NSTextFieldBezelStyle.Square; 
			this.Cell.Bezeled = true; 

			this.StringValue = String.Empty;
		}
        public NSImage LeftImage
        {
            get
            {
					return ((TextFieldImageCell)this.Cell).LeftImage;
            }
            set
            {
					((TextFieldImageCell)this.Cell).LeftImage = value;
			
            }
        }
	}
}
