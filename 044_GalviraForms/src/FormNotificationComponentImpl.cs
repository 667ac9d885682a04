/*
 * Builds the on-screen view for a form notification: a padded, rounded Border holding a grid with
 * an optional icon on the left, a primary line of text beside it and a wrapping secondary line
 * beneath. Overridden change hooks keep that view in step with the base component's icon name,
 * texts and style, then pass each change on to the base. _UpdateStyle rebuilds a
 * FormMessageStyleResources for the current style, and it must run before _UpdateIcon, which reads
 * that object's icon colour for non-default styles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Forms
{
	//===========================================================================
	public class FormNotificationComponentImpl : FormNotificationComponent
	{
		//---------------------------------------------------------------------------
		public FormNotificationComponentImpl( FormPanelImpl aPanel ) : base( aPanel )
		{
			//--- Layout 
			Grid aGrid = new Grid();
			aGrid.Focusable = false;

			ColumnDefinition aIconCol = new ColumnDefinition();
			// The Auto column sizes itself to the icon, which is 24 wide plus an 8 right margin,
			// so 32 when shown and 0 when collapsed; the star column gives the texts all the
			// remaining width.
			aIconCol.Width = new GridLength( 1, GridUnitType.Auto );
			ColumnDefinition aValueCol = new ColumnDefinition();
			aValueCol.Width = new GridLength( 1, GridUnitType.Star );
			aGrid.ColumnDefinitions.Add( aIconCol );
			aGrid.ColumnDefinitions.Add( aValueCol );

			RowDefinition aFirstRow = new RowDefinition();
			aFirstRow.Height = new GridLength( 1, GridUnitType.Auto );
			RowDefinition aSecondRow = new RowDefinition();
			aSecondRow.Height = new GridLength( 1, GridUnitType.Auto );
			aGrid.RowDefinitions.Add( aFirstRow );
			aGrid.RowDefinitions.Add( aSecondRow );

			// Icon
			m_aIconImage = new Image();
			m_aIconImage.SnapsToDevicePixels = true;
			m_aIconImage.Stretch = Stretch.Uniform;
			m_aIconImage.Width = 24;
			m_aIconImage.Height = 24;
			m_aIconImage.VerticalAlignment = VerticalAlignment.Center;
			m_aIconImage.HorizontalAlignment = HorizontalAlignment.Left;
			m_aIconImage.Margin = new Thickness( 0, 0, 8, 0 );
			// The icon starts collapsed, and _UpdateIcon shows it only once a non-empty icon name
			// is in effect.
			m_aIconImage.Visibility = Visibility.Collapsed;

			Grid.SetRow( m_aIconImage, 0 );
			Grid.SetColumn( m_aIconImage, 0 );
			aGrid.Children.Add( m_aIconImage );

			// Text
			m_aPrimaryTextBlock = new TextBlock();
			m_aPrimaryTextBlock.Margin = new Thickness( 0 );
			// MinHeight matches the 24-unit icon, so a single primary line sits level with the
			// icon.
			m_aPrimaryTextBlock.MinHeight = 24;
			m_aPrimaryTextBlock.VerticalAlignment = VerticalAlignment.Center;
			m_aPrimaryTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
			m_aPrimaryTextBlock.Focusable = true;
			m_aPrimaryTextBlock.Visibility = Visibility.Collapsed;
			AppTheme.Singleton.SetFont( m_aPrimaryTextBlock, AppThemeFonts.Label );

			Grid.SetRow( m_aPrimaryTextBlock, 0 );
			Grid.SetColumn( m_aPrimaryTextBlock, 1 );
			aGrid.Children.Add( m_aPrimaryTextBlock );

			m_aSecondaryTextBlock = new TextBlock();
			m_aSecondaryTextBlock.VerticalAlignment = VerticalAlignment.Center;
			m_aSecondaryTextBlock.TextWrapping = TextWrapping.Wrap;
			m_aSecondaryTextBlock.Focusable = true;
			m_aSecondaryTextBlock.Visibility = Visibility.Collapsed;
			AppTheme.Singleton.SetFont( m_aSecondaryTextBlock, AppThemeFonts.LabelSmall );

			// Row 1, column 1 puts the secondary text under the primary text, aligned with it, and
			// leaves the cell under the icon empty.
			Grid.SetRow( m_aSecondaryTextBlock, 1 );
			Grid.SetColumn( m_aSecondaryTextBlock, 1 );
			aGrid.Children.Add( m_aSecondaryTextBlock );

			// Border
			m_aBorder = new Border();
			m_aBorder.Child = aGrid;
			m_aBorder.Padding = new Thickness( 8, 8, 8, 8 );
			m_aBorder.Margin = new Thickness( 24, 12, 24, 12 );

			// The order matters because _UpdateIcon reads m_aMsgStyle, which only _UpdateStyle
			// assigns; if these calls were swapped, a non-default style with a non-empty icon name
			// would dereference a null field.
			_UpdateStyle();
			_UpdateIcon();

			// Passes the finished border to the base class's SetRow as this component's content.
			SetRow( m_aBorder, true );
		}

		//---------------------------------------------------------------------------
		protected override void OnIconNameChanged( EventArgs e )
		{
			_UpdateIcon();
			base.OnIconNameChanged( e );
		}

		//---------------------------------------------------------------------------
		protected override void OnPrimaryTextChanged( EventArgs e )
		{
			m_aPrimaryTextBlock.Text = this.PrimaryText;
			// Only null hides the line; an empty string leaves it visible but blank, and it still
			// takes its 24-unit minimum height.
			m_aPrimaryTextBlock.Visibility = (this.PrimaryText != null) ? Visibility.Visible : Visibility.Collapsed;
			base.OnPrimaryTextChanged( e );
		}

		//---------------------------------------------------------------------------
		protected override void OnSecondaryTextChanged( EventArgs e )
		{
			m_aSecondaryTextBlock.Text = this.SecondaryText;
			m_aSecondaryTextBlock.Visibility = (this.SecondaryText != null) ? Visibility.Visible : Visibility.Collapsed;
			base.OnSecondaryTextChanged( e );
		}

		//---------------------------------------------------------------------------
		protected override void OnStyleChanged( EventArgs e )
		{
			_UpdateStyle();
			// A new style changes the icon's tint, so the icon is rebuilt right after the new
			// style resources exist.
			_UpdateIcon();
			base.OnStyleChanged( e );
		}

		//---------------------------------------------------------------------------
		private void _UpdateIcon()
		{
			string sIconName = this.EffectiveIconName;
			if( !string.IsNullOrEmpty( sIconName ) )
			{
				ImageSource aImageSource = null;
				// Default style loads the image as it is, while any other style asks for a 24-unit
				// icon tinted with that style's icon colour.
				if( this.NotificationStyle == FormMessageStyle.Default )
				{
					aImageSource = Form.GetImageSource( sIconName );
				}
				else
				{
					aImageSource = Form.GetIconSource( sIconName, 24, m_aMsgStyle.IconColor );
				}

				m_aIconImage.Visibility = Visibility.Visible;
				m_aIconImage.Source = aImageSource;
			}
			else
			{
				// A null or empty name collapses the icon, which also shrinks its Auto column to
				// zero, and clears the old image source.
				m_aIconImage.Visibility = Visibility.Collapsed;
				m_aIconImage.Source = null;
			}
		}

		//---------------------------------------------------------------------------
		private void _UpdateStyle()
		{
			m_aMsgStyle = new FormMessageStyleResources( this.NotificationStyle );

			// When Default style is specified, use the theme brushes that are specifically 
			// defined to be used for Forms. This allows the Form to simply inherit its style. 
			//
			if( this.NotificationStyle == FormMessageStyle.Default )
			{
				m_aPrimaryTextBlock.Foreground = new SolidColorBrush( AppTheme.Singleton.ShinyColorTextPrimary );
				m_aSecondaryTextBlock.Foreground = new SolidColorBrush( AppTheme.Singleton.ShinyColorTextSecondary );
				m_aBorder.Background = new SolidColorBrush( AppTheme.Singleton.ShinyColorBackgroundPanel );
			}
			else
			{
				// Non-default styles use one foreground brush for both text lines, so primary and
				// secondary text share a colour; for an unrecognised style these brushes are null.
				m_aPrimaryTextBlock.Foreground = m_aMsgStyle.ForegroundBrush;
				m_aSecondaryTextBlock.Foreground = m_aMsgStyle.ForegroundBrush;
				m_aBorder.Background = m_aMsgStyle.BackgroundBrush;
			}

			// Every style takes its border settings from the resources, which gives zero
			// thickness, radius 8 and no brush as they are built there.
			m_aBorder.BorderThickness = m_aMsgStyle.BorderThickness;
			m_aBorder.CornerRadius = m_aMsgStyle.BorderCornerRadius;
			m_aBorder.BorderBrush = m_aMsgStyle.BorderBrush;
		}

		//---------------------------------------------------------------------------
		private Border m_aBorder;
		private Image m_aIconImage;
		private TextBlock m_aPrimaryTextBlock;
		private TextBlock m_aSecondaryTextBlock;
		/// <summary>
		/// Each _UpdateStyle call replaces this; it is null until the constructor's first call to
		/// _UpdateStyle.
		/// </summary>
		private FormMessageStyleResources m_aMsgStyle;
	}
}
