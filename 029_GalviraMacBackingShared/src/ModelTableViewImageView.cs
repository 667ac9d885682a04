using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Galvira.MacBackingShared
{
    public class ModelTableViewImageView : NSView
    {

        private NSImageView          m_aImageView;
        private NSNumber            m_nPadding;

        public ModelTableViewImageView(nfloat fWidth, nfloat fHeight, nfloat nPadding) : base(new CGRect(0, 0, fWidth, fHeight))
        {
            //- make resizable

            AutoresizingMask    = NSViewResizingMask.HeightSizable;
            AutoresizesSubviews = true;

            m_nPadding = NSNumber.FromNFloat(nPadding);
            // Image view height is the frame less padding top and bottom: a 30 high frame with
            // padding 5 gives 20, placed at y 5.
            m_aImageView    = CreateImageView(new CGSize(fWidth, fHeight - (2*nPadding)));
            m_aImageView.SetFrameOrigin(new CGPoint(0, nPadding));

            AddSubview(m_aImageView);
        }

        public void Reset ()
        {
            //- set this way, rather than nulling it out
            //- because of a problem Xamarin appears to have, which
            //- exports a boolean init call that marshals to the wrong data.

            m_aImageView.ToolTip    = string.Empty;
            m_aImageView.Image = new NSImage();
        }

        public NSImage ImageValue
        {
            get { return m_aImageView.Image; }
            set
            {
                m_aImageView.Image = value;

                if (m_aImageView.Image != null)
                {

                    // Padding is read back as an integer, so fractional padding is truncated in
                    // these checks.
                    if (m_aImageView.Image.Size.Height > Frame.Height - 2 * m_nPadding.Int32Value) // - the image is larger than the contianing view - then fill it
                    {
                        // Images taller than the padded area fill the whole frame height with no
                        // padding.
                        m_aImageView.SetFrameSize(new CGSize(m_aImageView.Frame.Width, Frame.Height));
                        m_aImageView.SetFrameOrigin(new CGPoint(0, 0));
                    }
                    else // - the image size is smaller than the containing view - then inset and center it
                    {
                        m_aImageView.SetFrameSize(new CGSize(m_aImageView.Frame.Width, Frame.Height - 2 * m_nPadding.Int32Value));
                        m_aImageView.SetFrameOrigin(new CGPoint(0, m_nPadding.Int32Value));
                    }
                }
            }
        }
        
        public string Tooltip
        {
            get { return m_aImageView.ToolTip; }
            // Null is stored as an empty string.
            set { m_aImageView.ToolTip = value ?? string.Empty; }
        }

        private NSImageView CreateImageView(CGSize nSize)
        {
            return new NSImageView(new CGRect(0, 0, nSize.Width, nSize.Height))
            {
                ImageScaling        = NSImageScale.None,
                ImageAlignment      = NSImageAlignment.Top,
                //- this makes the view resizable in both directions
                AutoresizingMask    = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable,
            };
        }
    }
}
