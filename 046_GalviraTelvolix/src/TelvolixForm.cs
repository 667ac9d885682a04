/*
 * Shows a vertical, scrollable list of form items on an inner panel and edits one item at a time
 * by laying a shared editor control over that item's value area. Items measure and paint
 * themselves, while the form stacks them, sizes the panel and a vertical scroll bar, and scrolls
 * by moving the panel's top edge. Selecting an item first deselects the previous one, which writes
 * the editor's contents back into that item and hides every editor. The text box, date picker and
 * combo box are each created on first need and then reused. Layout runs only when the size has
 * changed or a setter has forced it, and only while no suspension is pending.
 */
namespace Galvira.Telvolix
{
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

public class TelvolixForm : Control
{
	// Static construction
	static TelvolixForm()
	{
		// The scroll bar width comes from the system metric, falling back to a scaled fixed width
		// when the metric reports zero.
		g_nScrollBarWidth = TelvolixShell.GetSystemMetrics(TelvolixSystemMetric.CXVScroll);

		if (g_nScrollBarWidth == 0)
		{
			g_nScrollBarWidth = TelvolixDC.ScaleX(13);
		}

		// Width of the strip at the right of a value area that counts as the drop-down button,
		// both for hit testing in _Click and for narrowing the text box.
		g_nDropDownWidth = TelvolixDC.ScaleX(13);
	}


	// Construction, destruction
	public TelvolixForm()
	{
		m_nSelectedItem = -1;
		// Holding the suspend count at 1 makes any _CheckLayout triggered while the child controls
		// are parented and configured return at once.
		m_nLayoutSuspendCount = 1;

		m_aPanel = new Panel();
		m_aPanel.Parent = this;
		m_aPanel.Paint += new PaintEventHandler(Panel_Paint);
		m_aPanel.MouseDown += new MouseEventHandler(Panel_MouseDown);

		m_aScrollBar = new VScrollBar();
		m_aScrollBar.Visible = false;
		m_aScrollBar.ValueChanged += new EventHandler(ScrollBar_ValueChanged);
		m_aScrollBar.Parent = this;

		m_nMargin = TelvolixDC.ScaleX(8);
		m_nPadding = TelvolixDC.ScaleY(2);
		m_nIndent = TelvolixDC.ScaleX(8);

		m_aSubHeaderFont = m_aLabelFont = m_aValueFont = base.Font;
		m_tLabelForeColor = ForeColor;
		m_nLabelAlign = ContentAlignment.TopLeft;
		m_tValueUnderlineColor = Color.Empty;
		m_tValueBackColor = Color.Empty;

		// The count is reset to zero without forcing a layout, so the first layout happens on the
		// first resize or forcing setter.
		m_nLayoutSuspendCount = 0;
	}


	// Attributes
	public TelvolixFormStyle Style
	{
		set
		{
			if (value != m_nStyle)
			{
				m_nStyle = value;
				// Every geometry setter follows this pattern: it acts only on a real change and
				// re-lays out through _ForceLayout, which is deferred while layout is suspended.
				_ForceLayout();
			}
		}

		get { return m_nStyle; }
	}


	public int Margin
	{
		set
		{
			if (value != m_nMargin)
			{
				m_nMargin = value;
				_ForceLayout();
			}
		}

		get { return m_nMargin; }
	}


	public int Padding
	{
		set
		{
			if (value != m_nPadding)
			{
				m_nPadding = value;
				_ForceLayout();
			}
		}

		get { return m_nPadding; }
	}


	public int Indent
	{
		set
		{
			if (value != m_nIndent)
			{
				m_nIndent = value;
				_ForceLayout();
			}
		}

		get { return m_nIndent; }
	}


	public Font SubHeaderFont
	{
		set
		{
			if (value != m_aSubHeaderFont)
			{
				m_aSubHeaderFont = value;
				// Zero marks the cached height as unmeasured, so SubHeaderFontHeight measures the
				// new font on its next read.
				m_nSubHeaderFontHeight = 0;
				_ForceLayout();
			}
		}

		get { return m_aSubHeaderFont; }
	}


	public Font LabelFont
	{
		set
		{
			if (value != m_aLabelFont)
			{
				m_aLabelFont = value;
				m_nLabelFontHeight = 0;
				_ForceLayout();
			}
		}

		get { return m_aLabelFont; }
	}


	public Font ValueFont
	{
		set
		{
			if (value != m_aValueFont)
			{
				m_aValueFont = value;
				m_nValueFontHeight = 0;

				// Editors that already exist take the new font at once; editors created later pick
				// it up in their _Need method.
				if (m_aTextBox != null)
				{
					m_aTextBox.Font = m_aValueFont;
				}

				if (m_aDatePicker != null)
				{
					m_aDatePicker.Font = m_aValueFont;
				}

				if (m_aComboBox != null)
				{
					m_aComboBox.Font = m_aValueFont;
				}

				_ForceLayout();
			}
		}

		get { return m_aValueFont; }
	}


