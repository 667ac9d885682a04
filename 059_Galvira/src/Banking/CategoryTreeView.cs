using System;
using Galvira.Banking;

namespace Galvira.Banking
{
	/// <summary>
	/// Displays the category hierarchy as a tree, optionally with pseudo categories and check boxes.
	/// </summary>
	internal class CategoryTreeView : System.Windows.Forms.TreeView
	{
		/// <summary>
		/// Constructs a CategoryTreeView.
		/// </summary>
		/// <param name="nPseudoCats">Which pseudo categories to include as top level nodes,
		/// chosen from the enum values defining the individual pseudocategories.</param>
		public CategoryTreeView(FinModel.Model aModel, FinModel.PseudoCategories nPseudoCats,
			bool fCheckBoxes = false)
		{
			// Only the model's category collection is kept; the Model itself is reached later
			// through m_aCats.Model when ReFill rebuilds the Auto pseudo category.
			m_aCats =  aModel.Categories;

			// Each pseudo category node is created once here and reused by every ReFill, so the
			// node identity stays stable and the reference comparisons in the drag, drop and label
			// edit handlers keep working.
			if( (nPseudoCats & FinModel.PseudoCategories.RootCategory) != 0 )
			{
				m_aRootCatNode = new System.Windows.Forms.TreeNode(FinModel.Categories.RootCategoryName);
				// The root node gets no ImageKey, so OnDrawNode draws it without an icon.
				m_aRootCatNode.Tag = new Galvira.FinModel.Category(aModel,
					FinModel.PseudoCategories.RootCategory);
			}

			if( (nPseudoCats & FinModel.PseudoCategories.NeedCategory) != 0 )
			{
				FinModel.Category aNeedCat = new FinModel.Category(aModel,
					FinModel.PseudoCategories.NeedCategory);
				m_aNeedCatNode = new System.Windows.Forms.TreeNode(FinModel.Categories.NeedCategoryName);
				m_aNeedCatNode.Tag = aNeedCat;
				m_aNeedCatNode.ImageKey = m_aNeedCatNode.SelectedImageKey = aNeedCat.EffectiveIconName;
			}

			if( (nPseudoCats & FinModel.PseudoCategories.AutoCategory) != 0 )
			{
				FinModel.Category aAutoCat = new FinModel.Category(aModel,
					FinModel.PseudoCategories.AutoCategory);
				m_aAutoCatNode = new System.Windows.Forms.TreeNode(FinModel.Categories.AutoCategoryName);
				m_aAutoCatNode.Tag = aAutoCat;
				m_aAutoCatNode.ImageKey = m_aAutoCatNode.SelectedImageKey = aAutoCat.EffectiveIconName;
			}

			if( (nPseudoCats & FinModel.PseudoCategories.OmitCategory) != 0 )
			{
				FinModel.Category aOmitCat = new FinModel.Category(aModel,
					FinModel.PseudoCategories.OmitCategory);
				m_aOmitCatNode = new System.Windows.Forms.TreeNode(FinModel.Categories.OmitCategoryName);
				m_aOmitCatNode.Tag = aOmitCat;
				m_aOmitCatNode.ImageKey = m_aOmitCatNode.SelectedImageKey = aOmitCat.EffectiveIconName;
			}

			// OwnerDrawText routes all text and icon painting through OnDrawNode; ItemHeight 24
			// leaves room for the 16x16 icons centred vertically.
			this.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
			this.HideSelection = false;
			this.ItemHeight = 24;
			if( fCheckBoxes )
				this.CheckBoxes = true;
		}

		/// <summary>
		/// The currently selected Category, if any.
		/// </summary>
		public FinModel.Category SelectedCategory
		{
			get
			{
				System.Windows.Forms.TreeNode aSelectedNode = this.SelectedNode;
				if( aSelectedNode == null )
					return null;

				return aSelectedNode.Tag as FinModel.Category;
			}
		}

