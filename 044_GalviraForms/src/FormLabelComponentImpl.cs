/*
 * Form component that shows a heading as bold, all-caps, 14 sp text in the theme's primary text
 * colour. Its Text property reads and writes the base Label.
 */
using System;

using Android.Views;
using Android.Widget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

using Galvira.AppTheme;
using Galvira.BotUtil;
using Android.Graphics;

namespace Galvira.Forms
{
    internal sealed class FormLabelComponentImpl : FormComponentImpl
    {
        /// <summary>
        /// This constructor creates no TextView and sets no component view.
        /// </summary>
        public FormLabelComponentImpl(FormPanelImpl aPanelImpl)
            : base(aPanelImpl)
        {
        }

        public FormLabelComponentImpl(FormPanelImpl aPanelImpl, string sHeading)
            : base(aPanelImpl)
        {
            m_aTextView = new TextView(aPanelImpl.Activity);

            m_aTextView.SetTextColor(BotTheme.GetColor(aPanelImpl.Activity,
                Resource.Attribute.shinyColorTextPrimary, false));
            m_aTextView.TextSize = 14.0f;
            m_aTextView.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            m_aTextView.SetAllCaps(true);
            m_aTextView.Text = sHeading;
            // FreezesText makes the TextView store its text in saved instance state, so the text
            // comes back when the view is restored.
            m_aTextView.FreezesText = true;

            SetComponentView(m_aTextView);
        }

        public override string Text { get { return Label; } set { Label = value; } }

        private TextView m_aTextView;
    }
}
