using System;
#if __MACOS__
using AppKit;
#endif
#if __MACOS__
using Foundation;
#endif

namespace Galvira.Forms
{
    /// <summary>
    /// Platform-neutral QR component holding the text, its options, the image size and an optional
    /// accessory button.
    /// </summary>
    public abstract class FormQRImageComponent : FormComponentImpl
    {
        private string? m_sQRCode;
        private string? m_sQRCodeCharacterSet;
        private string? m_sQRCodeErrorCorrectionLevel;


        private FormComponentEnable m_nAccessoryButtonEnabledWhen;
        #region Events
        public event EventHandler? QRCodeChanged;
        public event EventHandler? QRCodeCharacterSetChanged;
        public event EventHandler? QRCodeErrorCorrectionLevelChanged;
        public event EventHandler? ImageSizeChanged;
        /// <summary>
        /// Raised when the AccessoryButton is pressed by user.
        /// </summary>
        /// <remarks>
        /// Only raised when <see cref="AccessoryButtonEffectiveEnabled"/> is true
        /// </remarks>
        public event EventHandler? AccessoryClick;
        public event EventHandler? AccessoryButtonEnabledWhenChanged;
        #endregion

        /// <summary>
        /// Side length in points of the square QR image; it is also the image view's starting size
        /// until an image exists.
        /// </summary>
        int m_nImageSize = 250;

        #region Constructors
        public FormQRImageComponent(FormPanelImpl aPanel)
            : base(aPanel) { }
        #endregion

        #region Properties
        /// <summary>
        /// <see cref="FormComponentImpl.Text"/>
        /// </summary>
        public override string? Text
        {
            get { return m_sQRCode; }
            set { QRCode = value; }
        }

        public virtual string? QRCode
        {
            get { return m_sQRCode; }
            set
            {
                if (m_sQRCode != value)
                {
                    m_sQRCode = value;
                    OnQRCodeChanged(EventArgs.Empty);
                }
            }
        }

        public virtual string? QRCodeCharacterSet
        {
            get { return m_sQRCodeCharacterSet; }
            set
            {
                if (m_sQRCodeCharacterSet != value)
                {
                    m_sQRCodeCharacterSet = value;
                    OnQRCodeCharacterSetChanged(EventArgs.Empty);
                }
            }
        }

        public virtual string? QRCodeErrorCorrectionLevel
        {
            get { return m_sQRCodeErrorCorrectionLevel; }
            set
            {
                if (m_sQRCodeErrorCorrectionLevel != value)
                {
                    m_sQRCodeErrorCorrectionLevel = value;
                    OnQRCodeErrorCorrectionLevelChanged(EventArgs.Empty);
                }
            }


        }

