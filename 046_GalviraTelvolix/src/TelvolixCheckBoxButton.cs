/*
 * Turns the painted button into a toggle: a click flips Checked when AutoCheck is set, raises
 * CheckedChanged, and the checked state is reported to accessibility clients. While checked and
 * resting (Normal or Default), the overridden state colours switch to the Checked variants, which
 * fall back the same way the base ones do. Hot, Pressed and Disabled keep their own colours. After
 * the base paint, an optional CheckMark image is drawn near the right edge, recoloured to the
 * state text colour.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Galvira.Telvolix
{
	public class TelvolixCheckBoxButton : TelvolixButton
	{
		private class TelvolixCheckBoxAccessibleObject : Control.ControlAccessibleObject
		{
			private TelvolixCheckBoxButton m_aCheckBox;

			public TelvolixCheckBoxAccessibleObject( TelvolixCheckBoxButton aCheckBox )
				: base( aCheckBox )
			{
				m_aCheckBox = aCheckBox;
			}

			public override AccessibleStates State
			{
				get
				{
					if ( !m_aCheckBox.Checked )
					{
						return AccessibleStates.None;
					}
					else
					{
						return AccessibleStates.Checked;
					}
				}
			}

		}

		public TelvolixCheckBoxButton()
		{
			AccessibleRole = AccessibleRole.CheckButton;
		}

		protected override AccessibleObject CreateAccessibilityInstance()
		{
			return new TelvolixCheckBoxAccessibleObject( this );
		}

		public bool Checked
		{
			get { return m_fChecked; }
			set
			{
				if ( value != m_fChecked )
				{
					m_fChecked = value;
					// CheckedChanged fires before the repaint request and only on a real change,
					// so setting the same value twice raises it once.
					OnCheckedChanged( EventArgs.Empty );
					Invalidate();
				}
			}
		}
		private bool m_fChecked;

		public bool AutoCheck
		{
			get { return m_fAutoCheck; }
			set { m_fAutoCheck = value; }
		}
		private bool m_fAutoCheck = true;

		public Image CheckMark
		{
			get { return m_aCheckMark; }
			set
			{
				if ( value != m_aCheckMark )
				{
					m_aCheckMark = value;
					Invalidate();
				}
			}
		}
		private Image m_aCheckMark;

		public Color CheckedBorderColor
		{
			get
			{
				if ( !m_tCheckedBorderColor.IsEmpty ) return m_tCheckedBorderColor;
				return BorderColor;
			}

			set
			{
				if ( value != m_tCheckedBorderColor )
				{
					m_tCheckedBorderColor = value;

					if ( Checked ) Invalidate();
				}
			}
		}
		private Color m_tCheckedBorderColor;

		public Color CheckedBackColor
		{
			get
			{
				if ( !m_tCheckedBackColor.IsEmpty ) return m_tCheckedBackColor;
				return base.BackColor;
			}

			set
			{
				if ( value != m_tCheckedBackColor )
				{
					m_tCheckedBackColor = value;

					if ( Checked ) Invalidate();
				}
			}
		}
		private Color m_tCheckedBackColor;

		public Color CheckedForeColor
		{
			get
			{
				if ( !m_tCheckedForeColor.IsEmpty ) return m_tCheckedForeColor;
				return base.ForeColor;
			}

			set
			{
				if ( value != m_tCheckedForeColor )
				{
					m_tCheckedForeColor = value;

					if ( Checked ) Invalidate();
				}
			}
		}
		private Color m_tCheckedForeColor;

		public event EventHandler CheckedChanged;

		protected virtual void OnCheckedChanged( EventArgs e )
		{
			if ( CheckedChanged != null ) CheckedChanged( this, e );
		}

		protected override Color StateBackColor
		{
			get
			{
				if ( !_CheckedState() ) return base.StateBackColor;
				return CheckedBackColor;
			}
		}

		protected override Color StateForeColor
		{
			get
			{
				if ( !_CheckedState() ) return base.StateForeColor;
				return CheckedForeColor;
			}
		}

		protected override Color StateBorderColor
		{
			get
			{
				if ( !_CheckedState() ) return base.StateBorderColor;
				return CheckedBorderColor;
			}
		}

		protected override void OnClick( EventArgs e )
		{
			// Because the toggle happens before base.OnClick, Click handlers already see the new
			// Checked value.
			if ( m_fAutoCheck ) Checked = !m_fChecked;
			base.OnClick( e );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );

			// Draw check mark if necessary.
			if ( m_fChecked && m_aCheckMark != null )
			{
				int nCheckWidth = m_aCheckMark.Width;
				int nCheckHeight = m_aCheckMark.Height;

				// The mark's right edge sits 4 pixels in from the control's right side. It is
				// centred vertically: a 20-high control with a 12-high mark gives y = 4.
				int nCheckX = Width - 4 - nCheckWidth;
				int nCheckY = (Height - nCheckHeight) / 2;

				Color tTextColor = StateForeColor;

				ImageAttributes aAttributes = new ImageAttributes();
				// The matrix zeroes the red, green and blue inputs, keeps alpha, and adds the text
				// colour as an offset. Every pixel therefore becomes StateForeColor with the
				// mark's own transparency; for example, an opaque red pixel drawn with white text
				// colour comes out white.
				ColorMatrix aMatrix = new ColorMatrix( new float[][]
				{
					new float[5],
					new float[5],
					new float[5],
					new float[] { 0, 0, 0, 1, 0 },
					new float[] { tTextColor.R/255f, tTextColor.G/255f, tTextColor.B/255f, 0, 0 }
				} );
				aAttributes.SetColorMatrix( aMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap );

				e.Graphics.DrawImage( m_aCheckMark, new Rectangle( nCheckX, nCheckY, nCheckWidth, nCheckHeight ),
					0, 0, nCheckWidth, nCheckHeight, GraphicsUnit.Pixel, aAttributes );
			}
		}

		private bool _CheckedState()
		{
			// Checked colours apply only when the base state is Normal or Default, so hover, press
			// and disabled feedback stay visible on a checked button.
			return (m_fChecked && (State == PushButtonState.Normal || State == PushButtonState.Default));
		}
	}
}
