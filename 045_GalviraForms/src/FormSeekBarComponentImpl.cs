using AppKit;
using CoreGraphics;
using Galvira.Forms.Extension;
using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Implementation of seek bar for Mac
    /// </summary>
    public class FormSeekBarComponentImpl : FormSeekBarComponent
    {
        /// <summary>
        /// Stored Seek bar
        /// </summary>
        private NSSlider m_aSeekBar;

        #region Constructor
        /// <summary>
        /// Creates instance
        /// </summary>
        public FormSeekBarComponentImpl(FormPanelImpl aPanel) : base(aPanel)
        {
            m_aSeekBar = new NSSlider();
            // The slider range is copied from the component here and again in OnRangeChanged;
            // without the second copy, a later range change would not reach the control.
            m_aSeekBar.MinValue = MinValue;
            m_aSeekBar.MaxValue = MaxValue;
            SetComponentView(m_aSeekBar, null, null, null);

            SetAccessibilty();
            // The handler is attached last so setup in the constructor does not trigger value
            // updates.
            m_aSeekBar.Activated += Slider_ValueChanged;

        }
        #endregion
        protected override void Dispose(bool fDisposing)
        {
            if(m_aSeekBar != null)
            {
                m_aSeekBar.Activated -= Slider_ValueChanged;
            }
            base.Dispose(fDisposing);
        }
        /// <summary>
        /// Mac provide editable control.
        /// </summary>
        public override bool HasReadOnlyView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set visual attributes.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            m_aSeekBar.Enabled = EffectiveEnabled;
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Returns calculated height.
        /// </summary>
        public override nfloat GetComponentHeight()
        {
            m_aSeekBar.SizeToFit();
            return m_aSeekBar.Frame.Height;
        }

        /// <summary>
        /// Returns Seek bar control.
        /// </summary>
        public override NSView GetControl()
        {
            return m_aSeekBar;
        }

        /// <summary>
        /// Register localized values.
        /// </summary>
        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }

        #region OnRangeChanged

        /// <summary>
        /// Layout when <see cref="FormSeekBarComponentImpl.Range"/> is changed.
        /// </summary>
        protected override void OnRangeChanged(EventArgs e)
        {
            m_aSeekBar.MinValue = MinValue;
            m_aSeekBar.MaxValue = MaxValue;
            base.OnRangeChanged(e);
        }
        #endregion

        #region OnIncrementChanged

        /// <summary>
        /// Layout when <see cref="FormSeekBarComponentImpl.Increment"/> is changed.
        /// </summary>
        protected override void OnIncrementChanged(EventArgs e)
        {
            // Increment maps to the alternate increment step of the slider.
            m_aSeekBar.AltIncrementValue = Increment;
            base.OnIncrementChanged(e);
        }
        #endregion

        #region OnValueChanged

        /// <summary>
        /// Layout when <see cref="FormSeekBarComponentImpl.Value"/> is changed.
        /// </summary>
        protected override void OnValueChanged(EventArgs e)
        {
            // Pushing Value back into the slider can echo a user change; the Activated handler
            // writes only the value it has just read.
            m_aSeekBar.DoubleValue = Value;
            base.OnValueChanged(e);

        }
        #endregion

        #region UpdateValue
        /// <summary>
        /// Takes the value from the slider.
        /// </summary>
        private void Slider_ValueChanged(object sender, EventArgs arg)
        {
            // The slider's double value is truncated to an int, so 4.9 becomes 4.
            Value = (int)m_aSeekBar.DoubleValue;
        }
        #endregion
    }
}