		/// <summary>
		/// Gets or sets whether the description string, if any, it to be displayed next to the
		/// category name.
		/// </summary>
		public bool ShowDescription
		{
			get
			{
				return m_fShowDescription;
			}

			set
			{
				if( value == m_fShowDescription )
					return;
				m_fShowDescription = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets how the tree view reacts when the user selects a node.
		/// </summary>
		public CategoryTreeViewActivate Activate
		{
			get
			{
				return m_nActivate;
			}

			set
			{
				m_nActivate = value;
			}
		}

		/// <summary>
		/// Clears and re-fills the tree view with the current nodes.
		/// </summary>
		/// <param name="aSelectedCat">If this category exists in the tree, it's selected.
		/// May be null.</param>
		/// <param name="aSuggestedCat">Its full name is shown as the description of the
		/// Auto category node.
		/// May be null.</param>
		public void ReFill( FinModel.Category aSelectedCat, FinModel.Category aSuggestedCat )
		{
			// BeginUpdate and EndUpdate bracket the rebuild so the control is not repainted once
			// per added node.
			this.BeginUpdate();

			// Clear the tree view.
			System.Windows.Forms.TreeNodeCollection vNodes = this.Nodes;
			vNodes.Clear();

			// Restore the root category node.  It has no parent node.
			if( m_aRootCatNode != null )
			{
				// The root node is reused across refills, so its old children must be removed
				// before re-adding it, otherwise every refill would duplicate the whole tree
				// beneath it.
				m_aRootCatNode.Nodes.Clear();
				vNodes.Add(m_aRootCatNode);
				// From here on the pseudo category nodes and explicit categories become children
				// of the root node instead of top level nodes.
				vNodes = m_aRootCatNode.Nodes;
			}

			// Add the Need category node.
			if( m_aNeedCatNode != null )
			{
				vNodes.Add(m_aNeedCatNode);
			}

			// Update the Auto category node.
			if( m_aAutoCatNode != null )
			{
				// A fresh Auto category is built on every refill so that a description left over
				// from an earlier suggestion does not stick when aSuggestedCat is null.
				FinModel.Category aAutoCat = new FinModel.Category(
					/*Model aModel =*/ m_aCats.Model,
						FinModel.PseudoCategories.AutoCategory);
				if( aSuggestedCat != null )
					aAutoCat.Description = aSuggestedCat.FullName;
				m_aAutoCatNode.Tag = aAutoCat;
				m_aAutoCatNode.Text = this._GetTreeNodeLabelText(aAutoCat);
				vNodes.Add(m_aAutoCatNode);
			}

			// Add the Omit category node.
			if( m_aOmitCatNode != null )
			{
				vNodes.Add(m_aOmitCatNode);
			}

			// Build an explicit list of categories, including any hidden parent categories.
			// By adding any explicitly named categories, even hidden ones, we can represent them
			// in the category tree.
			m_aAllCats = m_aCats.GetCategories(FinModel.PseudoCategories.NoPseudoCategory, null);

			// Add the top level explicit categories to the tree view.
			this._AddTreeNodes(vNodes, m_aAllCats.GetTopLevelCategories(), aSelectedCat);

			// Expanding and EnsureVisible run after EndUpdate so that the scroll position is
			// computed against the finished tree.
			this.EndUpdate();

			// Expand the root category, if it exists.
			if( m_aRootCatNode != null )
				m_aRootCatNode.Expand();

			// Make sure the selected tree node is visible.
			System.Windows.Forms.TreeNode aSelectedTreeNode = this.SelectedNode;
			if( aSelectedTreeNode != null )
				aSelectedTreeNode.EnsureVisible();
		}

		public void RefreshNode(System.Windows.Forms.TreeNode aNode)
		{
			FinModel.Category aCat = aNode.Tag as FinModel.Category;
			if (aCat != null)
				_SetNodeCategory(aNode, aCat);
			// The invalidated area spans from the node to the right edge, matching the full-row
			// area painted by OnDrawNode.
			this.Invalidate(_GetExtendedNodeBounds(aNode.Bounds));
		}

		/// <summary>
		/// Find the tree node matching a full category name.
		/// </summary>
		/// <param name="sFullName">A full category name, like "Food:Eating out:Restaurant".</param>
		/// <returns>The matching TreeNode, or null.</returns>
		public System.Windows.Forms.TreeNode FindNode(string sFullName)
		{
			// A null name stands for the root node; when no root node exists this returns null.
			if( sFullName == null )
				return m_aRootCatNode;

			// Explicit categories live under the root node when it exists, so the search starts
			// there; pseudo category names are never matched at the top level either way because
			// they sit beside the explicit categories.
			if( m_aRootCatNode != null )
				return _FindNode(m_aRootCatNode.Nodes, sFullName);

			return _FindNode(this.Nodes, sFullName);
		}

		/// <summary>
		/// Select the tree node matching a full category name.
		/// </summary>
		/// <param name="sSelectedCategory">A full category name, like "Food:Eating out:Restaurant".</param>
		public void Select(string sSelectedCategory)
		{
			this.SelectedNode = this.FindNode(sSelectedCategory);
		}

		/// <summary>
		/// Gets all checked categories.
		/// </summary>
		/// <returns>An array of string, the full names of the checked categories,
		/// in tree order.</returns>
		public string[] GetCheckedCategories()
		{
			var aCheckedCats = new System.Collections.Generic.List<string>();
			this._GetCheckedCategories(this.Nodes, aCheckedCats);
			return aCheckedCats.ToArray();
		}

		/// <summary>
		/// Checks the specified categories and unchecks all other categories.
		/// Must be in alphabetical order.
		/// </summary>
		public void CheckCategories(string[] vsFullNames)
		{
			// The string overload of _Check uses a binary search, so vsFullNames must be sorted
			// with the default string comparer or checked names may be missed.
			this.BeginUpdate();
			this._Check(this.Nodes, vsFullNames);
			this.EndUpdate();
		}

		/// <summary>
		/// Uncheck or check all categories.  Ignore their current check state.
		/// </summary>
		public void CheckAllCategories(bool fCheck)
		{
			this.BeginUpdate();
			this._Check(this.Nodes, fCheck);
			this.EndUpdate();
		}

		/// <summary>
		/// Dispose of the list box, releasing all resources.  DANGER: The caller must
		/// have already removed the control from the form prior to calling.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			// Release the reference to the model etc.
			m_aCats = null;
			m_aAllCats = null;

			// Inherit Dispose.
			base.Dispose(fDisposing);
		}

		/// <summary>
		/// Selects the tree node under the mouse.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// Selecting on mouse down makes a right click select the node too, before any context
			// menu uses SelectedCategory.
			base.OnMouseDown(e);

			// The tree view does not update the container SelectedIndex when the
			// user clicks to select a new tree node.  So do it here.
			this.SelectedNode = this.GetNodeAt(e.Location);
		}

