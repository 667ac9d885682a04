/*
 * Chooses a message style's icon, background and text colours from a theme once, at construction,
 * and exposes them as read-only properties. Info, Warn, Success and Error each map to their own
 * theme colours. Any other style falls back to the theme's primary text colour for icon and text
 * and its panel background colour.
 */
using Galvira.Forms;
using Galvira.AppBase;

namespace Galvira.Forms
{
	public class FormMessageStyleConvertor<TColor>
	{
		private FormMessageStyle m_nStyle;
		private AppThemeImplBase<TColor> m_aTheme;
		private TColor m_aIconColor;
		private TColor m_aBackColor;
		private TColor m_aTextColor;

		public FormMessageStyleConvertor(FormMessageStyle nStyle, AppThemeImplBase<TColor> aTheme)
		{
			m_nStyle = nStyle;
			m_aTheme = aTheme;
			this._SetStyle();
		}

		public TColor IconColor
		{
			get
			{ return m_aIconColor; }
		}
		public TColor TextColor
		{
			get
			{ return m_aTextColor; }
		}
		public TColor BackgroundColor
		{
			get
			{  return m_aBackColor; }
		}

		public FormMessageStyle MessageStyle
		{
			get
			{ return m_nStyle; }
		}
		private void _SetStyle()
		{
			switch (m_nStyle)
			{
				case FormMessageStyle.Info:
					m_aIconColor = m_aTheme.ShinyColorIconInfo;
					m_aBackColor = m_aTheme.ShinyMessageInfoBackColor;
					m_aTextColor = m_aTheme.ShinyMessageInfoTextColor;
					break;
				case FormMessageStyle.Warn:
					m_aIconColor = m_aTheme.ShinyColorIconWarn;
					m_aBackColor = m_aTheme.ShinyMessageWarnBackColor;
					m_aTextColor = m_aTheme.ShinyMessageWarnTextColor;
					break;
				case FormMessageStyle.Success:
					m_aIconColor = m_aTheme.ShinyColorIconSuccess;
					m_aBackColor = m_aTheme.ShinyMessageSuccessBackColor;
					m_aTextColor = m_aTheme.ShinyMessageSuccessTextColor;
					break;
				case FormMessageStyle.Error:
					m_aIconColor = m_aTheme.ShinyColorIconError;
					m_aBackColor = m_aTheme.ShinyMessageErrorBackColor;
					m_aTextColor = m_aTheme.ShinyMessageErrorTextColor;
					break;
				default:
					m_aIconColor = m_aTheme.ShinyColorTextPrimary;
					m_aBackColor = m_aTheme.ShinyColorBackgroundPanel;
					m_aTextColor = m_aTheme.ShinyColorTextPrimary;
					break;
			}

			// When the theme gives a style no text colour, the icon colour is used instead, so
			// TextColor is set whenever the icon colour is.
			if (m_aTextColor == null)
				m_aTextColor = m_aIconColor;
		}
	}
}
