/*
 * Hosts a single child view and, on every layout pass, centres it inside this view, capping its
 * width and height at MaxSize.
 */
using System;
using AppKit;
using CoreGraphics;
namespace Galvira.Forms
{
    public class CenterView : NSView
    {
        NSView? m_aCenterView;
        CGSize m_aMaxSize = CGSize.Empty;
        public CenterView(NSView aCenterView) :
            base()
        {
            m_aCenterView = aCenterView;
            AddSubview(m_aCenterView);
            
        }

        public CGSize MaxSize
        {   get { return m_aMaxSize; }
            set { m_aMaxSize = value; }
        }


        public override void Layout()
        {

            // A zero MaxSize dimension means no cap. For example, an 800-wide frame with a MaxSize
            // width of 600 gives a 600-wide child at x = 400 - 300 = 100.
            nfloat nWidth = m_aMaxSize.Width != 0 && Frame.Width >= m_aMaxSize.Width ? m_aMaxSize.Width : Frame.Width;
            nfloat nHeight = m_aMaxSize.Height != 0 && Frame.Height >= m_aMaxSize.Height ? m_aMaxSize.Height : Frame.Height;

            if (m_aCenterView is not null)
                m_aCenterView.Frame = new CGRect(this.Frame.Width / 2 - nWidth / 2,
                                                 this.Frame.Height / 2 - nHeight / 2,
                                                nWidth,
                                                nHeight);


            base.Layout();
        }

       
        public override void InvalidateIntrinsicContentSize()
        {
            base.InvalidateIntrinsicContentSize();

        }

    }
}
