/*
 * Shows the menu view's toolbar commands as a row of image segments and runs the matching command
 * when the user picks one. m_vAvailableCommands is kept parallel to the segments, so segment index
 * N refers to the command at index N, and _AddSegment and _ClearSegments change both together.
 * Refresh rebuilds both from the menu view and carries the selection over by command object.
 * SetViewSegmentControl selects a segment by view display name.
 */
using System;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Mac;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.MacBackingShared
{
	public class BankingViewSelector : ShinySegmentedControl
	{
		private const float TOOLBARBUTTONWIDTH = 42f;

		private nfloat m_nToolBarHeight = 42f;
		private MenuView m_aMenuView;
		private List<CommandInfo> m_vAvailableCommands = new List<CommandInfo>();

		public BankingViewSelector(MenuView aMenuView, nfloat nHeight)
		{
			m_aMenuView = aMenuView;
			m_nToolBarHeight = nHeight;

            BackgroundColor = NSColor.Clear;
            BorderColor = NSColor.Clear;

            _AddSegments();

			// The width comes from SizeThatFits, while the height is forced to the value passed
			// in, which _AddSegment also uses for each segment.
			CGSize theSize = SizeThatFits(new CGSize(-1, -1));
			SetFrameSize(new CGSize(theSize.Width, nHeight));

			SelectedChange += _ToolBarSegmentClick;
		}

		private void _AddSegments()
		{
			var vCommandInfo = m_aMenuView.GetToolBarCommands();
			foreach (var aCommand in vCommandInfo)
			{
				_AddSegment(aCommand);
			}

		}

		private void _ClearSegments()
		{
			m_vAvailableCommands.Clear();

			ClearSections();
		}

	    public void Refresh()
		{
		    // The selection is remembered as a command object rather than an index, because the
		    // rebuilt list may contain or order commands differently. An out-of-range index gives
		    // null.
		    int fOldSelectedSegment = SelectedSegment;
		    CommandInfo aCurentSelected = fOldSelectedSegment >= 0 && fOldSelectedSegment < m_vAvailableCommands.Count
		        ? m_vAvailableCommands[fOldSelectedSegment]
		        : null;
            _ClearSegments();
			_AddSegments();

		    // IndexOf returns -1 when the old command is gone or was null, and SetSelection then
		    // clears the selection. fFireEventChange is passed as false here.
		    int fNewSelectedSegment = m_vAvailableCommands.IndexOf(aCurentSelected);

            SetSelection(false, fNewSelectedSegment);
			Layout();
		}

		public override CGSize FittingSize
		{
			get { return SizeThatFits(new CGSize(-1, -1)); }
		}

		public override CGSize IntrinsicContentSize
		{
			get { return SizeThatFits(new CGSize(-1, -1)); }
		}


        internal void SetViewSegmentControl(ViewID eMainViewType, bool fFireEventChange = true)
        {
            int fSelectedView = -1;
            // Each command's Name is compared with the view's display name. If several match, the
            // last one wins, and no match leaves -1, which clears the selection.
            var sCompareViewDisplayName = ViewName.GetViewDisplayName(eMainViewType);
            for (int nViewIndex = 0; nViewIndex < m_vAvailableCommands.Count; nViewIndex++)
            {
                CommandInfo aCommandItem = m_vAvailableCommands[nViewIndex];
                if (aCommandItem.Name == sCompareViewDisplayName)
                {
                    fSelectedView = nViewIndex;
                }
            }
            SetSelection(fFireEventChange, fSelectedView);
		}

        private void SetSelection(bool fFireEventChange, int fPostion)
        {
            // A negative position deselects the current segment and switches the tooltip to the
            // unselected text. Otherwise the tooltip is formatted with the command's name.
            if (fPostion < 0)
            {
                ToolTip = Txt.Get("BankingMainWindowController_ToolBar_SegmentTitleUNSelected");
                SetSelected(false, SelectedSegment, fFireEventChange);
                return;
            }
            CommandInfo aCommandInfo = m_vAvailableCommands[fPostion];
            ToolTip = Txt.Format("BankingMainWindowController_ToolBar_SegmentTitleSelected", aCommandInfo.Name);

            SetSelected(true, fPostion, fFireEventChange);
        }

        private void _AddSegment(CommandInfo aCommandInfo)
		{
			string sName = aCommandInfo.Name;
			NSImage aImage = FinModelImages.GetToolImage(FormIconsSourceCollection.Singleton, aCommandInfo.IconName);
			AddSegment(sName, sName, aImage, new CGSize(TOOLBARBUTTONWIDTH, m_nToolBarHeight));
			m_vAvailableCommands.Add(aCommandInfo);
		}

		private void _ToolBarSegmentClick(object obj, EventArgs args)
		{
			nint nSegment = SelectedSegment;
			// SelectedSegment can be -1 when nothing is selected, so the index is range-checked.
			// Commands that are not CommandMain are ignored.
			if (m_vAvailableCommands.Count > nSegment && nSegment > -1)
			{
				CommandMain aCommand = m_vAvailableCommands[(int)nSegment] as CommandMain;
				if (aCommand != null)
				{
					aCommand.Execute();
				}
			}
		}
	}
}