		/// <summary>
		/// Drag a category name from the category tree view.
		/// </summary>
		protected override void OnItemDrag(System.Windows.Forms.ItemDragEventArgs e)
		{
			if( e.Button == System.Windows.Forms.MouseButtons.Left )
			{
				System.Windows.Forms.TreeNode aNode = (System.Windows.Forms.TreeNode)e.Item;
				FinModel.Category aCat = aNode.Tag as FinModel.Category;

				// Don't allow the root or pseudo categories be dragged.
				if( aNode != m_aRootCatNode && aNode != m_aNeedCatNode && aNode != m_aAutoCatNode && aNode != m_aOmitCatNode && aCat != null )
					this.DoDragDrop(aCat.FullName, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move);
			}
		}

		protected override void OnDragEnter(System.Windows.Forms.DragEventArgs aDrag)
		{
			_UpdateDrag(aDrag);
		}

		protected override void OnDragOver(System.Windows.Forms.DragEventArgs aDrag)
		{
			_UpdateDrag(aDrag);
		}

		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs aDrag)
		{
			string sDestFullName = _UpdateDrag(aDrag);
			if( sDestFullName == null )
				return;
			// _UpdateDrag has already verified the dragged data is a non-empty string and the
			// target is valid.
			string sSrcFullName = (string)aDrag.Data.GetData(typeof(string));
			// For the root node the destination name is the empty string, so aDestCat is whatever
			// FindCategory returns for it, and MoveCategory receives that as the new parent.
			FinModel.Category aDestCat = m_aCats.FindCategory(sDestFullName);
			FinModel.Category aSrcCat = m_aCats.FindCategory(sSrcFullName);
			// A name that is not in the category collection is taken to be an auto-category and is
			// added as a new explicit category rather than moved.
			if( aSrcCat == null )
			{
				// The source category does not exist, must be an auto-category.
				aSrcCat = new FinModel.Category(m_aCats.Model, sSrcFullName);
				m_aCats.AddCategory(aSrcCat);
			}
			else
			{
				// Move the source category to the destination category.
				m_aCats.MoveCategory(aSrcCat, aDestCat);
			}

			// Update the tree view with the change, and list view with new selected category.
			this.ReFill(aSrcCat, null);
		}

		protected override void OnBeforeLabelEdit(System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// Inherit.
			base.OnBeforeLabelEdit(e);

			// User pressed ESC, not interested.
			if( e.CancelEdit )
				return;

			// Can't edit the root or pseudo category nodes.
			if( e.Node == m_aRootCatNode || e.Node == m_aNeedCatNode || e.Node == m_aAutoCatNode || e.Node == m_aOmitCatNode )
			{
				e.CancelEdit = true;
				return;
			}
		}

