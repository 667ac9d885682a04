/*
 * Fixed-height view showing a 128-point avatar with a 48-point camera button centred over it;
 * pressing the button raises PickImage. SetEnabled shows or hides the button, and the avatar's
 * placeholder text appears only while the button is disabled.
 */
using System;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
namespace Galvira.Forms
{
    public class FormAvatarComponentView : NSView
    {
        AvatarView m_aAvatarView;
        NSButton m_aPickButton;

        const int IMAGESIZE = 128;
        public const int HEIGHT = 160;
        const int ICON = 48; 
        const int VMARGIN = 16;
        const int PADDING = 8;
        const int BTNESIZE = 48;
        string? m_sPlaceHolder;
        public event EventHandler ?PickImage;

        public FormAvatarComponentView() :
            base()
        {
            m_aAvatarView = new AvatarView();
            AddSubview(m_aAvatarView);

            // The camera image is tinted once with the theme's ShinyColorBrandingText. The cast
            // requires the theme singleton to be an AppThemeImplBase<NSColor>.
            NSImage aImage = Galvira.Mac.Image.TintImage(FormsImages.LargeCamera, ((AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton).ShinyColorBrandingText);
            m_aPickButton = ElementFactory.CreateImageButton(aImage, "Add");
            AddSubview(m_aPickButton);
            m_aPickButton.Frame = new CGRect(0, 0, BTNESIZE, BTNESIZE);
            m_aPickButton.Activated += PickButton_TouchUpInside;

        }



        public override void Layout()
        {
            base.Layout();


            // Both views are centred on this view's frame size. For example, a 400 x 160 view puts
            // the avatar at (136, 16) and the button at (176, 56).
            m_aAvatarView.Frame = new CGRect(this.Frame.Width / 2 - IMAGESIZE/2, this.Frame.Height / 2 -IMAGESIZE/2, IMAGESIZE, IMAGESIZE);
            m_aPickButton.Frame = new CGRect(this.Frame.Width / 2 - BTNESIZE/2, this.Frame.Height / 2 - BTNESIZE/2, BTNESIZE, BTNESIZE);
        }

        public NSImage? Image
        {
            get{ return m_aAvatarView.Image; }
            set
            {
                m_aAvatarView.Image = value;
                this.InvalidateIntrinsicContentSize();
            }
        }

        public string? AvatarPlaceholderText
        {
            get { return m_sPlaceHolder; }
            set
            {
                m_sPlaceHolder = value;
                _SetPlaceHolder();
                this.InvalidateIntrinsicContentSize();
            }
        }

        public void SetEnabled(bool fEnabled)
        {
            m_aPickButton.Enabled = fEnabled;
            m_aPickButton.Hidden = !fEnabled;
            _SetPlaceHolder();

        }

        public override CGSize IntrinsicContentSize
        {
            get
            {
                // Only the height is fixed; the width follows the current bounds, so the parent
                // decides it.
                return new CGSize(this.Bounds.Width, HEIGHT);
            }
        }

        private void PickButton_TouchUpInside(object? sender, EventArgs e)
        {
            PickImage?.Invoke(this, EventArgs.Empty);
        }


        #region Private Methods


        void _SetPlaceHolder()
        {
            // Reads the button's Enabled state and is called from both SetEnabled and the
            // AvatarPlaceholderText setter, so either can be set first.
            if (m_aPickButton.Enabled)
                m_aAvatarView.PlaceHolder = null;
            else
                m_aAvatarView.PlaceHolder = m_sPlaceHolder;

        }

        #endregion
    }
}
