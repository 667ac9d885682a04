/*
 * Opens a drop-down menu from a painted button and draws a small triangle showing which way it
 * opens. A mouse press opens the menu at once, and the Click that follows is swallowed. A click
 * with no preceding press, such as one from the keyboard, opens the menu instead. The menu's
 * VisibleChanged event repaints the button, so the overridden state colours show the pressed look
 * while it is open, and Opening subscribers can cancel each opening.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Galvira.Telvolix
{
	public class TelvolixMenuButton : TelvolixButton
	{
		public TelvolixMenuButton()
		{
			AccessibleRole = AccessibleRole.ButtonMenu;
			Alignment = HorizontalAlignment.Left;
			m_fShowDropDownArrow = true;
		}

		public ToolStripDropDownMenu DropDown
		{
			get
			{
				// Reading DropDown creates an empty ContextMenuStrip when none exists. Until then
				// the field stays null and _OpenMenu does nothing.
				if ( m_aDropDownMenu == null )
				{
					m_aDropDownMenu = new ContextMenuStrip();
					m_aDropDownMenu.VisibleChanged += new EventHandler( DropDownMenu_VisibleChanged );
				}

				return m_aDropDownMenu;
			}

			set
			{
				// Moving the handler from the old menu to the new one leaves only the current menu
				// able to repaint this button. Removing it with a new delegate works because
				// delegates compare equal by target and method.
				if ( m_aDropDownMenu != null ) m_aDropDownMenu.VisibleChanged -= new EventHandler( DropDownMenu_VisibleChanged );
				m_aDropDownMenu = value;
				if ( m_aDropDownMenu != null ) m_aDropDownMenu.VisibleChanged += new EventHandler( DropDownMenu_VisibleChanged );
			}
		}
		private ToolStripDropDownMenu m_aDropDownMenu;

		public ToolStripDropDownDirection DropDownDirection
		{
			get { return m_nDropDownDirection; }
			set { m_nDropDownDirection = value; }
		}
		private ToolStripDropDownDirection m_nDropDownDirection;

		public bool ShowDropDownArrow
		{
			get { return m_fShowDropDownArrow; }
			set
			{
				if ( value != m_fShowDropDownArrow )
				{
					m_fShowDropDownArrow = value;
					Invalidate();
				}
			}
		}
		private bool m_fShowDropDownArrow;

		private bool m_fIgnoreClick;

		public event EventHandler<CancelEventArgs> Opening;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Set after the base handler so the Click raised by this same press and release does
			// not open the menu a second time.
			m_fIgnoreClick = true;
			_OpenMenu();
		}

		protected override void OnClick( EventArgs e )
		{
			base.OnClick( e );

			if ( m_fIgnoreClick )
			{
				m_fIgnoreClick = false;
				return;
			}
			_OpenMenu();
		}

		public virtual void OnOpening( CancelEventArgs e )
		{
			if ( Opening != null ) Opening( this, e );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Draw arrow, if enabled.
			if ( m_fShowDropDownArrow )
			{
				int nArrowX = Width - TelvolixButton.BUTTON_HPADDING - TelvolixDC.ScaleX( 6 );
				int nArrowY = (Height - TelvolixDC.ScaleY(6))/2;

				Point[] aArrowPoints = new Point[3];

				// Below directions draw a downward-pointing triangle. Every other direction draws
				// it pointing up, including AboveLeft, which is the value the field holds when
				// never set.
				if ( m_nDropDownDirection == ToolStripDropDownDirection.BelowLeft ||
					m_nDropDownDirection == ToolStripDropDownDirection.BelowRight )
				{
					aArrowPoints[0] = new Point( nArrowX, nArrowY );
					aArrowPoints[1] = new Point( nArrowX + TelvolixDC.ScaleX(8), nArrowY );
					aArrowPoints[2] = new Point( nArrowX + TelvolixDC.ScaleX(4), nArrowY + TelvolixDC.ScaleY(5) );
				}
				else
				{
					aArrowPoints[0] = new Point( nArrowX, nArrowY + TelvolixDC.ScaleY(5) );
					aArrowPoints[1] = new Point( nArrowX + TelvolixDC.ScaleX(8), nArrowY + TelvolixDC.ScaleY(5) );
					aArrowPoints[2] = new Point( nArrowX + TelvolixDC.ScaleX(4), nArrowY );
				}

				SolidBrush aArrowBrush = new SolidBrush( StateForeColor );
				e.Graphics.FillPolygon( aArrowBrush, aArrowPoints );
				aArrowBrush.Dispose();
			}
		}

		protected override Color StateBackColor
		{
			get
			{
				// While the menu is open, the button keeps its pressed colours even after the
				// mouse has left.
				if ( m_aDropDownMenu == null || !m_aDropDownMenu.Visible ) return base.StateBackColor;
				return PressedBackColor;
			}
		}

		protected override Color StateForeColor
		{
			get
			{
				if ( m_aDropDownMenu == null || !m_aDropDownMenu.Visible ) return base.StateForeColor;
				return PressedForeColor;
			}
		}

		protected override Color StateBorderColor
		{
			get
			{
				if ( m_aDropDownMenu == null || !m_aDropDownMenu.Visible ) return base.StateBorderColor;
				return PressedBorderColor;
			}
		}

		private void DropDownMenu_VisibleChanged( object sender, EventArgs e )
		{
			Invalidate();
		}

		private void _OpenMenu()
		{
			if ( m_aDropDownMenu != null && !m_aDropDownMenu.Visible )
			{
				CancelEventArgs tCancelArgs = new CancelEventArgs( false );
				OnOpening( tCancelArgs );

				if ( !tCancelArgs.Cancel )
				{
					int nMenuX = 0;
					int nMenuY = 0;

					// The anchor is the button corner the menu grows away from. Left directions
					// use the right edge (x = Width) so the menu extends leftward, and Below
					// directions use the bottom edge (y = Height). Other directions use the
					// top-left corner.
					switch ( m_nDropDownDirection )
					{
					case ToolStripDropDownDirection.AboveLeft:
						nMenuX = Width;
						nMenuY = 0;
						break;
					case ToolStripDropDownDirection.AboveRight:
						nMenuX = 0;
						nMenuY = 0;
						break;
					case ToolStripDropDownDirection.BelowLeft:
						nMenuX = Width;
						nMenuY = Height;
						break;
					case ToolStripDropDownDirection.BelowRight:
						nMenuX = 0;
						nMenuY = Height;
						break;
					}

					m_aDropDownMenu.Show( this, new Point( nMenuX, nMenuY ), m_nDropDownDirection );
					Invalidate();
				}
			}
		}
	}
}
