using System;
#if __MACOS__
using AppKit;
#endif
#if __MACOS__
using CoreGraphics;
#endif
using Galvira.AppBase;
namespace Galvira.Forms
{
    /// <summary>
    /// Represents a multi line button
    /// </summary>
    public abstract class FormActionButtonComponent : FormComponentImpl
    {
        #region Private Variables
        string? m_sIconName;
        string? m_sPrimaryText;
        string? m_sSecondaryText;
        FormMessageStyle m_nStyle;

        #endregion

        #region Constructors

        /// <summary>
        /// Platform-neutral part of the action button; it stores values and raises change events,
        /// and the Mac subclass below does the drawing.
        /// </summary>
        public FormActionButtonComponent(FormPanelImpl aPanel)
            :base(aPanel)
        {
        }
        #endregion
        #region Public Events
        public event EventHandler? Click;

        /// <summary>
        /// Icon Name property has changed
        /// </summary>
        /// <remarks>
        /// New Value is accessible in <see cref="IconName"/>
        /// </remarks>
        public event EventHandler? IconNameChanged;
        public event EventHandler? PrimaryTextChanged;
        public event EventHandler? SecondaryTextChanged;
        public event EventHandler? StyleChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Name of icon to show in button
        /// </summary>
        /// <remarks>
        /// Icon Name must be registered with <see cref="FormsPlugin.SetIcon"/>
        /// before using it in this component
        /// </remarks>
        public virtual string? IconName
        {
            get { return m_sIconName; }
            set 
            {
                // Each setter raises its change event only when the value really differs, so
                // assigning the same value does not cause another layout.
                if (value != m_sIconName)
                {
                    m_sIconName = value;
                    this.OnIconNameChanged(EventArgs.Empty); 
                }
            }
        }

        public virtual string? PrimaryText
        {
            get { return m_sPrimaryText; }
            set 
            {
                if (value != m_sPrimaryText)
                {
                    m_sPrimaryText = value;
                    OnPrimaryTextChanged(EventArgs.Empty);
                }
            }
        }

        public virtual string? SecondaryText
        {
            get { return m_sSecondaryText; }
            set 
            {
                if (value != m_sSecondaryText)
                {
                    m_sSecondaryText = value;
                    OnSecondaryTextChanged(EventArgs.Empty);
                }
            }
        }


        public virtual FormMessageStyle Style 
        {
            get { return m_nStyle; }
            set
            {
                if (value != m_nStyle)
                {
                    m_nStyle = value;
                    OnStyleChanged(EventArgs.Empty);
                }
            }
        }

        public override string? Text
        {
            // This component has no text value; the title and subtitle go through PrimaryText and
            // SecondaryText, and writes to Text are ignored.
            get{ return null; }
            set { }
        }

        /// <summary>
        /// <see cref="FormComponentImpl.IsEmpty"/>
        /// </summary>
        /// <remarks>
        /// Always returns <see cref="false"/>  because <see cref="IconName"/>
        /// is used to display the icon.
        /// </remarks>
        public override bool IsEmpty
        {
            get { return false; }
        }
        #endregion

        #region Event Methods
        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
        protected virtual void OnIconNameChanged(EventArgs e)
        {
            if (IconNameChanged != null)
                IconNameChanged(this, e);
        }

        protected virtual void OnPrimaryTextChanged(EventArgs e)
        {
            if (PrimaryTextChanged != null)
                PrimaryTextChanged(this, e);
        }

        protected virtual void OnSecondaryTextChanged(EventArgs e)
        {
            if (SecondaryTextChanged != null)
                SecondaryTextChanged(this, e);
        }

        protected virtual void OnStyleChanged(EventArgs e)
        {
            if (StyleChanged != null)
                StyleChanged(this, e);
        }
        #endregion
    }

#if __MACOS__
    /// <summary>
    /// Mac Implementation of <see cref="FormActionButtonComponent"/>
    /// </summary>
    public class FormActionButtonComponentImpl : FormActionButtonComponent
    {
        /// <summary>
        /// Nullable because Dispose clears it; overrides called after disposal check it, though the
        /// text handler and GetComponentHeight do not.
        /// </summary>
        private NSButton? m_aButtonView;

        private FormActionButtonView m_aFormActionButtonView;