	public override Font Font
	{
		set
		{
			// Assigning Font sets all three fonts, and reading it returns only the value font.
			SubHeaderFont = value;
			LabelFont = value;
			ValueFont = value;
		}

		get { return ValueFont; }
	}

	public ContentAlignment LabelAlign
	{
		set
		{
			if (value != m_nLabelAlign)
			{
				m_nLabelAlign = value;
				// Alignment and colours only change how items paint, so a repaint is enough and no
				// relayout is needed.
				m_aPanel.Invalidate();
			}
		}

		get { return m_nLabelAlign; }
	}


	public Color LabelForeColor
	{
		set
		{
			if (value != m_tLabelForeColor)
			{
				m_tLabelForeColor = value;
				m_aPanel.Invalidate();
			}
		}

		get { return m_tLabelForeColor; }
	}


	public Color ValueUnderlineColor
	{
		set
		{
			if (value != m_tValueUnderlineColor)
			{
				m_tValueUnderlineColor = value;
				m_aPanel.Invalidate();
			}
		}

		get { return m_tValueUnderlineColor; }
	}


	public Color ValueBackColor
	{
		set
		{
			if (value != m_tValueBackColor)
			{
				m_tValueBackColor = value;
				m_aPanel.Invalidate();
			}
		}

		get { return m_tValueBackColor; }
	}

	// Methods
	public void SuspendLayout()
	{
		m_nLayoutSuspendCount++;
	}


	public void ResumeLayout()
	{
		// The count has no lower bound. _CheckLayout lays out at any count of zero or less, and it
		// does so only if the size changed or a forcing setter ran while layout was suspended.
		m_nLayoutSuspendCount--;
		_CheckLayout();
	}


	public void AddItem(TelvolixFormItem aFormItem)
	{
		// ArrayList.Add returns the new element's index, which the item receives together with its
		// parent.
		int nIndex = m_vFormItems.Add(aFormItem);
		aFormItem.SetParent(this, nIndex);
		_ForceLayout();
	}


	public void RemoveAllItems()
	{
		// Deselecting first commits the editor's text into the selected item while that item is
		// still in the list.
		SelectedItem = -1;
		m_aScrollBar.Value = 0;

		// Each item is detached with index -1 before the list is emptied, so none still refers to
		// this form.
		foreach (TelvolixFormItem aFormItem in m_vFormItems)
		{
			aFormItem.SetParent(null, -1);
		}

		m_vFormItems.Clear();
		_ForceLayout();
	}


	public void ClearAllItems()
	{
		// The editor's value is committed and then overwritten, so every item ends with null text
		// while staying attached.
		SelectedItem = -1;

		foreach (TelvolixFormItem aFormItem in m_vFormItems)
		{
			aFormItem.Text = null;
		}

		m_aPanel.Invalidate();
	}


	// Dynamic access to items
	public IList Items
	{
		// This is the live list, so items added through it skip SetParent and trigger no layout.
		get { return m_vFormItems; }
	}


	// Read-only state
	public bool ReadOnly
	{
		set
		{
			if (value != m_fReadOnly)
			{
				m_fReadOnly = value;

				// Only an open text box needs its read-only flag updated at once; the date picker
				// and combo box are not touched here.
				if (m_nSelectedItem >= 0
				 && m_aTextBox != null
				 && m_aTextBox.Visible)
				{
					TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];
					m_aTextBox.ReadOnly = m_fReadOnly || !aFormItem.Enabled;
				}

				m_aPanel.Invalidate();
			}
		}

		get { return m_fReadOnly; }
	}


	// Should the passwords be displayed in the clear?
	public bool DisclosePasswords
	{
		set
		{
			if (value != m_fDisclosePasswords)
			{
				// The open editor is closed before the flag changes, so a password is committed
				// and hidden before the item repaints.
				_Deselect();
				Focus();
				m_fDisclosePasswords = value;

				foreach (TelvolixFormItem aFormItem in m_vFormItems)
				{
					if (aFormItem.ItemType == TelvolixFormItemType.Password)
					{
						InvalidateItem(aFormItem);
					}
				}
			}
		}

		get { return m_fDisclosePasswords; }
	}


	// Selection
	public int SelectedItem
	{
		set
		{
			// Valid values run from -1, meaning nothing selected, to Count - 1. This setter does
			// not skip sub-headers or disabled items.
			if (value < -1
			 || value >= m_vFormItems.Count)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (m_nSelectedItem != value)
			{
				if (value == -1)
				{
					_Deselect();
					Focus();
				}
				else
				{
					_Select(value, false);
				}
			}
		}

		get { return m_nSelectedItem; }
	}


