using System;
using AppKit;
using ImageKit;
using CoreGraphics;
using Galvira.AppBase;
using ObjCRuntime;

namespace Galvira.Forms
{
    /// <summary>
    /// Main form mac layout view. A subclass of NSView
    /// </summary>
    public class FormComponentView : NSView
    {
        /// <summary>
        /// The h margin left.
        /// </summary>
        protected const float HMARGINLEFT = 24;

        /// <summary>
        /// The h margin right.
        /// </summary>
        protected const float HMARGINRIGHT = 16;

        /// <summary>
        /// The padding.
        /// </summary>
        protected const float PADDING = 8;

        /// <summary>
        /// The width of the label.
        /// </summary>
        protected const float LABLEWIDTH = 200;

        /// <summary>
        /// The width of the mandatory star
        /// </summary>
        protected const float MANDATORYWIDTH = 18;

        /// <summary>
        /// The left accessory view.
        /// </summary>
        private NSView m_aLeftAccessoryView;

        /// <summary>
        /// The label which shows about the componet.
        /// </summary>
        private NSTextField m_aLabel;

        /// <summary>
        /// The main control view.
        /// </summary>
        private NSView m_aControlView;

        /// <summary>
        /// The alternative view which displays read-only text. If read-only mode is off this controll is 'Hidden'.
        /// </summary>
        private NSView m_aReadOnlyView;

        /// <summary>
        /// The mandatory control button.
        /// </summary>
        private NSButton m_aMandatoryButton;

        /// <summary>
        /// The right accessory view.
        /// </summary>
        private NSView m_aRightAccessoryView;

        /// <summary>
        /// if a label is empty the main control will take the full width.
        /// </summary>
        private bool m_fFullWidthWhenEmptyLabel;


        /// <summary>
        /// True if the read only view is visible and the main control is not visible.
        /// </summary>
        private bool m_fReadOnlyMode = false;

        /// <summary>
        /// The left h margin.
        /// </summary>
        private nfloat m_nLeftHMargin = HMARGINLEFT;

        /// <summary>
        /// The right h margin.
        /// </summary>
        private nfloat m_nRightHMargin = HMARGINRIGHT;

        /// <summary>
        /// The offset position of the left accessory view.
        /// </summary>
        private nfloat m_nLeftControlOffset = 0;

        /// <summary>
        /// The offset position of the right accessory view.
        /// </summary>
        private nfloat m_nRightControlOffset = 0;

        /// <summary>
        /// The top margin.
        /// </summary>
        private nfloat m_nTopMargin = 0;

        /// <summary>
        /// The bottom margin.
        /// </summary>
        private nfloat m_nBottomMargin = 0;

