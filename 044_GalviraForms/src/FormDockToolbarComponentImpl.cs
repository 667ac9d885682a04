/*
 * Creates a 24x24 styled WPF button that holds an 18-pixel image, for use on a docked form
 * toolbar, and keeps it in step with the base toolbar component. Each overridden change hook
 * copies the new value onto the button (icon, automation name, tooltip, enabled state, visibility)
 * and then calls the base hook. Clicks go to the base OnClick. The button is exposed through
 * ToolbarElement so a container can host it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;
using Galvira.AppBase;
using Galvira.Windows;

namespace Galvira.Forms
{
    public class FormDockToolbarComponentImpl : FormToolbarComponent
    {
        private Button m_aButton;
        private System.Windows.Controls.Image m_aImage;

        /// <summary>
        /// Used both for the image element's box and as the icon size requested in
        /// OnImageNameChanged, so the fetched icon matches its box.
        /// </summary>
        private const int IMAGESIZE = 18;

        public FormDockToolbarComponentImpl(FormPanelImpl aPanel, FormButtonKind nKind)
            : base(aPanel, nKind)
        {
            // Prepare image
            m_aImage = new System.Windows.Controls.Image();
            m_aImage.Width  = IMAGESIZE;
            m_aImage.Height = IMAGESIZE;
            // Uniform keeps the icon's aspect ratio inside the 18x18 box.
            m_aImage.Stretch = Stretch.Uniform;

            // Prepare button
            m_aButton = new Button();

            // The fixed 24-pixel size leaves 6 pixels beyond the 18-pixel image in each direction.
            m_aButton.Width  = 24;
            m_aButton.Height = 24;
            m_aButton.Style = aPanel.GetStyle("FormDockButtonStyle");

            m_aButton.Content = m_aImage;
            m_aButton.Click += new RoutedEventHandler(Button_Click);         
        }

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                if (m_aButton != null)
                {
                    // A freshly created delegate with the same target and method compares equal,
                    // so this removes the handler added in the constructor.
                    m_aButton.Click -= new RoutedEventHandler(Button_Click);
                    m_aButton = null;
                }
                m_aImage = null;
            }

            base.Dispose(fDisposing);
        }

        /// <summary>
        /// Returns null once Dispose(true) has cleared the button.
        /// </summary>
        internal FrameworkElement ToolbarElement
        {
            get
            {
                return (FrameworkElement)m_aButton;
            }
        }

        #region PROPERTIES

        protected override void OnKindChanged(EventArgs e)
        {            
            base.OnKindChanged(e);
        }

        protected override void OnImageNameChanged(EventArgs e)
        {
            ImageSource aSource = null;
            // The icon is tinted with this named theme color and requested at IMAGESIZE.
            System.Windows.Media.Color aColor = AppThemeImpl.Singleton.GetColorByName("ShinyColorTextPanelFrame");

            aSource = this.Form.GetIconSource(this.ImageName, IMAGESIZE, aColor);

            m_aImage.Source = aSource;
            
            base.OnImageNameChanged(e);
        }

        protected override void OnCaptionChanged(EventArgs e)
        {
            // The button shows only an image, so the caption is set as its automation name.
            System.Windows.Automation.AutomationProperties.SetName(m_aButton, this.Caption);
            base.OnCaptionChanged(e);
        }

        protected override void OnHelpTextChanged(EventArgs e)
        {
            m_aButton.ToolTip = this.HelpText;
            base.OnHelpTextChanged(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            m_aButton.IsEnabled = this.Enabled;
            base.OnEnabledChanged(e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Collapsed rather than Hidden, so a hidden button takes no space in the toolbar.
            m_aButton.Visibility = this.Visible ? Visibility.Visible : Visibility.Collapsed;
            base.OnVisibleChanged(e);
        }

        #endregion // PROPERTIES

        #region EVENTS

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender and routed arguments are dropped, and the base receives EventArgs.Empty.
            OnClick(EventArgs.Empty);
        }

        #endregion //EVENTS
    }
}
