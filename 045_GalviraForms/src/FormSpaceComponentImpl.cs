/*
 * Reserves a fixed vertical gap in a form, with no label and no control. Both its height and its
 * minimum height are the spacer value given to the constructor. Text always returns the same fixed
 * string, and assignments to it are ignored.
 */
using AppKit;
using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Implementation of spacer for Mac
    /// </summary>
    public class FormSpaceComponentImpl : FormComponentImpl
    {
        float m_fSpacer;

        public FormSpaceComponentImpl(FormPanelImpl aPanel, float fSpacer) : base(aPanel)
        {
            m_fSpacer = fSpacer;

        }
        public override string Text
        {
            get
            {
                return "Spacer";
            }
            set
            {
            }
        }
        public override bool HasReadOnlyView
        {
            get
            {
                return false;
            }
        }
        public override NSTextField GetLabel()
        {
            return null;
        }
        public override NSView GetControl()
        {
            return null;
        }

        protected override void SetAccessibilty()
        {
            base.SetAccessibilty();
        }


        protected override void OnVisibleChanged(EventArgs e)
        {
            // The form is laid out again before the base handles the visibility change.
            Form.Layout();
            base.OnVisibleChanged(e);
        }

        public override nfloat GetComponentHeight()
        {
            // The height does not depend on content; it is always the value given at construction.
            return m_fSpacer;
        }

        public override nfloat MinHeight
        {
            get
            {
                return m_fSpacer;
            }
        }
    }

}
