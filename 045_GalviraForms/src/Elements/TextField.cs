/*
 * Supplies themed AppKit text controls. TextField pads its text through PaddedNSTextFieldCell,
 * raises Clicked on focus and handles Command-key editing shortcuts itself. When
 * IsBigSurOrHigher() is true, TextField and TextView draw their borders as rounded layer borders;
 * otherwise they stroke them in DrawRect. PaddedNSTextFieldCell shrinks the drawing, title,
 * editing and selection rectangles by its padding, centring single-line text on a cached line
 * height. TextView is a plain-text view with a 4-point inset and static helpers that measure text.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.Mac;
using Galvira.AppBase;

namespace Galvira.Forms.Elements
{
	public class TextField : NSTextField
	{
		public event EventHandler Clicked;

		public TextField ()
		{
			m_aBorderColor = NSColor.Clear;
			BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackgroundPanel;

			if ( MacVersion.IsBigSurOrHigher() )
			{
				// Only this constructor installs PaddedNSTextFieldCell. The PaddingLeft property
				// below casts Cell to that type and throws InvalidCastException for any other
				// cell.
				Cell = new PaddedNSTextFieldCell() {PaddingLeft=6, PaddingRight=2, PaddingTop=0};
			}
			else
			{
				Cell = new PaddedNSTextFieldCell() {PaddingLeft=3, PaddingRight=2, PaddingTop=1};
			}

			Cell.Editable = true;
			Cell.Title = string.Empty;
			_Init();
		}

		private NSColor m_aBorderColor = NSColor.Clear;

		public TextField( CGRect aFrame ) : base(aFrame) 
		{
			_Init();
		}

		private void _Init()
		{
			// From here on, Bordered is tracked in m_fBigSurBordered and shown as a layer border.
			// The AppKit border is turned off so the two never draw together.
			if ( MacVersion.IsBigSurOrHigher() )
			{
				WantsLayer = true;
				m_fBigSurBordered = Bordered;
				base.Bordered = false;
				Layer.CornerRadius = 4;
				_BigSurBorder();
			}
		}

		private void _BigSurBorder()
		{
			if ( MacVersion.IsBigSurOrHigher() )
			{
				if ( m_fBigSurBordered )
				{
					// BorderColor is never null, because its setter substitutes Clear.
					Layer.BorderColor = this.BorderColor.CGColor;
					Layer.BorderWidth = 1;
				}
				else
				{
					Layer.BorderColor = NSColor.Clear.CGColor;
					Layer.BorderWidth = 1;
				}
				UpdateLayer();
			}
		}


		public override NSColor BackgroundColor
		{
			get
			{
				return base.BackgroundColor;
			}
			set
			{
				base.BackgroundColor = value;
				// Layer is null until WantsLayer is set, so the layer colour is copied only once a
				// layer exists.
				if ( value != null && Layer != null )
				{
					Layer.BackgroundColor = value.CGColor;
					UpdateLayer();
				}
			}
		}

		public override bool BecomeFirstResponder()
		{
			// Raised each time the field is asked to take focus, before and regardless of whether
			// the base accepts.
			Clicked?.Invoke(this, EventArgs.Empty);
			return base.BecomeFirstResponder();
		}

		public override string StringValue {
			get {
				return base.StringValue;
			}
			set {
				base.StringValue = value ?? string.Empty;
			}
		}

		public override bool PerformKeyEquivalent( NSEvent theEvent )
		{
			try
			{
				if ( theEvent.Type == NSEventType.KeyDown
				     && (theEvent.ModifierFlags.HasFlag( NSEventModifierMask.CommandKeyMask )) )
				{
					// Only acts while this field's own editor holds focus. Returning false hands
					// the shortcut to other responders and menus.
					if ( Window.FirstResponder != CurrentEditor )
					{ return false; }

					bool fSelected = CurrentEditor.SelectedRange.Length > 0;

					switch ( theEvent.KeyCode )
					{
						case 0: // Select all
							// Returning false afterwards lets the default Select All run as well.
							SelectText( NSObject.FromObject( StringValue ) );
							return false; // Want to to do default select all
						// Cut and Copy need a non-empty selection. Without one, false passes the
						// shortcut on.
						case 7:
							if ( !fSelected )
							{ return false;	}
							CurrentEditor.Cut( this );
							return true;
						case 8: // Copy
							if ( !fSelected )
							{ return false;	}
							CurrentEditor.Copy( this );
							return true;
						case 9: // Paste
							CurrentEditor.RichText = false; // Need to do this first so paste won't go messing up the field string
							CurrentEditor.Paste( this );
							return true;
						default:
							return false;
					}
				}
			}
			catch ( Exception )
			{
			}
			// Reached for non-Command or non-key-down events. It is also reached when an exception
			// is swallowed, e.g. a null Window.
			return false;
		}

		public override string PlaceholderString
		{
			get
			{
				NSAttributedString sPlaceholderAttributedString = this.PlaceholderAttributedString;
				if ( sPlaceholderAttributedString == null )
				{ return string.Empty; }
				return sPlaceholderAttributedString.Value;
			}
			set
			{
				// The lists are named the other way round: keys holds the object (the theme
				// colour) and styles holds the attribute key, matching FromObjectsAndKeys(objects,
				// keys).
				var keys = new List<NSObject>(); keys.Add( AppThemeImplBase<NSColor>.Singleton.ShinyColorTextTertiary ); 
				var styles = new List<NSObject>(); styles.Add( NSStringAttributeKey.ForegroundColor );
				NSDictionary sAttributes =
					NSDictionary.FromObjectsAndKeys( keys.ToArray(), styles.ToArray() );

				NSAttributedString sAttributedPlaceholderString = new NSAttributedString( value ?? string.Empty, sAttributes );
				this.Cell.PlaceholderAttributedString = sAttributedPlaceholderString;
			}
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect( dirtyRect );

			if ( !MacVersion.IsBigSurOrHigher() )
			{
				// The stroke follows the view edge with a 2-point line, drawn only where no layer
				// border is used.
				CGRect rctBounds = new CGRect( 0, 0, this.Bounds.Size.Width, this.Bounds.Size.Height );
				NSBezierPath rectangle = new NSBezierPath();
				rectangle.AppendPathWithRect( rctBounds );
				rectangle.LineWidth = 2;

				if ( Bordered && BorderColor != NSColor.Clear )
				{
					BorderColor.Set();
					rectangle.Stroke();
				}
			}
		}

		#region -= [Properties] =-
		
		public NSColor BorderColor
		{
			get { return m_aBorderColor; }
			set
			{
				// A null colour becomes Clear, which both border paths treat as no visible border.
				m_aBorderColor = value ?? NSColor.Clear;
				if ( MacVersion.IsBigSurOrHigher() )
				{ _BigSurBorder(); }
			}
		}

		private bool m_fBigSurBordered;
		public override bool Bordered
		{
			get
			{
				if ( MacVersion.IsBigSurOrHigher() )
				{ return m_fBigSurBordered; }
				else
				{ return base.Bordered; }
			}
			set
			{
				if ( MacVersion.IsBigSurOrHigher() )
				{
					m_fBigSurBordered = value;
					_BigSurBorder();
				}
				else
				{
					base.Bordered = value;
				}
			}
		}

		public int PaddingLeft
		{
			get { return ((PaddedNSTextFieldCell)Cell).PaddingLeft; }
			set { ((PaddedNSTextFieldCell)Cell).PaddingLeft = value; }
		}

		#endregion

	}

	public class PaddedNSTextFieldCell : NSTextFieldCell 
	{
		/// <summary>
		/// −1 marks the cached line height as stale. The Font setter resets it, so the next
		/// _LineHeight call measures again.
		/// </summary>
		public int m_nFontHeight = -1;

		public int PaddingLeft;
		public int PaddingRight;
		public int PaddingTop;

		public override NSFont Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				m_nFontHeight = -1;
			}
		}

		private int _LineHeight
		{
			get
			{
				if ( m_nFontHeight == -1 )
				{
					NSLayoutManager lm = new NSLayoutManager();   
					// Truncated to an int, so a 16.8-point line height caches as 16.
					m_nFontHeight = (int)lm.DefaultLineHeightForFont( this.Font );
				}
				return m_nFontHeight;
			}
		}


		public override CGRect DrawingRectForBounds(CGRect theRect)
		{
			// The whole bounds get the padding. TitleRectForBounds instead pads the rectangle the
			// base computes.
			return __AddPadding( theRect );
		}

		public override CGRect TitleRectForBounds(CGRect theRect)
		{
			CGRect titleRect = base.TitleRectForBounds(theRect);
			titleRect = __AddPadding( titleRect );
			return titleRect;
		}

        public override void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) 
		{
			// Before Big Sur the base editor is started with the unpadded frame.
			if ( MacVersion.IsBigSurOrHigher() )
			{ 
				CGRect textFrame = __AddPadding( aRect );
				base.EditWithFrame( textFrame, inView, editor, delegateObject, theEvent ); 
			}
			else
			{
				base.EditWithFrame( aRect, inView, editor, delegateObject, theEvent );
			}
        }


        public override void SelectWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength) 
		{
			CGRect textFrame = __AddPadding( aRect );
            // Selection always uses the padded frame, on every system.
            base.SelectWithFrame( textFrame, inView, editor, delegateObject, selStart, selLength );  
        }

		private CGRect __AddPadding(CGRect theRect)
		{
			if ( UsesSingleLineMode )
			{
				// Single-line text is centred on the line height and ignores theRect's y and
				// PaddingTop for placement. With a 22-point rect and a 17-point line, y = 11 −
				// 17/2 = 11 − 8 = 3, by integer division. The width shrinks by both paddings, e.g.
				// 200 − 6 − 2 = 192.
				return new CGRect( theRect.Location.X + PaddingLeft,  theRect.Height/2 - _LineHeight/2,  
					theRect.Width - PaddingLeft - PaddingRight, theRect.Height - PaddingTop );
			}
			else
			{
				// Multi-line text is shifted right by PaddingLeft and down by PaddingTop and
				// shrunk by the same amounts.
				return new CGRect( theRect.Location.X + PaddingLeft, theRect.Location.Y + PaddingTop,
					theRect.Width - PaddingLeft - PaddingRight, theRect.Height - PaddingTop );
			}
		}
	}

	public class TextView : NSTextView {

		private NSColor m_aBorderColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider;
		/// <summary>
		/// Either 0 or 1. Border is derived from it, and the old-style drawing uses it as the edge
		/// thickness.
		/// </summary>
		private nfloat m_nBorderWidth = 0;

		public TextView(IntPtr ptr):base( ptr)
		{ _Init(); }

		public TextView () 
		{
			_Init();
		}

		private void _Init()
		{
			Font = AppThemeImplBase<NSColor>.Singleton.GetFont( AppThemeFonts.StandardText );
			// FormTheme.BackgroundGray is used here rather than the panel colour TextField uses.
			BackgroundColor = FormTheme.BackgroundGray;

			AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			MinSize = new CGSize( 10, 10 );

			// Padding
			TextContainerInset = new CGSize(4 , 4);
		
			// Disable border
			DrawPageBorder( new CGSize(0,0) );

			RichText = false;

			if ( MacVersion.IsHighSierraOrHigher() )
			{
				// Need this to get around AppKit freeze when there is a PopupButtonCell.
				ShouldUpdateTouchBarItemIdentifiers
					+= delegate( NSTextView textView, string[] identifiers ) { return identifiers; };
			}

			if ( MacVersion.IsBigSurOrHigher() )
			{
				WantsLayer = true;
				Layer.CornerRadius = 4;
				_BigSurBorder();
			}
		}

		public override string Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// Grouping the replacement between BeginEditing and EndEditing makes the text
				// storage process it as one change. A null value becomes an empty string.
				TextStorage.BeginEditing();
				base.Value = value ?? string.Empty;
				TextStorage.EndEditing();
			}
		}


		public NSColor BorderColor
		{
			get { return m_aBorderColor; }
			set
			{
				// Assigning the same colour does nothing. A new one updates the layer border and
				// requests a redraw for the old-style border.
				if ( value != m_aBorderColor )
				{
					m_aBorderColor = value;
					_BigSurBorder();
					this.SetNeedsDisplayInRect( this.Bounds );
				}
			}
		}


		public bool Border
		{
			get { return m_nBorderWidth > 0; }
			set
			{
				if ( Border != value )
				{
					// Border only switches the width between 0 and 1. The Border getter compares
					// against 0.
					m_nBorderWidth = value ? (nfloat)1 : 0;
					_BigSurBorder();
					this.SetNeedsDisplayInRect( this.Bounds );
				}
			}
		}

		public void AdjustLayout()
		{
			this.SizeToFit();
		}

        public static nfloat HeightOfText( string sText, nfloat fWidth, NSFont aFont = null )
        {
            // Measures at the given width with an effectively unbounded height. A null font falls
            // back to the system font at its default size, and 8 points are added to the measured
            // height.
            CGSize max_size = new CGSize(fWidth, 99999.0f);
            if ( aFont == null )
            { aFont = NSFont.SystemFontOfSize( 0 ); }
            NSObject[] aVals = { aFont };
            NSObject[] aKeys = { NSStringAttributeKey.Font };
            NSDictionary aAttrs = NSDictionary.FromObjectsAndKeys(aVals,aKeys);
            return (new NSString(sText??string.Empty).BoundingRectWithSize( max_size, NSStringDrawingOptions.UsesLineFragmentOrigin, aAttrs )).Height + 8;
        }

        public static nfloat WidthOfText( string sText, NSFont aFont = null )
        {
            // Both dimensions are effectively unbounded, so the width is that of the longest line.
            // Unlike HeightOfText, nothing is added.
            CGSize max_size = new CGSize(99999.0f, 99999.0f);
            if ( aFont == null )
            { aFont = NSFont.SystemFontOfSize( 0 ); }
            NSObject[] aVals = { aFont };
            NSObject[] aKeys = { NSStringAttributeKey.Font };
            NSDictionary aAttrs = NSDictionary.FromObjectsAndKeys(aVals,aKeys);
            return (new NSString(sText??string.Empty).BoundingRectWithSize( max_size, NSStringDrawingOptions.UsesLineFragmentOrigin, aAttrs )).Width;
        }

		public override void DrawRect(CGRect dirtyRect)
		{
			// This is here to make sure it doesn't draw past the padding
			NSGraphicsContext sContext = NSGraphicsContext.CurrentContext;
			// Saving and restoring the state keeps colour changes from _DrawBoarder from leaking
			// into later drawing.
			sContext.SaveGraphicsState();
			base.DrawRect(dirtyRect);      
			_DrawBoarder();
			sContext.RestoreGraphicsState();
		}
        
		// Sometimes we get messed up text drawn over the padding region between the text and outline.
		// This is here to clear that sucker out!
		public override void DrawViewBackgroundInRect(CGRect rect)
		{
			NSGraphicsContext sContext = NSGraphicsContext.CurrentContext;
			sContext.SaveGraphicsState();
			base.DrawViewBackgroundInRect(rect);      
			_DrawBoarder();
			sContext.RestoreGraphicsState();
		}


		public override void DidChangeText()
		{
			base.DidChangeText();
			// Invalidates the whole view after each edit so the drawn border is repainted along
			// with the text.
			this.SetNeedsDisplayInRect( this.Bounds );
		}



		private void _DrawBoarder()
		{
			if ( MacVersion.IsBigSurOrHigher() )
			{ return; }

			if ( !Border )
			{ return; }

			// Four 1-point strips along the top, bottom, left and right edges, filled inside the
			// bounds in BorderColor.
			BorderColor.Set();

			//Drawing Code
			NSGraphics.RectFill(new CGRect( 0, this.Bounds.Height - m_nBorderWidth, //TOP
			                                this.Bounds.Width, m_nBorderWidth ) );
			NSGraphics.RectFill(new CGRect( 0, 0, //BOTTOM
			                                this.Bounds.Width, m_nBorderWidth ) );
			NSGraphics.RectFill(new CGRect( 0, 0, //LEFT
			                                m_nBorderWidth, this.Bounds.Height ) );
			NSGraphics.RectFill(new CGRect(this.Bounds.Width - m_nBorderWidth, 0,  //RIGHT
			                               m_nBorderWidth,this.Bounds.Height) );
		}

		private void _BigSurBorder()
		{
			if ( MacVersion.IsBigSurOrHigher() )
			{
				if ( Border )
				{
					Layer.BorderColor = this.BorderColor.CGColor;
					Layer.BorderWidth = 1;
				}
				else
				{
					Layer.BorderColor = NSColor.Clear.CGColor;
					// Hidden by the clear colour while the width stays 1, the same as the other
					// _BigSurBorder methods.
					Layer.BorderWidth = 1;
				}
				UpdateLayer();
			}
		}
	}
}
