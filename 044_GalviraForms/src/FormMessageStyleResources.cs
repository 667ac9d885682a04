/*
 * Turns a FormMessageStyle value into the visual resources a message needs: an optional icon name
 * and tint, text and background brushes, and border settings. The constructor computes every value
 * once, and read-only properties expose them, so a style change means building a new instance. The
 * border settings are the same for every style; only the icon and colour fields change from case
 * to case.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Forms
{
	//===========================================================================
	public class FormMessageStyleResources
	{
		//---------------------------------------------------------------------------
		public FormMessageStyleResources( FormMessageStyle nStyle )
		{
			m_nStyle = nStyle;
			// Every style shares these border values: a zero-width border with 8-unit rounded
			// corners and no border brush, so no outline is drawn unless these lines change.
			m_tBorderThickness = new Thickness();
			m_tBorderCornerRadius = new CornerRadius( 8 );
			m_aBorderBrush = null;

			switch( nStyle )
			{
				// An unrecognised style leaves the icon name and both brushes null and the icon
				// colour at its default value, so callers get no icon and nothing to paint with.
				default:
				break;

				case FormMessageStyle.Default:
				{
					// Default gets no icon name and never sets an icon colour, and its background
					// is transparent so whatever lies behind shows through.
					m_sIconName = null;
					m_aForegroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyColorTextPrimary );
					m_aBackgroundBrush = Brushes.Transparent;
				}
				break;

				case FormMessageStyle.Branding:
				{
					// Branding sets an icon colour but no icon name, so the tint only matters if
					// an icon name is supplied from somewhere else.
					m_sIconName = null;
					m_tIconColor = AppTheme.Singleton.ShinyMessageBrandingIconColor;
					m_aForegroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageBrandingTextColor );
					m_aBackgroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageBrandingBackColor );
				}
				break;

				case FormMessageStyle.Success:
				{
					// Each status style pairs a named status icon with its own theme icon, text
					// and background colours, and each construction creates new SolidColorBrush
					// objects from the theme values current at that moment.
					m_sIconName = "StatusSuccess";
					m_tIconColor = AppTheme.Singleton.ShinyMessageSuccessIconColor;
					m_aForegroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageSuccessTextColor );
					m_aBackgroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageSuccessBackColor );
				}
				break;

				case FormMessageStyle.Info:
				{
					m_sIconName = "StatusInfo";
					m_tIconColor = AppTheme.Singleton.ShinyMessageInfoIconColor;
					m_aForegroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageInfoTextColor );
					m_aBackgroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageInfoBackColor );
				}
				break;

				case FormMessageStyle.Warn:
				{
					m_sIconName = "StatusWarn";
					m_tIconColor = AppTheme.Singleton.ShinyMessageWarnIconColor;
					m_aForegroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageWarnTextColor );
					m_aBackgroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageWarnBackColor );
				}
				break;

				case FormMessageStyle.Error:
				{
					m_sIconName = "StatusFail";
					m_tIconColor = AppTheme.Singleton.ShinyMessageErrorIconColor;
					m_aForegroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageErrorTextColor );
					m_aBackgroundBrush = new SolidColorBrush( AppTheme.Singleton.ShinyMessageErrorBackColor );
				}
				break;
			}
		}
		//---------------------------------------------------------------------------
		public FormMessageStyle Style
		{
			get { return this.m_nStyle; }
		}

		//---------------------------------------------------------------------------
		public Thickness BorderThickness
		{
			get { return this.m_tBorderThickness; }
		}

		//---------------------------------------------------------------------------
		public CornerRadius BorderCornerRadius
		{
			get { return this.m_tBorderCornerRadius; }
		}

		//---------------------------------------------------------------------------
		public Brush BorderBrush
		{
			get { return this.m_aBorderBrush; }
		}

		//---------------------------------------------------------------------------
		public string IconName
		{
			get { return this.m_sIconName; }
		}

		//---------------------------------------------------------------------------
		public Color IconColor
		{
			get { return this.m_tIconColor; }
		}

		//---------------------------------------------------------------------------
		public Brush ForegroundBrush
		{
			get { return this.m_aForegroundBrush; }
		}

		//---------------------------------------------------------------------------
		public Brush BackgroundBrush
		{
			get { return this.m_aBackgroundBrush; }
		}

		//===========================================================================
		private FormMessageStyle m_nStyle;
		private Thickness m_tBorderThickness;
		private CornerRadius m_tBorderCornerRadius;
		/// <summary>
		/// This stays null for every style, so a Border that takes it draws no outline.
		/// </summary>
		private Brush m_aBorderBrush;
		private string m_sIconName;
		private Color m_tIconColor;
		private Brush m_aForegroundBrush;
		private Brush m_aBackgroundBrush;
	}
}
