/*
 * Paints a push button whose background, text, image, border and focus cue all take their colours
 * from the PushButtonState that the base class reports. Each colour has per-state variants that
 * fall back to a plain colour while their own field is Color.Empty. The three virtual
 * StateXxxColor getters choose among these variants, and subclasses can override that choice.
 * OnPaintBackground fills with the state back colour. OnPaint then lays out an optional image and
 * word-wrapped text by Alignment, and draws a one-pixel border and a focus rectangle on top.
 * Setters repaint only on a real change, and the per-state setters only while that state is
 * showing.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Drawing.Text;

namespace Galvira.Telvolix
{
	public class TelvolixButton : TelvolixButtonBase
	{
		/// <summary>
		/// Horizontal gap used at both edges and between the image and the text. It is evaluated
		/// once, from TelvolixDC.ScaleX( 8 ), when the class is initialised.
		/// </summary>
		public static readonly int BUTTON_HPADDING = TelvolixDC.ScaleX( 8 );

		public TelvolixButton()
		{
			// Only these three start out set. Every other per-state colour stays Color.Empty, so
			// its getter falls back to a colour taken from BorderColor, BackColor or ForeColor.
			m_nAlignment = HorizontalAlignment.Center;
			m_tBorderColor = SystemColors.ControlDark;
			m_tPressedBackColor = SystemColors.ControlDark;
		}

		public Image Image
		{
			get { return m_aImage; }
			set
			{
				if ( value != m_aImage )
				{
					m_aImage = value;
					Invalidate();
				}
			}
		}
		private Image m_aImage;

		public bool MaskImage
		{
			get { return m_fMaskImage; }
			set
			{
				if ( value != m_fMaskImage )
				{
					m_fMaskImage = value;
					// Masking only changes how the image is drawn, so with no image there is
					// nothing to repaint.
					if ( m_aImage != null ) Invalidate();
				}
			}
		}
		private bool m_fMaskImage;

		public Color BorderColor
		{
			get { return m_tBorderColor; }
			set
			{
				if ( value != m_tBorderColor )
				{
					m_tBorderColor = value;
					Invalidate();
				}
			}
		}
		private Color m_tBorderColor;

		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				if ( value != base.BackColor )
				{
					base.BackColor = value;
					Invalidate();
				}
			}
		}

		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				if ( value != base.ForeColor )
				{
					base.ForeColor = value;
					Invalidate();
				}
			}
		}

		public Color PressedBorderColor
		{
			get
			{
				// Color.Empty means "not set": until a pressed border is assigned, BorderColor is
				// used. Assigning Color.Empty again restores that fallback.
				if ( !m_tPressedBorderColor.IsEmpty ) return m_tPressedBorderColor;
				return m_tBorderColor;
			}

			set
			{
				if ( value != m_tPressedBorderColor )
				{
					m_tPressedBorderColor = value;

					// A pressed colour is visible only while State is Pressed, so other states
					// skip the repaint; the base class repaints when the state later changes.
					if ( State == PushButtonState.Pressed ) Invalidate();
				}
			}
		}
		private Color m_tPressedBorderColor;

		public Color PressedBackColor
		{
			get
			{
				if ( !m_tPressedBackColor.IsEmpty ) return m_tPressedBackColor;
				return base.BackColor;
			}

			set
			{
				if ( value != m_tPressedBackColor )
				{
					m_tPressedBackColor = value;

					if ( State == PushButtonState.Pressed ) Invalidate();
				}
			}
		}
		private Color m_tPressedBackColor;

		public Color PressedForeColor
		{
			get
			{
				if ( !m_tPressedForeColor.IsEmpty ) return m_tPressedForeColor;
				return base.ForeColor;
			}

			set
			{
				if ( value != m_tPressedForeColor )
				{
					m_tPressedForeColor = value;

					if ( State == PushButtonState.Pressed ) Invalidate();
				}
			}
		}
		private Color m_tPressedForeColor;

		public Color DisabledBorderColor
		{
			get
			{
				if ( !m_tDisabledBorderColor.IsEmpty ) return m_tDisabledBorderColor;
				return m_tBorderColor;
			}

			set
			{
				if ( value != m_tDisabledBorderColor )
				{
					m_tDisabledBorderColor = value;

					// Disabled colours show only while Enabled is false; the base OnEnabledChanged
					// repaints when that flips.
					if ( !Enabled ) Invalidate();
				}
			}
		}
		private Color m_tDisabledBorderColor;

		public Color DisabledBackColor
		{
			get
			{
				if ( !m_tDisabledBackColor.IsEmpty ) return m_tDisabledBackColor;
				return base.BackColor;
			}

			set
			{
				if ( value != m_tDisabledBackColor )
				{
					m_tDisabledBackColor = value;

					if ( !Enabled ) Invalidate();
				}
			}
		}
		private Color m_tDisabledBackColor;

		public Color DisabledForeColor
		{
			get
			{
				if ( !m_tDisabledForeColor.IsEmpty ) return m_tDisabledForeColor;
				// The default disabled text colour is ForeColor at half its alpha, using integer
				// division: an opaque colour with A 255 becomes A 127.
				return Color.FromArgb( base.ForeColor.A / 2, base.ForeColor );
			}

			set
			{
				if ( value != m_tDisabledForeColor )
				{
					m_tDisabledForeColor = value;

					if ( !Enabled ) Invalidate();
				}
			}
		}
		private Color m_tDisabledForeColor;

		public Color StyleDefaultBorderColor
		{
			get
			{
				if ( !m_tDefaultBorderColor.IsEmpty ) return m_tDefaultBorderColor;
				return m_tBorderColor;
			}

			set
			{
				if ( value != m_tDefaultBorderColor )
				{
					m_tDefaultBorderColor = value;

					// StyleDefault only matters while State reports Default, which the base
					// returns for an enabled, resting button flagged as the default button.
					if ( StyleDefault ) Invalidate();
				}
			}
		}
		private Color m_tDefaultBorderColor;

		public Color StyleDefaultBackColor
		{
			get
			{
				if ( !m_tDefaultBackColor.IsEmpty ) return m_tDefaultBackColor;
				return base.BackColor;
			}

			set
			{
				if ( value != m_tDefaultBackColor )
				{
					m_tDefaultBackColor = value;

					if ( StyleDefault ) Invalidate();
				}
			}
		}
		private Color m_tDefaultBackColor;

		public Color StyleDefaultForeColor
		{
			get
			{
				if ( !m_tDefaultForeColor.IsEmpty ) return m_tDefaultForeColor;
				return base.ForeColor;
			}

			set
			{
				if ( value != m_tDefaultForeColor )
				{
					m_tDefaultForeColor = value;

					if ( StyleDefault ) Invalidate();
				}
			}
		}
		private Color m_tDefaultForeColor;

		public Color HotBorderColor
		{
			get
			{
				if ( !m_tHotBorderColor.IsEmpty ) return m_tHotBorderColor;
				return m_tBorderColor;
			}

			set
			{
				if ( value != m_tHotBorderColor )
				{
					m_tHotBorderColor = value;

					if ( State == PushButtonState.Hot ) Invalidate();
				}
			}
		}
		private Color m_tHotBorderColor;

		public Color HotBackColor
		{
			get
			{
				if ( !m_tHotBackColor.IsEmpty ) return m_tHotBackColor;
				return base.BackColor;
			}

			set
			{
				if ( value != m_tHotBackColor )
				{
					m_tHotBackColor = value;

					if ( State == PushButtonState.Hot ) Invalidate();
				}
			}
		}
		private Color m_tHotBackColor;

		public Color HotForeColor
		{
			get
			{
				if ( !m_tHotForeColor.IsEmpty ) return m_tHotForeColor;
				return base.ForeColor;
			}

			set
			{
				if ( value != m_tHotForeColor )
				{
					m_tHotForeColor = value;

					if ( State == PushButtonState.Hot ) Invalidate();
				}
			}
		}
		private Color m_tHotForeColor;

		public HorizontalAlignment Alignment
		{
			get { return m_nAlignment; }
			set
			{
				if ( value != m_nAlignment )
				{
					m_nAlignment = value;
					Invalidate();
				}
			}
		}
		private HorizontalAlignment m_nAlignment;

		public override string Text
		{
			get { return base.Text; }
			set
			{
				if ( value != base.Text )
				{
					base.Text = value;
					Invalidate();
				}
			}
		}

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				if ( value != base.Font )
				{
					base.Font = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Maps State to its border colour. Derived buttons override this to put their own colours
		/// ahead of this mapping.
		/// </summary>
		protected virtual Color StateBorderColor
		{
			get
			{
				switch ( State )
				{
				case PushButtonState.Normal:
					return BorderColor;

				case PushButtonState.Pressed:
					return PressedBorderColor;

				case PushButtonState.Disabled:
					return DisabledBorderColor;

				case PushButtonState.Default:
					return StyleDefaultBorderColor;

				case PushButtonState.Hot:
					return HotBorderColor;

				default:
					return BorderColor;
				}
			}
		}

		protected virtual Color StateBackColor
		{
			get
			{
				switch ( State )
				{
				case PushButtonState.Normal:
					return BackColor;

				case PushButtonState.Pressed:
					return PressedBackColor;

				case PushButtonState.Disabled:
					return DisabledBackColor;

				case PushButtonState.Default:
					return StyleDefaultBackColor;

				case PushButtonState.Hot:
					return HotBackColor;

				default:
					return BackColor;
				}
			}
		}

		protected virtual Color StateForeColor
		{
			get
			{
				switch ( State )
				{
				case PushButtonState.Normal:
					return ForeColor;

				case PushButtonState.Pressed:
					return PressedForeColor;

				case PushButtonState.Disabled:
					return DisabledForeColor;

				case PushButtonState.Default:
					return StyleDefaultForeColor;

				case PushButtonState.Hot:
					return HotForeColor;

				default:
					return ForeColor;
				}
			}
		}

		protected override void OnPaintBackground( PaintEventArgs e )
		{
			Color tBackColor = StateBackColor;

			// An empty or transparent colour lets the base paint what lies behind the control,
			// which the SupportsTransparentBackColor style set in the base constructor permits. An
			// empty colour then skips the fill, and Transparent fills with nothing visible.
			if ( tBackColor.IsEmpty || tBackColor == Color.Transparent )
			{
				base.OnPaintBackground( e );
			}

			if ( !tBackColor.IsEmpty )
			{
				Brush aBrush = new SolidBrush( tBackColor );
				e.Graphics.FillRectangle( aBrush, 0, 0, Width, Height );
				aBrush.Dispose();
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics aDC = e.Graphics;
			aDC.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			Image aImage = m_aImage;

			Color tForeColor = StateForeColor;
			Color tBorderColor = StateBorderColor;
			Size tImageSize = new Size( 0, 0 );
			Size tTextSize = new Size( 0, 0 );

			int nWidth = Width;
			int nHeight = Height;

			int nImageX = 0;
			// Text starts with the full width minus padding on both sides; an image then narrows
			// it.
			int nTextX = BUTTON_HPADDING;
			int nTextWidth = nWidth - 2 * BUTTON_HPADDING;

			if ( aImage != null )
			{
				tImageSize = aImage.Size;

				// Example with padding 8, width 100 and a 16-wide image. Left puts the image at 8
				// and the text at 32, with text width 100-16-24 = 60. Right puts the image at
				// 100-16-8 = 76 and leaves the text at 8, with width 60.
				switch ( m_nAlignment )
				{
				case HorizontalAlignment.Left:
					nImageX = BUTTON_HPADDING;
					nTextX = nImageX + tImageSize.Width + BUTTON_HPADDING;
					nTextWidth -= BUTTON_HPADDING + tImageSize.Width;
					break;
				case HorizontalAlignment.Center:
					// Center leaves the text area untouched, so the image and the centred text
					// share the middle of the button.
					nImageX = ( nWidth - tImageSize.Width) / 2;
					break;
				case HorizontalAlignment.Right:
					nImageX = nWidth - tImageSize.Width - BUTTON_HPADDING;
					nTextWidth -= BUTTON_HPADDING + tImageSize.Width;
					break;
				}
			}

			// NoClipping lets long text draw past its rectangle, and WordBreak wraps it at
			// nTextWidth. Left alignment adds no flag and relies on the default left placement.
			TextFormatFlags tTextFlags = TextFormatFlags.NoClipping | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;

			switch ( m_nAlignment )
			{
			case HorizontalAlignment.Right:
				tTextFlags |= TextFormatFlags.Right;
				break;
			case HorizontalAlignment.Center:
				tTextFlags |= TextFormatFlags.HorizontalCenter;
				break;
			}

			if ( !string.IsNullOrEmpty( Text ) )
			{
				// Measured with the same width and flags as the DrawText call, so the wrapped
				// height matches what is drawn. That height centres the text vertically below.
				tTextSize = TextRenderer.MeasureText( aDC, Text, Font, new Size( nTextWidth, nHeight ), tTextFlags );
			}

			if ( aImage != null )
			{
				int nImageY = (nHeight - tImageSize.Height) / 2;

				// A masked image is given the state text colour, so it follows the same state as
				// the text. Otherwise, a disabled button draws the image greyed out against its
				// state back colour.
				if ( m_fMaskImage )
				{
					TelvolixGraphics.DrawMaskImage( aDC, aImage, tForeColor, nImageX, nImageY );
				}
				else if ( Enabled )
				{
					aDC.DrawImage( aImage, nImageX, nImageY, aImage.Width, aImage.Height );
				}
				else
				{
					ControlPaint.DrawImageDisabled( aDC, aImage, nImageX, nImageY, StateBackColor );
				}
			}

			if ( !string.IsNullOrEmpty( Text ) )
			{
				// Goes negative when wrapped text is taller than the button; NoClipping then lets
				// the text extend above and below.
				int nTextY = (nHeight - tTextSize.Height) / 2;
				TextRenderer.DrawText( aDC, Text, Font, new Rectangle( nTextX, nTextY, nTextWidth, nHeight ), tForeColor, tTextFlags );
			}

			if ( tBorderColor != Color.Empty )
			{
				Pen aBorderPen = new Pen( tBorderColor );
				// With a one-pixel pen, DrawRectangle covers width+1 by height+1 pixels, so the -1
				// keeps the right and bottom edges inside the client area.
				aDC.DrawRectangle( aBorderPen, 0, 0, nWidth - 1, nHeight - 1 );
				aBorderPen.Dispose();
			}

			if ( Focused && ShowFocusCues )
			{
				Rectangle aFocusRect = ClientRectangle;
				// Shrunk by 2 on every side so the dotted focus rectangle sits inside the border;
				// ShowFocusCues hides it when focus cues are turned off.
				aFocusRect.Inflate( -2, -2 );
				ControlPaint.DrawFocusRectangle( aDC, aFocusRect );
			}
		}
	}
}
