using System;

using AndroidX.Fragment.App;
using Galvira.BotUtil;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Galvira.Forms
{
    /// <summary>
    /// Abstract base class of form fragments.
    /// </summary>
    public abstract class FormFragmentBase : AndroidX.Fragment.App.Fragment, IFormController, IFormFragmentBackHandler
    {
        //=========================================================================================

        /// <summary>Sets fragment parameters.</summary>
        protected void SetParam(FormPanelImpl aForm, object aObject)
        {
            // The instance is retained so the form and its record survive a configuration change
            // without being serialized.
            RetainInstance = true;
            m_aForm = aForm;
            m_aObject = aObject;
        }

        //=========================================================================================

        /// <summary>
        /// Version of OnViewCreated that allows objects to restore configuration after orientation changes.
        /// </summary>
        /// <param name="aView">The view built on fragment creation.</param>
        /// <param name="aSavedInstanceState">New fragment with arguments.</param>
        public override void OnViewCreated(View aView, Bundle aSavedInstanceState)
        {
            base.OnViewCreated(aView, aSavedInstanceState);

            // The form is filled in only on a fresh creation; after recreation with a saved state
            // the retained form already holds the user's input and must not be overwritten.
            if (aSavedInstanceState == null)
            {
                m_aForm.FormFillIn(m_aObject);
                m_aForm.FormCreated(this);
            }
        }
        
        /// <summary>Carries the activity result.</summary>
        [Obsolete]
        public override void OnActivityResult(int nRequestCode, int nResultCode, Intent aIntent)
        {
            m_aForm.OnActivityResult(nRequestCode, (Result)nResultCode, aIntent);
            base.OnActivityResult(nRequestCode, nResultCode, aIntent);
        }

        /// <summary>Carries request permission result.</summary>
        [Obsolete]
        public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions,
            Android.Content.PM.Permission[] vnGrantResults)
        {
            m_aForm.OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGrantResults);
            base.OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGrantResults);
        }

        /// <summary>Creates context menu (used by EditTexts).</summary>
        public override void OnCreateContextMenu(IContextMenu aMenu, View aView,
            IContextMenuContextMenuInfo aMenuInfo)
        {
            m_aForm.OnCreateContextMenu(aMenu, aView, aMenuInfo);
        }

        /// <summary>Context menu item selected.</summary>
        public override bool OnContextItemSelected(IMenuItem aMenuItem)
        {
            // If the form does not handle the item, it is passed on to the base class.
            return m_aForm.OnContextItemSelected(aMenuItem) || base.OnContextItemSelected(aMenuItem);
        }

        /// <summary>Called when a form component changes its data.</summary>
        /// <remarks>
        /// Android implementation does nothing because form buttons will be used to validate the form.
        /// </remarks>
        public void FormModified()
        {
        }

        /// <summary>Called when form editing is cancelled (e.g. by hitting Back).</summary>
        public virtual void FormCancelled()
        {
            Activity.SetResult(Result.Canceled);
            Activity.Finish();
        }

        /// <summary>Called when form is validated.</summary>
        public abstract void FormRevalidated();

        /// <summary>Called when form is submitted (fired form FormSubmit callback if validated).</summary>
        public abstract void FormSubmitted();

        /// <summary>Called when user hits back in the fragment activity window.</summary> 
        public abstract bool BackPressed();

        //-----------------------------------------------------------------------------------------
        // protected constants

        protected const int MENUID_EDIT = 1;
        protected const int MENUID_PRINT = 2;
        protected const int MENUID_SAVE = 3;
        /// <summary>
        /// These ids have to stay distinct, because ActionBar_MenuItemClick tells items apart only
        /// by ItemId.
        /// </summary>
        protected const int MENUID_OK = 4;

        //-----------------------------------------------------------------------------------------
        // private members

        private FormPanelImpl m_aForm;          // form panel impl
        private object m_aObject;               // form object that we're editing
    }
}