		protected override void OnAfterLabelEdit(System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			System.Windows.Forms.TreeNode aNode = e.Node;
			// The cast is made before base.OnAfterLabelEdit so that the node state is read as it
			// was when the edit ended.
			FinModel.Category aCat = (aNode != null) ? (FinModel.Category)aNode.Tag : null;

			// Trim off leading and trailing white space.
			string sNewName = FinModel.Model.Trim(e.Label);

			// Inherit.
			base.OnAfterLabelEdit(e);

			// User pressed ESC, not interested.
			if( e.CancelEdit )
				return;

			// Verify the new category name.
			if( aNode == null || aCat == null || sNewName == null || sNewName == aCat.Name )
			{
				e.CancelEdit = true;
				return;
			}

			// Verify that the new category name is acceptable by checking that it is
			// not being used in any other position.
			if( sNewName.Contains(":") )
			{
				// The new name may not contain a ":" because the ":" is that category level
				// separator.
				e.CancelEdit = true;
				Txt.ShowWarning("CategoryTreeView_InvalidNaming");
				// Reopening the editor lets the user correct the name instead of losing the edit.
				aNode.BeginEdit();
				return;
			}
			// Get the full name of the new category.
			string sParentFullName = aCat.ParentFullName;
			// A top level category has no parent, so its full name is just the new name, e.g.
			// renaming "Food:Snacks" to "Treats" gives "Food:Treats", while renaming "Food" gives
			// "Food".
			string sNewFullName = (sParentFullName != null) ? (sParentFullName + ":" + sNewName) : sNewName;
			if( m_aCats.FindCategory(sNewFullName) != null )
			{
				// Disallow because the new category would create a duplicate.
				e.CancelEdit = true;
				Txt.ShowWarning("CategoryTreeView_DupeNaming");
				aNode.BeginEdit();
				return;
			}

			// Perform the renaming in the model.  This will also change parent full names
			// for all categories that point to the changed category.
			m_aCats.ChangeCategoryFullName(aCat, sNewFullName);
			// The model has already changed the full name, so the node is refreshed from the
			// category before the edit is closed.
			_SetNodeCategory(aNode, aCat);

			// Allow label edit
			aNode.EndEdit(false);
		}

		protected override void OnNodeMouseClick(System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseClick(e);

			// The tree view does not update the container SelectedIndex when the
			// user clicks to select a new tree node.  So do it here.
			this.SelectedNode = e.Node;

			// Activate the node upon single click, if desired.
			if( m_nActivate == CategoryTreeViewActivate.SingleClick &&
				(int)e.Button == (int)System.Windows.Forms.MouseButtons.Left )
			{
				// Activation only happens on the label or the area to the right of it, so clicks
				// on the expand glyph, check box or icon area do not activate.
				System.Windows.Forms.TreeViewHitTestInfo info = this.HitTest(e.Location);
				if( (info.Location & (System.Windows.Forms.TreeViewHitTestLocations.Label |
					System.Windows.Forms.TreeViewHitTestLocations.RightOfLabel)) != 0 )
				{
					OnNodeActivate(System.EventArgs.Empty);
				}
			}
		}

		protected override void OnNodeMouseDoubleClick(System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseDoubleClick(e);

			// Activate the node upon double click, if desired.
			if( m_nActivate == CategoryTreeViewActivate.DoubleClick &&
				(int)e.Button == (int)System.Windows.Forms.MouseButtons.Left )
			{
				System.Windows.Forms.TreeViewHitTestInfo info = this.HitTest(e.Location);
				if( (info.Location & (System.Windows.Forms.TreeViewHitTestLocations.Label |
					System.Windows.Forms.TreeViewHitTestLocations.RightOfLabel)) != 0 )
				{
					OnNodeActivate(System.EventArgs.Empty);
				}
			}
		}

		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			// Inherit.
			base.OnKeyPress(e);

