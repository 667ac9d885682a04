using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Forms
{
	/// <summary>
	/// WPF text without a value, across the panel: a heading or a small explaining text. Its text
	/// is the component's Label.
	/// </summary>
	public class FormStaticTextComponentImpl : FormComponentImpl
	{
		private TextBlock m_aTextBlock;

		public FormStaticTextComponentImpl(FormPanelImpl aPanel)
			: base(aPanel)
		{
			m_aTextBlock = new TextBlock() { TextWrapping = TextWrapping.Wrap };
			SetRow(m_aTextBlock, true);
		}

		public override string Text
		{
			get { return null; }
			set { }
		}

		public override bool IsEmpty
		{
			get { return false; }
		}

		public void SetFont(AppThemeFonts nFont)
		{
			AppTheme.Singleton.SetFont(m_aTextBlock, nFont);
		}

		public void SetFontColor(Brush aBrush)
		{
			m_aTextBlock.Foreground = aBrush;
		}

		protected override void OnLabelChanged(System.EventArgs e)
		{
			m_aTextBlock.Text = Label ?? string.Empty;
			base.OnLabelChanged(e);
		}
	}
}
