/*
 * Supplies the mouse, keyboard and focus behaviour shared by the painted buttons and reduces it to
 * a single PushButtonState. Mouse handlers feed _MouseMove and _SetState, which keep m_nMouseState
 * as Normal, Hot or Pressed and repaint on every change. State then layers Enabled and the
 * default-button flag on top. It implements IButtonControl so a form can mark the button as its
 * default and call PerformClick.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace Galvira.Telvolix
{
	public class TelvolixButtonBase : Control, IButtonControl
	{
		public TelvolixButtonBase()
		{
			m_nMouseState = PushButtonState.Normal;
			SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.StandardClick | ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor, true );
			Enabled = true;
			AccessibleRole = AccessibleRole.PushButton;
		}

		/// <summary>
		/// Disabled overrides everything. When enabled, Hot and Pressed come straight from the
		/// mouse, and only the resting Normal state becomes Default while StyleDefault is set.
		/// </summary>
		public PushButtonState State
		{
			get
			{
				if ( Enabled )
				{
					if ( m_nMouseState == PushButtonState.Normal )
					{
						if ( !m_fStyleDefault )
						{
							return PushButtonState.Normal;
						}
						else
						{
							return PushButtonState.Default;
						}
					}

					return m_nMouseState;
				}

				return PushButtonState.Disabled;
			}
		}

		public bool StyleDefault
		{
			get { return m_fStyleDefault; }
			set
			{
				if ( value != m_fStyleDefault )
				{
					m_fStyleDefault = value;
					Invalidate();
				}
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			Invalidate();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			Invalidate();
			base.OnLostFocus(e);
		}

		protected override void OnKeyPress( KeyPressEventArgs e )
		{
			// Space and Enter click the button from the keyboard; the key is then marked handled
			// so it gets no default processing.
			if ( e.KeyChar == ' ' || e.KeyChar == '\r' )
			{
				PerformClick();
				e.Handled = true;
			}

			base.OnKeyPress( e );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			_MouseMove( e.Location );

			if ( e.Button == MouseButtons.Left )
			{
				// m_fCaptured records that this control took mouse capture for a left press, so
				// dragging outside and back in shows Pressed again.
				m_fCaptured = true;
				Capture = true;
				_SetState( PushButtonState.Pressed );
			}

			base.OnMouseDown( e );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			_MouseMove( e.Location );

			base.OnMouseMove(e);
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			if ( m_fCaptured )
			{
				m_fCaptured = false;
				Capture = false;
			}

			// Release always returns to Normal, even over the button; the next mouse move restores
			// Hot.
			_SetState( PushButtonState.Normal );

			base.OnMouseUp( e );
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			_SetState( PushButtonState.Normal );
			base.OnMouseLeave(e);
		}

		private void _MouseMove( Point tLocation )
		{
			// Clears the flag if capture was lost elsewhere, so a press that no longer applies is
			// not shown as Pressed.
			m_fCaptured = m_fCaptured && Capture;

			if ( ClientRectangle.Contains( tLocation ) )
			{
				if ( m_fCaptured )
				{
					_SetState( PushButtonState.Pressed );
				}
				else
				{
					_SetState( PushButtonState.Hot );
				}
			}
			else
			{
				_SetState( PushButtonState.Normal );
			}
		}

		private void _SetState( PushButtonState nMouseState )
		{
			if ( nMouseState != m_nMouseState )
			{
				m_nMouseState = nMouseState;
				Invalidate();
			}
		}

		DialogResult m_nDialogResult;

		public DialogResult DialogResult
		{
			get { return m_nDialogResult; }
			set { m_nDialogResult = value; }
		}

		void IButtonControl.NotifyDefault( bool fDefault )
		{
			StyleDefault = fDefault;
		}

		public void PerformClick()
		{
			OnClick( EventArgs.Empty );
		}

		private bool m_fStyleDefault;
		private PushButtonState m_nMouseState = PushButtonState.Normal;

		private bool m_fCaptured;
	}
}
