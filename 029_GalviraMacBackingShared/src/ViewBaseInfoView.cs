/*
 * Shows a horizontal notification strip with rounded corners. An info icon and multi-line text sit
 * on the leading side and a button on the trailing side. The severity sets the icon tint, text
 * color, background and horizontal padding through _ReloadTheme. The constructor also calls
 * _ReloadTheme, so the first look matches the default severity. Title and ButtonTitle write
 * straight into the label and the button.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.MacBackingShared
{
    public class ViewBaseInfoView : NSStackView
    {
        private NSButton                    m_aInfoButton;
        private NSTextField                 m_aInfoTextField;
        private NSImageView                 m_aInfoImageView;
        private ModelNotificationSeverity   m_nServerity;

        public ViewBaseInfoView() : base()
        {
            this.Distribution              = NSStackViewDistribution.GravityAreas;
            this.UserInterfaceLayoutDirection = NSUserInterfaceLayoutDirection.LeftToRight;
            this.Orientation               = NSUserInterfaceLayoutOrientation.Horizontal;
            this.Spacing                   = 8f;
            
	        // A backing layer is needed before Layer can take a corner radius here and, in
	        // _ReloadTheme, a background color.
	        this.WantsLayer                = true;
	        this.Layer.CornerRadius        = 4;
            this.EdgeInsets                = new NSEdgeInsets(8, 16, 8, 16);

            m_aInfoImageView = new NSImageView();
            // _ReloadTheme, called at the end of the constructor, replaces this image with one
            // tinted for the current severity.
            m_aInfoImageView.Image = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.Information, AppTheme.Singleton.ShinyMessageWarnTextColor);
            // Required compression resistance on the icon and the button means the multi-line text
            // field is the one that gives up width when space runs short.
            m_aInfoImageView.SetContentCompressionResistancePriority(1000f, NSLayoutConstraintOrientation.Horizontal);
            this.AddView(m_aInfoImageView, NSStackViewGravity.Leading);
            
            m_aInfoTextField = ElementFactory.CreateMultiLineLabel(string.Empty);
            m_aInfoTextField.Alignment = NSTextAlignment.Left;
            this.AddView(m_aInfoTextField, NSStackViewGravity.Leading);

            // The button starts visible with this title until ButtonTitle is assigned.
            m_aInfoButton   = ElementFactory.CreateTextButton("Reset");
            m_aInfoButton.SetContentCompressionResistancePriority(1000f, NSLayoutConstraintOrientation.Horizontal);
            this.AddView(m_aInfoButton, NSStackViewGravity.Trailing);
            
            this._ReloadTheme();
        }

        public ModelNotificationSeverity Severity
        {
            get
            {
                return m_nServerity;
            }
            set
            {
                // Assigning the current severity does nothing, so colors are rebuilt only on a
                // real change.
                if (m_nServerity != value)
                {
                    m_nServerity = value;
                    _ReloadTheme();
                }
            }
        }

        private void _ReloadTheme()
        {
			// Get convertor
			var aConvert = new ModelNotificationSeverityConvertor<NSColor>(m_nServerity, AppTheme.Singleton);

            // Set padding
            if (m_nServerity == ModelNotificationSeverity.None)
            {
                // For empty state
                this.EdgeInsets = new NSEdgeInsets(8, 0, 8, 0);
            }
            else
            {
                // Restore
                this.EdgeInsets = new NSEdgeInsets(8, 16, 8, 16);
            }
	        
            m_aInfoImageView.Image          = FormIconsSourceCollection.Singleton.GetImage(FormAccessory.Information, aConvert.TextColor);
            
            m_aInfoTextField.TextColor      = aConvert.TextColor;
            // A converter with no background color gives a clear layer.
            this.Layer.BackgroundColor      = (aConvert.BackgroundColor == null) ? NSColor.Clear.CGColor : aConvert.BackgroundColor.CGColor;
        }

        public string Title
        {
            get
            {
                return m_aInfoTextField.StringValue;
            }
            set
            {
                m_aInfoTextField.StringValue = value ?? string.Empty;
            }
        }

        public string ButtonTitle
        {
            get
            {
                return m_aInfoButton.Title;
            }
            set
            {
				m_aInfoButton.Title          = value ?? string.Empty;
                // Tests the incoming value, so null or empty hides the button while its title
                // becomes empty.
                m_aInfoButton.Hidden         = string.IsNullOrEmpty(value);
            }
        }
    }
}
