using System;
using System.Collections.Generic;
using AppKit;
using Galvira.AppBase;
using Galvira.Mac;
using CoreGraphics;
using Foundation;

namespace Galvira.Forms
{
    /// <summary>
    /// Lays out checkbox rows as a grid inside a shared background view whose column count follows
    /// the available width.
    /// </summary>
    public class FormCheckBoxGroupLayoutManager : IFormComponentLayout
    {
        /// <summary>
        /// The panel implementation.
        /// </summary>
        private FormPanelImpl m_aPanel;

        /// <summary>
        /// The liste with chechbox components which must layouted by the group layout manager.
        /// </summary>
        private List<FormCheckBoxComponentImpl> m_vFormCheckBoxComponentImpl = new List<FormCheckBoxComponentImpl>();

        /// <summary>
        /// The NSView
        /// </summary>
        private NSView m_aCollectionView;

        /// <summary>
        /// The minimum width of one check box.
        /// </summary>
        private const int MINITEMWIDTH = 150;

        /// <summary>
        /// The space distance to the panel's bottom.
        /// </summary>
        private const int MARGINBOTTOM = 16;


        /// <summary>
        /// The horizontal offset to the panel's left and right side.
        /// </summary>
        private const int HMARGIN = 16;

        /// <summary>
        /// The distance to the inner between the check boxes.
        /// </summary>
        private const int INNERSPACEING = 8;

        /// <summary>
        /// The padding.
        /// </summary>
        private const int PADDING = 8;

        /// <summary>
        /// The m_n minimum default height. Is used for computing the actual scale to scale value by <see cref="Galvira.AppBase.AppTheme.ScaleToFontScale(double)"/>.
        /// </summary>
        private nfloat m_nMinDefaultHeight = 24;

        /// <summary>
        /// Initializes a new instance of the <see cref="Galvira.Forms.FormCheckBoxGroupLayoutManager"/> class.
        /// </summary>
        /// <param name="aPanel">A panel.</param>
        public FormCheckBoxGroupLayoutManager(FormPanelImpl aPanel)
        {
            m_aPanel = aPanel;

            m_aCollectionView = new NSView();
            m_aCollectionView.WantsLayer = true;
            // Layer background needs WantsLayer set first, since Layer is created by that
            // assignment.
            m_aCollectionView.Layer.BackgroundColor = AppTheme.Singleton.ShinyColorBackgroundPanel.CGColor;

            if (MacVersion.IsBigSurOrHigher())
            {
                m_aCollectionView.Layer.CornerRadius = 4;
            }
        }

        /// <summary>
        /// Returns the mininum delfault height this group manager needs for one component. 
        /// the value depends on the font size.
        /// </summary>
        public nfloat MinHeight
        {
            get
            {
                // Scales the base height of 24 by the theme's font scale, so larger fonts give
                // taller rows.
                return (nfloat)(float)AppTheme.Singleton.ScaleToFontScale(m_nMinDefaultHeight);
            }
        }

        /// <summary>
        /// Addsa check box component.
        /// </summary>
        /// <param name="aFormCheckBoxComponentImpl">The check box component implementation.</param>
        internal void AddCheckBoxComponent(FormCheckBoxComponentImpl aFormCheckBoxComponentImpl)
        {
            m_vFormCheckBoxComponentImpl.Add(aFormCheckBoxComponentImpl);
            // Grid cells use their full width: no side margins and no mandatory space inside each
            // checkbox row.
            aFormCheckBoxComponentImpl.FormComponentView.SetHMargin(0, 0);
            aFormCheckBoxComponentImpl.FormComponentView.HasMandatory = false;
            m_aCollectionView.AddSubview(aFormCheckBoxComponentImpl.FormComponentView);

        }

        /// <summary>
        /// Returns true if at least one caheck box is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                // The group counts as visible when any one checkbox is visible; an empty group is
                // invisible.
                return m_vFormCheckBoxComponentImpl.Exists(obj => obj.Visible);
            }
        }

        /// <summary>
        /// Returns the panel view which can be layouted, own layouted by this manager object.
        /// </summary>
        public NSView CollectionView
        {
            get
            {
                return m_aCollectionView;
            }
        }

        /// <summary>
        /// Returns the height for all check boxes. 
        /// </summary>
        /// <returns></returns>
        public nfloat GetComponentHeight()
        {
            // compute actual amount of colums in dependency to the panel width.
            int nColums = (int)Math.Floor((m_aPanel.GetContentWidth() - HMARGIN * 2 + INNERSPACEING) / (MINITEMWIDTH + INNERSPACEING));

            // With zero columns (panel narrower than one item) every box counts as its own row.
            var nRows = m_vFormCheckBoxComponentImpl.Count;


            if (nColums > 0)
            {
                // Columns fit n*150 + (n-1)*8 <= width - 32, hence the +8 in the numerator.
                // Example: content width 500 gives floor(476/158) = 3 columns, so 7 boxes need 3
                // rows.
                nRows = (int)Math.Ceiling(m_vFormCheckBoxComponentImpl.Count / (nfloat)nColums);
            }

            // The horizontal margin is reused as top and bottom padding of the group.
            return nRows * FormCheckBoxComponentImpl.Height + HMARGIN * 2;
        }

        /// <summary>
        /// Layout the check boxes of this manager class.
        /// </summary>
        /// <param name="aRect">The panel frame as rectangle.</param>
        public void SetComponentFrame(CGRect aRect)
        {
            m_aCollectionView.Frame = new CGRect(m_aPanel.GetControlXPosition(false), aRect.Y, aRect.Width, aRect.Height);


            // Rows fill from the top down, as AppKit's y axis points up; the first row sits one
            // margin below the top edge.
            nfloat nY = m_aCollectionView.Frame.Height - HMARGIN - FormCheckBoxComponentImpl.Height;
            nfloat nX = 0;


            // Compute actual amount of coumns for the check boxes.
            int nColums = Math.Max(1, (int)Math.Floor((aRect.Width - HMARGIN * 2 + INNERSPACEING) / (MINITEMWIDTH + INNERSPACEING)));

            // Cell width shares out the width left after margins and gaps. Example: width 500 and
            // 3 columns gives (500 - 32 - 16) / 3 = 150.67.
            nfloat nWeightWidth = (nColums - 1) * INNERSPACEING;
            nfloat nComponentWidth = (aRect.Width - HMARGIN * 2 - nWeightWidth) / nColums;

            int nCounter = 0;
            foreach (var aComp in m_vFormCheckBoxComponentImpl)
            {
                // Wrapping to a new row resets x so the next cell starts after the left margin
                // again.
                if (nCounter == nColums)
                {
                    nY -= FormCheckBoxComponentImpl.Height;
                    nX = 0;
                    nCounter = 0;
                }
                // The first cell in a row is offset by the margin, later ones by the gap between
                // cells.
                nX += nCounter == 0 ? HMARGIN : INNERSPACEING;
                nCounter++;

                aComp.FormComponentView.Frame = new CGRect(nX, nY, nComponentWidth, FormCheckBoxComponentImpl.Height);

                // important, otherwise, it's the label is not calculate.
                aComp.FormComponentView.Layout();
                nX += nComponentWidth;
            }
        }


    }
}
