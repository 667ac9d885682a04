/*
 * Supplies the macOS category-tree row view and the commands and context-menu items that act on
 * categories, catalogs, a portfolio header and online banking contacts. The row view keeps its
 * title, indent and styling in fields, and rebuilds its attributed text or images whenever a
 * styling property changes. Its Layout places subviews left to right from a running x offset.
 * Commands read the shared model session singleton to set their caption and enabled state in
 * RefreshEnabledState, then change the category model or hand work to a Payments helper in
 * Execute. Context-menu items enable themselves from the current selection and, when activated,
 * write their stored value into each selected category.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using AppKit;
using Foundation;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.Mac;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
	/// <summary>
	/// One category row: raises Clicked when the chevron button is pressed and DidChooseChanged
	/// when the checkbox toggles; ObjectTag lets callers attach their own data to the row.
	/// </summary>
	public class CategoryExpandTableCell : NSView
	{
		private NSButton										m_aExpandButton;
		/// <summary>
		/// Created only when the constructor receives fCheckBox true and null otherwise, which is
		/// why Layout checks it for null and MouseDown checks m_fCheckbox first.
		/// </summary>
		private NSButton										m_aCheckBoxButton;
		private NSImageView										m_aImageView;
		private NSTextField										m_aTextField;

		/// <summary>
		/// Icon slot widths used by Layout through _ICONWIDTH; each indent level advances by the
		/// chosen width plus 8 points.
		/// </summary>
		private const int										ICONWIDTHLARGE = 24;
		private const int										ICONWIDTHSMALL = 16;
		private const int										PADDING = 8;

		public EventHandler										Clicked;
		public EventHandler										DidChooseChanged;

		private ModelChevronType								m_nExpanderType;
		private bool											m_fSmall;
		private int												m_nIndentCount;
		private string											m_sTitle;
		private string											m_sSubTitle;
		private string											m_sIconName;
		private NSFont											m_aFont;
		private NSFont											m_aSubFont;
		/// <summary>
		/// Default colours come from the theme singleton at construction; the setters below replace
		/// them and redraw.
		/// </summary>
		private NSColor											m_aTextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
		private NSColor											m_aSubTextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextTertiary;
		private NSColor											m_aIconColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary;
		private object											m_aObjectTag;
		private bool											m_fCheckbox;

		/// <summary>
		/// Builds a row from tree content without a subtitle; fMultiSelect becomes the checkbox
		/// flag.
		/// </summary>
		public CategoryExpandTableCell(ICategoryTreeCellContent aContent, bool fMultiSelect = false)
			: this(aContent.ExpanderType, aContent.Label, aContent.IconName, aContent.IndentCount, null, fMultiSelect)
		{
		}

		/// <summary>
		/// Chevron is Down for an expanded category with children, Right for a collapsed one with
		/// children, and None for a leaf; indent is the category's ParentCount and its Description
		/// becomes the subtitle.
		/// </summary>
		public CategoryExpandTableCell(Category aCategory, bool fMultiSelect = false)
			: this(aCategory.HasChildCategories ? (aCategory.IsExpanded ? ModelChevronType.Down : ModelChevronType.Right) : ModelChevronType.None,
				aCategory.ListPrimaryText, aCategory.EffectiveIconName, aCategory.ParentCount, aCategory.Description, fMultiSelect)
		{
		}

		/// <summary>
		/// Every subview starts with a placeholder 24x24 frame because Layout repositions them;
		/// _SetText and _SetImages run last since they need the text field and image view created
		/// above.
		/// </summary>
		public CategoryExpandTableCell(ModelChevronType nExpanderType, string sTitle, string nIconName, int nIndentCount, string sSubTitle = null, bool fCheckBox = false)
			: base(new CGRect(0, 0, 24, 24))
		{
			m_fCheckbox = fCheckBox;

			m_nExpanderType = nExpanderType;
			m_nIndentCount = nIndentCount;
			m_sTitle = sTitle;
			m_sSubTitle = sSubTitle;

			AutoresizesSubviews = true;
			AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

			// Always created, even for leaf rows; Layout hides it when the expander type is None,
			// and its height is also used to centre the icon.
			m_aExpandButton = new NSButton(new CGRect(0, 0, 24, 24));
			m_aExpandButton.Activated += ExpandButton_Activated;
			m_aExpandButton.Bordered = false;
			AddSubview(m_aExpandButton);

			if (fCheckBox)
			{
				m_aCheckBoxButton = ElementFactory.CreateCheckBox(String.Empty);
				m_aCheckBoxButton.SetFrameSize(new CGSize(24, 24));
				// The checkbox has an empty caption, so the title is carried in the tooltip
				// instead.
				m_aCheckBoxButton.ToolTip = m_sTitle ?? String.Empty;
				m_aCheckBoxButton.Activated += CheckBoxButton_ChooseChanged;
				AddSubview(m_aCheckBoxButton);
			}

			m_sIconName = nIconName;
			m_aImageView = new NSImageView(new CGRect(0, 0, 24, 24));
			AddSubview(m_aImageView);

			m_aTextField = new NSTextField(new CGRect(0, 0, 24, 24));
			m_aTextField.Bordered = false;
			m_aTextField.Editable = false;
			m_aTextField.Selectable = false;
			m_aTextField.BackgroundColor = NSColor.Clear;
			m_aTextField.Font = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.MediumBook);
			AddSubview(m_aTextField);

			_SetText();
			_SetImages();
		}

		/// <summary>
		/// In checkbox mode a click anywhere on the row except the checkbox or chevron toggles the
		/// checkbox through PerformClick, which fires Activated and so DidChooseChanged; clicks on
		/// those two controls get normal handling.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			if (m_fCheckbox)
			{
				CGPoint aLoc = _GetPoint(theEvent);

				if (!m_aCheckBoxButton.Frame.Contains(aLoc) && !m_aExpandButton.Frame.Contains(aLoc))
				{
					m_aCheckBoxButton.PerformClick(this);
				}
				else
				{
					base.MouseDown(theEvent);
				}

				// Returning here keeps base.MouseDown from running a second time for checkbox
				// rows.
				return;
			}

			base.MouseDown(theEvent);
		}

		private int _ICONWIDTH
		{
			get { return m_fSmall ? ICONWIDTHSMALL : ICONWIDTHLARGE; }
		}

		/// <summary>
		/// Loads the category icon tinted with m_aIconColor, shrinks it to 16x16 in small mode,
		/// then picks the chevron image that matches the expander type.
		/// </summary>
		private void _SetImages()
		{
			NSImage aImage = FinModelImages.GetCategory(FormIconsSourceCollection.Singleton, m_sIconName, m_aIconColor);

			if (m_fSmall && aImage != null)
			{
				aImage = aImage.Resize(new CGSize(16f, 16f));
			}

			m_aImageView.Image = aImage;

			NSImage aExpanderImage = null;
			switch (m_nExpanderType)
			{
				case ModelChevronType.Right:
					aExpanderImage = FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "ChevronRight", AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary);
					break;
				case ModelChevronType.Down:
					aExpanderImage = FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "ChevronDown", AppThemeImplBase<NSColor>.Singleton.ShinyColorTextSecondary);
					break;
			}

			if (m_fSmall && aExpanderImage != null)
			{
				aExpanderImage = aExpanderImage.Resize(new CGSize(16f, 16f));
			}

			// A None expander leaves the button image untouched; Layout hides the button in that
			// case anyway.
			if (aExpanderImage != null)
			{
				m_aExpandButton.Image = aExpanderImage;
			}
		}

		/// <summary>
		/// Setting this rebuilds the images only; the narrower slots take effect when Layout next
		/// runs, which the setter does not request.
		/// </summary>
		public bool Small
		{
			get { return m_fSmall; }
			set
			{
				m_fSmall = value;
				_SetImages();
			}
		}

		private void CheckBoxButton_ChooseChanged(object sender, EventArgs e)
		{
			DidChooseChanged?.Invoke(this, EventArgs.Empty);
		}

		private void ExpandButton_Activated(object sender, EventArgs e)
		{
			Clicked?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Worked example with large icons and indent 2: pos = 8 + (24+8)*2 = 72, the chevron sits
		/// at x 72, then pos becomes 104 for the checkbox or icon; each control is centred
		/// vertically as half the row height minus half its own height.
		/// </summary>
		public override void Layout()
		{
			base.Layout();

			int pos = PADDING + (_ICONWIDTH + 8) * m_nIndentCount;

			if (m_nExpanderType != ModelChevronType.None)
			{
				m_aExpandButton.Hidden = false;
				m_aExpandButton.SetFrameOrigin(new CGPoint(pos, Frame.Height / 2 - m_aExpandButton.Frame.Height / 2));
			}
			else
			{
				m_aExpandButton.Hidden = true;
			}

			// The chevron slot is always consumed, even when the button is hidden, so leaf rows
			// line their text up with sibling rows that have a chevron.
			pos += _ICONWIDTH + PADDING;

			if (m_aCheckBoxButton != null)
			{
				m_aCheckBoxButton.SizeToFit();
				m_aCheckBoxButton.SetFrameOrigin(new CGPoint(pos, Frame.Height / 2 - m_aCheckBoxButton.Frame.Height / 2));
				// The checkbox width comes from SizeToFit, so the next slot starts 8 points past
				// its actual fitted width.
				pos += (int)m_aCheckBoxButton.Frame.Width + 8;
			}

			// The icon slot is only consumed when an image loaded, so rows without an icon start
			// their text further left.
			if (m_aImageView.Image != null)
			{
				m_aImageView.SetFrameOrigin(new CGPoint(pos, Frame.Height / 2 - m_aExpandButton.Frame.Height / 2));
				pos += _ICONWIDTH + PADDING;
			}

			m_aTextField.SizeToFit();
			// SizeToFit supplies only the height; the width always runs to the right edge, and the
			// tail-truncating paragraph style shortens text that does not fit.
			m_aTextField.Frame = new CGRect(pos, Bounds.Height / 2 - m_aTextField.Bounds.Height / 2, Bounds.Width - pos, m_aTextField.Frame.Height);
		}

		/// <summary>
		/// Each text styling setter rebuilds the attributed string at once, so changes show without
		/// a layout pass.
		/// </summary>
		public NSColor TextColor
		{
			get { return m_aTextColor; }
			set
			{
				m_aTextColor = value;
				_SetText();
			}
		}

		public NSColor IconColor
		{
			get { return m_aIconColor; }
			set
			{
				m_aIconColor = value;
				_SetImages();
			}
		}

		public NSColor SubTextColor
		{
			// Falls back to the theme's tertiary text colour when the field has been set to null.
			get { return m_aSubTextColor ?? AppThemeImplBase<NSColor>.Singleton.ShinyColorTextTertiary; }
			set
			{
				m_aSubTextColor = value;
				_SetText();
			}
		}

		public NSFont Font
		{
			// A null font falls back to the theme's MediumBook font; SubFont below falls back to
			// SmallBook.
			get { return m_aFont ?? AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.MediumBook); }
			set
			{
				m_aFont = value;
				_SetText();
			}
		}

		public NSFont SubFont
		{
			get { return m_aSubFont ?? AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.SmallBook); }
			set
			{
				m_aSubFont = value;
				_SetText();
			}
		}

		public object ObjectTag
		{
			get { return m_aObjectTag; }
			set
			{
				m_aObjectTag = value;
			}
		}

		/// <summary>
		/// Reads and writes the checkbox state, so it needs a row built in checkbox mode; otherwise
		/// m_aCheckBoxButton is null.
		/// </summary>
		public Boolean Choosen
		{
			get { return m_aCheckBoxButton.State == NSCellStateValue.On; }
			set { m_aCheckBoxButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
		}

		/// <summary>
		/// Joins title and subtitle with one space, applies colour, font and tail truncation to the
		/// whole string, then restyles the subtitle range; for "Food" and "Groceries" the string
		/// has length 14 and the subtitle range starts at 14 - 9 = 5 with length 9.
		/// </summary>
		private void _SetText()
		{
			string strXX = m_sTitle ?? String.Empty;
			if (!String.IsNullOrEmpty(m_sSubTitle))
			{
				strXX += " " + m_sSubTitle;
			}

			NSMutableParagraphStyle aStyle = new NSMutableParagraphStyle();
			aStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;

			NSDictionary attributes = NSDictionary.FromObjectsAndKeys(new NSObject[] { TextColor, aStyle, Font },
																	 new NSObject[] { NSStringAttributeKey.ForegroundColor, NSStringAttributeKey.ParagraphStyle, NSStringAttributeKey.Font });
			NSMutableAttributedString msg = new NSMutableAttributedString(strXX, attributes);


			if (!String.IsNullOrEmpty(m_sSubTitle))
			{
				msg.AddAttribute(NSStringAttributeKey.Font, SubFont, new NSRange(strXX.Length - m_sSubTitle.Length, m_sSubTitle.Length));
				msg.AddAttribute(NSStringAttributeKey.ForegroundColor, m_aSubTextColor, new NSRange(strXX.Length - m_sSubTitle.Length, m_sSubTitle.Length));
			}

			m_aTextField.AttributedStringValue = msg;
		}

		/// <summary>
		/// Uses the current screen mouse position rather than the event's own location: converts a
		/// zero-size rect from screen to window coordinates, then from the content view into this
		/// view.
		/// </summary>
		private CGPoint _GetPoint(NSEvent theEvent)
		{
			CGPoint loc = Window.ConvertRectFromScreen(new CGRect(NSEvent.CurrentMouseLocation, CGSize.Empty)).Location;
			return ConvertPointFromView(loc, Window.ContentView);
		}
	}

	/// <summary>
	/// A single toggle command whose caption and icon switch between collapse-all and expand-all
	/// depending on whether any category is currently expanded.
	/// </summary>
	class CommandCategoriesCollapseAll : Command
	{
		public const string						COMMANDID = "CommandCategoriesCollapseAll";

		private static readonly string			TXT_COLLAPSEALL_CAPTION = Txt.Get("CommandCategoriesCollapseAll_Caption");
		private static readonly string			TXT_EXPANDALL_CAPTION = Txt.Get("CommandCategoriesExpandAll_Caption");

		public CommandCategoriesCollapseAll(IBankingFormHost aFormHost)
			: base(COMMANDID, aFormHost, CommandInfo.CommandType.Normal)
		{
			IconName = "ToolCollapseAll";
			Name = TXT_COLLAPSEALL_CAPTION;
		}

		/// <summary>
		/// Updates caption and icon from the expansion state, then enables the command only when at
		/// least one listed category has child categories; the loop stops at the first one found.
		/// </summary>
		public override void RefreshEnabledState(object aContext)
		{
			Categories aCategories = ModelSession.Singleton.Model.Categories;
			if (aCategories.Expansion.AnyExpanded)
			{
				Name = TXT_COLLAPSEALL_CAPTION;
				IconName = "ToolCollapseAll";
			}
			else
			{
				Name = TXT_EXPANDALL_CAPTION;
				IconName = "ToolExpandAll";
			}

			bool fHasExpandableCategories = false;
			CategoryList aList = aCategories.GetCategories(PseudoCategories.None, null, true);
			foreach(Category aCategory in aList)
			{
				if (aCategory.HasChildCategories)
				{
					fHasExpandableCategories = true;
					break;
				}
			}

			SetEnabled(fHasExpandableCategories);
		}

		/// <summary>
		/// When anything is expanded, clearing the expansion state collapses everything; otherwise
		/// the full name of every category with children is collected and passed to ExpandAll in
		/// one call.
		/// </summary>
		public override void Execute(object aContext)
		{
			Categories aCategories = ModelSession.Singleton.Model.Categories;
			if (aCategories.Expansion.AnyExpanded)
			{
				aCategories.Expansion.Clear();
			}
			else
			{
				CategoryList aList = aCategories.GetCategories(PseudoCategories.None, null, true);
				List<string> aExpandableFullNameList = new List<string>();
				foreach(Category aCategory in aList)
				{
					if (aCategory.HasChildCategories)
					{
						aExpandableFullNameList.Add(aCategory.FullName);
					}
				}

				aCategories.Expansion.ExpandAll(CategoryTotalsBucket.None, aExpandableFullNameList.ToArray());
			}
		}
	}
	
	/// <summary>
	/// One command per category catalog; running it asks Payments to reset the categories from that
	/// catalog.
	/// </summary>
	public class CommandCategoriesResetCatalog : Command
	{
		private CategoryCatalog				m_aCatalog;

		public CommandCategoriesResetCatalog(IBankingFormHost aFormHost, CategoryCatalog aCatalog)
			: base(BuildID(aCatalog), aFormHost, CommandInfo.CommandType.Normal)
		{
			Name = aCatalog.Caption;
			SetEnabled(true);
			m_aCatalog = aCatalog;
		}

		/// <summary>
		/// Does nothing, so the command keeps the enabled state set in the constructor.
		/// </summary>
		public override void RefreshEnabledState(object aContext)
		{
		}

		public override void Execute(object aContext)
		{
			Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);
			aPayments.ResetCategories(m_aCatalog);
		}

		/// <summary>
		/// The catalog file name is appended to a fixed prefix, giving each catalog its own command
		/// ID, for example a file "a.cat" gives "CommandCategoriesResetCatalog" followed by
		/// "a.cat".
		/// </summary>
		public static string BuildID(CategoryCatalog aCatalog)
		{
			return "CommandCategoriesResetCatalog" + aCatalog.FileName;
		}
	}
	
	/// <summary>
	/// Builds a menu strip with one reset command for each catalog asset loaded from the model.
	/// </summary>
	public class MenuCategoryCatalogs : CommandStrip
	{
		public const string						COMMANDSTRIPID = "MenuRemittTools";

		public MenuCategoryCatalogs(CommandCollection vOwnerCollection, IBankingFormHost aFormHost)
			: base(COMMANDSTRIPID, aFormHost)
		{
			this.Name = Txt.Get("MenuCategoryCatalogs_Caption");

			ModelObjectList<CategoryCatalog> aCatalogList = CategoryCatalog.LoadAllCatalogAssets(ModelSession.Singleton.Model);
			foreach (CategoryCatalog aCatalog in aCatalogList)
			{
				CommandInfo vCommand = ProduceCommand(vOwnerCollection, aFormHost, aCatalog);
				this.Add(vCommand);
			}
		}

		/// <summary>
		/// Looks the ID up in the owner collection first, so rebuilding the menu reuses the
		/// registered command instead of adding a duplicate; two catalogs with the same file name
		/// end up sharing one command.
		/// </summary>
		public static CommandInfo ProduceCommand(CommandCollection vOwnerCollection, IBankingFormHost aFormHost, CategoryCatalog aCatalog)
		{
			string sID = CommandCategoriesResetCatalog.BuildID(aCatalog);
			CommandInfo vCommand = vOwnerCollection.Get(sID);
			if (vCommand != null)
			{
				return vCommand;
			}

			vCommand = new CommandCategoriesResetCatalog(aFormHost, aCatalog);
			vOwnerCollection.Add(vCommand);
			return vCommand;
		}
	}

	/// <summary>
	/// One menu item per value returned by CategoryTotalsBucketConverter.GetAllValues.
	/// </summary>
	public class ContextMenuCategoriesBucket : ContextMenu
	{
		private const string					MENUID = "ContextMenuCategoriesBucket";

		public ContextMenuCategoriesBucket(IFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
		{
			IconName = null;
			Name = Txt.Get("ContextMenuCategoriesBucket_Caption");

			CaptionAccessText = null;
			foreach (CategoryTotalsBucket nBucket in CategoryTotalsBucketConverter.GetAllValues())
			{
				AddMenuItem(new ContextMenuItemCategoriesBucket(aOwnerFormHost, nBucket));
			}
		}
	}

	/// <summary>
	/// The "none" entry is added first, followed by the default VAT rates in the order they are
	/// returned.
	/// </summary>
	public class ContextMenuCategoriesVatRate : ContextMenu
	{
		private const string					MENUID = "ContextMenuCategoriesVatRate";

		public ContextMenuCategoriesVatRate(IFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
		{
			IconName = "ToolVat";
			Name = Txt.Get("ContextMenuCategoriesVatRate_Caption");

			CaptionAccessText = null;

			AddMenuItem(new ContextMenuItemCategoriesVatRate(aOwnerFormHost, ModelRegionVatRate.GetVatRateNone(Txt.Get("ContextMenuCategoriesVatRate_None"))));

			IList<ModelRegionVatRate> vDefaultVatRates = ModelRegionVatRate.GetDefaultVatRates(true);
			foreach (ModelRegionVatRate aVatRate in vDefaultVatRates)
			{
				AddMenuItem(new ContextMenuItemCategoriesVatRate(aOwnerFormHost, aVatRate));
			}
		}
	}

	public class ContextMenuItemCategoriesBucket : ContextMenuItem
	{
		private CategoryTotalsBucket			m_nBucket;

		public ContextMenuItemCategoriesBucket(IFormHost aOwnerFormHost, CategoryTotalsBucket nBucket)
			: base(_BuildID(nBucket), aOwnerFormHost)
		{
			Name = CategoryTotalsBucketConverter.GetDescription(nBucket);
			m_nBucket = nBucket;
		}

		public CategoryTotalsBucket Bucket
		{
			get { return m_nBucket; }
		}

		/// <summary>
		/// Enabled only when ContextMenuCategories.AreAllPlainCategories accepts the selection.
		/// </summary>
		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			SetEnabled(ContextMenuCategories.AreAllPlainCategories(vSelectedItems));
		}

		/// <summary>
		/// A null selection does nothing; otherwise each selected object is cast to Category, so a
		/// non-category item would throw InvalidCastException.
		/// </summary>
		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems != null)
			{
				vSelectedItems.ForEach((ModelObject aObject) =>
				{
					((Category)aObject).Bucket = m_nBucket;
				});
			}
		}

		private static string _BuildID(CategoryTotalsBucket nBucket)
		{
			return "ContextMenuItemCategoriesVatRate" + CategoryTotalsBucketConverter.ToCode(nBucket);
		}
	}

	public class ContextMenuItemCategoriesNew : ContextMenuItem
	{
		public const string						MENUITEMID = "ContextMenuItemCategoriesNew";

		public ContextMenuItemCategoriesNew(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			IconName = "ToolCategoryAdd";
			CaptionAccessText = Txt.Get("ContextMenuItemCategoriesNew_Caption");
			OpensDialog = true;
		}

		/// <summary>
		/// Enabled when the selection does not yield a single parent, or when the single selected
		/// item is a plain category.
		/// </summary>
		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			Category aParentCategory = _GetParentCategory(vSelectedItems);
			SetEnabled((aParentCategory == null) || aParentCategory.IsPlainCategory);
		}

		/// <summary>
		/// Creates the category under the chosen parent and opens its form in create mode; if
		/// creation returns null no form is shown.
		/// </summary>
		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			Category aParentCategory = _GetParentCategory(vSelectedItems);

			Category aNewCategory = ModelSession.Singleton.Model.Categories.CreateNewCategory(aParentCategory);
			if (aNewCategory != null)
			{
				Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);
				aPayments.ShowCategory(aNewCategory, FormMode.Create);
			}
		}

		/// <summary>
		/// A parent is taken only when exactly one item is selected; no selection or several
		/// selected items give a null parent.
		/// </summary>
		private static Category _GetParentCategory(ModelObjectList vSelectedItems)
		{
			Category aParentCategory = null;
			if (vSelectedItems != null && vSelectedItems.Count == 1)
			{
				aParentCategory = (Category)vSelectedItems[0];
			}

			return aParentCategory;
		}
	}

	public class ContextMenuItemCategoriesVatRate : ContextMenuItem
	{
		private ModelRegionVatRate m_aVatRate;

		/// <summary>
		/// The VatRateID makes the item ID unique per rate.
		/// </summary>
		public ContextMenuItemCategoriesVatRate(IFormHost aOwnerFormHost, ModelRegionVatRate aVatRate)
			: base("ContextMenuItemCategoriesVatRate" + aVatRate.VatRateID, aOwnerFormHost)
		{
			Name = aVatRate.Caption;
			m_aVatRate = aVatRate;
		}

		public ModelRegionVatRate VatRate
		{
			get { return m_aVatRate; }
		}

		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			SetEnabled(ContextMenuCategories.AreAllPlainCategories(vSelectedItems));
		}

		/// <summary>
		/// Copies only the rate's percentage onto each selected category, not the rate object
		/// itself.
		/// </summary>
		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems != null)
			{
				vSelectedItems.ForEach((ModelObject aObject) =>
				{
					((Category)aObject).VatPercent = m_aVatRate.VatPercent;
				});
			}
		}
	}

	public class ContextMenuItemOutboxExportFile : ContextMenuItem
	{
		public const string						MENUITEMID = "ContextMenuItemOutboxExportFile";

		/// <summary>
		/// Sets only the caption and the dialog flag; activation behaviour comes from the base
		/// class.
		/// </summary>
		public ContextMenuItemOutboxExportFile(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			this.Name = Txt.Get("ContextMenuItemOutboxExportFile_Caption");
			this.OpensDialog = true;
		}
	}

	/// <summary>
	/// Mirrors the base component's stock name, quantity, performance and value into a
	/// PortFHeaderView, updating the view before each base change handler runs.
	/// </summary>
	public class PortfItemHeaderComponentImpl : PortfItemHeaderComponent
	{
		private NSColor								m_tPlusColor;
		private NSColor								m_tMinusColor;
		private PortFHeaderView						m_aPortFHeaderView;

		public PortfItemHeaderComponentImpl(FormPanelImpl aPanel)
			: base(aPanel)
		{
			m_aPortFHeaderView = new PortFHeaderView();
			m_aPortFHeaderView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			SetComponentView(m_aPortFHeaderView, null, null, null);

			m_tPlusColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPlusAmount;
			m_tMinusColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextMinusAmount;
		}

		public override bool HasReadOnlyView { get { return false; } }

		protected override void OnStockNameChanged(EventArgs e)
		{
			m_aPortFHeaderView.StockName = StockName;
			base.OnStockNameChanged(e);
		}

		protected override void OnStockQuantityChanged(EventArgs e)
		{
			m_aPortFHeaderView.StockQuantity = StockQuantity;
			base.OnStockQuantityChanged(e);
		}

		protected override void OnStockPerformanceChanged(EventArgs e)
		{
			m_aPortFHeaderView.StockPerformance = StockPerformance;
			base.OnStockPerformanceChanged(e);
		}

		protected override void OnStockValueChanged(EventArgs e)
		{
			m_aPortFHeaderView.StockValue = StockValue;
			// The value text uses the minus-amount colour when StockValueLoss is set and the
			// plus-amount colour otherwise.
			m_aPortFHeaderView.StockValueTextColor(StockValueLoss ? m_tMinusColor : m_tPlusColor);
			base.OnStockValueChanged(e);
		}

		/// <summary>
		/// Resizes the header view to its fitting height, keeping the current width, and reports
		/// that height so the panel reserves exactly that much space.
		/// </summary>
		public override nfloat GetComponentHeight()
		{
			nfloat fHeight = m_aPortFHeaderView.FittingSize.Height;
			m_aPortFHeaderView.SetFrameSize(new CoreGraphics.CGSize(m_aPortFHeaderView.Frame.Width, fHeight));

			return fHeight;
		}

		public override NSView GetControl()
		{
			return null;
		}
	}

	/// <summary>
	/// Enabled only while the model has at least one category; the check runs in the constructor
	/// and again on every refresh.
	/// </summary>
	public class CommandCategoriesDeleteAll : Command
	{
		public const string			COMMANDID = "CommandCategoriesDeleteAll";

		public CommandCategoriesDeleteAll(IBankingFormHost aFormHost) : base(COMMANDID, aFormHost, CommandInfo.CommandType.Normal)
		{
			this.Name = Txt.Get("CommandCategoriesDeleteAll_Caption");
			SetEnabled(!ModelSession.Singleton.Model.Categories.IsEmpty);
		}
	
		public override void RefreshEnabledState(object aContext)
		{
			SetEnabled(!ModelSession.Singleton.Model.Categories.IsEmpty);
		}

		public override void Execute(object aContext)
		{
			Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);
			aPayments.DeleteAllCategories();
		}
	}

	public class ContextMenuItemContactRevokePin : ContextMenuItemGenericBase<OnlineContactFinTS>
	{
		public const string MENUITEMID = "ContextMenuItemContactRevokePin";

		public ContextMenuItemContactRevokePin(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			Name = Txt.Get("ContextMenuItemContactRevokePin_Title");
		}

		/// <summary>
		/// Supported only for PIN/TAN contacts whose BPD is loaded; FinRevokePinBlockBuilder then
		/// decides, and any other contact leaves the item disabled.
		/// </summary>
		protected override bool OnGetEnabledState(OnlineContactFinTS aObject)
		{
			bool fIsSupported = false;

			FinContact aFinContact = aObject.FinContact;
			if (aFinContact.IsPinTan && aFinContact.BPD != null)
			{
				fIsSupported = new FinRevokePinBlockBuilder(aFinContact).IsSupported;
			}

			return fIsSupported;
		}

		protected override void OnActivated(OnlineContactFinTS aObject)
		{
		}
	}

	public class ContextMenuItemContactTanGenerator : ContextMenuItemGenericBase<OnlineContactFinTS>
	{
		public const string MENUITEMID = "ContextMenuItemContactTanGenerator";

		public ContextMenuItemContactTanGenerator(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			Name = Txt.Get("ContextMenuItemContactTanGenerator_Title");
		}

		/// <summary>
		/// Enabled whenever the contact reports TAN generator sync support; activation passes the
		/// contact to Banking.TanGeneratorSync.
		/// </summary>
		protected override bool OnGetEnabledState(OnlineContactFinTS aObject)
		{
			return aObject.SupportsTanGeneratorSync;
		}

		protected override void OnActivated(OnlineContactFinTS aObject)
		{
			Banking.TanGeneratorSync((IBankingFormHost)OwnerFormHost, aObject);
		}
	}

}
