/*
 * Holds the display state of a notification inside a form panel: icon name, two lines of text and
 * a message style, and raises a change event when any of them is set to a new value. Because it
 * shows output only, it carries no input text and never reports itself as empty.
 */
using System;

namespace Galvira.Forms
{
	public abstract class FormNotificationComponent : FormComponentImpl
	{
		private string m_sIconName;

		private string m_sPrimaryText;

		private string m_sSecondaryText;

		private FormMessageStyle m_nStyle;

		public FormNotificationComponent(FormPanelImpl aPanel)
			: base(aPanel)
		{
		}

		public string IconName
		{
			get
			{
				return m_sIconName;
			}

			set
			{
				if (value != m_sIconName)
				{
					m_sIconName = value;
					OnIconNameChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// An explicit IconName always wins. When it is null or empty, Success, Info, Warn and
		/// Error map to standard status icon names, while None, Branding and any other style return
		/// it unchanged.
		/// </summary>
		public string EffectiveIconName
		{
			get
			{
				string sName = m_sIconName;
				if (m_nStyle != FormMessageStyle.None && string.IsNullOrEmpty(sName))
				{
					switch (m_nStyle)
					{
						case FormMessageStyle.Success:
							sName = "StatusSuccess";
							break;

						case FormMessageStyle.Info:
							sName = "StatusInfo";
							break;

						case FormMessageStyle.Warn:
							sName = "StatusWarn";
							break;

						case FormMessageStyle.Error:
							sName = "StatusFail";
							break;
					}
				}

				return sName;
			}
		}

		public string PrimaryText
		{
			get
			{
				return m_sPrimaryText;
			}

			set
			{
				if (value != m_sPrimaryText)
				{
					m_sPrimaryText = value;
					OnPrimaryTextChanged(EventArgs.Empty);
				}
			}
		}

		public string SecondaryText
		{
			get
			{
				return m_sSecondaryText;
			}

			set
			{
				if (value != m_sSecondaryText)
				{
					m_sSecondaryText = value;
					OnSecondaryTextChanged(EventArgs.Empty);
				}
			}
		}

		public FormMessageStyle NotificationStyle
		{
			get
			{
				return m_nStyle;
			}

			set
			{
				if (value != m_nStyle)
				{
					m_nStyle = value;
					OnStyleChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// A notification has no value of its own, so it always reads as empty text and ignores
		/// writes.
		/// </summary>
		public sealed override string Text
		{
			get
			{
				return string.Empty;
			}

			set
			{
			}
		}

		/// <summary>
		/// Always false, so the base form never treats a notification as an empty field.
		/// </summary>
		public sealed override bool IsEmpty
		{
			get
			{
				return false;
			}
		}

		public event EventHandler IconNameChanged;

		public event EventHandler PrimaryTextChanged;

		public event EventHandler SecondaryTextChanged;

		public event EventHandler StyleChanged;

		protected virtual void OnIconNameChanged(EventArgs e)
		{
			if (IconNameChanged != null) IconNameChanged(this, e);
		}

		protected virtual void OnPrimaryTextChanged(EventArgs e)
		{
			if (PrimaryTextChanged != null) PrimaryTextChanged(this, e);
		}

		protected virtual void OnSecondaryTextChanged(EventArgs e)
		{
			if (SecondaryTextChanged != null) SecondaryTextChanged(this, e);
		}

		protected virtual void OnStyleChanged(EventArgs e)
		{
			if (StyleChanged != null) StyleChanged(this, e);
		}
	}
}
