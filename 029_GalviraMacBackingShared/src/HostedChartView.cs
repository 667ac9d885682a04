/*
 * Draws two horizontally centered lines of title text in theme colors and keeps an optional extra
 * subview centered against the top edge. In the view's default unflipped coordinates the larger
 * primary line sits lower and the smaller secondary line above it. Setting a title only stores it,
 * and DrawRect reads it at draw time. Setting AdditionalView swaps the subview and calls Layout,
 * which repositions it.
 */
using Foundation;
using AppKit;
using CoreGraphics;

using Galvira.AppBase;

namespace Galvira.MacBackingShared
{
    public sealed class HostedChartView : NSView
    {
		#region Fields
		
		private string  m_aPrimaryField;
		private string  m_aSecondaryField;
        private NSView  m_aAdditionalView;
		
		#endregion


        #region [Constants]

        private const int MARGINBOTTOM   = 4;  
        /// <summary>
        /// Total height the two text lines need: 4 + 18 + 14 - (-2) = 38, because subtracting the
        /// negative padding adds 2.
        /// </summary>
        public const int  MONTHHEIGHT    = MARGINBOTTOM + MONTHTEXTHEIGHT + YEAYTEXTHEIGHT - TEXTPADDING;

        private const int MONTHTEXTHEIGHT = 18;
        private const int YEAYTEXTHEIGHT  = 14;

        private const int TEXTPADDING     = -2;

        #endregion


        #region [Construction]

		public HostedChartView()
		{}

        #endregion   


        #region [Properties]

		//
		// More important title
		//
		public string PrimaryTitle 
		{
			get
			{
				return m_aPrimaryField;
			}
			set
			{ 
                // Set
				m_aPrimaryField = value ?? string.Empty;
			}
		}
		
		public string SecondaryTitle 
		{
			get
			{
				return m_aSecondaryField;
			}
			set
			{
                // Set
				m_aSecondaryField = value ?? string.Empty;
			}
		}
        
		public NSView AdditionalView 
		{
			get
			{
				return m_aAdditionalView;
			}
			set
			{
                // Detaches the previous view before replacing it, so no old view is left behind;
                // assigning null only removes.
                if (m_aAdditionalView != null)
                {
                    m_aAdditionalView.RemoveFromSuperview();
                }

                m_aAdditionalView = value;

                if (m_aAdditionalView != null)
                {
                    this.AddSubview(m_aAdditionalView);
                }

                this.Layout();
            }
		}

        #endregion


        #region [Methods]

        public override void Layout()
		{
            base.Layout();

            if (AdditionalView != null)
            {
                // Centers horizontally and puts the view's top at this view's top; e.g. a 200-wide
                // host and a 60-wide view give x = 100 - 30 = 70.
                AdditionalView.Frame = new CoreGraphics.CGRect(
                    this.Frame.Width / 2 - AdditionalView.Bounds.Width / 2,
                    this.Frame.Height - AdditionalView.Frame.Height,
                    AdditionalView.Frame.Width, AdditionalView.Frame.Height);
            }
        }
		
        public override void DrawRect(CGRect dirtyRect)
        {
            // Base
            base.DrawRect(dirtyRect);

            // Draw the title text
            var aPrimaryColor   = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;        
            var aSecondaryColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;        

            // Secondary text takes y 20 to 34 and primary text y 4 to 22, so their rectangles
            // overlap by 2 points.
            DrawString(m_aSecondaryField ?? string.Empty, AppTheme.Singleton.GetFont(AppThemeFonts.MediumText), aSecondaryColor, new CGRect(0, 20, this.Frame.Width, YEAYTEXTHEIGHT));
            DrawString(m_aPrimaryField   ?? string.Empty, AppTheme.Singleton.GetFont(AppThemeFonts.LargeText),  aPrimaryColor,   new CGRect(0,  4, this.Frame.Width, MONTHTEXTHEIGHT));
        }

		/// <summary>
		/// Measures the string inside an effectively unbounded 9999 by 9999 box, then centers it
		/// horizontally within aRect while keeping aRect's Y and the measured size. A 40-wide
		/// string in a 100-wide rect starts 30 points in. A string wider than the rect gets a
		/// negative offset and spills out on both sides.
		/// </summary>
		private void DrawString(string sMessage, NSFont aFont, NSColor aColor, CGRect aRect)
		{
            // Create the attributes
            var aObjects = new NSObject[]{ aFont, aColor };
            var aKeys    = new NSObject[]{ NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor };

            var aAttribs = NSDictionary.FromObjectsAndKeys(aObjects, aKeys);

            // Measure size
            var aString  = new NSString(sMessage);
            var aSize    = aString.BoundingRectWithSize(new CGSize(9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aAttribs);

            // This works
            var aTxtRect = new CGRect(aRect.Location.X + (aRect.Width - aSize.Width) / 2, aRect.Location.Y, aSize.Size.Width, aSize.Size.Height);

            // Draw the string at the desired point    
            aString.DrawInRect(aTxtRect, aAttribs);
        }

        #endregion
    }
}
