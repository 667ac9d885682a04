/*
 * Wraps a Payer for list display and lets callers override the primary text, secondary text and
 * image per entry. The list texts fall back to the payer's own list texts when an override is null
 * or empty. The image has no fallback, so LoadAvatarImage returns null unless an override image is
 * set. IsSpecialTool is only stored here.
 */
using Galvira.FinModel;
using AppKit;
using Galvira.Forms;
using Galvira.FinModelClient;
using CoreGraphics;
using Foundation;

namespace Galvira.BankingForms
{
	public sealed class PayerWrapper
	{
		public PayerWrapper(Payer aPayer)
		{
			m_aPayer = aPayer;
		}

		/// <summary>
		/// The payer given to the constructor, unchanged; PayerComponentImpl reads it back after a
		/// pick.
		/// </summary>
		public Payer Payee
		{
			get
			{
				return m_aPayer;
			}
		}

		public string OverridePrimaryText
		{
			get
			{
				return m_sOverrideTitle;
			}
			set
			{
				m_sOverrideTitle = value;
			}
		}

		public string OverrideSecondaryText
		{
			get
			{
				return m_sOverrideSubTitle;
			}
			set
			{
				m_sOverrideSubTitle = value;
			}
		}

		public NSImage OverrideImage
		{
			get
			{
				return m_aOverrideImage;
			}
			set
			{
				m_aOverrideImage = value;
			}
		}

		public string ListPrimaryText
		{
			get
			{
				if (string.IsNullOrEmpty(m_sOverrideTitle) == false)
					return m_sOverrideTitle;

				return m_aPayer.ListPrimaryText;
			}
		}

		public bool IsSpecialTool
		{
			get
			{
				return m_fIsSpecialTool;
			}
			set
			{
				m_fIsSpecialTool = value;
			}
		}

		public string ListSecondaryText
		{
			get
			{
				if (string.IsNullOrEmpty(m_sOverrideSubTitle) == false)
					return m_sOverrideSubTitle;

				return m_aPayer.ListSecondaryText;
			}
		}

		public NSImage LoadAvatarImage()
		{
			if (m_aOverrideImage != null)
				return m_aOverrideImage;
			
			return null;
		}

		private Payer		m_aPayer;

		private string		m_sOverrideTitle;
		private string		m_sOverrideSubTitle;
		private NSImage		m_aOverrideImage;
		private bool 		m_fIsSpecialTool;
	}
}
