/*
 * Shows one form panel inside a fragment, with a toolbar whose navigation icon and Edit, Print and
 * OK menu items follow the current FormMode. SetParam must run before the view is created: it
 * stores the panel, the object array and the current index, and records whether the current object
 * is printable. OnCreateView inflates the layout, adds the three menu items hidden, has the panel
 * build its views, applies the mode and wires the click handlers. Every later mode change goes
 * through _SetupEditMode, which also sets FormEnabled. The left and right buttons page through the
 * objects only while the form is disabled, refilling the panel each time.
 */
using System;

using AndroidX.AppCompat.Widget;

using Android.App;
using Android.Views;
using Android.OS;
using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.BotUtil;
using Galvira.Printing;

namespace Galvira.Forms
{
    /// <summary>
    /// The form fragment.
    /// </summary>
    internal class FormFragment : FormFragmentBase
    {
        //=========================================================================================

        /// <summary>Sets fragment parameters.</summary>
        public void SetParam(FormPanelImpl aForm, object aObject, FormMode nMode)
        {
            // A single object is wrapped in a one-element array at index 0, so both pagination
            // buttons stay hidden.
            SetParam(aForm, new object[] { aObject }, 0, nMode);
        }

        /// <summary>Sets fragment parameters.</summary>
        public void SetParam(FormPanelImpl aForm, object[] vObjects, int nCurrentIndex,
            FormMode nMode)
        {
            // The base class receives only the current object and fills it into the panel once the
            // view exists.
            base.SetParam(aForm, vObjects[nCurrentIndex]);

            m_aForm = aForm;
            m_vObjects = vObjects;
            m_nCurrentIndex = nCurrentIndex;
            m_nMode = nMode;

            // Printability is computed once, for the starting object, and is not recomputed when
            // paging to other objects.
            m_fPrintable = m_aForm.FormPrintable(vObjects[nCurrentIndex]);
        }

        //=========================================================================================

