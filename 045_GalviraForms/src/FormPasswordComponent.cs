using System;

namespace Galvira.Forms
{
	public abstract class FormPasswordComponent : FormTextBaseComponent
	{
		public FormPasswordComponent(FormPanelImpl aPanel) : base(aPanel)
		{
		}

		/// <summary>
		/// Get or set whether the password should be trimmed before validation
		/// </summary>
		public bool TrimInput {
			get { return m_fTrimInput; }
			set { m_fTrimInput = value; }
		} bool m_fTrimInput = true;

		/// <summary>
		/// Trimming is on by default; turn off TrimInput to validate passwords with their
		/// surrounding whitespace kept.
		/// </summary>
		public override string TrimText(string sText)
		{
			if (!m_fTrimInput || sText == null) return sText;
			return sText.Trim();
		}
	}
}
