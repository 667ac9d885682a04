/*
 * Backs one toolbar button with a WPF Button and keeps it in step with the component's state: each
 * caption, help text, enabled, visible or kind change handler copies the new value onto the button
 * before calling the base handler. Button clicks are forwarded as the component's own Click
 * through OnClick.
 */
namespace Galvira.Forms;

using System;
using System.Windows;
using System.Windows.Controls;

//====================================================================

public class FormToolbarComponentImpl : FormToolbarComponent
{
	public FormToolbarComponentImpl(FormPanelImpl aPanel, FormButtonKind nKind) : base(aPanel, nKind)
	{
		m_aButton = new Button();
		m_aButton.MinWidth = 88;
		m_aButton.Height = 24;
		m_aButton.Click += Button_Click;

		// Only the accented kind is styled here; other kinds keep the button's default look until
		// Kind changes.
		if (nKind == FormButtonKind.AccentedTextButton)
		{
			_SetButtonStyle();
		}
	}

	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			if (m_aButton != null)
			{
				m_aButton.Click -= Button_Click;
				// Once cleared, ToolbarElement returns null.
				m_aButton = null;
			}
		}

		base.Dispose(bDisposing);
	}

	internal FrameworkElement ToolbarElement
	{
		get
		{
			return m_aButton;
		}
	}

	protected override void OnKindChanged(EventArgs e)
	{
		_SetButtonStyle();
		base.OnKindChanged(e);
	}

	protected override void OnCaptionChanged(EventArgs e)
	{
		m_aButton.Content = Caption;
		base.OnCaptionChanged(e);
	}

	protected override void OnHelpTextChanged(EventArgs e)
	{
		m_aButton.ToolTip = HelpText;
		base.OnHelpTextChanged(e);
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		m_aButton.IsEnabled = Enabled;
		base.OnEnabledChanged(e);
	}

	protected override void OnVisibleChanged(EventArgs e)
	{
		// Collapsed rather than Hidden, so a hidden button gives up its space in the toolbar.
		m_aButton.Visibility = (Visible ? Visibility.Visible : Visibility.Collapsed);
		base.OnVisibleChanged(e);
	}

	private void Button_Click(object sender, RoutedEventArgs e)
	{
		OnClick(EventArgs.Empty);
	}

	private void _SetButtonStyle()
	{
		if (Kind == FormButtonKind.AccentedTextButton)
		{
			m_aButton.Style = Form.GetStyle("ShinyAccentButtonStyle");
		}
		else
		{
			m_aButton.Style = Form.GetStyle(typeof(Button));
		}
	}

	private Button m_aButton;
};
