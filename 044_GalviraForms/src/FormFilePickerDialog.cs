/*
 * Lets the user pick one path from a list in an alert dialog and reports it through the
 * FileSelected event. ShowPicker turns the stored path array into list rows with
 * FormFilePickerComponentImpl.CreateFileItems. Dialog_Click then indexes that same array by the
 * tapped row, so the rows must stay in the array's order.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;

using Galvira.BotUtil;

namespace Galvira.Forms
    {
    public class FormFilePickerDialog
        {
        Activity                m_aActivity;
        string[]                m_vsFilePaths;

        public event EventHandler<FormFileSelectedEventArgs>
                                FileSelected;

        public FormFilePickerDialog(Activity aActivity, string[] vsFilePaths)
            {
            m_aActivity = aActivity;
            m_vsFilePaths = vsFilePaths;

            }

        public void ShowPicker(string sTitle)
            {
            var dialog = BotDialogs.CreateAlert(m_aActivity, sTitle, false);
            dialog.SetAdapter(new FormSelectorAdapter(m_aActivity, null, FormFilePickerComponentImpl.CreateFileItems(m_vsFilePaths), Android.Resource.Layout.SimpleListItem1, 0), Dialog_Click);

            Android.Support.V7.App.AlertDialog dlgFormPicker             = dialog.Create();
            // Tapping outside closes the dialog without raising FileSelected.
            dlgFormPicker.SetCanceledOnTouchOutside(true);
            dlgFormPicker.Show();
            }

        void Dialog_Click(object a, DialogClickEventArgs e)
            {
            // Tapping the third row gives Which 2, which selects m_vsFilePaths[2].
            string                  sFilePath           = m_vsFilePaths[e.Which];

            // A null entry in the array raises nothing.
            if (sFilePath != null)
                {
                FileSelected?.Invoke(this, new FormFileSelectedEventArgs(sFilePath));
                }
            }
        }
    }
