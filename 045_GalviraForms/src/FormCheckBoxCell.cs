/*
 * Check box cell that draws an extra image between the check mark and the title.
 * TitleRectForBounds records where the title began and moves the title right to make room.
 * DrawInteriorWithFrame then draws the image at that recorded x, so a title rect must be computed
 * before drawing.
 */
using System;
using AppKit;
using CoreGraphics;

namespace Galvira.Forms
{
    public class FormCheckBoxCell : NSButtonCell
    {
        #region Private Variables

        NSImage? m_aImage;
        /// <summary>
        /// Set by TitleRectForBounds and stays 0 until that has run.
        /// </summary>
        nfloat m_nImageX;

        #endregion

        #region Constructors

        public FormCheckBoxCell()
        {
            Alignment = NSTextAlignment.Right; // ignored for button type = Switch
        }

        #endregion

        #region Variables


        public NSImage? CheckBoxImage
        {
            get
            {
               return m_aImage;
            }
            set
            {
                m_aImage = value;
                ControlView.SetNeedsDisplayInRect(ControlView.Bounds); 
            }
        }
        #endregion

        #region Overrides
        public override CGRect TitleRectForBounds(CGRect theRect)
        {
            CGRect aTitleRect = base.TitleRectForBounds(theRect);
            m_nImageX = aTitleRect.X;
            if (m_aImage != null)
            {
                // Moves the title right by the image width plus 6 points and narrows it by the
                // same amount. For example, X 20 with a 16-point image gives X 42 and 22 points
                // less width.
                aTitleRect = new CGRect(aTitleRect.X + 2 +m_aImage.Size.Width+ 4, aTitleRect.Y, aTitleRect.Width - m_aImage.Size.Width - 2 - 4, aTitleRect.Height);
            }
            return aTitleRect;
        }

        public override CGRect ImageRectForBounds(CGRect theRect)
        {
            theRect = base.ImageRectForBounds(theRect);

            // Keeps the base x and size but centres the check mark vertically in the control's
            // frame height.
            theRect = new CGRect(new CGPoint(theRect.X, this.ControlView.Frame.Height / 2 - theRect.Height / 2), theRect.Size);
            return theRect;
        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            base.DrawInteriorWithFrame(cellFrame, inView);

            if (m_aImage != null)
            {
                m_aImage.Draw(new CGRect(new CGPoint(m_nImageX, cellFrame.Size.Height / 2 - m_aImage.Size.Height / 2), m_aImage.Size),
                              new CGRect(CGPoint.Empty, m_aImage.Size),
                              NSCompositingOperation.Copy,
                              1,
                              true,
                              null);
       
            }
        }


        #endregion
    }
}