        /// <summary>
        /// Gets or Sets the size of image to be returned from QRAlgorithm
        /// </summary>
        /// <remarks>
        /// Impl<see cref="QRAlgorithmArgumentsImpl.ImageSize"/>
        /// </remarks>
        public int ImageSize
        {
            get { return m_nImageSize; }
            set
            {
                if (m_nImageSize != value)
                {
                    m_nImageSize = value;
                    OnImageSizeChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Copies the barcode image to clipboard
        /// </summary>
        public virtual bool CopyQRImageToClipboard()
        {
            // The base class has no image, so it reports that nothing was copied.
            return false;
        }
        #endregion Properties

        #region Accessory Button Properties
        public FormComponentEnable AccessoryButtonEnabledWhen
        {
            get { return m_nAccessoryButtonEnabledWhen; }
            set
            {
                if (value != m_nAccessoryButtonEnabledWhen)
                {
                    m_nAccessoryButtonEnabledWhen = value;
                    // Raises the enabled-changed event too, so subclasses recompute the accessory
                    // button's state from the new rule.
                    this.OnEnabledChanged(EventArgs.Empty);
                    this.OnAccessoryButtonEnabledWhenChanged(EventArgs.Empty);
                }
            }
        }

        public bool AccessoryButtonEffectiveEnabled
        {
            get
            {
                switch (m_nAccessoryButtonEnabledWhen)
                {
                    case FormComponentEnable.Always:
                        return true;
                    // WhenEditing follows the component's state; WhenShowing is its inverse,
                    // enabling the button only while the component is read-only.
                    case FormComponentEnable.WhenEditing:
                    case FormComponentEnable.FormEditable:
                    case FormComponentEnable.ComponentEnabledAndNotReadOnly:
                        return this.EffectiveEnabled;
                    case FormComponentEnable.WhenShowing:
                        return !this.EffectiveEnabled;
                    default:
                        break;
                }
                // Any value outside the handled cases leaves the button enabled.
                return true;
            }
        }
        #endregion
        #region Event Methods
        protected virtual void OnQRCodeChanged(EventArgs e)
        {
            if (QRCodeChanged is not null)
                QRCodeChanged(this, e);
        }

        protected virtual void OnQRCodeCharacterSetChanged(EventArgs e)
        {
            if (QRCodeCharacterSetChanged is not null)
                QRCodeCharacterSetChanged(this, e);
        }

        protected virtual void OnQRCodeErrorCorrectionLevelChanged(EventArgs e)
        {
            if (QRCodeErrorCorrectionLevelChanged is not null)
                QRCodeErrorCorrectionLevelChanged(this, e);
        }

        protected virtual void OnImageSizeChanged(EventArgs e)
        {
            if (ImageSizeChanged is not null)
                ImageSizeChanged(this, e);
        }

        protected virtual void OnAccessoryButtonEnabledWhenChanged(EventArgs e)
        {
            if (AccessoryButtonEnabledWhenChanged is not null)
                AccessoryButtonEnabledWhenChanged(this, e);
        }

        protected virtual void OnAccessoryClick(EventArgs e)
        {
            if (AccessoryClick is not null)
                AccessoryClick(this, e);
        }
        #endregion
    }

#if __MACOS__
    /// <summary>
    /// Mac implementation that renders QRCode into an NSImageView and copies that image to the
    /// clipboard on request.
    /// </summary>
    internal class FormQRImageComponentImpl : FormQRImageComponent
    {
        #region Variables
        private NSImageView m_aImageView;
        private NSButton? m_aAccessoryButton;
        #endregion
        #region Constructors
        public FormQRImageComponentImpl(FormAccessory nFormAccessory, FormPanelImpl aPanel)
            : base(aPanel)
        {
            m_aAccessoryButton = CreateAccessoryButton(nFormAccessory);
            m_aImageView = new NSImageView();

            // NOTE: We don't know the size of our image control until layout time so, 
            //       temporarily set m_aImageView framesize to ImageSize for both width and height
            m_aImageView.SetFrameSize(new CoreGraphics.CGSize(ImageSize, ImageSize));
            m_aImageView.ImageScaling = NSImageScale.ProportionallyUpOrDown; // stretch or shrink to size of NSImageView

            base.SetComponentView(m_aImageView, accessoryButton: m_aAccessoryButton);

            if (m_aAccessoryButton != null)
            {
                // Listen for events in the accessory button
                m_aAccessoryButton.Activated += AccessoryButton_Activated;
                // An accessory button is enabled based on parent based on enabled and accessory button enabled when            
                this._SetEnableAccessory();
            }
            this.SetAccessibilty();
        }
        #endregion

        #region FormComponentImpl Overrides
        /// <summary>
        /// <see cref="FormComponentImpl.HasReadOnlyView"/>
        /// </summary>
        public override bool HasReadOnlyView
        {
            get { return false; }
        }

        /// <summary>
        /// <see cref="FormComponentImpl.Text"/>
        /// </summary>
        /// <remarks>
        /// Nop since text is not a valid property for this control
        /// </remarks>
        public override string? Text
        {
            // Hides the base Text, which mapped to QRCode; the QR value must be set through QRCode
            // here.
            get { return "nop"; }
            set
            {

            }
        }

        /// <summary>
        /// <see cref="FormComponentImpl.GetControl"/>
        /// </summary>
        public override NSView GetControl()
        {
            return m_aImageView;
        }

        /// <summary>
        /// <see cref="FormComponentImpl.SetAccessibilty"/>
        /// </summary>
        /// <remarks>
        /// Nop since we do not allow accessibility string to be set
        /// </remarks>
        protected override void SetAccessibilty()
        {
        }

        public override bool CopyQRImageToClipboard()
        {
            NSImage? aImage = m_aImageView.Image;
            if (aImage is not null)
            {
                // Clears the pasteboard first so the image is the only item on it; returns whether
                // the write succeeded.
                NSPasteboard.GeneralPasteboard.ClearContents();
                return NSPasteboard.GeneralPasteboard.WriteObjects(new NSImage[] { aImage }) ;
            }
            return false;
        }
        #endregion

        #region Virtual Event Methods
        protected override void OnImageSizeChanged(EventArgs e)
        {
            base.OnImageSizeChanged(e);

            this._SetImage();
        }
        /// <summary>
        /// <see cref="FormComponentImpl.OnEnabledChanged"/>
        /// </summary>
        /// <remarks>
        /// Set enable state for the accessory button
        /// </remarks>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this._SetEnableAccessory();
        }

        protected override void OnAccessoryButtonEnabledWhenChanged(EventArgs e)
        {
            base.OnAccessoryButtonEnabledWhenChanged(e);
            this._SetEnableAccessory();
        }

        protected override void OnQRCodeChanged(EventArgs e)
        {
            base.OnQRCodeChanged(e);
            this._SetImage();
        }

        #endregion
        #region Event Handlers

        private void AccessoryButton_Activated(object? sender, EventArgs e)
        {
            this.OnAccessoryClick(EventArgs.Empty);
        }

        #endregion Event Handlers
        #region Private methods

       

        private void _SetEnableAccessory()
        {
            if (m_aAccessoryButton is not null)
            {
                m_aAccessoryButton.Enabled = this.AccessoryButtonEffectiveEnabled;
            }
        }

        private void _SetImage()
        {
            NSImage? aImage = null;
            // A null or empty code clears the image, and the view keeps its last frame size.
            if (!String.IsNullOrEmpty(this.QRCode))
            {
                // The image is rebuilt at ImageSize x ImageSize whenever the code or the size
                // changes, then the view is resized to the image and the form lays out again.
                aImage = Galvira.Mac.QRCode.CreateQRImage(this.QRCode, new CoreGraphics.CGSize(ImageSize, ImageSize));
            }
            m_aImageView.Image = aImage;
            if (m_aImageView.Image is not null)
            {
                m_aImageView.SetFrameSize(m_aImageView.Image.Size);
            }
            this.Form.Layout();
        }
        #endregion
    }
#endif
}
