/*
 * Turns a message style into icon, background and text colours read from a theme, once at
 * construction. The colours are then exposed read-only, so a style change needs a new instance.
 */
namespace Galvira.Forms
{
	public class FormMessageStyleConvertor<TColor>
	{
		private FormMessageStyle m_nStyle;

		private Galvira.AppBase.AppThemeImplBase<TColor> m_aTheme;

		private TColor m_aIconColor;

		private TColor m_aBackColor;

		private TColor m_aTextColor;

		public FormMessageStyleConvertor(FormMessageStyle nStyle, Galvira.AppBase.AppThemeImplBase<TColor> aTheme)
		{
			m_nStyle = nStyle;

			m_aTheme = aTheme;

			_SetStyle();
		}

		public TColor IconColor
		{
			get
			{
				return m_aIconColor;
			}
		}

		public TColor TextColor
		{
			get
			{
				return m_aTextColor;
			}
		}

		public TColor BackgroundColor
		{
			get
			{
				return m_aBackColor;
			}
		}

		public FormMessageStyle MessageStyle
		{
			get
			{
				return m_nStyle;
			}
		}

		private void _SetStyle()
		{
			// Each known style reads its three theme colours; any other value falls back to the
			// theme's primary text and panel background colours.
			switch (m_nStyle)
			{
				case FormMessageStyle.Branding:
					m_aIconColor = m_aTheme.ShinyMessageBrandingIconColor;
					m_aBackColor = m_aTheme.ShinyMessageBrandingBackColor;
					m_aTextColor = m_aTheme.ShinyMessageBrandingTextColor;
					break;

				case FormMessageStyle.Info:
					m_aIconColor = m_aTheme.ShinyMessageInfoIconColor;
					m_aBackColor = m_aTheme.ShinyMessageInfoBackColor;
					m_aTextColor = m_aTheme.ShinyMessageInfoTextColor;
					break;

				// No background colour is read here, so BackgroundColor keeps the default value of
				// TColor.
				case FormMessageStyle.None:
					m_aIconColor = m_aTheme.ShinyMessageNoneIconColor;
					m_aTextColor = m_aTheme.ShinyMessageNoneTextColor;
					break;

				case FormMessageStyle.Warn:
					m_aIconColor = m_aTheme.ShinyMessageWarnIconColor;
					m_aBackColor = m_aTheme.ShinyMessageWarnBackColor;
					m_aTextColor = m_aTheme.ShinyMessageWarnTextColor;
					break;
				case FormMessageStyle.Success:
					m_aIconColor = m_aTheme.ShinyMessageSuccessTextColor;
					m_aBackColor = m_aTheme.ShinyMessageSuccessBackColor;
					m_aTextColor = m_aTheme.ShinyMessageSuccessTextColor;
					break;
				case FormMessageStyle.Error:
					m_aIconColor = m_aTheme.ShinyMessageErrorIconColor;
					m_aBackColor = m_aTheme.ShinyMessageErrorBackColor;
					m_aTextColor = m_aTheme.ShinyMessageErrorTextColor;
					break;

				default:
					m_aIconColor = m_aTheme.ShinyColorTextPrimary;
					m_aBackColor = m_aTheme.ShinyColorBackgroundPanel;
					m_aTextColor = m_aTheme.ShinyColorTextPrimary;
					break;
			}

			// When the theme gives no text colour, the icon colour is used for text as well.
			if (m_aTextColor == null)
			{
				m_aTextColor = m_aIconColor;
			}
		}
	}
}
