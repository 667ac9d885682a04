/*
 * Hosts the beamer control in a panel, with a trackbar for its length, a button that rotates its
 * orientation and one that cycles its speed. The layout is built by hand from fixed pixel bounds
 * stacked down a running nVert offset, with DPI auto-scaling. Style, interval and size are read
 * from the current user's registry on construction and written back whenever the window
 * deactivates. Every control change goes through _UpdateTanBeamer or _UpdateInterval, which keep
 * the trackbar range, the beamer bounds and the Hz label consistent, and the challenge property
 * passes straight through to the beamer.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Eigenständiges Dialog-Fenster zur Anzeige der Bildfolge für optische TAN-Verfahren.
	/// </summary>
	public class FinTanBeamerForm : Form
	{
		//-----------------------------------------------------------
		// FinTanBeamerForm
		//-----------------------------------------------------------
		public	FinTanBeamerForm()
		{
			m_aHeadingLabel = new Label();
			m_aBodyTextLabel = new Label();
			m_aTanBeamerPanel = new Panel();
			m_aTanBeamer = new FinTanBeamerControl();
			m_aTrackBar = new TrackBar();
			m_aRotateButton = new Button();
			m_aIntervalButton = new Button();
			m_aIntervalLabel = new Label();

			this.SuspendLayout();

			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScaleDimensions = new SizeF( 96, 96 );
			this.Font = FinUI.FormFont;
			this.ForeColor = FinUI.FormTextColor;
			this.BackColor = FinUI.FormFillColor;

			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.Text = "Optisches TAN-Verfahren";
			this.SizeGripStyle = SizeGripStyle.Show;

			// nVert holds the top of each row: heading at 16, body text at 48, panel and trackbar
			// at 112, rotate button at 332, interval button at 372 and Hz label at 412, giving a
			// client height of 412 + 20 + 16 = 448.
			int nVert = 16;

			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.HeadingTextColor;
			m_aHeadingLabel.Bounds = new Rectangle( 16, nVert, 428, 24 );
			m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aHeadingLabel.Text = "Optisches TAN-Verfahren";
			nVert += 32;

			m_aBodyTextLabel.Font = FinUI.FormFont;
			m_aBodyTextLabel.ForeColor = FinUI.BodyTextColor;
			m_aBodyTextLabel.Bounds = new Rectangle( 16, nVert, 428, 56 );
			m_aBodyTextLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aBodyTextLabel.Text = "Stecken Sie Ihre Chipkarte" + " in den TAN-Generator und drücken Sie die F-Taste." +
				" Halten Sie das Gerät so vor die blinkenden Felder, dass die Pfeilmarkierungen" +
				" von Grafik und Gerät übereinstimmen.";
			nVert += 64;

			m_aTanBeamerPanel.BackColor = Color.DarkGray;
			// The panel's bottom (112 + 320 = 432) lines up with the Hz label's bottom, and
			// because it is anchored on all sides, resizing the form resizes the panel and raises
			// TanBeamerPanel_Resize.
			m_aTanBeamerPanel.Bounds = new Rectangle( 16, nVert, 380, 320 );
			m_aTanBeamerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			m_aTrackBar.Orientation = Orientation.Vertical;
			m_aTrackBar.TickStyle = TickStyle.TopLeft;
			m_aTrackBar.TickFrequency = 8;
			m_aTrackBar.LargeChange = 8;
			m_aTrackBar.Minimum = 64;
			m_aTrackBar.Maximum = Math.Max( 320, 380 );
			m_aTrackBar.Bounds = new Rectangle( 404, nVert, 40, 220 );
			m_aTrackBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			nVert += 220;

			m_aRotateButton.Font = FinUI.FormFont;
			m_aRotateButton.FlatStyle = FlatStyle.Flat;
			m_aRotateButton.FlatAppearance.BorderColor = Color.Empty;
			m_aRotateButton.FlatAppearance.BorderSize = 0;
			m_aRotateButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.MenuHighlight;
			m_aRotateButton.Image = FinUI.LoadIconResource( "Rotate.ico", 24, 24 ).ToBitmap();
			m_aRotateButton.Bounds = new Rectangle( 404, nVert, 40, 40 );
			m_aRotateButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			nVert += 40;

			m_aIntervalButton.Font = FinUI.FormFont;
			m_aIntervalButton.FlatStyle = FlatStyle.Flat;
			m_aIntervalButton.FlatAppearance.BorderColor = Color.Empty;
			m_aIntervalButton.FlatAppearance.BorderSize = 0;
			m_aIntervalButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.MenuHighlight;
			m_aIntervalButton.Image = FinUI.LoadIconResource( "Interval.ico", 24, 24 ).ToBitmap();
			m_aIntervalButton.Bounds = new Rectangle( 404, nVert, 40, 40 );
			m_aIntervalButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			nVert += 40;

			m_aIntervalLabel.Font = FinUI.FormBoldFont;
			m_aIntervalLabel.FlatStyle = FlatStyle.Flat;
			m_aIntervalLabel.TextAlign = ContentAlignment.MiddleCenter;
			m_aIntervalLabel.Bounds = new Rectangle( 404, nVert, 40, 20 );
			m_aIntervalLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			nVert += 20;

			nVert += 16;

			this.ClientSize = new Size( 460, nVert );
			// MinimumSize taken from the size derived from ClientSize stops the window from
			// shrinking below this layout, which keeps the panel at least 380 by 320.
			this.MinimumSize = this.Size;
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point( 0, 0 );

			m_aHeadingLabel.Parent = this;
			m_aBodyTextLabel.Parent = this;
			m_aTanBeamerPanel.Parent = this;
			// The beamer is a child of the panel, so the bounds set in _UpdateTanBeamer are panel
			// coordinates.
			m_aTanBeamer.Parent = m_aTanBeamerPanel;
			m_aTrackBar.Parent = this;
			m_aRotateButton.Parent = this;
			m_aIntervalButton.Parent = this;
			m_aIntervalLabel.Parent = this;

            int nStyle = 0; 
			int nSize = 181;
			int nInterval = 50;
			// Any failure while reading, such as a value of another type failing the int cast, is
			// swallowed. Values read before the failure are kept and the rest keep these defaults;
			// a missing key leaves size 181 (clamped later) and 50 ms, shown as 20 Hz.
			try
			{
				RegistryKey aKey = Registry.CurrentUser.OpenSubKey( REGKEY_SUBFINTS, true );
				if( aKey != null )
				{
					nStyle = (int) aKey.GetValue( REGVAL_STYLE, nStyle );
					nInterval = (int) aKey.GetValue( REGVAL_INTERVAL, nInterval );
					nSize = (int) aKey.GetValue( REGVAL_SIZE, nSize );
					aKey.Close();
				}
			}
			catch 
			{
			}

			m_aTanBeamer.Style = (FinTanBeamerStyle) nStyle;
			_UpdateInterval( nInterval );
			_UpdateTanBeamer( nSize );

			this.ResumeLayout();

			// Handlers are attached only after the initial update, so the trackbar value set
			// during construction does not re-enter _UpdateTanBeamer.
			m_aTanBeamerPanel.Resize += new EventHandler( TanBeamerPanel_Resize );
			m_aTrackBar.ValueChanged += new EventHandler( TrackBar_ValueChanged );
			m_aRotateButton.Click += new EventHandler( RotateButton_Click );
			m_aIntervalButton.Click += new EventHandler( IntervalButton_Click );
		}

		//-----------------------------------------------------------
		// Public
		//-----------------------------------------------------------
		public FinChallengeHHDUC ChallengeHHDUC
		{
			get
			{
				return m_aTanBeamer.ChallengeHHDUC;
			}

			set
			{
				m_aTanBeamer.ChallengeHHDUC = value;
			}
		}

		//-----------------------------------------------------------
		protected override void OnDeactivate( EventArgs e )
		{
			try
			{
				// CreateSubKey opens or creates the key, so settings are stored even on first use,
				// on every deactivation; the trackbar value is what is saved as the size, and a
				// registry error does not stop deactivation.
				RegistryKey aKey = Registry.CurrentUser.CreateSubKey( REGKEY_SUBFINTS );
				if( aKey != null )
				{
					aKey.SetValue( REGVAL_STYLE, (int) m_aTanBeamer.Style );
					aKey.SetValue( REGVAL_INTERVAL, m_aTanBeamer.Interval );
					aKey.SetValue( REGVAL_SIZE, m_aTrackBar.Value );
					aKey.Close();
				}
			}
			catch 
			{
			}

			base.OnDeactivate( e );
		}

		//-----------------------------------------------------------
		// Private
		//-----------------------------------------------------------
		private const string REGKEY_SUBFINTS = @"Software\Galvira\SubFinTS";
		private const string REGVAL_STYLE = "TanBeamerStyle";
		private const string REGVAL_SIZE = "TanBeamerSize";
		private const string REGVAL_INTERVAL = "TanBeamerInterval";

		private Label m_aHeadingLabel;
		private Label m_aBodyTextLabel;
		private Panel m_aTanBeamerPanel;
		private FinTanBeamerControl m_aTanBeamer;
		private TrackBar m_aTrackBar;
		private Button m_aRotateButton;
		private Button m_aIntervalButton;
		private Label m_aIntervalLabel;

		//-----------------------------------------------------------
		private void TanBeamerPanel_Resize( object sender, EventArgs e )
		{
			_UpdateTanBeamer( m_aTrackBar.Value );
		}

		//-----------------------------------------------------------
		private void TrackBar_ValueChanged( object sender, EventArgs e )
		{
			_UpdateTanBeamer( m_aTrackBar.Value );
		}

		//-----------------------------------------------------------
		private void RotateButton_Click( object sender, EventArgs e )
		{
            // Rotation cycles Horizontal → VerticalRightHanded → VerticalLeftHanded → Horizontal,
            // and any other style, such as Tangram, goes to Horizontal. The size is then
            // re-clamped because the limiting panel side changes with orientation.
            switch (m_aTanBeamer.Style)
            {
			    case FinTanBeamerStyle.Horizontal:
				    m_aTanBeamer.Style = FinTanBeamerStyle.VerticalRightHanded;
				    break;
			    case FinTanBeamerStyle.VerticalRightHanded:
				    m_aTanBeamer.Style = FinTanBeamerStyle.VerticalLeftHanded;
				    break;
			    case FinTanBeamerStyle.VerticalLeftHanded:
				    m_aTanBeamer.Style = FinTanBeamerStyle.Horizontal;
				    break;
			    default:
				    m_aTanBeamer.Style = FinTanBeamerStyle.Horizontal;
				    break;
            }

			_UpdateTanBeamer( m_aTrackBar.Value );
		}

		//-----------------------------------------------------------
		private void IntervalButton_Click( object sender, EventArgs e )
		{
			int nInterval;
			// Cycles the interval 50 → 100 → 25 → 50 ms, which is 20, 10 and 40 Hz. A registry
			// value outside this cycle is mapped by the thresholds; for example, 70 goes to 100.
			if( m_aTanBeamer.Interval >= 100 )
				nInterval = 25;
			else if( m_aTanBeamer.Interval >= 50 )
				nInterval = 100;
			else
				nInterval = 50;

			_UpdateInterval( nInterval );
		}

		//-----------------------------------------------------------
		private void _UpdateTanBeamer( int nSize )
		{
			int nMinSize = 80;
			// The panel dimension along the current orientation limits the size, with 8 px
			// padding on each side. For example, with a 380×320 panel the limit is 364
			// horizontally and 304 vertically.
			int nMaxSize = ( m_aTanBeamer.Style == FinTanBeamerStyle.VerticalRightHanded ||
				m_aTanBeamer.Style == FinTanBeamerStyle.VerticalLeftHanded ) ?
				m_aTanBeamerPanel.Height - 16 : m_aTanBeamerPanel.Width - 16;

			// The size is clamped before the trackbar range is reassigned; for example, a stored
			// 400 on a 380-wide panel becomes 364. Calling this from ValueChanged does not loop,
			// because the trackbar raises ValueChanged only when its value actually changes.
			if( nSize > nMaxSize )
				nSize = nMaxSize;
			if( nSize < nMinSize )
				nSize = nMinSize;

			m_aTrackBar.Minimum = nMinSize;
			m_aTrackBar.Maximum = nMaxSize;
			m_aTrackBar.Value = nSize;

			// The strip is 100 px thick. Horizontally it sits 8 px from the top and is centred, so
			// x = (380 − 181) / 2 = 99. Right-handed sits at the left edge and left-handed at x =
			// 380 − 108 = 272, both centred vertically.
			switch( m_aTanBeamer.Style )
			{
				case FinTanBeamerStyle.Horizontal:
                case FinTanBeamerStyle.Tangram:
					m_aTanBeamer.Bounds = new Rectangle(
						(m_aTanBeamerPanel.Width - nSize) / 2, 8, 
						nSize, 100 
						);
					break;
				case FinTanBeamerStyle.VerticalRightHanded:
					m_aTanBeamer.Bounds = new Rectangle(
						8, (m_aTanBeamerPanel.Height - nSize) / 2, 
						100, nSize 
						);
					break;
				case FinTanBeamerStyle.VerticalLeftHanded:
					m_aTanBeamer.Bounds = new Rectangle(
						m_aTanBeamerPanel.Width - 8 - 100, 
						(m_aTanBeamerPanel.Height - nSize) / 2, 
						100, nSize 
						);
					break;
			}
		}
        
		//-----------------------------------------------------------
		private void _UpdateInterval( int nInterval )
		{
			// The label shows the frequency by integer division; for example, 25 ms gives 40 Hz.
			m_aTanBeamer.Interval = nInterval;
			m_aIntervalLabel.Text = String.Format( "{0} Hz", 1000 / nInterval );
		}
	}
}
