/*
 * Carries the chosen path from FormFilePickerDialog to FileSelected handlers; only this assembly
 * can create it, and FilePath is read-only.
 */
using System;

namespace Galvira.Forms
   {
    public class FormFileSelectedEventArgs : EventArgs
        {
        string                  m_sFilePath;

        internal FormFileSelectedEventArgs(string sFilePath)
            {
            m_sFilePath = sFilePath;
            }

        public string           FilePath                    => m_sFilePath;
        }
    }
