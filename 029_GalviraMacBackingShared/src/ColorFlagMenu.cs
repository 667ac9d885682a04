/*
 * Offers one menu item per account statement entry flag and reports the chosen flag through
 * FlagChanged. The constructor builds the eight items with __CreateBarButton, and each item's
 * handler passes its own flag to OnFlagChanged. RefreshSelection is called with the current entry
 * selection. It enables or disables all items together and checks every flag in use. Earlier marks
 * are cleared first, so marks from a previous selection never linger.
 */
using AppKit;
using Foundation;
using System;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Menu for choosing the color flag of account statement entries.
	/// </summary>
	public class ColorFlagMenu : NSMenu
	{
        /// <summary>
        /// Triggered when the flag changed.
        /// </summary>
	    public EventHandler<AcctStmtEntryFlag> FlagChanged;

		/// <summary>
		/// m_aRedButton member variable.
		/// </summary>
		private NSMenuItem m_aRedButton;
        
		/// <summary>
		/// m_aBlueButton member variable.
		/// </summary>
		private NSMenuItem m_aBlueButton;
        
		/// <summary>
		/// m_aYellowButton member variable.
		/// </summary>
		private NSMenuItem m_aYellowButton;
        
		/// <summary>
		/// m_aGreenButton member variable.
		/// </summary>
		private NSMenuItem m_aGreenButton;
        
		/// <summary>
		/// m_aGrayButton member variable.
		/// </summary>
		private NSMenuItem m_aGrayButton;

		/// <summary>
		/// m_aOKButton member variable.
		/// </summary>
		private NSMenuItem m_aOKButton;

		/// <summary>
		/// m_aNoneButton member variable.
		/// </summary>
		private NSMenuItem m_aNoneButton;

		/// <summary>
		/// m_aPurpleButton member variable.
		/// </summary>
		private NSMenuItem m_aPurpleButton;

        /// <summary>
        /// Ctor.
        /// </summary>
		public ColorFlagMenu()
        {
			Title = Txt.Get("ColorFlagMenu_Title");

            m_aRedButton = __CreateBarButton(AcctStmtEntryFlag.Red);
            m_aBlueButton = __CreateBarButton(AcctStmtEntryFlag.Blue);
            m_aYellowButton = __CreateBarButton(AcctStmtEntryFlag.Yellow);
            m_aGreenButton = __CreateBarButton(AcctStmtEntryFlag.Green);
            m_aGrayButton = __CreateBarButton(AcctStmtEntryFlag.Gray);
            m_aPurpleButton = __CreateBarButton(AcctStmtEntryFlag.Purple);
            m_aOKButton = __CreateBarButton(AcctStmtEntryFlag.OK);
            m_aNoneButton = __CreateBarButton(AcctStmtEntryFlag.None);
         
			// The order of these AddItem calls sets the order shown in the menu: Red comes first
			// and None comes last.
			AddItem(m_aRedButton);
			AddItem(m_aBlueButton);
			AddItem(m_aYellowButton);
			AddItem(m_aGreenButton);
			AddItem(m_aGrayButton);
			AddItem(m_aPurpleButton);
			AddItem(m_aOKButton);
			AddItem(m_aNoneButton);
        }

        public void RefreshSelection(ModelObjectList aList)
        {
            // An empty list disables every item. Any non-empty list enables all eight.
            var fValidSelection = aList.Count > 0;

            _SetFlagEnabled(fValidSelection);
            // Marks are cleared before the loop sets them, so the result reflects only aList.
            // Without this step, flags from an earlier selection would stay checked.
            _DeselectFlags();

            // Each element is cast to AcctStmtEntry, so the list must hold only such entries or
            // the loop throws InvalidCastException. Several entries can check several items: one
            // Red entry and one Blue entry leave both Red and Blue checked.
            foreach (AcctStmtEntry aEntry in aList)
            {
                // Entries flagged None add no mark. A selection made up only of such entries
                // leaves every item unchecked.
                if (aEntry.Flag != AcctStmtEntryFlag.None)
                {
                    _SetFlag(aEntry.Flag);
                }
            }
        }

        private void _SetFlag(AcctStmtEntryFlag flag)
        {
            // Maps a flag to its menu item and switches that item on. Any value outside the eight
            // listed cases falls to default and changes nothing.
            switch (flag)
            {
            case AcctStmtEntryFlag.Blue:
                m_aBlueButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.Gray:
                m_aGrayButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.Green:
                m_aGreenButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.None:
                m_aNoneButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.OK:
                m_aOKButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.Purple:
                m_aPurpleButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.Red:
                m_aRedButton.State = NSCellStateValue.On;
                break;
            case AcctStmtEntryFlag.Yellow:
                m_aYellowButton.State = NSCellStateValue.On;
                break;
            default:
                break;
            }                
        }

        private void _DeselectFlags()
        {
            m_aRedButton.State = NSCellStateValue.Off;
            m_aBlueButton.State = NSCellStateValue.Off;
            m_aYellowButton.State = NSCellStateValue.Off;
            m_aGreenButton.State = NSCellStateValue.Off;
            m_aGrayButton.State = NSCellStateValue.Off;
            m_aPurpleButton.State = NSCellStateValue.Off;
            m_aOKButton.State = NSCellStateValue.Off;
            m_aNoneButton.State = NSCellStateValue.Off;
        }

        private void _SetFlagEnabled(bool m_fEnabled)
        {
            m_aRedButton.Enabled = m_fEnabled;
            m_aBlueButton.Enabled = m_fEnabled;
            m_aYellowButton.Enabled = m_fEnabled;
            m_aGreenButton.Enabled = m_fEnabled;
            m_aGrayButton.Enabled = m_fEnabled;
            m_aPurpleButton.Enabled = m_fEnabled;
            m_aOKButton.Enabled = m_fEnabled;
            m_aNoneButton.Enabled = m_fEnabled;
        }

        /// <summary>
        /// Raises FlagChanged with this menu as sender. With no subscriber, the choice is dropped.
        /// </summary>
        public void OnFlagChanged(AcctStmtEntryFlag nFlag)
        {
	        if (FlagChanged != null)
	        {
                FlagChanged(this, nFlag);
	        }
        }

        NSMenuItem __CreateBarButton(AcctStmtEntryFlag nFlag)
        {
            // The item title is the flag's description from the session model, and its image is
            // the flag's color image. The lambda captures nFlag from this call, so each item
            // reports its own flag when picked.
            return new NSMenuItem(
                AcctStmtEntryFlagConverter.GetDescription(ModelSession.Singleton.Model, nFlag),
                (object e, EventArgs o) =>
                {
                    OnFlagChanged(nFlag);
                })
            { Image = FlagColor.GetFlag(nFlag, true) };
        }
    }
}