        #region Constructors
        public FormActionButtonComponentImpl(FormPanelImpl aPanel) 
            : base(aPanel)
        {

            // Creates the NSButton to display
            m_aButtonView = ElementFactory.CreateTextShinyButton(String.Empty, null,100);
            m_aButtonView.Bordered = false;
            m_aFormActionButtonView = new FormActionButtonView();
            // The custom cell replaces the cell the factory created, so the button's drawing and
            // sizing come from FormActionButtonView.
            m_aButtonView.Cell = m_aFormActionButtonView;

            base.SetComponentView(m_aButtonView);

            // Unhooked again in Dispose so a disposed component no longer reacts to clicks.
            m_aButtonView.Activated += ButtonView_Clicked;

        }
        #endregion

        #region FormComponentImpl Overrides
        /// <summary>
        /// <see cref="FormComponentImpl.HasReadOnlyView"/>
        /// </summary>
        /// <remarks>
        /// Always returns false because button is emulation of action component and can never have a read only view
        /// </remarks>
        public override bool HasReadOnlyView
        {
            get { return false; }
        }

        protected override void Dispose(bool fDisposing)
        {
            // The null check lets Dispose run more than once without unhooking or removing the
            // button twice.
            if (m_aButtonView != null)
            {
                m_aButtonView.Activated -= ButtonView_Clicked;
                m_aButtonView.RemoveFromSuperview();
                m_aButtonView = null;
            }

            base.Dispose(fDisposing);
        }
        #endregion

        #region Virtual Event Methods
        protected override void OnEnabledChanged(EventArgs e)
        {
            if (m_aButtonView != null)
            {
                // Follows EffectiveEnabled rather than a local flag, so the button also reflects
                // its parent panel's enabled state.
                m_aButtonView.Enabled = EffectiveEnabled;
            }

            base.OnEnabledChanged(e);
        }


        protected override void OnIconNameChanged(EventArgs e)
        {
            _ = IconName;

            NSImage? aImage = null;
            // A null or empty name clears the icon instead of looking it up.
            if (!String.IsNullOrEmpty(IconName))
            {
                aImage = Form.GetImage(IconName);
            }

            m_aFormActionButtonView.ActionImage = aImage;

            // Image changed so we need to redo the size of the button
            // The following call corrects this
            this.Form.Layout();


            base.OnIconNameChanged(e);
        }

        protected override void OnPrimaryTextChanged(EventArgs e)
        {
           
            m_aButtonView.Title = PrimaryText ?? String.Empty;

            // Text  changed so we need to redo the size of the button
            // The following call corrects this
            this.Form.Layout();

            base.OnPrimaryTextChanged(e);
        }

        protected override void OnSecondaryTextChanged(EventArgs e)
        {
            m_aFormActionButtonView.SubTitle = SecondaryText??String.Empty;

            // Text  changed so we need to redo the size of the button
            // The following call corrects this
            this.Form.Layout();

            base.OnSecondaryTextChanged(e);
        }
        protected override void OnStyleChanged(EventArgs e)
        {
            // The event is raised before the cell restyles, so handlers that read the cell still
            // see the old colours.
            base.OnStyleChanged(e);
            m_aFormActionButtonView.Style = Style;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the height of the form component
        /// </summary>
        /// <returns>
        /// Height of component AND will set the widths of the UI component as well
        /// </returns>
        public override nfloat GetComponentHeight()
        {
            // Returns 0 until a component view exists, so layout can call this early without
            // failing.
            if (this.FormComponentView==null)
                return 0;

            nfloat nControlW = FormComponentView.GetControlWidth(Form.FormView.Frame.Width);
            
            // Width is set first because the cell measures wrapped text against the control width;
            // SizeToFit then sets the height from that width.
            m_aButtonView.SetFrameSize(new CGSize(nControlW, m_aButtonView.Frame.Height));
            
            m_aButtonView.SizeToFit();
 
            // SizeToFit may also change the width, so the control width is put back while the
            // fitted height is kept.
            m_aButtonView.SetFrameSize(new CGSize(nControlW, (nfloat)m_aButtonView.Frame.Height));

            return m_aButtonView.Frame.Height;
        }
        #endregion

        #region Event Handlers

        private void ButtonView_Clicked(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        #endregion

    }
#endif
}
