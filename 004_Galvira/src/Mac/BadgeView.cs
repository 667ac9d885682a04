/*
 * Draws a rounded badge that shows a line of text on a filled background. An inner borderless text
 * field holds the text. Setting StringValue calls SizeToFit, which sizes the badge to the text
 * plus Padding on each side, never below the theme's small-text line height, and then re-centres
 * the field. SetLocation places the sized badge beside a point inside a parent frame.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using System;

namespace Galvira.Mac
{
	public class BadgeView : NSView
	{
		//--- Static Fields -------------------------------------
		#region Static Fields
		
		static int g_nDiameter		= AppThemeImplBase< NSColor >.Singleton.GetLineHeight( AppThemeFonts.SmallText );
		/// <summary>
		/// Half the diameter rounded up, e.g. 15 gives 8, so a badge at its minimum size draws as a
		/// circle.
		/// </summary>
		static int g_nRoundRect		= (int)Math.Ceiling((float)g_nDiameter / 2);

		#endregion



		//--- Constructor  --------------------------------------
		#region Constructor


		public BadgeView(NSCoder coder)
			: base(coder)
		{
		}
		public BadgeView(float fDiameter)
			: base(new CGRect(0, 0, fDiameter, fDiameter))
		{
			init();
		}
		public BadgeView()
			: base(new CGRect(0, 0, g_nDiameter, g_nDiameter))
		{
			init();
		}

		private void init()
		{
			AutoresizesSubviews = true;
			NeedsLayout = true;

			m_aTextField = new NSTextField (new CGRect(new CGPoint(0, 1), new CGSize(g_nDiameter, g_nDiameter)));
			m_aTextField.Selectable = false;
			m_aTextField.Editable = false;
			m_aTextField.Bordered = false;
			m_aTextField.StringValue = string.Empty;
			m_aTextField.BackgroundColor = NSColor.Clear;
			m_aTextField.Alignment = NSTextAlignment.Center;
			m_aTextField.Font = AppThemeImplBase< NSColor >.Singleton.GetFont( AppThemeFonts.SmallText );
			AddSubview (m_aTextField);
		}

        #endregion



		#region Properties

		public CGSize Padding
		{
			get { return m_nPadding; }
			set { m_nPadding = value; }
		}
		#endregion

		#region Draw

		public override void DrawRect(CGRect dirtyRect)
		{
			NSGraphicsContext aContext = NSGraphicsContext.CurrentContext;
			aContext.SaveGraphicsState ();

			//draw background color
			if (BackgroundColor != NSColor.Clear && BackgroundColor != null)
			 {
				BackgroundColor.Set ();
				// Skipped while the color is null or Clear, so a new badge stays transparent until
				// BackgroundColor is set.
				NSBezierPath.FromRoundedRect(Bounds, g_nRoundRect, g_nRoundRect ).Fill();
			}
	
			aContext.RestoreGraphicsState ();

			base.DrawRect (dirtyRect);
		}

		public virtual NSColor BackgroundColor
		{
			get { return m_aBackgroundColor; }
			set
			{ 
				m_aBackgroundColor = value;
				SetNeedsDisplayInRect(this.Bounds);	// redraw
			}
		}
		public virtual NSColor TextColor
		{
			get { return m_aTextField.TextColor; }
			set
			{ 
				m_aTextField.TextColor = value;
			}
		}
		public virtual string StringValue
		{
			get { return m_aTextField.StringValue; }
			set
			{ 
				m_aTextField.StringValue = value ?? string.Empty;
				SizeToFit ();
			}
		}

		public virtual NSTextAlignment Alignment
		{
			get { return m_aTextField.Alignment; }
			set
			{ 
				m_aTextField.Alignment = value;
			}
		}

		public void SizeToFit()
		{
			m_aTextField.SizeToFit();

			// Example with a 16-point diameter: text 30x14 and Padding 4x1 give 38x16, which the
			// height check keeps at 16. The text is then centred at left 19-15=4, top 8-7=1.
			CGSize	nSize = new CGSize(
				m_aTextField.Frame.Size.Width + 2 * m_nPadding.Width,
				m_aTextField.Frame.Size.Height + 2 * m_nPadding.Height);

			if (nSize.Width < g_nDiameter)
				nSize = new CGSize(
					g_nDiameter,
					nSize.Height);
			if (nSize.Height < g_nDiameter)
				nSize = new CGSize(
					nSize.Width,
					g_nDiameter);

			this.SetFrameSize(nSize);
			
			int nLeft = (int)((nSize.Width / 2) - (m_aTextField.Frame.Size.Width / 2));
			int nTop = (int)((nSize.Height / 2) - (m_aTextField.Frame.Size.Height / 2));
			m_aTextField.SetFrameOrigin(new CGPoint(nLeft, nTop));
		}

		public void SetLocation(CGPoint aPoint, CGRect aParentFrame)
		{
			nfloat dX = 0;
			nfloat dY = 0;
			NSTextAlignment aAlignment = NSTextAlignment.Left;

			// Example with a 16-point diameter: parent 200, badge 40 and x 170 give 160 < 170, so
			// dX = 170-40-4 = 126 with right-aligned text. Otherwise the badge starts 12 points
			// right of the point.
			if (aParentFrame.Width - Frame.Width < aPoint.X)
			{
				dX = aPoint.X - Frame.Width - (g_nDiameter/4);
				aAlignment = NSTextAlignment.Right;
			}
			else
			{
				dX = g_nDiameter*3/4 + aPoint.X;
				aAlignment = NSTextAlignment.Left;
			}

			// The badge is moved down by its height only when that keeps Y above zero; otherwise
			// its origin sits at the point.
			if (aPoint.Y - Frame.Height > 0)
				dY = aPoint.Y - Frame.Height;
			else
				dY = aPoint.Y;	

			Alignment = aAlignment;
			SetFrameOrigin(new CGPoint(dX, dY));
		}

		#endregion

		#region Fields

		NSColor		m_aBackgroundColor;
		NSTextField	m_aTextField;
		CGSize		m_nPadding;
		
		#endregion
	}
}
