/*
 * Bundles an image, its tooltip and a vertical offset as one mutable value. The constructor sets
 * only the image and tooltip, so VOffset stays 0 until it is assigned.
 */
using AppKit;
using CoreGraphics;
using Galvira.FinModel;
using Foundation;

namespace Galvira.MacBackingShared
{
    public class ModelTableViewImage
    {
        NSImage m_aImage;
        string m_sToolTip;
        int m_nOffset;

        public ModelTableViewImage(NSImage aImage, string sToolTip)
        {
            m_aImage = aImage;
            m_sToolTip = sToolTip;
        }

        public NSImage Image
        {
            get { return m_aImage; }
            set { m_aImage = value; }
        }

        public string ToolTip
        {
            get { return m_sToolTip; }
            set { m_sToolTip = value; }
        }

        public int VOffset
        {
            get { return m_nOffset; }
            set { m_nOffset = value; }
        }
    }
}
