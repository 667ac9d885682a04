/*
 * Provides a drop-down that hosts a panel holding an optional icon-and-caption header above a
 * category tree. Setting Caption shows or hides the header and moves the tree below it. ReFill
 * resolves the selected and suggested category names through the model and repopulates the tree.
 * When the tree raises NodeActivate, the popup closes and then raises CategorySelected; handlers
 * read SelectedCategory to get the choice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.Telvolix;
using Galvira.Windows.Forms;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/// <summary>
	/// This popup contains a category tree with the ability
	/// to select the target category for a transactions.
	/// </summary>
	internal class CategoryPopup : ToolStripDropDown
	{
		//----------------------------------------
		#region Fields

		private Model m_aModel;
		private Panel m_aPanel;
		private Label m_aImageLabel;
		private Label m_aCaptionLabel;
		private CategoryTreeView m_aCategoryTreeView;
		private ToolStripControlHost m_aCategoryTreeViewControlHost;

		#endregion
		//----------------------------------------
		#region Construction

		public const int DEFAULT_WIDTH = 400;
		public const int DEFAULT_HEIGHT = 360;

		private const int HMARGIN = 16;
		private const int VMARGIN = 8;

		private const int ICONSIZE = 16;

		public CategoryPopup(Model aModel, PseudoCategories nPseudoCategories)
		{
			m_aModel = aModel;
			m_aPanel = new Panel();
			m_aPanel.Size = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);
			// The panel shows only as a 1-pixel frame in the divider color, because every child is
			// inset by 1 pixel on each side.
			m_aPanel.BackColor = MainForm.ShinyTheme.ShinyColorDivider;

			m_aImageLabel = new Label();
			m_aImageLabel.BackColor = MainForm.ShinyTheme.ShinyColorBackgroundToolbar;
			m_aImageLabel.FlatStyle = FlatStyle.Standard;
			m_aImageLabel.Image = MainForm.LoadSmallImage("Magic.ico", MainForm.ShinyTheme.ShinyColorTextSecondary, null);
			m_aImageLabel.ImageAlign = ContentAlignment.TopLeft;
			m_aImageLabel.Padding = new Padding(HMARGIN - 2, VMARGIN - 2, 0, VMARGIN - 2);
			m_aImageLabel.Margin = Padding.Empty;
			// The icon column is HMARGIN + ICONSIZE = 32 pixels wide, so the caption label starts
			// at x = 1 + 32 = 33.
			m_aImageLabel.Bounds = new Rectangle(1, 1, HMARGIN + ICONSIZE, HMARGIN + ICONSIZE);
			m_aImageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			m_aImageLabel.Parent = m_aPanel;
			m_aImageLabel.Visible = false;

			m_aCaptionLabel = new Label();
			m_aCaptionLabel.Font = Theme.SubHeadingTextFont;
			m_aCaptionLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aCaptionLabel.BackColor = MainForm.ShinyTheme.ShinyColorBackgroundToolbar;
			m_aCaptionLabel.TextAlign = ContentAlignment.TopLeft;
			m_aCaptionLabel.FlatStyle = FlatStyle.Standard;
			m_aCaptionLabel.Padding = new Padding(HMARGIN - 2, VMARGIN - 2, 14, VMARGIN - 2);
			m_aCaptionLabel.Margin = Padding.Empty;
			// The width 400 - 2 - 16 - 16 = 366 runs the caption to the panel's inner right edge.
			m_aCaptionLabel.Bounds = new Rectangle(1 + HMARGIN + ICONSIZE, 1, DEFAULT_WIDTH - 2 - HMARGIN - ICONSIZE,
				HMARGIN + m_aCaptionLabel.PreferredHeight);
			m_aCaptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aCaptionLabel.Parent = m_aPanel;
			m_aCaptionLabel.Visible = false;

			m_aCategoryTreeView = new CategoryTreeView(aModel, nPseudoCategories, false);
			m_aCategoryTreeView.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aCategoryTreeView.BorderStyle = BorderStyle.None;
			m_aCategoryTreeView.Margin = Padding.Empty;
			// The tree at first fills the whole inner area of 398 by 358, since the header is
			// hidden until a caption is set.
			m_aCategoryTreeView.Bounds = new Rectangle(1, 1, DEFAULT_WIDTH - 2, DEFAULT_HEIGHT - 2);
			m_aCategoryTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_aCategoryTreeView.Parent = m_aPanel;

			// Wrapping the panel in a ToolStripControlHost is what lets ordinary controls appear
			// inside a ToolStripDropDown.
			m_aCategoryTreeViewControlHost = new ToolStripControlHost(m_aPanel);
			m_aCategoryTreeViewControlHost.Margin = Padding.Empty;
			m_aCategoryTreeViewControlHost.Padding = Padding.Empty;
			m_aCategoryTreeViewControlHost.Size = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);

			Padding = Padding.Empty;
			Margin = Padding.Empty;
			this.Items.Add(m_aCategoryTreeViewControlHost);

			m_aCategoryTreeView.NodeActivate += new EventHandler(CategoryTreeView_NodeActivate);
		}

		public string Caption
		{
			get { return m_aCaptionLabel.Text; }
			set
			{
				// A null caption is treated as empty, which hides the header and gives the tree
				// the full height.
				string sCaption = (value ?? string.Empty);
				// This is the inner width between the two 1-pixel borders, and it is also the
				// tree's width.
				int nPanelWidth = m_aPanel.Width - 2;
				int nCaptionHeight = 0;
				if (string.IsNullOrEmpty(sCaption) == false)
				{
					m_aImageLabel.Visible = true;
					m_aCaptionLabel.Visible = true;
					using (Graphics g = CreateGraphics())
					{
						// The caption is wrapped to the width beside the icon less the label's
						// horizontal padding and is at least one icon tall, plus HMARGIN of padding;
						// a 20 pixel text height gives 20 + 16 = 36.
						nCaptionHeight = Math.Max((int)Math.Ceiling(g.MeasureString(sCaption, m_aCaptionLabel.Font, nPanelWidth - HMARGIN - ICONSIZE - m_aCaptionLabel.Padding.Horizontal).Height), ICONSIZE)
							+ HMARGIN;
					}
				}
				else
				{
					m_aImageLabel.Visible = false;
					m_aCaptionLabel.Visible = false;
				}
				m_aCaptionLabel.Text = sCaption;
				// With no caption, both labels get height 0. With a 36-pixel header, the tree
				// starts at y = 37 and is 360 - 36 - 2 = 322 pixels tall.
				m_aImageLabel.Height = nCaptionHeight;
				m_aCaptionLabel.Height = nCaptionHeight;
				m_aCategoryTreeView.Bounds = new Rectangle(1,
					1 + nCaptionHeight,
					nPanelWidth,
					m_aPanel.Height - nCaptionHeight - 2);
			}
		}

		public Category SelectedCategory
		{
			get
			{
				// The result is null when no node is selected or when the node's Tag is not a
				// Category.
				TreeNode aNode = m_aCategoryTreeView.SelectedNode;
				if (aNode != null)
					return aNode.Tag as Category;
				return null;
			}
		}

		public void ReFill(string sSelectedCategory, string sSuggestedCategory)
		{
			Category aSelectedCategory = m_aModel.Categories.FindCategory(sSelectedCategory);
			Category aSuggestedCategory = m_aModel.Categories.FindCategory(sSuggestedCategory);
			m_aCategoryTreeView.ReFill(aSelectedCategory, aSuggestedCategory);
		}

		/// <summary>
		/// Focus moves to the tree after the popup opens, so arrow keys and Enter act on the tree
		/// at once.
		/// </summary>
		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);
			m_aCategoryTreeView.Select();
			m_aCategoryTreeView.Focus();
		}

		private void CategoryTreeView_NodeActivate(object sender, EventArgs e)
		{
			// The popup closes before CategorySelected is raised, so handlers run with the popup
			// already hidden. The tree still holds the selected node for SelectedCategory.
			this.Close();
			OnCategorySelected(EventArgs.Empty);
		}

		#endregion
		//----------------------------------------
		#region CategorySelected event

		public event EventHandler CategorySelected;

		protected internal virtual void OnCategorySelected(EventArgs e)
		{
			// The event is raised only when a handler is attached.
			if (CategorySelected != null)
				CategorySelected(this, e);
		}

		#endregion
	}
}