			// Press Enter on a node, alternate to double-click.
			if( !e.Handled && e.KeyChar == '\r' )
			{
				OnNodeActivate(System.EventArgs.Empty);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Draws the specified tree node, with appearance flags.
		/// </summary>
		/// <param name="e">Contains tree node to draw, with appearance flags and the graphics context to use.</param>
		protected override void OnDrawNode(System.Windows.Forms.DrawTreeNodeEventArgs e)
		{
			System.Windows.Forms.TreeNode aNode = e.Node;
			System.Drawing.Rectangle aBounds = e.Bounds;
			// The tree view can ask to draw nodes that are not visible with empty bounds; those
			// are skipped.
			if( aBounds.Width <= 0 || aBounds.Height <= 0 )
				return;

			// The painted area is widened to the client's right edge so the selection highlight
			// covers the whole row.
			aBounds = _GetExtendedNodeBounds(e.Bounds);

			// Draw the background.
			if( (e.State & System.Windows.Forms.TreeNodeStates.Selected) != 0 )
			{
				System.Drawing.Brush aBackgroundBrush = new System.Drawing.SolidBrush(MainForm.ShinyTheme.ShinyColorBackgroundSelected);

				// Use if to get the entire row to highlight.
				e.Graphics.FillRectangle(aBackgroundBrush, aBounds);

				aBackgroundBrush.Dispose();
			}
			else
			{
				System.Drawing.Brush aBackgroundBrush = new System.Drawing.SolidBrush(this.BackColor);
				e.Graphics.FillRectangle(aBackgroundBrush, aBounds);
				aBackgroundBrush.Dispose();
			}

			// Get the text color.
			System.Drawing.Color aTextColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			System.Drawing.Color aDescriptionColor = MainForm.ShinyTheme.ShinyColorTextTertiary;
			if( (e.State & System.Windows.Forms.TreeNodeStates.Grayed) != 0 )
				aTextColor = MainForm.ShinyTheme.ShinyColorTextSecondary;

			System.Drawing.Rectangle aCategoryRect = new System.Drawing.Rectangle(aBounds.X + 4, aBounds.Y,
				aBounds.Width - 4, aBounds.Height);

			if( aNode.ImageKey != null )
			{
				// An ImageKey that is not in the image list yields null here and the node is then
				// drawn without an icon.
				System.Drawing.Image aImage = g_aImageList.Images[aNode.ImageKey];
				if( aImage != null )
				{
					// The icon images need to be clipped to a square area.
					int nImageX = aBounds.X + 4;
					// The icon is centred vertically, e.g. a 16 pixel icon in a 24 pixel row gets
					// a top offset of (24 - 16) / 2 = 4.
					int nImageY = aBounds.Y + (aBounds.Height - aImage.Height) / 2;

					Telvolix.TelvolixGraphics.DrawMaskImage(
						e.Graphics,
						aImage,
						aTextColor,
						nImageX,
						nImageY);

					// Forget the space used for the clipping of the icon.
					aCategoryRect = new System.Drawing.Rectangle(nImageX + aImage.Width + 4, aBounds.Y,
						aBounds.Width - aImage.Width - 8, aBounds.Height);
				}
			}

			// Get the font for the node.
			System.Drawing.Font aFont = aNode.NodeFont;
			if( aFont == null )
				aFont = this.Font;

			string sCatName = aNode.Text;
			string sCatDescription = null;

			// If this happens to be a category, use accurate text.
			FinModel.Category aCat = (FinModel.Category)aNode.Tag;
			if( aCat != null )
			{
				sCatName = aCat.Name;
				sCatDescription = aCat.Description;
			}

			// Draw the text.
			System.Drawing.StringFormat aStringFormat = new System.Drawing.StringFormat();
			aStringFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap |
				System.Drawing.StringFormatFlags.NoClip;
			aStringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
			aStringFormat.Trimming = System.Drawing.StringTrimming.None;
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			// Draw the category name.
			System.Drawing.Brush aTextBrush = new System.Drawing.SolidBrush(aTextColor);
			e.Graphics.DrawString(sCatName, aFont, aTextBrush, aCategoryRect, aStringFormat);
			aTextBrush.Dispose();

			// Draw the category description, if it exists.
			if( m_fShowDescription && sCatDescription != null )
			{
				// Calculate the width of the name text, without clipping.
				System.Drawing.Size aCatNameSize = System.Drawing.Size.Round(
					e.Graphics.MeasureString(sCatName, aFont, Int32.MaxValue, aStringFormat));

				// Width extends to the right edge.
				aCategoryRect = new System.Drawing.Rectangle(
					aCategoryRect.X + aCatNameSize.Width + 4, aCategoryRect.Y,
					aCategoryRect.Width - aCatNameSize.Width - 4, aCategoryRect.Height);

				// Use a lighter brush for the description.
				System.Drawing.Brush aDescriptionBrush = new System.Drawing.SolidBrush(aDescriptionColor);
				e.Graphics.DrawString(sCatDescription, aFont, aDescriptionBrush, aCategoryRect, aStringFormat);
				aDescriptionBrush.Dispose();
			}

			// Draw a focus rectangle if the node has focus.
			if( (e.State & System.Windows.Forms.TreeNodeStates.Focused) != 0 )
			{
				// We don't need a special italic font for this focus rectangle, we'll just draw
				// around the existing bounds.
				System.Windows.Forms.ControlPaint.DrawFocusRectangle(e.Graphics, aBounds);
			}
		}

		/// <summary>
		/// Raises the NodeActivate event.
		/// </summary>
		protected internal virtual void OnNodeActivate(System.EventArgs e)
		{
			// Any subscriber can start the activation; the event is raised only when someone is
			// attached.
			if( this.NodeActivate != null )
				this.NodeActivate(this, e);
		}

		/// <summary>
		/// If the tree node is a check mark on, also checkmark the children, subchildren etc.
		/// </summary>
		protected override void OnAfterCheck(System.Windows.Forms.TreeViewEventArgs e)
		{
			// Ignore check setting by setting checked property directly, only check when changed by user.
			if (e.Action == System.Windows.Forms.TreeViewAction.Unknown)
				return;

			// Check if the user holding down a modifier key while selecting the check box.  During
			// snap selecting, when the user holds down the control key, we don't want to affect
			// additional check boxes.
			if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control)
			{
				System.Windows.Forms.TreeNode aNode = e.Node;
				_Check(aNode.Nodes, aNode.Checked);
			}

			// Inherit.
			base.OnAfterCheck(e);
		}

