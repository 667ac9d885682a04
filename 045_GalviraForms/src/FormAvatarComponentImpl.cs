using System;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using ImageKit;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms
{
    /// <summary>
    /// Form avatar component implementation.
    /// </summary>
    public class FormAvatarComponentImpl : FormAvatarComponent
    {

        /// <summary>
        /// The form avatar component view.
        /// </summary>
        private FormAvatarComponentView m_aAvatarView; // ImageStack, picker control and buttons

        /// <summary>
        /// Initializes a new instance of the <see cref="Galvira.Forms.FormAvatarComponentImpl"/> class.
        /// </summary>
        /// <param name="aPanel">A panel.</param>
        public FormAvatarComponentImpl(FormPanelImpl aPanel) : base(aPanel)
        {

            m_aAvatarView = new FormAvatarComponentView();
            m_aAvatarView.PickImage += PickButton_Click;
            // The enabled state is applied once at creation and again whenever image data or
            // enablement changes.
            SetComponentView(m_aAvatarView, null);
            _UpdateEnabledState();
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a read only view.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has a read only view; otherwise, <c>false</c>.
        /// </value>
        public override bool HasReadOnlyView
        {
            get
            {
                return false;
            }
        }

    
        /// <summary>
        /// Gets the compoent height.
        /// </summary>
        /// <returns></returns>
        public override nfloat GetComponentHeight()
        {
            // Fixed height regardless of the image or width.
            return 160f;
        }


        /// <summary>
        /// Releases the unmanaged resources used by this component and optionally releases the managed resources.
        /// </summary>
        /// <param name="fDisposing">If set to <c>true</c> f disposing.</param>
        protected override void Dispose(bool fDisposing)
        {
            if (m_aAvatarView != null)
            {
                m_aAvatarView.PickImage -= PickButton_Click;
                m_aAvatarView.RemoveFromSuperview();
                m_aAvatarView = null;
            }

            // The view is set to null before base disposal, so handlers that arrive later must not
            // assume it exists.
            m_aAvatarView = null;
            base.Dispose(fDisposing);
        }

        /// <summary>
        /// Raises the image data changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnImageDataChanged(EventArgs e)
        {
            byte[] aData = ImageData;

            if (aData == null)
            {
                // Null data clears the shown picture; otherwise the bytes are decoded into an
                // image for display.
                m_aAvatarView.Image = null;
            }
            else
            {
                m_aAvatarView.Image = new NSImage(NSData.FromArray(aData));
            }

            // The whole form is laid out again, as content changes can affect its arrangement.
            this.Form.Layout();

            // Enablement is refreshed after every image change.
            _UpdateEnabledState();

            base.OnImageDataChanged(e);
        }


        /// <summary>
        /// Raises the placeholder text changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnPlaceholderTextChanged(EventArgs e)
        {
            m_aAvatarView.AvatarPlaceholderText = PlaceholderText;
            base.OnPlaceholderTextChanged(e);
        }

        /// <summary>
        /// Raises the enabled changed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            _UpdateEnabledState();
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Handles the avatar image chooser.
        /// </summary>
        /// <param name="sender">Thwe sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void PickButton_Click(object sender, EventArgs e)
        {

            // image data already set?
            if (ImageData == null)
            {
                IKPictureTaker aPictureTaker = new IKPictureTaker();

                // The picker runs at modal panel level so it stays above the form window.
                aPictureTaker.Level = NSWindowLevel.ModalPanel;

               nint nResult =  aPictureTaker.RunModal();
                // A result below 1 means the picker was cancelled, and nothing changes.
                if(nResult < 1 )
                {
                    return;
                }


                var aNSImage = aPictureTaker.GetOutputImage();

                if (aNSImage == null)
                {
                    return;
                }

                // get actual jpeg bytes;
                var aData = Galvira.Mac.Image.ToJpeg(aNSImage);

                SelectImage(aData.AsStream());

            }
            else
            {
                // remove existing image data
                _DeleteImage();
            }


        }


        /// <summary>
        /// Deletes the image.
        /// </summary>
        private void _DeleteImage()
        {
            ImageData = null;
        }

        /// <summary>
        /// Updates the enabled state.
        /// </summary>
        private void _UpdateEnabledState()
        {
            m_aAvatarView.SetEnabled(EffectiveEnabled);
        }

        /// <summary>
        /// Returns the key view.
        /// </summary>
        /// <returns>The key view.</returns>
        public override NSView GetKeyView()
        {
            return (m_aAvatarView);
        }

        /// <summary>
        /// Sets the next key view.
        /// </summary>
        /// <param name="aView">A view.</param>
        public override void SetNextKeyView(NSView aView)
        {
            m_aAvatarView.NextKeyView = aView;
        }


    }
}
