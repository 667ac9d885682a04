/*
 * Panel that acts as one clickable command: an image, a heading link and an optional body text,
 * whose clicks are all raised as the panel's own Click event through Control_Click. The
 * constructor sizes the panel and lays out the children in 96 DPI units, using the fonts and the
 * image's resolution. The properties afterwards only swap the image or text and do not recompute
 * that layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{

public class ThemeCommandLink : Panel
{
  private PictureBox m_aPictureBox;
  private LinkLabel m_aHeadingLabel;
  private Label m_aBodyTextLabel;

  private const int DEFAULTWIDTH = 640;
  private const int DEFAULTHEIGHT = 32;

  public ThemeCommandLink (
      Image               aCommandLinkImage,
      string              sCommandLinkHeading,
      string              sCommandLinkBodyText) : base()
  {
    this.SuspendLayout();

    // Calulate and adjust heights for the two text elements.

    int nHeadingTextHeight = (int)Math.Ceiling(Theme.HeadingTextFont.GetHeight(96));
    // Two lines of body font are reserved; a null body text reserves none and creates no label,
    // while an empty string still creates one.
    int nBodyTextHeight = (sCommandLinkBodyText != null) ?
        (int)Math.Ceiling(2 * Theme.BodyTextFont.GetHeight(96)) : 0;
    int nTextHeight = nHeadingTextHeight + nBodyTextHeight;

    // Calulate and adjust sizes for CommandLinkImage.

    int nImageWidth = aCommandLinkImage.Width * 96 / (int)aCommandLinkImage.HorizontalResolution;
    int nImageHeight = aCommandLinkImage.Height * 96 / (int)aCommandLinkImage.VerticalResolution;
    // The height is the larger of the text block and the image; DEFAULTHEIGHT applies only through
    // DefaultSize.
    this.Size = new Size(DEFAULTWIDTH, Math.Max(nTextHeight, nImageHeight));

    // Calculate indent for text to accommedate image.

    int nTextIndent = nImageWidth + 8;

    // Initialize and add controls.

    m_aPictureBox = new PictureBox();
    m_aPictureBox.Cursor = Cursors.Hand;
    m_aPictureBox.Image = aCommandLinkImage;
    m_aPictureBox.Bounds = new Rectangle(0, 0, nImageWidth, nImageHeight);
    m_aPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
    m_aPictureBox.Click += new EventHandler(Control_Click);
    m_aPictureBox.Parent = this;

    m_aHeadingLabel = new LinkLabel();
    m_aHeadingLabel.Font = Theme.HeadingTextFont;
    m_aHeadingLabel.ForeColor = Theme.HeadingTextColor;
    m_aHeadingLabel.LinkColor = Theme.HeadingTextColor;
    m_aHeadingLabel.VisitedLinkColor = Theme.HeadingTextColor;
    m_aHeadingLabel.ActiveLinkColor = Theme.HeadingTextColor;
    m_aHeadingLabel.LinkBehavior = LinkBehavior.HoverUnderline;
    m_aHeadingLabel.Bounds = new Rectangle(nTextIndent, 0,
        DEFAULTWIDTH - nTextIndent, nHeadingTextHeight);
    m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    m_aHeadingLabel.Text = sCommandLinkHeading;
    // LinkClicked is routed to the same handler as the other clicks, which accepts its arguments
    // as plain EventArgs.
    m_aHeadingLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(Control_Click);
    m_aHeadingLabel.Parent = this;

    if (sCommandLinkBodyText != null)
    {
      m_aBodyTextLabel = new Label();
      m_aBodyTextLabel.Cursor = Cursors.Hand;
      m_aBodyTextLabel.Font = Theme.BodyTextFont;
      m_aBodyTextLabel.ForeColor = Theme.BodyTextColor;
      m_aBodyTextLabel.Bounds = new Rectangle(nTextIndent, nHeadingTextHeight,
          DEFAULTWIDTH - nTextIndent, nBodyTextHeight);
      m_aBodyTextLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom 
          | AnchorStyles.Left | AnchorStyles.Right;
      m_aBodyTextLabel.Text = sCommandLinkBodyText;
      m_aBodyTextLabel.Click += new EventHandler(Control_Click);
      m_aBodyTextLabel.Parent = this;
    }

    this.ResumeLayout();
}

  public Image CommandLinkImage
  {
    get
    {
      return m_aPictureBox.Image;
    }
    set
    {
      m_aPictureBox.Image = value;
    }
  }

  public string CommandLinkHeading
  {
    get
    {
      return m_aHeadingLabel.Text;
    }
    set
    {
      m_aHeadingLabel.Text = value;
    }
  }

  public string CommandLinkBodyText
  {
    get
    {
      // Without a body label, reading gives null and setting does nothing, so body text cannot be
      // added after construction.
      return (m_aBodyTextLabel != null) ? m_aBodyTextLabel.Text : null;
    }
    set
    {
      if (m_aBodyTextLabel != null)
        m_aBodyTextLabel.Text = value;
    }
  }

  protected override Size DefaultSize
  {
    get
    {
      return new Size(DEFAULTWIDTH, DEFAULTHEIGHT);
    }
  }

  private void Control_Click(object sender, EventArgs e)
  {
    // Raises Click with the panel as the source, so subscribers see one control whichever child
    // was clicked.
    this.InvokeOnClick(this, e);
  }

}

}
