/*
 * Lets rows of a list of accounts and account groups be reordered by drag and drop, where the
 * index arithmetic assumes each group row is followed by its member rows. MoveTo either moves the
 * row itself or fills SelectedItems and hands the move to the base MoveTo. It then runs the
 * optional callback after every move that completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvira.Banking
{
	public class AcctListReorderer : ListboxReorderer<AcctChoiceListRow>
	{
		/// <summary>
		/// Optional callback; it runs after each completed move and is skipped on every early
		/// return.
		/// </summary>
		private Action m_fnApplyChanges;

		public AcctListReorderer(ListBox aListBox, Action fnApplyChanges = null) : base(aListBox)
		{
			m_fnApplyChanges = fnApplyChanges;
		}

		public override void MoveTo(int nTargetIndex)
		{
			int nSrcIndex = ListBox.SelectedIndex;
			if (nSrcIndex == nTargetIndex || nSrcIndex == -1)
				return;

			AcctChoiceListRow aRow = Items[nSrcIndex];
			FinModel.AcctChoice aSrcChoice = _AcctChoiceAt(nSrcIndex);
			FinModel.AcctChoice aTargetChoice = _AcctChoiceAt(nTargetIndex);
			if (aSrcChoice.ChoiceType == FinModel.AcctChoiceType.Acct)
			{
				if (aTargetChoice.ChoiceType == FinModel.AcctChoiceType.Acct)
				{
					SelectedItems.Clear();
					SelectedItems.Add(aRow);
					base.MoveTo(nTargetIndex);
					_ApplyChanges();
					return;
				}
				
				// When an account is dropped on a group row, it goes after that group's last
				// member. If the account started above the group, removing it shifts the group up
				// one place. For example, with source 2 and a group at 5 with Count 3, the members
				// end at 7, so the insert is at 8.
				Items.Remove(aRow);
				if (nSrcIndex < nTargetIndex)
				{
					Items.Insert(nTargetIndex + (aTargetChoice as FinModel.AcctGroup).Count, aRow);
				}
				else
				{
					// If the account started below the group, it goes just past the members, minus
					// one when it was already a member. For example, with a group at 1, Count 2
					// and the row at 3 in that group, the index is 1+2+1-1 = 3.
					nTargetIndex += (aTargetChoice as FinModel.AcctGroup).Count + 1;
					if (aRow.GroupOID == aTargetChoice.OID)
						nTargetIndex--;
					Items.Insert(nTargetIndex, aRow);
				}
				// Removing the row drops its selection, so it is selected again here.
				ListBox.SelectedItem = aRow;
				_ApplyChanges();
				return;
			}

			FinModel.AcctGroup aNewGroup = null;
			if (aTargetChoice.ChoiceType == FinModel.AcctChoiceType.AcctGroup)
			{
				aNewGroup = aTargetChoice as FinModel.AcctGroup;
			}
			else
			{
				aNewGroup = (aTargetChoice as FinModel.Acct).Group;
			}

			if (aNewGroup == null)
				aNewGroup = FinModel.ModelSession.Singleton.Model.Groups.GetGroups()[0];
			if (aNewGroup == aSrcChoice)
				return;

			// A group moving up lands on the target group's row. A group moving down lands after
			// that group's last member. The base MoveTo carries the group row and its members
			// together.
			int nNewRowIndex = _GetRowIndex(aNewGroup);
			if (nSrcIndex > nNewRowIndex)
				nTargetIndex = nNewRowIndex;
			else
				nTargetIndex = nNewRowIndex + aNewGroup.Count;
			
			_SelectGroup(aSrcChoice as FinModel.AcctGroup);
			base.MoveTo(nTargetIndex);
			_ApplyChanges();
		}
		
		private FinModel.AcctChoice _AcctChoiceAt(int nIndex)
		{
			return Items[nIndex].Choice;
		}

		private void _ApplyChanges()
		{
			if (m_fnApplyChanges != null)
				m_fnApplyChanges();
		}
		
		private int _GetRowIndex(FinModel.AcctChoice aChoice)
		{
			int i = 0;
			foreach (AcctChoiceListRow m in Items)
			{
				if (m.Choice == aChoice)
					return i;
				i++;
			}
			return -1;
		}
		
		private void _SelectGroup(FinModel.AcctChoice aGroup)
		{
			SelectedItems.Clear();
			foreach (AcctChoiceListRow m in Items)
			{
				if (m.Choice == aGroup || m.GroupOID == aGroup.OID)
					SelectedItems.Add(m);
			}
		}
	}
}
