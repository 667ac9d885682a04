/*
 * Shows the selector's image items in a WPF ComboBox and keeps the combo box selection and
 * SelectedImageItem in step in both directions. When the selector is not mandatory, the list is
 * rebuilt with NoChoiceItem at index 0, and that index stands for a null selection. Changes to the
 * items, the mandatory flag or the null choice all rebuild the list through _ReloadComboBox. The
 * m_fSelecting flag keeps a selection made in the combo box from being written back to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvira.Forms
{
	public class FormImageSelectorComponentImpl : FormImageSelectorComponent
	{	
		public FormImageSelectorComponentImpl(FormPanelImpl aPanel) : base(aPanel)
		{
			m_aComboBox = new ComboBox();
			m_aComboBox.ItemTemplate = aPanel.GetDataTemplate("FormImageSelectorItemTemplate");
			m_aComboBox.ItemContainerStyle = aPanel.GetStyle("FormImageSelectorItemStyle");
			m_aComboBox.SelectionChanged += ComboBox_SelectionChanged;
			this.SetControl(m_aComboBox, VerticalAlignment.Center, null);
		}

		//*********************************
		protected override void Dispose(bool fDisposing)
		//*********************************
		{
			if (fDisposing && m_aComboBox != null)
			{
				m_aComboBox.SelectionChanged -= ComboBox_SelectionChanged;
				m_aComboBox = null;
			}	
			base.Dispose(fDisposing);
		}

		//**********************************************
		protected override void OnSelectedImageChanged(EventArgs e)
		//**********************************************
		{		
			// Skipped while ComboBox_SelectionChanged is copying the user's choice, so that update
			// does not loop back into the combo box.
			if (!m_fSelecting)
			{
				if (Mandatory == false && this.SelectedImageItem == null)
				{
					// For an optional selector, a null item maps to the leading no-choice entry.
					m_aComboBox.SelectedIndex = 0;
				}
				else
				{
					m_aComboBox.SelectedItem = this.SelectedImageItem;  		
				}
			}	
			base.OnSelectedImageChanged(e);
        }

		//**********************************************
		protected override void OnEnabledChanged(EventArgs e)
		//**********************************************
		{
			m_aComboBox.IsEnabled = EffectiveEnabled;
			base.OnEnabledChanged(e);
        }

		//**********************************************
		protected override void OnMandatoryChanged(EventArgs e)
		//**********************************************
		{
			_ReloadComboBox();
			base.OnMandatoryChanged(e);
		}

		//**********************************************
		protected override void OnNullChoiceChanged(EventArgs e)
		//**********************************************
		{
			_ReloadComboBox();
			base.OnNullChoiceChanged(e);
		}

		//**********************************************
		protected override void OnImagesChanged(EventArgs e)
		//**********************************************
		{
			_ReloadComboBox();
			base.OnImagesChanged(e);
		}

		//**********************************************
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		//**********************************************
		{
			m_fSelecting = true;
			// Index 0 is the no-choice entry only in a non-mandatory list; in a mandatory list it
			// is a real image.
			if (Mandatory == false && m_aComboBox.SelectedIndex == 0)
			{
				this.SelectedImageItem = null;  		
			}
			else
			{
				this.SelectedImageItem = (FormImageSelectorItem)m_aComboBox.SelectedItem;  		
			}
			m_fSelecting = false;
		}

		//**********************************************
		private void _ReloadComboBox()
		//**********************************************
		{
			if (Mandatory)
			{
				m_aComboBox.ItemsSource = this.ImageItems;
				m_aComboBox.SelectedItem = this.SelectedImageItem;
			}
			else
			{
				FormImageSelectorItem[] vItems = this.ImageItems;
				int nItems = vItems.Length;
				// One extra slot holds the no-choice entry: e.g. three images give four items,
				// with the images at indices 1 to 3.
				FormImageSelectorItem[] vNullableItems = new FormImageSelectorItem[nItems+1];
				vNullableItems[0] = NoChoiceItem;
				Array.Copy(vItems, 0, vNullableItems, 1, nItems);

				m_aComboBox.ItemsSource = vNullableItems;
				if (SelectedImageItem == null)
				{
					m_aComboBox.SelectedIndex = 0;  
				}
				else
				{
					m_aComboBox.SelectedItem = this.SelectedImageItem;
				}
			}
		}

		
		private ComboBox m_aComboBox;
		/// <summary>
		/// True only while ComboBox_SelectionChanged runs.
		/// </summary>
		private bool m_fSelecting;
	}
}
