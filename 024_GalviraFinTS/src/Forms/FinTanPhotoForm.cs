/*
 * Shows a photo-TAN image in a small tool window by decoding the image bytes into a picture box
 * and resizing the window to fit the image plus a 16 px margin on each side.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Eigenständiges Dialog-Fenster zur Anzeige eines TAN-Bildes (FinTanMediumKind.Photo).
	/// </summary>
	public class FinTanPhotoForm : Form
	{
		private const int MARGIN = 16;
		private const int WIDTH = 160;
		private const int HEIGHT = 160;

		//-----------------------------------------------------------
		public	FinTanPhotoForm()
		{
			m_aPictureBox = new PictureBox();

			this.SuspendLayout();

			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScaleDimensions = new SizeF( 96, 96 );
			this.BackColor = FinUI.FormFillColor;

			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.Text = "Photo-TAN-Verfahren";
			this.SizeGripStyle = SizeGripStyle.Show;

			// 160 = 16 + 128 + 16, matching the placeholder picture box, and MinimumSize makes
			// this the smallest window size.
			this.ClientSize = new Size( WIDTH, HEIGHT );
			this.MinimumSize = this.Size;
			this.StartPosition = FormStartPosition.Manual;

			m_aPictureBox.BackColor = Color.White;
			m_aPictureBox.Bounds = new Rectangle( MARGIN, MARGIN, 128, 128 );
			m_aPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_aPictureBox.Parent = this;

			this.ResumeLayout();
		}
		
		//-----------------------------------------------------------
		public bool SetImageData( byte[] vbImageData )
		{
			try
			{
				// Returns false instead of throwing when the bytes cannot be decoded. The stream
				// is left open because GDI+ needs it for the life of the image. Example: a 200×200
				// image gives a 232×232 client area.
				MemoryStream aStream = new MemoryStream( vbImageData, false );
				Image aImage = Image.FromStream( aStream );
				m_aPictureBox.Image = aImage;
				m_aPictureBox.Bounds = new Rectangle( MARGIN, MARGIN, aImage.Width, aImage.Height );
				this.ClientSize = new Size( MARGIN + MARGIN + aImage.Width, MARGIN + MARGIN + aImage.Height );

				return true;
			}
			catch
			{
				return false;
			}
		}

		//-----------------------------------------------------------
		private PictureBox	m_aPictureBox;
	}
}