        /// <summary>
        /// should have mandatory button?
        /// </summary>
        private bool m_fHasMandatory = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="Galvira.Forms.FormComponentView"/> class.
        /// </summary>
        /// <param name="aLabel">The label which shows about the componet.</param>
        /// <param name="aControl">The main control view.</param>
        /// <param name="aMandortoryButton">The mandatory control button.</param>
        public FormComponentView(NSTextField aLabel, NSView aControl, NSButton aMandortoryButton = null)
        {
            // The control view is required: it is added as a subview and sized in Layout
            // unconditionally, while label and mandatory button may be null.
            m_aControlView = aControl;
            m_aMandatoryButton = aMandortoryButton;



            // Subviews are added label, control, then marker, so the marker is the topmost of the
            // three when frames overlap.
            m_aLabel = aLabel;
            if (m_aLabel != null)
            {
                AddSubview(m_aLabel);
            }

            AddSubview(m_aControlView);


            if (m_aMandatoryButton != null)
            {
                AddSubview(m_aMandatoryButton);
            }


        }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Galvira.Forms.FormComponentView"/> has a mandatory required button.
        /// </summary>
        /// <value><c>true</c> if has madantory; otherwise, <c>false</c>.</value>
        public bool HasMandatory
        {
            get
            {
                return m_fHasMandatory;
            }
            set
            {
                m_fHasMandatory = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how to draw this component if if there is an empty v label. If this flag true the 
        /// main control will not take the space of the label. This can be usefull if you want to display controls or views
        /// that use the full available width as if they were not on a form. 
        /// </summary>
        /// <value><c>true</c> if the main control should always span the entire panel width; otherwise, <c>false</c> if the label should
        /// reserve a small amount of space even if its empty.
        /// </value>
        public bool FullWidthWhenEmptyLabel
        {
            get
            {
                return m_fFullWidthWhenEmptyLabel;
            }
            set
            {
                m_fFullWidthWhenEmptyLabel = value;
            }
        }


        /// <summary>
        /// Set the view which is displayed in read only mode. Used in conjunction with the <see cref="SetReadOnlyMode"/>.
        /// </summary>
        /// <param name="aReadOnlyView">The object which displays the read only value.</param>
        public void SetReadOnlyView(NSView aReadOnlyView)
        {
            // Replacing the read-only view detaches the previous one first, so at most one
            // read-only view is ever a subview.
            if (m_aReadOnlyView != null)
            {
                m_aReadOnlyView.RemoveFromSuperview();
            }

            m_aReadOnlyView = aReadOnlyView;

            if (m_aReadOnlyView != null)
            {
                AddSubview(m_aReadOnlyView);
            }

            // Re-applies the stored mode so the new view starts hidden or visible to match it,
            // even when it is set after SetReadOnlyMode.
            SetReadOnlyMode(m_fReadOnlyMode);
        }


        /// <summary>
        /// Sets the component to the read only mode or not. In read only mode the main control of the
        /// form component is replaced by another (normally an no ediabled) view which shows just the
        /// value of the control.
        /// </summary>
        /// <param name="fReadOnly">If set to <c>true</c> f read only.</param>
        public void SetReadOnlyMode(bool fReadOnly)
        {
            // The flag is stored even without a read-only view; it takes effect once
            // SetReadOnlyView is called.
            m_fReadOnlyMode = fReadOnly;

            // Without a read-only view the main control is never hidden, so read-only mode is a
            // no-op for visibility.
            if (m_aReadOnlyView == null)
            {
                return;
            }

            m_aReadOnlyView.Hidden = !fReadOnly;
            m_aControlView.Hidden = fReadOnly;

        }


        /// <summary>
        /// Returns the sset read only view. If the component is not in read only mode, this view is hidden.
        /// </summary>
        /// <value>The read only view.</value>
        public NSView ReadOnlyView
        {
            get
            {
                return m_aReadOnlyView;
            }
        }


        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>The label.</value>
        public NSTextField Label
        {
            get
            {
                return m_aLabel;
            }
        }

        /// <summary>
        /// Sets the left accessory view. Appears after the label, before the main control on the left side. 
        /// </summary>
        /// <param name="aLeftControlView">The control view.</param>
        public void SetLeftAccessoryView(NSView aLeftControlView)
        {
            // Same replace pattern as the read-only view: the old accessory is removed from the
            // view before the new one is added.
            if (m_aLeftAccessoryView != null)
            {
                m_aLeftAccessoryView.RemoveFromSuperview();
            }

            m_aLeftAccessoryView = aLeftControlView;

            if (m_aLeftAccessoryView != null)
            {
                AddSubview(m_aLeftAccessoryView);
            }
        }


        /// <summary>
        /// Sets the right accessory view. Use it to show for example a [?] icon. It is placed right to the main control and before
        /// the madantory button on the right side.
        /// </summary>
        /// <param name="aRightControlView">The control view.</param>
        public void SetRightAccessoryView(NSView aRightControlView)
        {
            if (m_aRightAccessoryView != null)
            {
                m_aRightAccessoryView.RemoveFromSuperview();
            }

            m_aRightAccessoryView = aRightControlView;

            if (m_aRightAccessoryView != null)
            {
                AddSubview(m_aRightAccessoryView);
            }
        }


        /// <summary>
        /// Sets the view's horizontal margin.
        /// </summary>
        /// <param name="nLeftHMARGIN"></param>
        /// <param name="nRightHMargin"></param>
        public void SetHMargin(nfloat nLeftHMARGIN, nfloat nRightHMargin)
        {
            m_nLeftHMargin = nLeftHMARGIN;
            m_nRightHMargin = nRightHMargin;
            // Margins and offsets only mark the view for layout; frames change on the next Layout
            // pass.
            NeedsLayout = true;
        }

        /// <summary>
        /// Set the offset for the main control on the left and right. Use it to align the main control with other form component views.
        /// </summary>
        /// <param name="nLeftOffSet">The left position offset.</param>
        /// <param name="nRightOffSet">The righ position offset.</param>
        public void SetControlOffset(nfloat nLeftOffSet, nfloat nRightOffSet)
        {
            m_nLeftControlOffset = nLeftOffSet;
            m_nRightControlOffset = nRightOffSet;
            NeedsLayout = true;
        }


        /// <summary>
        /// Sets the vertical margin for the compoent view.
        /// </summary>
        /// <param name="nTopMargin">Top margin.</param>
        /// <param name="nBottomMargin">Bottom margin.</param>
        public void SetVMargin(nfloat nTopMargin, nfloat nBottomMargin)
        {
            m_nTopMargin = nTopMargin;
            m_nBottomMargin = nBottomMargin;
            NeedsLayout = true;
        }

        /// <summary>
        /// Returns the actual height of the compoent view.
        /// </summary>
        /// <returns>The needed height of the component view.</returns>
        public virtual nfloat GetComponentHeight()
        {
            // Height is the tallest of the visible parts plus the vertical margins, e.g. a 22 high
            // control with a 17 high label and margins 4 and 4 gives 30.
            nfloat nMaxHeight = m_aControlView.Frame.Height;

            void __MaxHeight(nfloat nHigh)
            {
                if (nHigh > nMaxHeight)
                {
                    nMaxHeight = nHigh;
                }

            }

            // ready only mode?
            if (m_fReadOnlyMode && m_aReadOnlyView != null)
            {
                // In read-only mode the read-only view's height replaces the control height rather
                // than being compared with it, so a taller hidden control does not count.
                nMaxHeight = m_aReadOnlyView.Frame.Height;
            }

            // adjust to accessory views and label
            if (m_aRightAccessoryView != null)
            {
                __MaxHeight(m_aRightAccessoryView.Frame.Height);
            }

            if (m_aLeftAccessoryView != null)
            {
                __MaxHeight(m_aLeftAccessoryView.Frame.Height);
            }

            if (m_aLabel != null && m_aLabel.Hidden == false)
            {
                __MaxHeight(m_aLabel.Frame.Height);
            }

            return nMaxHeight + m_nTopMargin + m_nBottomMargin;
        }

        /// <summary>
        /// Returns the control width for the panel without offsets.
        /// </summary>
        /// <returns>The control width.</returns>
        public nfloat GetControlWidth(double nWidth = -1)
        { 
            // A negative width means "use the current bounds", letting callers ask for the control
            // width at a width the view does not have yet.
            if (nWidth < 0)
            { 
                nWidth = Bounds.Width;
            }
            // Unused here; width is the only dimension this calculation depends on.
            nfloat nHeight = Bounds.Height;


            // define lower left origin of the controls, with a respect of its label
            nfloat nX1 = m_nLeftHMargin;
            nfloat nX2 = (nfloat)nWidth - m_nRightHMargin;

            if (m_aLabel != null && m_aLabel.Hidden == false)
            {

                // The label only pushes the control right when it has text or
                // FullWidthWhenEmptyLabel is off, mirroring the rule in Layout.
                if (!(m_fFullWidthWhenEmptyLabel == true && string.IsNullOrEmpty(m_aLabel.StringValue)))
                {
                    // Uses the label's current frame, so the result matches Layout only after the
                    // label has been laid out at least once.
                    nX1 = m_aLabel.Frame.Right + PADDING;
                }
            }



            // left accessory view
            if (m_aLeftAccessoryView != null)
            {
                nX1 = nX1 + m_aLeftAccessoryView.Frame.Width + PADDING;
            }


            // visible mandantory field?
            if (this.HasMandatory)
            {
                // The marker space is reserved whenever HasMandatory is true, even if no mandatory
                // button was passed in, so the control stays aligned with rows that have one.
                nX2 = nX2 - (MANDATORYWIDTH + PADDING);
            }

            // right accessory view
            if (m_aRightAccessoryView != null)
            {
                nX2 = nX2 - m_aRightAccessoryView.Frame.Width - PADDING;
            }


            // Offsets set by SetControlOffset are not applied here. Example: width 600, margins 24
            // and 16, label right edge 224, mandatory on: X1 = 232, X2 = 584 - 26 = 558, result
            // 326.
            return nX2 - nX1;
        }


        /// <summary>
        /// Layouts the component view
        /// </summary>
        public override void Layout()
        {
            base.Layout();

            nfloat nWidth = Bounds.Width;
            // Content height between the margins; children are placed in flipped-free AppKit
            // coordinates, so y grows upward from the bottom margin.
            nfloat nHeight = Bounds.Height - m_nTopMargin - m_nBottomMargin;


            // define lower left origin of the controls, with a respect of its label
            nfloat nX1 = m_nLeftHMargin;
            nfloat nX2 = Bounds.Width - m_nRightHMargin;

            // get the height per line
            nfloat nLineHeight = (nfloat)FormComponentFactoryImpl.DefaultHeight_Textbox;


            if (m_aLabel != null && m_aLabel.Hidden == false)
            {
                // layout label and set padding
                m_aLabel.SizeToFit();
                if (!(m_fFullWidthWhenEmptyLabel == true && string.IsNullOrEmpty(m_aLabel.StringValue)))
                {
                    // The label is top-aligned: its origin is the top of the content area minus
                    // its own height.
                    m_aLabel.Frame = new CGRect(nX1, m_nBottomMargin + nHeight - m_aLabel.Frame.Height , LABLEWIDTH, m_aLabel.Frame.Height);
                    nX1 = m_aLabel.Frame.Right + PADDING;
                }

            }


            // left accessory view
            if (m_aLeftAccessoryView != null)
            {
                // The left accessory is vertically centred within the content area between the
                // margins.
                m_aLeftAccessoryView.Frame = new CGRect(nX1, m_nBottomMargin + (nHeight / 2f) - (m_aLeftAccessoryView.Frame.Height / 2f), m_aLeftAccessoryView.Frame.Width, m_aLeftAccessoryView.Frame.Height);
                nX1 = nX1 + m_aLeftAccessoryView.Frame.Width + PADDING;
            }


            // visible mandantory field?
            if (this.HasMandatory)
            {
                if (m_aMandatoryButton != null)
                {
                    // Centres the marker on the first line: top of content minus one line height,
                    // plus half a line, minus half the button height.
                    m_aMandatoryButton.Frame = new CGRect(nX2 - MANDATORYWIDTH, m_nBottomMargin + nHeight - nLineHeight + nLineHeight / 2 - m_aMandatoryButton.Frame.Height / 2, MANDATORYWIDTH, m_aMandatoryButton.Frame.Height);
                }
                // Space is reserved even when the button is null, as in GetControlWidth.
                nX2 = nX2 - (MANDATORYWIDTH + PADDING);
            }

            // right accessory view
            if (m_aRightAccessoryView != null)
            {
                // This one is centred on the full frame height, not the content area, so unequal
                // top and bottom margins move it off the control's centre line.
                m_aRightAccessoryView.Frame = new CGRect(nX2 - m_aRightAccessoryView.Frame.Width, this.Frame.Height / 2f - m_aRightAccessoryView.Frame.Height / 2, m_aRightAccessoryView.Frame.Width, m_aRightAccessoryView.Frame.Height);
                nX2 = nX2 - m_aRightAccessoryView.Frame.Width - PADDING;
            }


            // define the coords of the main control frame
            nfloat nX = nX1 + m_nLeftControlOffset;
            nfloat nY = m_nBottomMargin;
            // The right offset widens the control past X2 while the left offset shifts its start,
            // so a positive right offset can overlap the right accessory.
            nfloat nCW = m_nRightControlOffset + nX2 - nX;
            nfloat nCH = nHeight;


            // layout the read only view
            if (m_aReadOnlyView != null)
            {
                // The read-only view keeps its own height and is top-aligned, while the main
                // control fills the whole content height.
                m_aReadOnlyView.Frame = new CGRect(nX, m_nBottomMargin + nHeight - m_aReadOnlyView.Frame.Height, nCW, m_aReadOnlyView.Frame.Height);
            }

            // layout the main control view
            if (m_aControlView != null)
            {
                m_aControlView.Frame = new CGRect(nX, nY, nCW, nCH);
            }

        }


    }
}