		/// <summary>
		/// Takes note that a category tree node was expanded.
		/// </summary>
		protected override void OnAfterExpand(System.Windows.Forms.TreeViewEventArgs e)
		{
			System.Windows.Forms.TreeNode aNode = e.Node;
			if (aNode != null)
			{
				// The category keeps the expanded state so that the next ReFill restores it
				// through IsExpanded.
				FinModel.Category aCat = (FinModel.Category)aNode.Tag;
				if(aCat != null)
					aCat.Expand();
			}

			// Inherit.
			base.OnAfterExpand(e);
		}

		/// <summary>
		/// Takes note that a category tree node was collapsed.
		/// </summary>
		protected override void OnAfterCollapse(System.Windows.Forms.TreeViewEventArgs e)
		{
			System.Windows.Forms.TreeNode aNode = e.Node;
			if (aNode != null)
			{
				FinModel.Category aCat = (FinModel.Category)aNode.Tag;
				if (aCat != null)
					aCat.Collapse();
			}

			// Inherit.
			base.OnAfterCollapse(e);
		}

		/// <summary>
		/// Add the specified category list to the tree view.
		/// </summary>
		/// <param name="vTreeNodes">The current set of nodes in the tree view, to which new nodes
		/// are to be added.  May not be null.</param>
		/// <param name="vCats">A category list with categories that should show up as children
		/// to the specified vNode.  It may or may not contain children, this is checked
		/// via the given tree node.  The categories must already have been sorted and uniquified.
		/// May not be null, may be empty.</param>
		/// <param name="aSelectThisCat">If this category exists in the tree, it's selected.
		/// May be null.  This category must exist in vCats, and is not otherwise checked by this function.</param>
		private void _AddTreeNodes(System.Windows.Forms.TreeNodeCollection vTreeNodes, FinModel.CategoryList vCats, FinModel.Category aSelectThisCat)
		{
			foreach( FinModel.Category aCat in vCats )
			{
				System.Windows.Forms.TreeNode aKidNode = new System.Windows.Forms.TreeNode();
				this._SetNodeCategory(aKidNode, aCat);
				vTreeNodes.Add(aKidNode);

				// Track whether we need to select this category.
				if( aCat == aSelectThisCat )
					this.SelectedNode = aKidNode;

				// Add the child categories.
				FinModel.CategoryList vChildCats = m_aAllCats.GetChildCategories(aCat);
				if( vChildCats != null && vChildCats.Count > 0 )
				{
					// This tree node has children, add them.
					this._AddTreeNodes(aKidNode.Nodes, vChildCats, aSelectThisCat);

					// Expand the node, if desired.
					if( aCat.IsExpanded )
						aKidNode.Expand();
					else
						aKidNode.Collapse(/*bIgnoreChildren =*/ true);
				}
			}
		}

		/// <summary>
		/// Sets the node icon depending on its category.
		/// </summary>
		private void _SetNodeCategory(System.Windows.Forms.TreeNode aNode, FinModel.Category aCat)
		{
			aNode.Tag = aCat;
			aNode.Text = this._GetTreeNodeLabelText(aCat);
			aNode.ImageKey = aNode.SelectedImageKey = aCat.EffectiveIconName;
		}

		/// <summary>
		/// Find the tree node matching a full category name, recursive helper function.
		/// </summary>
		/// <param name="sFullName">A full category name, like "Food:Eating out:Restaurant".</param>
		/// <returns>The matching TreeNode, or null.</returns>
		private System.Windows.Forms.TreeNode _FindNode(System.Windows.Forms.TreeNodeCollection vNodes, string sFullName)
		{
			// Break up the full name into its component names.
			string sName = sFullName;
			string sRestFullName = null;
			// The name is split at the first colon, e.g. "Food:Eating out:Restaurant" matches
			// "Food" here and searches "Eating out:Restaurant" among its children.
			int nColon = sFullName.IndexOf(':');
			if( nColon >= 0 )
			{
				sName = sFullName.Substring(0, nColon);
				sRestFullName = sFullName.Substring(nColon + 1);
			}

			// Look in the nodes for a match to this name.
			foreach( System.Windows.Forms.TreeNode aChildNode in vNodes )
			{
				FinModel.Category aChildCat = aChildNode.Tag as FinModel.Category;
				// The search follows only the first child with a matching name, so duplicate
				// sibling names would hide later ones.
				if( aChildCat != null && aChildCat.Name == sName )
				{
					// Found a match.
					if( sRestFullName == null )
					{
						// The search for this node is complete.
						return aChildNode;
					}

					// Continue searching the child nodes where there's a match for this name.
					return _FindNode(aChildNode.Nodes, sRestFullName);
				}
			}

			// Didn't find a match at this level.
			return null;
		}