	public void SelectNext()
	{
		int nCount = m_vFormItems.Count;

		if (nCount == 0)
		{
			return;
		}

		// The scan starts after the current selection (index 0 when nothing is selected) and does
		// not wrap. For example, with five items, item 3 selected and item 4 a sub-header, nothing
		// changes.
		for (int nItem = m_nSelectedItem + 1; nItem < nCount; nItem++)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[nItem];

			if (aFormItem.ItemType != TelvolixFormItemType.SubHeader
			 && aFormItem.Enabled)
			{
				SelectedItem = nItem;
				return;
			}
		}
	}


	public void SelectPrevious()
	{
		int nCount = m_vFormItems.Count;

		if (nCount == 0)
		{
			return;
		}

		// With no selection the scan starts from the last item, so Up on an unselected form
		// selects the last selectable item.
		for (int nItem = (m_nSelectedItem == -1 ? nCount - 1 : m_nSelectedItem - 1);
			nItem >= 0; nItem--)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[nItem];

			if (aFormItem.ItemType != TelvolixFormItemType.SubHeader
			 && aFormItem.Enabled)
			{
				SelectedItem = nItem;
				return;
			}
		}
	}


	public void Finish()
	{
		// Commits and hides the editor but leaves focus where it is, unlike the other deselection
		// paths.
		_Deselect();
	}


	public TelvolixFormItem Validate()
	{
		// Items are checked in list order, and the first one that fails is returned; null means
		// every item passed.
		foreach (TelvolixFormItem aFormItem in m_vFormItems)
		{
			if (!aFormItem.Validate())
			{
				return aFormItem;
			}
		}

		return null;
	}


	// Fast access to computed values
	internal int SubHeaderFontHeight
	{
		get
		{
			// The height is measured lazily and cached; the font setters clear the cache to zero.
			if (m_nSubHeaderFontHeight == 0)
			{
				m_nSubHeaderFontHeight = _GetFontHeight(m_aSubHeaderFont);
			}

			return m_nSubHeaderFontHeight;
		}
	}


	internal int LabelFontHeight
	{
		get
		{
			if (m_nLabelFontHeight == 0)
			{
				m_nLabelFontHeight = _GetFontHeight(m_aLabelFont);
			}

			return m_nLabelFontHeight;
		}
	}


	internal int ValueFontHeight
	{
		get
		{
			if (m_nValueFontHeight == 0)
			{
				m_nValueFontHeight = _GetFontHeight(m_aValueFont);
			}

			return m_nValueFontHeight;
		}
	}


	// Item refresh
	internal void InvalidateItem(TelvolixFormItem aFormItem)
	{
		// ItemRect is in panel coordinates, so the invalidation goes to the panel and not to the
		// form.
		m_aPanel.Invalidate(aFormItem.ItemRect);
	}


	internal void InvalidateItem(int nItemIndex)
	{
		TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[nItemIndex];
		InvalidateItem(aFormItem);
	}


	internal void DropDownTextsChanged(TelvolixFormItem aFormItem)
	{
		// The combo box is refilled only when the item's index equals the current selection and
		// the combo box already exists.
		int nItem = m_vFormItems.IndexOf(aFormItem);

		if (nItem == m_nSelectedItem && m_aComboBox != null)
		{
			_FillComboBox(aFormItem);
		}
	}


	// Form event handlers
	protected override void OnResize(EventArgs e)
	{
		// Layout runs before base.OnResize, so Resize subscribers see the items already placed for
		// the new size.
		_CheckLayout();
		base.OnResize(e);
	}


	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		// Arrow keys move the selection only when no KeyDown subscriber has already handled them.
		if (!e.Handled)
		{
			switch (e.KeyCode)
			{
				case Keys.Down:
					SelectNext();
					e.Handled = true;
					break;

				case Keys.Up:
					SelectPrevious();
					e.Handled = true;
					break;
			}
		}
	}


	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);

		// A click on the form's own surface, outside the panel, commits and closes the editor.
		_Deselect();
		Focus();
	}


	protected override void OnGotFocus(EventArgs e)
	{
		// VScrollBar wants focus when we have CF SP Update 1 -- don't let it have it!

		if (m_aTextBox != null && m_aTextBox.Visible)
		{
			m_aTextBox.Focus();
		}
		else if (m_aDatePicker != null && m_aDatePicker.Visible)
		{
			m_aDatePicker.Focus();
		}
		else if (m_aComboBox != null && m_aComboBox.Visible)
		{
			m_aComboBox.Focus();
		}

		base.OnGotFocus(e);
	}


	// Windows event handlers
	private void Panel_Paint(object sender, PaintEventArgs e)
	{
		Graphics g = e.Graphics;

		foreach (TelvolixFormItem aFormItem in m_vFormItems)
		{
			// Only items whose rectangle meets the invalidated area are painted.
			if (aFormItem.ItemRect.IntersectsWith(e.ClipRectangle))
			{
				aFormItem.Paint(g);
			}
		}
	}


	private void Panel_MouseDown(object sender, MouseEventArgs e)
	{
		// The previous edit is committed before the hit test, so clicking the same item again
		// reopens its editor with the committed text.
		_Deselect();
		Focus();

		_Click(e.X, e.Y);
	}


	private void EditMenu_Popup(object sender, EventArgs e)
	{
		if (m_aTextBox != null && m_aTextBox.Focused)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];
			// An empty box counts as null, matching how _Deselect stores empty text. Undo is
			// offered only when the box differs from the stored text: stored null and an empty box
			// give no Undo.
			string strNewText = m_aTextBox.TextLength == 0 ? null : m_aTextBox.Text;
			
			if (strNewText != aFormItem.Text)
			{
				m_aEditMenu.EnabledItems |= TelvolixEditMenuItems.Undo;
			}
			else
			{
				m_aEditMenu.EnabledItems &= ~TelvolixEditMenuItems.Undo;
			}
		}
		else
		{
			m_aEditMenu.EnabledItems = TelvolixEditMenuItems.None;
		}
	}


	private void EditMenu_Undo(object aSender, EditMenuEventArgs aEditMenuEventArgs)
	{
		if (m_aTextBox != null && m_aTextBox.Focused)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];
			// Undo restores the item's last committed text rather than undoing single edits.
			m_aTextBox.Text = aFormItem.Text;
		}
	}


	private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Enter in a single-line box moves to the next item and is marked handled so no character
		// is inserted; in a multiline box it is left alone, and AcceptsReturn lets it insert a
		// line break.
		if (e.KeyChar == '\r' && !m_aTextBox.Multiline)
		{
			SelectNext();
			e.Handled = true;
		}
	}


	private void TextBox_KeyDown(object sender, KeyEventArgs e)
	{
		switch (e.KeyCode)
		{
			case Keys.Escape:
				_Deselect();
				Focus();
				break;

			case Keys.Tab:
				// Shift+Tab is detected from the previous KeyDown: a Tab that follows a ShiftKey
				// press moves back.
				if (m_nLastKeyCode == Keys.ShiftKey)
				{
					SelectPrevious();
				}
				else
				{
					SelectNext();
				}
				break;

			case Keys.F21:
				// The direction comes from the key pressed just before this one.
				if (m_nLastKeyCode == Keys.Up)
				{
					SelectPrevious();
				}
				else if (m_nLastKeyCode == Keys.Down)
				{
					SelectNext();
				}
				break;
		}

		// Recorded after the switch, so the next key compares against this one.
		m_nLastKeyCode = e.KeyCode;
	}


	private void TextBox_GotFocus(object sender, EventArgs e)
	{
		m_aTextBox.SelectAll();
	}


	private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		int nChoice = m_aComboBox.SelectedIndex;

		if (nChoice >= 0)
		{
			// Choice and ComboBox_SelectedIndexChanged run while an item is selected; the combo
			// box is shown only for the selected item.
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];

			if (aFormItem.DropDownTexts != null)
			{
				// An optional Choice item has the placeholder at combo index 0, so the index
				// shifts down by one. Picking combo index 2 gives Choice 1, and picking the
				// placeholder gives -1.
				if (aFormItem.ItemType == TelvolixFormItemType.Choice
				 && !aFormItem.Mandatory)
				{
					aFormItem.Choice = nChoice - 1;
				}
				else
				{
					aFormItem.Choice = nChoice;
				}

				// For a Text item with drop-down texts, the chosen entry is copied into the text
				// box, and focus returns to that box for further editing.
				if (m_aTextBox != null)
				{
					m_aTextBox.Text = aFormItem.Text;
					m_aTextBox.Focus();
				}
			}
		}
	}


	private void ScrollBar_ValueChanged(object sender, EventArgs e)
	{
		// Scrolling moves the panel rather than its children. With margin 8 and scroll value 50
		// the panel top is -42.
		m_aPanel.Top = m_nMargin - m_aScrollBar.Value;
	}


	// Layout
	private void _ForceLayout()
	{
		// The flag survives a suspended _CheckLayout, so a change made while suspended is laid out
		// on the last ResumeLayout.
		m_fForceLayout = true;
		_CheckLayout();
	}


	private void _CheckLayout()
	{
		// Suspend calls, otherwise we will recurse endlessly
		if (m_nLayoutSuspendCount > 0)
		{
			return;
		}

		int nWidth = Width;
		int nHeight = Height;

		if (m_nLayoutWidth != nWidth
		 || m_nLayoutHeight != nHeight
		 || m_fForceLayout)
		{
			// Raising the count during _Layout makes any nested _CheckLayout return at once; the
			// flag is cleared only after the layout completes.
			m_nLayoutSuspendCount++;

			m_nLayoutWidth = nWidth;
			m_nLayoutHeight = nHeight;

			_Layout(m_nLayoutWidth, m_nLayoutHeight);

			m_fForceLayout = false;
			m_nLayoutSuspendCount--;
		}
	}


	private void _Layout(int nWidth, int nHeight)
	{
		// First get the total height
		int nHeightNeeded = 0;

		foreach (TelvolixFormItem aFormItem in m_vFormItems)
		{
			if (nHeightNeeded > 0)
			{
				nHeightNeeded += m_nPadding;
			}

			// The first pass only sums item heights at a fixed width and origin, so the scroll bar
			// range and panel height can be set before the items are placed.
			nHeightNeeded += aFormItem.Layout(0, 0, 240);
		}

		// Maximum is inclusive and LargeChange is the view height, so the highest reachable value
		// is Maximum - LargeChange + 1. With items 300 high, margin 8 and height 200: Maximum 315,
		// top value 116, panel top 8 - 116 = -108, and the panel bottom at 192 leaves one margin
		// below.
		m_aScrollBar.Maximum = nHeightNeeded + 2 * m_nMargin - 1;
		m_aScrollBar.LargeChange = nHeight;
		m_aScrollBar.SmallChange = 20;

		bool fNeedScrollBar = (m_aScrollBar.Maximum > nHeight);

		if (fNeedScrollBar)
		{
			m_aScrollBar.Bounds = new Rectangle(nWidth - g_nScrollBarWidth, 0,
				g_nScrollBarWidth, nHeight);
		}
		else
		{
			// Without a scroll bar the value is reset, so the panel cannot stay scrolled out of
			// view.
			m_aScrollBar.Value = 0;
		}

		m_aScrollBar.Visible = fNeedScrollBar;

		int nWidthNeeded = nWidth - 2 * m_nMargin;

		if (fNeedScrollBar)
		{
			nWidthNeeded -= g_nScrollBarWidth;
		}

		// The panel keeps the current scroll offset, and its height is the first-pass total.
		m_aPanel.Bounds = new Rectangle(m_nMargin, m_nMargin - m_aScrollBar.Value, nWidthNeeded,
			nHeightNeeded);
		nHeightNeeded = 0;


		// Now lay out all the items top-down
		foreach (TelvolixFormItem aFormItem in m_vFormItems)
		{
			if (nHeightNeeded > 0)
			{
				nHeightNeeded += m_nPadding;
			}

			// In the second pass each item is placed at the running offset with the real panel
			// width; padding goes between items only, never above the first.
			nHeightNeeded += aFormItem.Layout(0, nHeightNeeded, nWidthNeeded);
		}

		if (m_nSelectedItem >= 0)
		{
			_EnsureVisible(m_nSelectedItem);
		}

		// Open editors follow their item's new value rectangle.
		_MoveTextBox();
		_MoveDatePicker();
		_MoveComboBox();

		m_aPanel.Invalidate();
	}


	private int _GetFontHeight(Font aFont)
	{
		int nHeight = 0;

		using (Graphics g = CreateGraphics())
		{
			SizeF sizeFont = g.MeasureString("X", aFont);
			// The height of "X" in the font, truncated to whole pixels, is used as the font's line
			// height.
			nHeight = (int)sizeFont.Height;
		}

		return nHeight;
	}


	private void _Click(int x, int y)
	{
		int nItem = -1;
		bool fDropDown = false;

		for (int nCheckItem = 0; nCheckItem < m_vFormItems.Count; nCheckItem++)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[nCheckItem];

			// Coordinates are panel-relative, and only value areas are hit-tested, so clicks on
			// labels select nothing. The rightmost g_nDropDownWidth pixels count as the drop-down
			// button: with Right 200 and width 13, x from 187 upward opens the list.
			if (aFormItem.ValueRect.Contains(x, y))
			{
				nItem = nCheckItem;

				if (x >= aFormItem.ValueRect.Right - g_nDropDownWidth)
				{
					fDropDown = true;
				}

				break;
			}
		}

		if (nItem >= 0)
		{
			_Select(nItem, fDropDown);
		}
	}


	// Control fiddling
	private void _Select(int nItem, bool fDropDown)
	{
		_Deselect();

		TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[nItem];
		// An item is editable only when it is enabled and the form is not read-only.
		bool fEnabled = aFormItem.Enabled && !m_fReadOnly;

		if (fEnabled
		 && (aFormItem.ItemType == TelvolixFormItemType.Text
		  || aFormItem.ItemType == TelvolixFormItemType.Multiline
		  || aFormItem.ItemType == TelvolixFormItemType.Password
		  || aFormItem.ItemType == TelvolixFormItemType.Number
		  || aFormItem.ItemType == TelvolixFormItemType.Decimal ))
		{
			TelvolixSIP.Show();
		}

		// The index must be set before the editors are shown, because _EnsureVisible and the _Move
		// methods read it.
		m_nSelectedItem = nItem;
		_EnsureVisible(m_nSelectedItem);

		switch (aFormItem.ItemType)
		{
			case TelvolixFormItemType.Text:
				// A disabled or read-only item still gets a read-only text box, so its value can
				// be selected and scrolled.
				_ShowTextBox(aFormItem, !fEnabled);

				if (fEnabled && aFormItem.DropDownTexts != null)
				{
					// The combo box is filled and placed over the full value area, behind the text
					// box, which _ShowTextBox brought to the front.
					_ShowComboBox(aFormItem, fDropDown);
				}

				m_aTextBox.Focus();
				break;

			case TelvolixFormItemType.Password:
				if (fDropDown && fEnabled)
				{
					// Call user event hook here
					aFormItem.OnDropDownButtonClicked();
				}

				_ShowTextBox(aFormItem, !fEnabled);
				m_aTextBox.Focus();
				break;

			case TelvolixFormItemType.Number:
			case TelvolixFormItemType.Decimal:
				_ShowTextBox(aFormItem, !fEnabled);
				m_aTextBox.Focus();
				break;

			case TelvolixFormItemType.Multiline:
				_ShowTextBox(aFormItem, !fEnabled);
				m_aTextBox.Focus();
				break;

			case TelvolixFormItemType.Date:
				if (fEnabled)
				{
					_ShowDatePicker(aFormItem);
					m_aDatePicker.Focus();
				}
				else
				{
					Focus();
				}
				break;

			case TelvolixFormItemType.Choice:
				if (fEnabled)
				{
					_ShowComboBox(aFormItem, fDropDown);
					m_aComboBox.Focus();
				}
				else
				{
					Focus();
				}
				break;

			case TelvolixFormItemType.SubHeader:
				// Never selected anyway
				break;

			case TelvolixFormItemType.Token:
				break;

			default:
				break;
		}
	}


	// Called when OK, Cancel or clicking outside the focused control area.
	// The caller must set Focus manually as necessary.
	private void _Deselect()
	{
		if (m_nSelectedItem < 0)
		{
			return;
		}

		TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];

		// Only editable items write back; Choice items need nothing here because
		// ComboBox_SelectedIndexChanged stores the choice at once.
		if (!m_fReadOnly && aFormItem.Enabled)
		{
			switch (aFormItem.ItemType)
			{
				case TelvolixFormItemType.Text:
				case TelvolixFormItemType.Password:
				case TelvolixFormItemType.Number:
				case TelvolixFormItemType.Decimal:
				case TelvolixFormItemType.Multiline:
					if (m_aTextBox != null)
					{
						string strText = m_aTextBox.Text;

						if (strText != null && strText.Length == 0)
						{
							// Empty text is stored as null, so "" and "no value" are the same to
							// items.
							strText = null;
						}

						aFormItem.Text = strText;
					}
					break;

				case TelvolixFormItemType.Date:
					if (m_aDatePicker != null)
					{
						DateTime dtValue;
						bool fHaveDate = m_aDatePicker.GetDate(out dtValue);

						if (fHaveDate)
						{
							aFormItem.SetDate(dtValue);
						}
						else
						{
							aFormItem.Text = null;
						}
					}
					break;
			}
		}

		// Every editor is hidden whatever the item type, since a Text item with drop-down texts
		// shows two.
		if (m_aTextBox != null)
		{
			m_aTextBox.Visible = false;
		}

		if (m_aDatePicker != null)
		{
			m_aDatePicker.Visible = false;
		}

		if (m_aComboBox != null)
		{
			m_aComboBox.Visible = false;
		}

		m_nSelectedItem = -1;
	}


	private void _EnsureVisible(int nItem)
	{
		TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[nItem];
		Rectangle rectItem = aFormItem.ItemRect;

		// The view is the control height minus both margins. With height 200, margin 8, value 0
		// and item bottom 250, the value becomes 250 + 16 - 200 = 66. The top is tested first, so
		// an item taller than the view is aligned by its top.
		if (rectItem.Top < m_aScrollBar.Value)
		{
			m_aScrollBar.Value = rectItem.Top;
		}
		else if (rectItem.Bottom > m_aScrollBar.Value + Height - 2 * m_nMargin)
		{
			m_aScrollBar.Value = rectItem.Bottom + 2 * m_nMargin - Height;
		}
	}


	private void _ShowTextBox(TelvolixFormItem aFormItem, bool fReadOnly)
	{
		_NeedTextBox();
		m_aTextBox.Text = null;
		m_aTextBox.ReadOnly = fReadOnly;
		// A MaxLength of zero on the item means no item limit, and the box gets 32767 instead.
		m_aTextBox.MaxLength = (aFormItem.MaxLength == 0 ?
			32767 : aFormItem.MaxLength);

		if (aFormItem.ItemType == TelvolixFormItemType.Multiline)
		{
			m_aTextBox.Multiline = true;
			m_aTextBox.WordWrap = true;
			m_aTextBox.ScrollBars = ScrollBars.Vertical;
		}
		else
		{
			m_aTextBox.Multiline = false;
			m_aTextBox.WordWrap = false;
			m_aTextBox.ScrollBars = ScrollBars.None;
		}

		TelvolixTextBoxStyle nStyle = TelvolixTextBoxStyle.Default;

		switch (aFormItem.ItemCase)
		{
			case TelvolixFormItemCase.LowerCase:
				nStyle = TelvolixTextBoxStyle.LowerCase;
				break;

			case TelvolixFormItemCase.UpperCase:
				nStyle = TelvolixTextBoxStyle.UpperCase;
				break;
		}

		m_aTextBox.Style = nStyle;

		string strAllowedChars = aFormItem.Charset;

		// An explicit item Charset wins; otherwise Number allows digits, and Decimal allows digits
		// plus period and comma.
		if (strAllowedChars == null)
		{
			switch (aFormItem.ItemType)
			{
				case TelvolixFormItemType.Number:
					strAllowedChars = "0123456789";
					break;

				case TelvolixFormItemType.Decimal:
					strAllowedChars = ".,0123456789";
					break;
			}
		}

		m_aTextBox.Charset = strAllowedChars;

		// The box is placed and given the item's text before it becomes visible.
		_MoveTextBox();

		m_aTextBox.Text = aFormItem.Text;
		m_aTextBox.BringToFront();
		m_aTextBox.Visible = true;
	}


	private void _MoveTextBox()
	{
		// May be called before GotFocus
		if (m_aTextBox != null && m_nSelectedItem >= 0)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];

			// For an item with a drop-down icon, the box leaves the icon strip at the right
			// uncovered.
			if (aFormItem.HasDropDownIcon)
			{
				Rectangle rectValue = aFormItem.ValueRect;

				m_aTextBox.Bounds = new Rectangle(rectValue.X, rectValue.Y,
					rectValue.Width - g_nDropDownWidth, rectValue.Height);
			}
			else
			{
				m_aTextBox.Bounds = aFormItem.ValueRect;
			}
		}
	}


	private void _ShowDatePicker(TelvolixFormItem aFormItem)
	{
		_NeedDatePicker();

		bool fMustHaveValue = aFormItem.Mandatory;

		// We always need it to start out or TextChanged won't get fired when setting
		m_aDatePicker.ShowCheckBox = true;

		// DateTime.MinValue marks an unset bound, and then that side has no limit.
		// The bounds are set before the date, so the date is checked against this item's range.
		m_aDatePicker.MinDate = DateTime.MinValue;
		m_aDatePicker.MaxDate = DateTime.MaxValue;

		if (aFormItem.MinDate != DateTime.MinValue)
		{
			m_aDatePicker.MinDate = aFormItem.MinDate;
		}

		if (aFormItem.MaxDate != DateTime.MinValue)
		{
			m_aDatePicker.MaxDate = aFormItem.MaxDate;
		}

		// A stored value opens at that date. An empty value opens at today, then for an optional
		// item is switched to unchecked so the item stays empty unless the user checks it.
		if (aFormItem.Text != null && aFormItem.Text.Length > 0)
		{
			m_aDatePicker.SetDate(true, aFormItem.GetDate());
		}
		else
		{
			DateTime dtToday = DateTime.Today;
			m_aDatePicker.SetDate(true, dtToday);

			if (!fMustHaveValue)
			{
				m_aDatePicker.SetDate(false, dtToday);
			}
		}

		// Only optional dates keep the checkbox that lets the value be cleared.
		m_aDatePicker.ShowCheckBox = !fMustHaveValue;

		_MoveDatePicker();
		m_aDatePicker.BringToFront();
		m_aDatePicker.Visible = true;
	}


	private void _MoveDatePicker()
	{
		// May be called before GotFocus
		if (m_aDatePicker != null && m_nSelectedItem >= 0)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];
			m_aDatePicker.Bounds = aFormItem.ValueRect;
		}
	}


	private void _ShowComboBox(TelvolixFormItem aFormItem, bool fDropDown)
	{
		_NeedComboBox();
		_FillComboBox(aFormItem);
		// The item's current text is shown in the box, whether or not it matches an entry.
		m_aComboBox.Text = aFormItem.Text;
		_MoveComboBox();
		m_aComboBox.Visible = true;

		if (fDropDown)
		{
			// The combo box takes focus first, so the simulated key reaches it.
			m_aComboBox.Focus();

			// Fake out keyboard handling of combo box drop down list
			// Windows seems to ignore m_aComboBox.DroppedDown = true;
			// though it shouldn't.
			TelvolixWin32.SendKey(Keys.F4, true);
		}
	}


	private void _FillComboBox(TelvolixFormItem aFormItem)
	{
		// Clearing the items also clears the combo's selection, which
		// ComboBox_SelectedIndexChanged skips because of its index check.
		m_aComboBox.Items.Clear();

		if (aFormItem.ItemType == TelvolixFormItemType.Choice
		 && !aFormItem.Mandatory)
		{
			// Dummy item for no choice at all
			m_aComboBox.Items.Add("(keine Auswahl)");
		}
		
		if (aFormItem.DropDownTexts != null)
		{
			foreach (object aText in aFormItem.DropDownTexts)
			{
				// Null entries are skipped, so combo indices match DropDownTexts positions only
				// when it holds no nulls.
				if (aText != null)
				{
					m_aComboBox.Items.Add(aText);
				}
			}
		}
	}


	private void _MoveComboBox()
	{
		// May be called before GotFocus
		if (m_aComboBox != null && m_nSelectedItem >= 0)
		{
			TelvolixFormItem aFormItem = (TelvolixFormItem)m_vFormItems[m_nSelectedItem];
			m_aComboBox.Bounds = aFormItem.ValueRect;
		}
	}


	private void _NeedTextBox()
	{
		if (m_aTextBox == null)
		{
			// The text box is created once and reused for every text-like item; parenting it to
			// the panel makes it scroll with the items.
			m_aTextBox = new TelvolixTextBox(true);	// Interceptor enabled

			m_aTextBox.Visible = false;
			m_aTextBox.Font = m_aValueFont;
			m_aTextBox.ForeColor = ForeColor;
			m_aTextBox.BackColor = BackColor;
			m_aTextBox.AcceptsReturn = true;
			// AcceptsTab lets Tab reach TextBox_KeyDown, which turns it into moving the selection.
			m_aTextBox.AcceptsTab = true;
			m_aTextBox.Parent = m_aPanel;
			m_aTextBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);
			m_aTextBox.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);
			m_aTextBox.GotFocus += new EventHandler(TextBox_GotFocus);

			// The text box's context menu is expected to be a TelvolixEditMenu; the cast throws if it
			// is not.
			m_aEditMenu = (TelvolixEditMenu)m_aTextBox.ContextMenu;
			m_aEditMenu.Popup += new EventHandler(EditMenu_Popup);
			m_aEditMenu.Undo += new EditMenuEventHandler(EditMenu_Undo);
		}
	}


	private void _NeedDatePicker()
	{
		if (m_aDatePicker == null)
		{
			// The picker is created on first need and reused for every date item.
			m_aDatePicker = new TelvolixDatePicker();

			m_aDatePicker.Visible = false;
			m_aDatePicker.Font = m_aValueFont;
			m_aDatePicker.ForeColor = ForeColor;
			m_aDatePicker.BackColor = BackColor;
			m_aDatePicker.Format = TelvolixDatePickerFormat.ShortCentury;
			m_aDatePicker.Parent = m_aPanel;
		}
	}


	private void _NeedComboBox()
	{
		if (m_aComboBox == null)
		{
			// The combo box is created once and shared by Choice items and Text items with
			// drop-down texts.
			m_aComboBox = new ComboBox();

			m_aComboBox.Visible = false;
			m_aComboBox.Font = m_aValueFont;
			m_aComboBox.ForeColor = ForeColor;
			m_aComboBox.BackColor = BackColor;
			m_aComboBox.Parent = m_aPanel;

			m_aComboBox.SelectedIndexChanged +=
				new EventHandler(ComboBox_SelectedIndexChanged);
		}
	}


	// Controls
	private static int g_nScrollBarWidth;
	private static int g_nDropDownWidth;

	/// <summary>
	/// The panel holds the item area and the editors; it is moved to scroll, and its coordinates
	/// are the ones items use.
	/// </summary>
	private Panel m_aPanel;
	private TelvolixTextBox m_aTextBox;
	private TelvolixDatePicker m_aDatePicker;
	private ComboBox m_aComboBox;
	private VScrollBar m_aScrollBar;
	private TelvolixEditMenu m_aEditMenu;


	// State
	private ArrayList m_vFormItems = new ArrayList();
	/// <summary>
	/// -1 when nothing is selected; otherwise the index of the item whose editor may be shown.
	/// </summary>
	private int m_nSelectedItem;
	/// <summary>
	/// The previous KeyDown code in the text box, used to read Shift+Tab and the direction of F21.
	/// </summary>
	private Keys m_nLastKeyCode;

	/// <summary>
	/// Layout is skipped while this is above zero; the constructor and _CheckLayout both raise it.
	/// </summary>
	private int m_nLayoutSuspendCount;
	/// <summary>
	/// Size at the last layout, compared in _CheckLayout so an unchanged size does not re-lay out.
	/// </summary>
	private int m_nLayoutWidth;
	private int m_nLayoutHeight;
	private bool m_fForceLayout;

	/// <summary>
	/// Cached font heights, where zero means not yet measured.
	/// </summary>
	private int m_nSubHeaderFontHeight;
	private int m_nLabelFontHeight;
	private int m_nValueFontHeight;


	// Attributes
	private bool m_fReadOnly;
	private bool m_fDisclosePasswords;

	// Layout
	private TelvolixFormStyle m_nStyle;
	private int m_nMargin;
	private int m_nPadding;
	private int m_nIndent;

	private Font m_aSubHeaderFont;
	private Font m_aLabelFont;
	private Color m_tLabelForeColor;
	private ContentAlignment m_nLabelAlign;
	private Font m_aValueFont;
	private Color m_tValueUnderlineColor;
	private Color m_tValueBackColor;
}
}
