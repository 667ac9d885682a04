/*
 * Adapts two kinds of Android button to the FormToolbarComponent model: one wraps an ImageButton,
 * the other a MaterialButton with a caption. Each constructor hooks the widget's Click, and each
 * Dispose unhooks it and drops the widget. The protected On...Changed overrides copy the matching
 * base property onto the widget and call the base method. A widget click is reported through
 * OnClick.
 */
using System;
using Android.Widget;
using Android.Views;

namespace Galvira.Forms
{
	//=========================================================================

	public class
		FormToolbarImageComponentImpl :
		FormToolbarComponent
	{
		private ImageButton m_aButton;

		public
			FormToolbarImageComponentImpl(
				FormPanelImpl aForm,
				ImageButton aButton
				)
			/*-----------------------------------------------------------------------*/
			: base(aForm, FormButtonKind.ImageButton)
		{
			m_aButton = aButton;
			m_aButton.Click += Button_Click;
		}

		protected override void
			Dispose(
				bool fDisposing
			)
			/*-----------------------------------------------------------------------*/
		{
			// The null check lets a repeated Dispose skip the detach, because the field is cleared
			// after the first call.
			if (m_aButton != null)
			{
				m_aButton.Click -= Button_Click;
				m_aButton = null;
			}
			base.Dispose(fDisposing);
		}

		protected override void
			OnImageNameChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			// The drawable is resolved from ImageName through the owning form, and the widget is
			// updated before the base handler runs.
			m_aButton.SetImageDrawable(Form.GetDrawable(m_aButton.Context, ImageName));
			base.OnImageNameChanged(e);
		}

		protected override void
			OnHelpTextChanged(
			EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			m_aButton.ContentDescription = HelpText;
			base.OnHelpTextChanged(e);
		}

		protected override void
			OnEnabledChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			m_aButton.Enabled = Enabled;
			base.OnEnabledChanged(e);
		}

		protected override void
			OnVisibleChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			// Hidden buttons use Gone, so they give up their space in the toolbar.
			m_aButton.Visibility = Visible ? ViewStates.Visible : ViewStates.Gone;
			base.OnVisibleChanged(e);
		}

		private void
			Button_Click(
				object sender,
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			// The widget's sender and arguments are dropped; OnClick always receives
			// EventArgs.Empty.
			OnClick(EventArgs.Empty);
		}
	}

	//=========================================================================

	public class
		FormToolbarTextComponentImpl :
		FormToolbarComponent
	{
		private Google.Android.Material.Button.MaterialButton m_aButton;

		public
			FormToolbarTextComponentImpl(
				FormPanelImpl aForm,
				Google.Android.Material.Button.MaterialButton aButton,
				FormButtonKind nButtonKind
				)
			/*-----------------------------------------------------------------------*/
			: base(aForm, nButtonKind)
		{
			m_aButton = aButton;
			m_aButton.Click += Button_Click;

			// The appearance is applied here once for the initial kind; OnKindChanged applies it
			// again whenever Kind changes.
			aForm.ComponentFactoryImpl.SetButtonAppearance(m_aButton, nButtonKind);
		}

		protected override void
			Dispose(
				bool fDisposing
			)
			/*-----------------------------------------------------------------------*/
		{
			if (m_aButton != null)
			{
				m_aButton.Click -= Button_Click;
				m_aButton = null;
			}
			base.Dispose(fDisposing);
		}

		protected override void
			OnKindChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			// Here the base handler runs first, and only then is the appearance set from Kind.
			base.OnKindChanged(e);
			Form.ComponentFactoryImpl.SetButtonAppearance(m_aButton, Kind);
		}

		protected override void
			OnCaptionChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			m_aButton.Text = Caption;
			base.OnCaptionChanged(e);
		}

		protected override void
			OnHelpTextChanged(
			EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			m_aButton.ContentDescription = HelpText;
			base.OnHelpTextChanged(e);
		}

		protected override void
			OnEnabledChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			m_aButton.Enabled = Enabled;
			base.OnEnabledChanged(e);
		}

		protected override void
			OnVisibleChanged(
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			// As with the image button, Gone removes the hidden button from the layout.
			m_aButton.Visibility = Visible ? ViewStates.Visible : ViewStates.Gone;
			base.OnVisibleChanged(e);
		}

		private void
			Button_Click(
				object sender,
				EventArgs e
			)
			/*-----------------------------------------------------------------------*/
		{
			OnClick(EventArgs.Empty);
		}
	}
}
