using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Abstract image selector base class.
    /// </summary>
    public abstract class FormImageSelectorComponent : FormComponentImpl
    {
        #region Events

        public event EventHandler ImagesChanged;
        public event EventHandler SelectedImageChanged;
        public event EventHandler NullChoiceChanged;
        public event EventHandler ImageHeightChanged;
        #endregion

        #region Fields

        FormImageSelectorItem[] m_vItems;
        FormImageSelectorItem m_aSelectedItem;
        /// <summary>
        /// -1 means no fixed height, in which case the height is chosen at layout time. Any other
        /// value is used as a pixel height.
        /// </summary>
        int m_nImageHeight = -1;

        /// <summary>
        /// The "no choice" item is never part of ImageItems. It is kept separately so that views
        /// can show it in addition to the real items.
        /// </summary>
        FormImageSelectorItem m_aNoChoiceItem;
        string m_sDefaultNullChoiceTitle;
        string m_sDefaultMandatoryNullChoiceTitle;

        #endregion

        #region Construction

        protected FormImageSelectorComponent(FormPanelImpl aPanel) : base(aPanel)
        {
            m_sDefaultNullChoiceTitle = Txt.Get("FormImageSelectorComponent_NullChoiceTitle");
            m_sDefaultMandatoryNullChoiceTitle = Txt.Get("FormImageSelectorComponent_MandatoryNullChoiceTitle");
            // The title starts as the non-mandatory default. OnMandatoryChanged switches it when
            // Mandatory changes.
            m_aNoChoiceItem = new FormImageSelectorItem(null, m_sDefaultNullChoiceTitle, false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get/set which image is selected. For backwards compatibility for use with
        /// datasets that only have names and no labels, SelectedImageItem can alternatively
        /// be set using the image name. However, in this scenario it is not possible for
        /// the user to see what is the item text.
        /// </summary>
        public override string Text
        {
            get 
            {
                // The text value is the selected item's icon name. No selection reads as null.
                if (m_aSelectedItem != null)
                {
                    return m_aSelectedItem.IconName;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                FormImageSelectorItem aSelected = null;
                // A name that matches no item, like null, clears the selection. If several items
                // share a name, the first match wins.
                if (value != null)
                {
                    foreach (FormImageSelectorItem aItem in ImageItems)
                    {
                        if (aItem.IconName == value)
                        {
                            aSelected = aItem;
                            break;
                        }
                    }
                }
                SelectedImageItem = aSelected;
            }
        }

        /// <summary>
        /// Gets/sets an optional image height in pixels. If this is not set, the best
        /// image height is determined at layout time.
        /// </summary>
        public int ImageHeight 
        {
            get { return m_nImageHeight; }
            set
            {
                if (value != m_nImageHeight)
                {
                    m_nImageHeight = value;
                    OnImageHeightChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Get/set which image is selected.
        /// </summary>
        public FormImageSelectorItem SelectedImageItem
        {
            get { return m_aSelectedItem; }
            set
            {
                // Items are compared by reference, so selecting an equal but different item
                // instance still counts as a change.
                if (value != m_aSelectedItem)
                {
                    m_aSelectedItem = value;
                    OnSelectedImageChanged(EventArgs.Empty);
                    Form.FormComponentValueChanged(this);
                }
            }
        }

        /// <summary>
        /// Get/set image items. Each item has an IconName and a PrimaryText. The icon name
        /// should resolve to an icon in PlatformImage, or else the item will not really show up. Other 
        /// fields are shown in a way appropriate for the user interface in question.
        /// </summary>
        /// <value>The image items.</value>
        public FormImageSelectorItem[] ImageItems
        {
            // The getter never returns null, so callers can always enumerate. Internally a null
            // field is kept.
            get { return m_vItems ?? new FormImageSelectorItem[0]; }
            set
            {
                // Replacing the items does not clear or re-match the current selection. The
                // selected item can therefore refer to an item that is no longer in the list.
                if (value != m_vItems)
                {
                    m_vItems = value;
                    OnImagesChanged(EventArgs.Empty);
                    Form.FormRevalidateComponents();
                }
            }
        }

        /// <summary>
        /// Gets/sets the icon name of the no choice item.
        /// </summary>
        public string NullCaseIconName
        {
            // This changes the shared no-choice item in place, so any view that holds NoChoiceItem
            // sees the new icon.
            get { return m_aNoChoiceItem.IconName; }
            set
            {
                if (m_aNoChoiceItem.IconName != value)
                {
                    m_aNoChoiceItem.IconName = value;
                    OnNullChoiceChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets/sets the title for the no choice item (replaces the
        /// 'Select...' default).
        /// </summary>
        public string NullCaseTitle
        {
            get { return m_aNoChoiceItem.PrimaryText; }
            set
            {
                if (m_aNoChoiceItem.PrimaryText != value)
                {
                    // Setting null restores the default title for the current Mandatory state. It
                    // does not clear the title.
                    if (value == null)
                    {
                        m_aNoChoiceItem.PrimaryText = DefaultNullChoiceTitle;
                    }
                    else
                    {
                        m_aNoChoiceItem.PrimaryText = value;
                    }
                    OnNullChoiceChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the default null case title.
        /// </summary>
        /// <value>The default null case title.</value>
        public string DefaultNullChoiceTitle
        {
            get 
            { 
                // The default title depends on Mandatory, so the value read here can change
                // whenever Mandatory changes.
                return Mandatory ? m_sDefaultMandatoryNullChoiceTitle : m_sDefaultNullChoiceTitle;
            }
        }

        /// <summary>
        /// Low-level access to the "select..." (null) item as a favor
        /// to it's occasional view renderer, not where it should really be.
        /// </summary>
        public FormImageSelectorItem NoChoiceItem
        {
            get { return m_aNoChoiceItem; }
        }

        #endregion

        #region Protected Methods

        protected override void OnMandatoryChanged(EventArgs e)
        {
            // Changing Mandatory always resets the no-choice title to the default, which discards
            // any custom NullCaseTitle.
            m_aNoChoiceItem.PrimaryText = DefaultNullChoiceTitle;
            OnNullChoiceChanged(EventArgs.Empty);

            base.OnMandatoryChanged(e);
        }

        protected virtual void OnImagesChanged(EventArgs e)
        {
            if (ImagesChanged != null)
            {
                ImagesChanged(this, e);
            }
        }

        protected virtual void OnSelectedImageChanged(EventArgs e)
        {
            if (SelectedImageChanged != null)
            {
                SelectedImageChanged(this, e);
            }
        }

        protected virtual void OnNullChoiceChanged(EventArgs e)
        {
            if (NullChoiceChanged != null)
            {
                NullChoiceChanged(this, e);
            }
        }

        protected virtual void OnImageHeightChanged(EventArgs e)
        {
            if (ImageHeightChanged != null)
            {
                ImageHeightChanged(this, e);
            }
        }

        #endregion
    }

    /// <summary>
    /// Form image selector item.
    /// </summary>
    public class FormImageSelectorItem
    {
        #region Fields

        string m_sIconName;
        string m_sPrimaryText;
        bool m_fIsSeparator;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormImageSelectorItem(string sIconName, string sPrimaryText, bool fIsSeparator = false)
        {
            // IconName and PrimaryText can be changed only within this assembly, which is how the
            // no-choice item is updated. IsSeparator is fixed once the item is constructed.
            m_sIconName = sIconName;
            m_sPrimaryText = sPrimaryText;
            m_fIsSeparator = fIsSeparator;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Icon name.
        /// </summary>
        public string IconName { get { return m_sIconName; } internal set { m_sIconName = value; } }

        /// <summary>
        /// Primary text.
        /// </summary>
        public string PrimaryText { get { return m_sPrimaryText; } internal set { m_sPrimaryText = value; } }

        /// <summary>
        /// If this is true, the item is a separator.
        /// </summary>
        public bool IsSeparator { get { return m_fIsSeparator; } }

        #endregion
    }
}