		/// <summary>
		/// Recursive helper function for GetCheckedCategories.
		/// </summary>
		/// <param name="vNodes">One level of tree view nodes to search in.  May not be null.</param>
		/// <param name="vCats">The set of checked categories.  The caller may pre-populate this collection
		/// as they like, we'll add any that are checked.  May be empty, but may not be null.</param>
		private void _GetCheckedCategories(System.Windows.Forms.TreeNodeCollection vNodes, System.Collections.IList vCats)
		{
			// Check all nodes at this level.
			foreach( System.Windows.Forms.TreeNode aNode in vNodes )
			{
				if( aNode.Checked )
				{
					FinModel.Category aCat = aNode.Tag as FinModel.Category;
					if( aCat != null )
						vCats.Add(aCat.FullName);
				}

				// Recurse to check children nodes.
				this._GetCheckedCategories(aNode.Nodes, vCats);
			}
		}

		/// <summary>
		/// Recursively uncheck or check all nodes.
		/// </summary>
		private void _Check(System.Windows.Forms.TreeNodeCollection vNodes, bool fCheck)
		{
			foreach( System.Windows.Forms.TreeNode aNode in vNodes )
			{
				aNode.Checked = fCheck;

				// Recursively check children nodes.
				this._Check(aNode.Nodes, fCheck);
			}
		}

		/// <summary>
		/// Recursively check certain nodes.
		/// </summary>
		/// <param name="vsCats">Must be sorted in alphabetical order.</param>
		private void _Check(System.Windows.Forms.TreeNodeCollection vNodes, string[] vsCats)
		{
			foreach( System.Windows.Forms.TreeNode aNode in vNodes )
			{
				FinModel.Category aCat = aNode.Tag as FinModel.Category;
				if( aCat != null )
				{
					// Check or uncheck the node depending on whether it's in the specified set.
					int nIndex = Array.BinarySearch(vsCats, aCat.FullName);
					aNode.Checked = nIndex >= 0;
				}

				// Recursively check children nodes.
				this._Check(aNode.Nodes, vsCats);
			}
		}

		/// <summary>
		/// Calculate the bounds rectangle for a node, as used by this tree view.
		/// </summary>
		private System.Drawing.Rectangle _GetExtendedNodeBounds(System.Drawing.Rectangle tBounds)
		{
			// The left edge is moved one pixel in, and the width reaches the client's right edge,
			// e.g. a node at X 40 in a 300 pixel wide view gives X 41 and width 259.
			int iNodeWidth = tBounds.X + 1;
			return new System.Drawing.Rectangle(iNodeWidth, tBounds.Y, this.ClientRectangle.Width - iNodeWidth, tBounds.Height);
		}

		/// <summary>
		/// Calculate the text to show on the tree view row for the specified category.
		/// </summary>
		/// <param name="aCategory">Category for row</param>
		/// <returns>Display text for the row</returns>
		private string _GetTreeNodeLabelText(FinModel.Category aCategory)
		{
			if (aCategory == null)
				return null;

			string sCatName = FinModel.Model.Trim(aCategory.Name);
			string sCatDescription = FinModel.Model.Trim(aCategory.Description);

			// Names and descriptions are trimmed first, so a whitespace-only value counts as
			// missing.
			if (sCatName == null && sCatDescription == null)
				return null;
			if (sCatName == null)
				return sCatDescription;
			if (m_fShowDescription == true && sCatDescription != null)
				return sCatName + " (" + sCatDescription + ")";
			return sCatName;
		}

