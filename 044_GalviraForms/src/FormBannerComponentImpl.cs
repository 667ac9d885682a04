/*
 * Displays a banner made of an optional icon, a bold title line and wrapping body text, all on a
 * themed background. A two-column grid places the icon in an auto-width column and stacks the
 * title above the text in a star column. Every part starts collapsed and only takes up space once
 * its property holds a value. Each override updates its WPF control before calling the base
 * handler. Colour names fall back to theme defaults when they are empty, and the whole grid sits
 * inside a padded border that also carries the background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Galvira.AppBase;

namespace Galvira.Forms
{
    public class FormBannerComponentImpl : FormBannerComponent
    {
        /// <summary>
        /// The border owns the banner's background brush. That brush is replaced, not modified,
        /// when BackgroundColorName changes.
        /// </summary>
        private Border                    m_aBorder;

        private Image                     m_aIconImage;
        private TextBlock                 m_aPrimaryTextBlock;
        private TextBlock                 m_aSecondaryTextBlock;

        public FormBannerComponentImpl(FormPanelImpl aPanel) : base(aPanel)
        {
                Grid                      oGrid;
                ColumnDefinition          oColumnDefinition;
                RowDefinition             oRowDefinition;

            oGrid = new Grid();
            oGrid.Focusable = false;

            oColumnDefinition = new ColumnDefinition();
            // Because this column is Auto, a collapsed icon gives it zero width, and the 8-unit
            // icon margin disappears with it, so the text then starts flush at the left padding.
            oColumnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            oGrid.ColumnDefinitions.Add(oColumnDefinition);

            oColumnDefinition = new ColumnDefinition();
            oColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
            oGrid.ColumnDefinitions.Add(oColumnDefinition);

            oRowDefinition = new RowDefinition();
            oRowDefinition.Height = new GridLength(1, GridUnitType.Auto);
            oGrid.RowDefinitions.Add(oRowDefinition);

            oRowDefinition = new RowDefinition();
            oRowDefinition.Height = new GridLength(1, GridUnitType.Auto);
            oGrid.RowDefinitions.Add(oRowDefinition);

            m_aIconImage = new Image();
            m_aIconImage.SnapsToDevicePixels = true;
            m_aIconImage.Stretch = Stretch.Uniform;
            m_aIconImage.Width = 24;
            m_aIconImage.Height = 24;
            m_aIconImage.VerticalAlignment = VerticalAlignment.Center;
            m_aIconImage.HorizontalAlignment = HorizontalAlignment.Left;
            m_aIconImage.Margin = new Thickness(0, 0, 8, 0);
            // The icon starts collapsed and only appears once _UpdateIcon finds a non-empty
            // IconName.
            m_aIconImage.Visibility = Visibility.Collapsed;
            Grid.SetRow(m_aIconImage, 0);
            Grid.SetColumn(m_aIconImage, 0);
            oGrid.Children.Add(m_aIconImage);

            m_aPrimaryTextBlock = new TextBlock();
            m_aPrimaryTextBlock.Margin = new Thickness(0);
            m_aPrimaryTextBlock.MinHeight = 24;
            m_aPrimaryTextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_aPrimaryTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            m_aPrimaryTextBlock.Focusable = true;
            m_aPrimaryTextBlock.Visibility = Visibility.Collapsed;
            m_aPrimaryTextBlock.Foreground = new SolidColorBrush(AppTheme.Singleton.ShinyColorTextPrimary);
            AppTheme.Singleton.SetFont(m_aPrimaryTextBlock, AppThemeFonts.Label);            
            Grid.SetRow(m_aPrimaryTextBlock, 0);
            Grid.SetColumn(m_aPrimaryTextBlock, 1);
            oGrid.Children.Add(m_aPrimaryTextBlock);

            m_aSecondaryTextBlock = new TextBlock();
            m_aSecondaryTextBlock.VerticalAlignment = VerticalAlignment.Center;
            // Only the body text wraps; the title stays on a single line.
            m_aSecondaryTextBlock.TextWrapping = TextWrapping.Wrap;
            m_aSecondaryTextBlock.Focusable = true;
            m_aSecondaryTextBlock.Visibility = Visibility.Collapsed;
            m_aSecondaryTextBlock.Foreground = new SolidColorBrush(AppTheme.Singleton.ShinyColorTextSecondary);
            AppTheme.Singleton.SetFont(m_aSecondaryTextBlock, AppThemeFonts.Text);            
            Grid.SetRow(m_aSecondaryTextBlock, 1);
            Grid.SetColumn(m_aSecondaryTextBlock, 1);
            oGrid.Children.Add(m_aSecondaryTextBlock);

            m_aBorder = new Border();
            m_aBorder.Child = oGrid;
            m_aBorder.Background = new SolidColorBrush(AppTheme.Singleton.ShinyColorBackgroundPanel);
            // The padding leaves 24 units on each side and 16 at the bottom, with no top padding.
            m_aBorder.Padding = new Thickness(24, 0, 24, 16);
            m_aBorder.Margin = new Thickness(0);
            SetRow(m_aBorder, true);            
        }

        /// <summary>
        /// Returns whatever brush the border currently holds. A reference taken before a background
        /// colour change keeps pointing at the old brush.
        /// </summary>
        public Brush Background
        {
            get { return m_aBorder.Background; }
        }

        //=================================================================================================
        // FormComponent Protected Methods
        //-------------------------------------------------------------------------------------------------

        protected override void OnIconNameChanged(EventArgs e)
        {
            // A change to either the icon name or the icon colour rebuilds the whole icon, because
            // the colour is applied when the image source is created.
            _UpdateIcon();
            base.OnIconNameChanged(e);
        }

        protected override void OnIconColorNameChanged(EventArgs e)
        {
            _UpdateIcon();
            base.OnIconColorNameChanged(e);
        }

        protected override void OnTitleChanged(EventArgs e)
        {
            m_aPrimaryTextBlock.Text = Title;
            // Only null collapses the title. An empty string keeps the block visible, where it
            // still takes up its 24-unit minimum height.
            m_aPrimaryTextBlock.Visibility = (Title != null) ? Visibility.Visible : Visibility.Collapsed;
            base.OnTitleChanged(e);
        }

        protected override void OnTitleColorNameChanged(EventArgs e)
        {
            // A null or empty colour name returns to the theme's primary text colour, so clearing
            // the name undoes a custom colour.
            Color oTitleColor = String.IsNullOrEmpty(TitleColorName) ? AppTheme.Singleton.ShinyColorTextPrimary : AppTheme.Singleton.GetColorByName(TitleColorName);
            m_aPrimaryTextBlock.Foreground = new SolidColorBrush(oTitleColor);
            base.OnTitleColorNameChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            m_aSecondaryTextBlock.Text = Text;
            m_aSecondaryTextBlock.Visibility = (Text != null) ? Visibility.Visible : Visibility.Collapsed;
            base.OnTextChanged(e);
        }

        protected override void OnTextColorNameChanged(EventArgs e)
        {
            Color oTextColor = String.IsNullOrEmpty(TextColorName) ? AppTheme.Singleton.ShinyColorTextSecondary : AppTheme.Singleton.GetColorByName(TextColorName);
            m_aSecondaryTextBlock.Foreground = new SolidColorBrush(oTextColor);
            base.OnTextColorNameChanged(e);
        }

        protected override void OnBackgroundColorNameChanged(EventArgs e)
        {
            // A new brush is created on each change, so anything holding the old Background brush
            // does not see the new colour.
            Color oBackgroundColor = String.IsNullOrEmpty(BackgroundColorName) ? AppTheme.Singleton.ShinyColorBackgroundPanel : AppTheme.Singleton.GetColorByName(BackgroundColorName);
            m_aBorder.Background = new SolidColorBrush(oBackgroundColor);
            base.OnBackgroundColorNameChanged(e);
        }

        //=================================================================================================
        // FormComponentImpl Private Methods
        //-------------------------------------------------------------------------------------------------

        private void _UpdateIcon()
        {
                string        sIconName;
                ImageSource   oImageSource;

            // Without an icon colour, the image is used in its own colours. With a colour, the
            // icon is requested at 24 units in that colour, which matches the 24×24 image box.
            sIconName = IconName;
            if (!String.IsNullOrEmpty(sIconName))
            {
                oImageSource = null;
                if (String.IsNullOrEmpty(IconColorName))
                {
                    // Use native color
                    oImageSource = Form.GetImageSource(sIconName);
                }
                else
                {
                    // Use desired color
                    oImageSource = Form.GetIconSource(sIconName, 24, _GetColor(IconColorName));
                }
                
                m_aIconImage.Visibility = Visibility.Visible;            
                m_aIconImage.Source = oImageSource;
            }
            else
            {
                // The Source is cleared as well, so a later change of icon colour without a name
                // shows nothing.
                m_aIconImage.Visibility = Visibility.Collapsed;
                m_aIconImage.Source = null;
            }
        }

        private Color _GetColor(string sColorName)
        {
            return AppTheme.Singleton.GetColorByName(sColorName);
        }
    }
}
