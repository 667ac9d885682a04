/*
 * Builds one horizontal row of inline Android views for a form panel. The constructor creates a
 * LinearLayout that takes the panel's layout params and uses its row height as a minimum. Each Add
 * method creates a child, gives it params from CreateElementLayoutParams, and appends it through
 * AddElement, so the panel assigns an id before the view joins the row. Edit texts come from the
 * factory and take whatever width is left, while accessory buttons get a fixed 48 dp square. The
 * finished row is exposed through CompoundView for the caller to place.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;

using AndroidX.AppCompat.Widget;

using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.BotUtil;
using Galvira.SubFS.Net;

namespace Galvira.Forms
{
    /// <summary>
    /// The container for a set of inline controls.
    /// </summary>
    public class FormCompound
    {
        /// <summary>Constructs from a panel impl and factory impl.</summary>
        public FormCompound(FormPanelImpl aPanelImpl, FormComponentFactoryImpl aFactoryImpl)
        {
            m_aPanelImpl = aPanelImpl;
            m_aFactoryImpl = aFactoryImpl;

            m_aLayout = new LinearLayout(aPanelImpl.Activity);
            m_aLayout.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
            m_aLayout.Orientation = Orientation.Horizontal;
            // Baseline alignment is off, so children of different heights are placed by vertical
            // centering and not shifted to line up their text baselines.
            m_aLayout.BaselineAligned = false;
            m_aLayout.SetVerticalGravity(GravityFlags.CenterVertical);
            // RowHeight is only a minimum, so a taller child can still make the row grow.
            m_aLayout.SetMinimumHeight(aPanelImpl.RowHeight);
        }

        /// <summary>The form.</summary>
        public FormPanelImpl PanelImpl { get { return m_aPanelImpl; } }

        /// <summary>The compound view.</summary>
        public View CompoundView { get { return m_aLayout; } }

        /// <summary>Creates a LayoutParams for compound elements.</summary>
        public virtual LinearLayout.LayoutParams CreateElementLayoutParams(int nWidthDP)
        {
            // convert from DP to PX
            if (nWidthDP > 0)
                nWidthDP = Bot.ScaleDP(m_aPanelImpl.Activity, nWidthDP);

            // After scaling the width is in pixels. Zero and negative widths are passed through
            // unscaled, so a negative layout constant given by a caller stays intact, and a zero
            // width gets weight 1 below so the element takes the row's leftover space.
            LinearLayout.LayoutParams aParams = new LinearLayout.LayoutParams(
                nWidthDP, ViewGroup.LayoutParams.WrapContent);

            // if width is zero, allow to grow in component
            if (nWidthDP == 0)
                aParams.Weight = 1;

            aParams.Gravity = GravityFlags.CenterVertical;
            return aParams;
        }

        /// <summary>Adds Android view to this compound.</summary>
        public virtual void AddElement(View aElement)
        {
            // The id is assigned before the view is added to the layout.
            m_aPanelImpl.SetChildId(aElement);
            m_aLayout.AddView(aElement);
        }

        /// <summary>Adds EditText for string input.</summary>
        public virtual EditText AddEditText()
        {
            EditText aEditText = m_aFactoryImpl.CreateEditText(m_aPanelImpl, this);

            // A zero width gives the edit text weight 1, so it stretches over the space the
            // fixed-width elements leave free.
            aEditText.LayoutParameters = CreateElementLayoutParams(0);
            AddElement(aEditText);

            return aEditText;
        }

        /// <summary>
        /// Adds right-aligned borderless image button.
        /// </summary>
        public virtual ImageButton AddAccessoryButton(int nImageResID)
        {
            AppCompatImageButton aButton = new AppCompatImageButton(
                m_aPanelImpl.Activity, null, Resource.Attribute.borderlessButtonStyle);

            // The 48 dp width is scaled to pixels first. Copying it into Height makes the button
            // square, where it would otherwise wrap its content.
            LinearLayout.LayoutParams aParams = CreateElementLayoutParams(48);
            aParams.Height = aParams.Width;

            aButton.SetImageDrawable(BotTheme.CreateStateIconDrawable(
                m_aPanelImpl.Activity, nImageResID));
            aButton.SetScaleType(ImageView.ScaleType.Center);
            aButton.LayoutParameters = aParams;

            AddElement(aButton);
            return aButton;
        }

        //-----------------------------------------------------------------------------------------
        private FormPanelImpl m_aPanelImpl;
        private FormComponentFactoryImpl m_aFactoryImpl;
        private LinearLayout m_aLayout;
    }
}
