using System;

using AppKit;

using Galvira.Forms;
using Galvira.AppBase;
using CoreGraphics;
using Galvira.FinModel;
using Foundation;
using System.Timers;
using Galvira.Mac;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Popup list of category icons. When the component is not mandatory, menu item 0 is the "no
	/// choice" entry, and every icon index shifts by one.
	/// </summary>
	public class CategoryIconSelectorComponentImpl : CategoryIconSelectorComponent
	{
		#region Members

		//The dropdown box
		private NSPopUpButton m_aCombo;

		//button for the warning icon
		private NSButton m_aMandatoryButton;

		private TextFieldImage m_aReadOnlyView;

		//The default icon
		private NSImage m_aDefaultImage;

		//The default string
		private string m_sDefaultString;

		#endregion

		#region Constructors

		public CategoryIconSelectorComponentImpl(FormPanelImpl aPanel)
			: base(aPanel)
		{
			// The default image and text stand for a missing selection. They are used only when
			// the component is not mandatory.
			this.m_aDefaultImage = FinModelImages.GetCategory18px(
			   FormIconsSourceCollection.Singleton,
			   "default",
			   AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);
			// This string must stay the same as the title of menu item 0 built in _CreateItems.
			this.m_sDefaultString = Txt.Get("CategoryIconSelectorComponent_NoChoice");

			this.m_aCombo = FormComponentFactoryImpl.CreateNSPopUpButton();
			// With PullsDown false the button shows the selected item as its title, which acts
			// like a combo box.
			this.m_aCombo.PullsDown = false;

			// setup mand button and target
			this.m_aMandatoryButton = this.CreateMandatoryButton();

			m_aReadOnlyView = ElementFactory.CreateImageTextField();
			m_aReadOnlyView.Bezeled = false;

			// setup visual
			this.SetComponentView(this.m_aCombo, this.m_aMandatoryButton, null, this.m_aReadOnlyView);

			// setup mandatory
			this.SetUpMandatoryButton(this.m_aMandatoryButton);

			// handle combo box selection
			this.m_aCombo.Activated += Combo_ItemSelected;

			this.SetAccessibilty();
		}

		#endregion

		public override void SetReadOnlyValue(NSView aReadOnly)
		{
			// Get category icon
			CategoryIcon aCategoryIcon = this.SelectedIcon;

			// if no icon, show default icon
			if (aCategoryIcon == null)
			{
				// check if mand component or not
				if (!this.Mandatory)
				{
					// A component that is not mandatory shows the "no choice" entry when nothing
					// is selected.
					this.m_aReadOnlyView.StringValue = m_sDefaultString;
					this.m_aReadOnlyView.LeftImage = this.m_aDefaultImage;
				}
				else
				{
					// set category to empty
					this.m_aReadOnlyView.StringValue = string.Empty;
					// A mandatory component with no selection shows an empty value, so the
					// mandatory indicator is what the user sees.
					this.m_aReadOnlyView.LeftImage = null;
				}
				return;
			}

			// Set category name
			this.m_aReadOnlyView.StringValue = aCategoryIcon.CategoryName ?? String.Empty;


			//Else if category is selected show corresponding icon
			this.m_aReadOnlyView.LeftImage =
				FinModelImages.GetCategory18px(
					FormIconsSourceCollection.Singleton,
					aCategoryIcon.IconName,
					AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);
		}


		/// <summary>
		/// Everything controls that is need to be clean up.
		/// </summary>
		/// <param name="fDisposing"></param>
		protected override void Dispose(bool fDisposing)
		{
			// check release
			if (this.m_aCombo != null)
			{
				this.m_aCombo.Activated -= this.Combo_ItemSelected;
			}

			// call base impl
			base.Dispose(fDisposing);
		}

		/// <summary>
		/// Get the actual platform combo box.
		/// </summary>
		/// <returns></returns>
		public override NSView GetControl()
		{
			return this.m_aCombo;
		}


		/// <summary>
		/// Set control accessibilty stuff.
		/// </summary>
		protected override void SetAccessibilty()
		{
			base.SetAccessibilty();
		}

		/// <summary>
		/// Calculate the key view component height.
		/// </summary>
		/// <returns></returns>
		public override nfloat GetComponentHeight()
		{
			// The read-only view is sized too, though only the combo height is returned.
			this.m_aReadOnlyView.SizeToFit();
			// get stored value
			CGSize aSize = this.m_aCombo.Frame.Size;
			// resize combo to fit text, this makes height of view += than text height
			this.m_aCombo.SizeToFit();
			// reset width
			this.m_aCombo.SetFrameSize(new CGSize(aSize.Width, this.m_aCombo.Frame.Height));
			// Only the height changes. The width stored before SizeToFit is put back, so the
			// layout width is kept.
			return this.m_aCombo.Frame.Height;
		}


		/// <summary>
		/// get view that can recive keyboard input.
		/// </summary>
		/// <returns></returns>
		public override NSView GetKeyView()
		{
			// just the combo
			return this.m_aCombo;
		}

		/// <summary>
		/// Set the next key view to focus to when user uses tab key.
		/// </summary>
		/// <param name="aView"></param>
		public override void SetNextKeyView(NSView aView)
		{
			this.m_aCombo.NextKeyView = aView;
		}


		#region FormComponent - property override

		protected override void OnEnabledChanged(EventArgs e)
		{
			this.m_aCombo.Enabled = EffectiveEnabled;
			base.OnEnabledChanged(e);
			// The enabled state is changed first, then the read-only view is refreshed.
			this.SetReadOnlyValue(this.m_aReadOnlyView);
		}

		protected override void OnIconsChanged(EventArgs e)
		{
			// reset the combos items
			this._CreateItems();

			// select the item that matches the current selection
			if (!Mandatory && this.SelectedIcon == null)
			{
				this.m_aCombo.SelectItem(0);
			}
			else
			{
				this.m_aCombo.SelectItem(Array.IndexOf(Icons, this.SelectedIcon) + (Mandatory ? 0 : 1));
			}

			//Set read only component
			this.SetReadOnlyValue(this.m_aReadOnlyView);
			base.OnIconsChanged(e);
		}

		/// <summary>
		/// Create the internal items.
		/// </summary>
		private void _CreateItems()
		{
			// The menu is rebuilt each time, so it must be rebuilt whenever Mandatory or Icons
			// changes, or the index offset will not match.
			NSMenu aMenu = new NSMenu("IconMenu");
			// This entry has to be first. Combo_ItemSelected and OnSelectedIconChanged treat index
			// 0 as "none".
			if (!this.Mandatory)
			{
				NSMenuItem aPredefinedItem = new NSMenuItem();
				aPredefinedItem.Title = this.m_sDefaultString;
				aPredefinedItem.Image = this.m_aDefaultImage;
				aMenu.AddItem(aPredefinedItem);
			}

			foreach (CategoryIcon c in this.Icons)
			{
				NSMenuItem aPredefinedItem = new NSMenuItem();
				aPredefinedItem.Title = c.CategoryName;
				NSImage aImage = FinModelImages.GetCategory18px(
					FormIconsSourceCollection.Singleton,
					c.IconName,
					AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary);
				aPredefinedItem.Image = aImage;
				aMenu.AddItem(aPredefinedItem);
			}

			this.m_aCombo.Menu = aMenu;

		}
		#endregion

		#region Event handlers 

		/// <summary>
		/// Action performed when clicking on the alert icon on "Mandatory" components.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MandatoryButton_Clicked(object sender, EventArgs e)
		{
			// Get error text
			string sErrorText = this.ErrorText;
			// With no error text no popover is shown.
			if (sErrorText == null)
			{
				return;
			}

			// place the popover over the parent field
			NSButton aButton = (NSButton)sender;
			PopoverHelper.GetMandatoryPopover(sErrorText).Show(new CGRect(), aButton, NSRectEdge.NSMaxXEdge);
		}

		/// <summary>
		/// Action performed when selecting the dropdown menu.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="e"></param>
		protected void Combo_ItemSelected(object obj, EventArgs e)
		{
			// Index 0 means "no icon" only when the "no choice" item is present.
			if (!Mandatory && this.m_aCombo.IndexOfSelectedItem == 0)
			{
				this.SelectedIcon = null;
			}
			else
			{
				// This offset removes the leading "no choice" item, so menu index 1 maps to
				// Icons[0].
				int iIndex = this.Mandatory ? 0 : 1;
				this.SelectedIcon = this.Icons[this.m_aCombo.IndexOfSelectedItem - iIndex];
			}
			// The read-only view is refreshed after every selection.
			this.SetReadOnlyValue(this.m_aReadOnlyView);
		}

		#endregion
		#region SelectedIconComponent Overrides

		/// <summary>
		/// Action performed when SelectedIcon gets changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSelectedIconChanged(EventArgs e)
		{
			// find selected icon and set it to active
			if (!Mandatory && this.SelectedIcon == null)
			{
				// No selection on a component that is not mandatory selects the "no choice" item.
				this.m_aCombo.SelectItem(0);
			}
			else
			{
				int i = Mandatory ? 0 : 1;
				// If the icon is not in Icons, IndexOf returns -1, which gives menu index -1 when
				// mandatory and 0 ("no choice") otherwise.
				int aSelectedIndex = Array.IndexOf(Icons, this.SelectedIcon);
				this.m_aCombo.SelectItem(aSelectedIndex + i);
			}
			// The combo is synchronized before base is notified, so listeners see a consistent
			// control.
			base.OnSelectedIconChanged(e);
			this.SetReadOnlyValue(this.m_aReadOnlyView);


		}

		#endregion
	}

}