		private string _UpdateDrag(System.Windows.Forms.DragEventArgs aDrag)
		{
			System.Windows.Forms.DragDropEffects nEffect;

			// Verify the source of the drag allowed.
			string sSrcFullName = (string)aDrag.Data.GetData(typeof(string));
			// Only string data is accepted; drags of other formats yield a null string and are
			// refused.
			if( sSrcFullName == null || sSrcFullName == "" )
			{
				aDrag.Effect = System.Windows.Forms.DragDropEffects.None;
				return null;
			}

			// Moving one category to a new parent category?  Or adding a new category?
			FinModel.Category aSrcCat = m_aCats.FindCategory(sSrcFullName);
			// An existing category is moved; an unknown name creates a new category, shown as a
			// copy.
			if( aSrcCat != null )
				nEffect = System.Windows.Forms.DragDropEffects.Move;
			else
				nEffect = System.Windows.Forms.DragDropEffects.Copy;

			// If the drag is occurring outside this tree view, don't allow it.
			System.Drawing.Point aScreenPt = new System.Drawing.Point(aDrag.X, aDrag.Y);
			System.Drawing.Point aTreeViewPt = this.PointToClient(aScreenPt);
			if( !this.ClientRectangle.Contains(aTreeViewPt) )
			{
				aDrag.Effect = System.Windows.Forms.DragDropEffects.None;
				return null;
			}

			// Figure out if the mouse is pointing to a node.
			System.Drawing.Point aTreeViewMousePoint = this.PointToClient(aScreenPt);
			System.Windows.Forms.TreeNode aDestNode = this.GetNodeAt(aTreeViewMousePoint);

			// No selected node, can't do an accurate drag, don't allow it.
			if( aDestNode == null )
			{
				aDrag.Effect = System.Windows.Forms.DragDropEffects.None;
				return null;
			}

			// Don't allow the end-user to drop onto the pseudo category nodes.
			if( aDestNode == m_aNeedCatNode || aDestNode == m_aAutoCatNode || aDestNode == m_aOmitCatNode )
			{
				aDrag.Effect = System.Windows.Forms.DragDropEffects.None;
				return null;
			}

			// If over the root node, accept any drop.
			if( aDestNode == m_aRootCatNode )
			{
				aDrag.Effect = nEffect;
				// The empty string signals a drop on the root node; OnDragDrop treats only null as
				// refused.
				return string.Empty;
			}

			// Not allowed to drag&drop onto yourself.
			FinModel.Category aDestCat = (FinModel.Category)aDestNode.Tag;
			// A category cannot be dropped onto itself, onto one of its own descendants, or onto
			// its current parent, where a move would change nothing.
			if( aDestCat == null || aDestCat.FullName == sSrcFullName || aDestCat.BelongsTo(sSrcFullName) ||
				FinModel.Category.GetParentFullName(sSrcFullName) == aDestCat.FullName )
			{
				aDrag.Effect = System.Windows.Forms.DragDropEffects.None;
				return null;
			}

			// All is okay.
			aDrag.Effect = nEffect;
			return aDestCat.FullName;
		}

		/// <summary>
		/// A set of icons for categories and pseudo categories, keyed by icon name.
		/// </summary>
		static CategoryTreeView()
		{
			g_aImageList = new System.Windows.Forms.ImageList();
			g_aImageList.ImageSize = new System.Drawing.Size(16, 16);
			g_aImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			// The three built-in names are added before the model's icons, so any category icon
			// using the same key cannot be added again and would throw.
			g_aImageList.Images.Add("default", CategoryIconResource.GetCategoryImage("default"));
			g_aImageList.Images.Add("exclude", CategoryIconResource.GetCategoryImage("exclude"));
			g_aImageList.Images.Add("magic", CategoryIconResource.GetCategoryImage("magic"));
			foreach (FinModel.CategoryIcon aCategoryIcon in FinModel.CategoryIcons.AllIcons)
			{
				g_aImageList.Images.Add(aCategoryIcon.IconName,
										CategoryIconResource.GetCategoryImage(aCategoryIcon.IconName));
			}
		}

		/// <summary>
		/// Occurs when the end-user activates the selected node.
		/// </summary>
		public event EventHandler NodeActivate;

		/// <summary>
		/// See ShowDescription property.
		/// </summary>
		private bool m_fShowDescription = true;

		/// <summary>
		/// See Activate property.
		/// </summary>
		private CategoryTreeViewActivate m_nActivate = CategoryTreeViewActivate.SingleClick;

		/// <summary>
		/// The hierarchy that is being represented by the tree view.
		/// </summary>
		private FinModel.Categories m_aCats;

		/// <summary>
		/// The complete set of categories, including auto-categories, plus
		/// any hidden parent categories.  We need to know this so we can express
		/// all the nodes in the tree, even auto-categories.
		/// </summary>
		private FinModel.CategoryList m_aAllCats;

		/// <summary>
		/// Maintains a list of all the available icons for categories and pseudo categories.
		/// </summary>
		private static System.Windows.Forms.ImageList g_aImageList;

		/// <summary>
		/// A node that represents the parent category to all other categories.  It does
		/// not show up in the file or database, it's just a convenience in the category editor.
		/// </summary>
		private System.Windows.Forms.TreeNode m_aRootCatNode;

		/// <summary>
		/// A node that represents categories that with no known category.
		/// </summary>
		private System.Windows.Forms.TreeNode m_aNeedCatNode;

		/// <summary>
		/// A node that represents the set of auto-generated categories, i.e. derived from
		/// auto-categories.
		/// </summary>
		private System.Windows.Forms.TreeNode m_aAutoCatNode;

		/// <summary>
		/// A node that represents categories that should always be omitted from computations.
		/// </summary>
		private System.Windows.Forms.TreeNode m_aOmitCatNode;
	}
}