        /// <summary>Creates the view.</summary>
        public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup,
            Bundle aBundle)
        {
            View aFragmentView = aLayoutInflater.Inflate(Resource.Layout.form, aViewGroup, false);

            // get the action bar and app bar
            m_aActionBar = aFragmentView.FindViewById<Toolbar>(Resource.Id.actionbar);
            // The toolbar layout and both pagination buttons are looked up by id. The buttons are
            // null-checked before every use, so the layout may leave them out.
            m_aToolbarLayout = aFragmentView.FindViewById<ViewGroup>(Resource.Id.formtoolbar);
            m_aLeftButton = aFragmentView.FindViewById(Resource.Id.form_left);
            m_aRightButton = aFragmentView.FindViewById(Resource.Id.form_right);

            IMenu aMenu = m_aActionBar.Menu;

            // All three menu items start hidden; _SetupEditMode decides which ones are shown.
            m_aEditMenuItem = aMenu.Add(0, MENUID_EDIT, 0, Resource.String.formactivity_edit);
            m_aEditMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar,
                Resource.Drawable.ic_edit));
            m_aEditMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
            m_aEditMenuItem.SetVisible(false);

            m_aPrintMenuItem = aMenu.Add(0, MENUID_PRINT, 0, Resource.String.formactivity_print);
            m_aPrintMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar,
                Resource.Drawable.ic_print));
            m_aPrintMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
            m_aPrintMenuItem.SetVisible(false);

            m_aOKMenuItem = aMenu.Add(0, MENUID_SAVE, 0, Resource.String.formactivity_ok);
            m_aOKMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar,
                Resource.Drawable.form_ok));
            m_aOKMenuItem.SetShowAsAction(ShowAsAction.WithText | ShowAsAction.IfRoom);
            m_aOKMenuItem.SetVisible(false);

            // layout the Form within the fragment layout
            ViewGroup aFragmentLayout = aFragmentView.FindViewById<ViewGroup>(Resource.Id.form);
            // The panel must be built before _SetupEditMode runs, because that method writes
            // FormEnabled and reads FormSubmitButtonText on the panel.
            m_aForm.FormCreate(this, aFragmentLayout, m_aToolbarLayout);

            // setup edit/done modes
            _SetupEditMode(m_nMode);

            // hook up events
            m_aActionBar.Title = m_aForm.FormTitle;

            // This keeps the toolbar title in step with later title changes made by the panel.
            m_aForm.FormTitleChanged += (a, e) =>
                {
                    m_aActionBar.Title = m_aForm.FormTitle;
                };

            m_aActionBar.NavigationClick += ActionBar_NavigationClick;
            m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;

            if (m_aLeftButton != null)
                m_aLeftButton.Click += LeftButton_Click;

            if (m_aRightButton != null)
                m_aRightButton.Click += RightButton_Click1;

            // done
            return aFragmentView;
        }

        /// <summary>Destroys the view.</summary>
        public override void OnDestroy()
        {
            if (m_aForm != null)
            {
                // The field is cleared after FormDestroy, so a repeated OnDestroy does not destroy
                // the panel twice.
                m_aForm.FormDestroy();
                m_aForm = null;
            }

            base.OnDestroy();
        }

        /// <summary>Receives Back press from base class.</summary>
        public override bool BackPressed()
        {
            // In EditOkCancel, Back discards edits by refilling the panel from the unchanged
            // current object and returns to EditDone. Returning true marks the press as handled;
            // every other mode returns false so the default Back handling runs.
            if (m_nMode == FormMode.EditOkCancel)
            {
                m_aForm.FormFillIn(m_vObjects[m_nCurrentIndex]);
                _SetupEditMode(FormMode.EditDone);
                return true;
            }

            return false;
        }

        /// <summary>Form was revalidated.</summary>
        public override void FormRevalidated()
        {
            // Revalidation can change FormAcceptable, so the OK item's enabled state is refreshed.
            _UpdateButtons();
        }

        /// <summary>Form was submitted.</summary>
        public override void FormSubmitted()
        {
            switch (m_nMode)
            {
                // A saved edit of an existing object stays in this fragment and returns to the
                // read-only EditDone mode.
                case FormMode.EditOkCancel:
                    // changes saved, back to view mode
                    _SetupEditMode(FormMode.EditDone);
                    break;
                // OkCancel and New close the activity with Result.Ok and the panel's ResultIntent.
                case FormMode.OkCancel:
                case FormMode.New:
                    // close activity and pass the result
                    Activity.SetResult(Result.Ok, m_aForm.ResultIntent);
                    Activity.Finish();
                    break;
            }
        }

        //-----------------------------------------------------------------------------------------
        // private methods

        void ActionBar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            // navigation icon
            switch (m_nMode)
            {
                // Done and EditDone close the activity with Result.Ok.
                case FormMode.Done:
                case FormMode.EditDone:
                    Activity.SetResult(Result.Ok, m_aForm.ResultIntent);
                    Activity.Finish();
                    break;
                // EditOkCancel treats the navigation icon like Back: it discards edits and returns
                // to EditDone without closing.
                case FormMode.EditOkCancel:
                    m_aForm.FormFillIn(m_vObjects[m_nCurrentIndex]);
                    _SetupEditMode(FormMode.EditDone);
                    break;
                // New, Show and OkCancel close the activity with Result.Canceled and no data.
                case FormMode.New:
                case FormMode.Show:
                case FormMode.OkCancel:
                    Activity.SetResult(Result.Canceled);
                    Activity.Finish();
                    break;
            }
        }

        void ActionBar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // single action bar menu
            switch (e.Item.ItemId)
            {
                // These ids match the items added in OnCreateView.
                case MENUID_EDIT:
                    _OnEditClick();
                    break;
                case MENUID_PRINT:
                    _OnPrintClick();
                    break;
                case MENUID_SAVE:
                    _OnSaveClick();
                    break;
            }
        }

        private void LeftButton_Click(object sender, EventArgs e)
        {
            // view previous item
            if (!m_aForm.FormEnabled && m_nCurrentIndex > 0)
            {
                // The index is decremented before the fill. The guard keeps it at 0 or above; for
                // example, index 2 of 3 objects fills object 1, and both arrows are then shown.
                m_aForm.FormFillIn(m_vObjects[--m_nCurrentIndex]);
                _UpdatePaginationButtons();
            }
        }

        private void RightButton_Click1(object sender, EventArgs e)
        {
            // view next item
            if (!m_aForm.FormEnabled && m_nCurrentIndex < m_vObjects.Length - 1)
            {
                // The index is incremented before the fill. The guard stops it at the last index;
                // for example, index 0 of 3 objects fills object 1.
                m_aForm.FormFillIn(m_vObjects[++m_nCurrentIndex]);
                _UpdatePaginationButtons();
            }
        }

        /// <summary>
        /// Handles click on Edit button.
        /// </summary>
        private void _OnEditClick()
        {
            switch (m_nMode)
            {
                // Only EditDone switches into EditOkCancel; in every other mode the Edit click
                // does nothing.
                case FormMode.EditDone:
                    _SetupEditMode(FormMode.EditOkCancel);
                    break;
            }
        }

        /// <summary>Handles click on Print button.</summary>
        private void _OnPrintClick()
        {
            switch (m_nMode)
            {
                case FormMode.Show:
                case FormMode.EditDone:

                    // The report is built for the object currently shown, which may differ from
                    // the starting one after paging. A null report prints nothing.
                    ReportDocument aReport = m_aForm.FormCreateReport(
                        m_vObjects[m_nCurrentIndex]);

                    if (aReport != null)
                        m_aForm.PrintReport(aReport, m_aForm.FormPageFormat);

                    break;
            }
        }

        /// <summary>
        /// Handles click on OK button.
        /// </summary>
        private void _OnSaveClick()
        {
            switch (m_nMode)
            {
                case FormMode.New:
                    // New passes true to FormSubmit and the edit modes pass false. The mode change
                    // or closing happens later in FormSubmitted.
                    m_aForm.FormSubmit(true);
                    break;

                case FormMode.OkCancel:
                case FormMode.EditOkCancel:
                    m_aForm.FormSubmit(false);
                    break;

                case FormMode.Show:
                    // In Show the OK click closes the activity as cancelled, without submitting.
                    Activity.SetResult(Result.Canceled);
                    Activity.Finish();
                    break;
            }
        }

        /// <summary>
        /// Handles a FormMode switch.
        /// </summary>
        private void _SetupEditMode(FormMode nMode)
        {
            // The editing modes (OkCancel, EditOkCancel, New) and Done enable the form. Show and
            // EditDone disable it, and only a disabled form shows the pagination buttons.
            bool fEnabled = true;
            m_nMode = nMode;

            switch (nMode)
            {
                case FormMode.OkCancel:
                case FormMode.EditOkCancel:
                case FormMode.New:
                    // Editing modes show a cancel icon and the OK item; Edit and Print are hidden.
                    m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar,
                        Resource.Drawable.form_cancel);
                    m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_cancel);
                    m_aEditMenuItem.SetVisible(false);
                    m_aPrintMenuItem.SetVisible(false);
                    m_aOKMenuItem.SetVisible(true);
                    fEnabled = true;
                    break;

                case FormMode.Done:
                    m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar,
                        Resource.Drawable.form_back);
                    m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_done);
                    m_aEditMenuItem.SetVisible(false);
                    m_aPrintMenuItem.SetVisible(false);
                    m_aOKMenuItem.SetVisible(false);
                    fEnabled = true;
                    break;

                case FormMode.Show:
                    m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar,
                        Resource.Drawable.form_back);
                    m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_close);
                    m_aEditMenuItem.SetVisible(false);
                    // Print appears in Show only when the starting object was found printable.
                    m_aPrintMenuItem.SetVisible(m_fPrintable);
                    m_aOKMenuItem.SetVisible(false);
                    fEnabled = false;
                    break;

                case FormMode.EditDone:
                    m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar,
                        Resource.Drawable.form_back);
                    m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_done);
                    // EditDone shows Edit so the user can enter EditOkCancel.
                    m_aEditMenuItem.SetVisible(true);
                    m_aPrintMenuItem.SetVisible(m_fPrintable);
                    m_aOKMenuItem.SetVisible(false);
                    fEnabled = false;
                    break;
            }

            // change checkmark button text if needed
            if (m_aOKMenuItem.IsVisible && m_aForm.FormSubmitButtonText != null)
                m_aOKMenuItem.SetTitle(m_aForm.FormSubmitButtonText);

            // FormEnabled must be set before the two updates below, because
            // _UpdatePaginationButtons reads it.
            m_aForm.FormEnabled = fEnabled;

            _UpdateButtons();
            _UpdatePaginationButtons();
        }

        /// <summary>Updates the Buttons.</summary>
        private void _UpdateButtons()
        {
            // In the editing modes the OK item is enabled only while the panel reports
            // FormAcceptable. In Done it is always enabled, and in any other mode it is disabled.
            switch (m_nMode)
            {
                case FormMode.OkCancel:
                case FormMode.EditOkCancel:
                case FormMode.New:
                    m_aOKMenuItem.SetEnabled(m_aForm.FormAcceptable);
                    break;
                case FormMode.Done:
                    m_aOKMenuItem.SetEnabled(true);
                    break;
                default:
                    m_aOKMenuItem.SetEnabled(false);
                    break;
            }
        }

        /// <summary>Updates state of pagination buttons.</summary>
        private void _UpdatePaginationButtons()
        {
            if (m_aLeftButton != null)
            {
                // An arrow is shown only while the form is disabled and a neighbouring object
                // exists. Invisible, unlike Gone, keeps the arrow's space in the layout. For
                // example, index 0 of 3 objects hides the left arrow and shows the right one.
                m_aLeftButton.Visibility = (!m_aForm.FormEnabled && m_nCurrentIndex > 0) ?
                    ViewStates.Visible : ViewStates.Invisible;
            }

            if (m_aRightButton != null)
            {
                m_aRightButton.Visibility = (!m_aForm.FormEnabled && m_nCurrentIndex < m_vObjects.Length - 1) ?
                    ViewStates.Visible : ViewStates.Invisible;
            }
        }

        //-----------------------------------------------------------------------------------------
        // private members

        private FormPanelImpl m_aForm;          // form panel impl
        /// <summary>
        /// Current mode; after SetParam it is changed only by _SetupEditMode.
        /// </summary>
        private FormMode m_nMode;
        /// <summary>
        /// Printability of the object given at SetParam time.
        /// </summary>
        private bool m_fPrintable;
        private object[] m_vObjects;
        /// <summary>
        /// Index into m_vObjects of the object the panel is showing.
        /// </summary>
        private int m_nCurrentIndex;
        private Toolbar m_aActionBar;        // fragment action bar
        private IMenuItem m_aEditMenuItem;
        private IMenuItem m_aPrintMenuItem;
        private IMenuItem m_aOKMenuItem;
        private ViewGroup m_aToolbarLayout; // fragment toolbar layout
        private View m_aLeftButton;
        private View m_aRightButton;
    }
}
