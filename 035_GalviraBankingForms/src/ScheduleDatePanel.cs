/*
 * Edits the scheduled date of a set of payments. Fill-in shows the first non-null scheduled date
 * found, or DateTime.MinValue if none has one. Readout writes the picked date to every payment in
 * the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	public class ScheduleDatePanel : BankingPanelImpl
	{
		public ScheduleDatePanel(Model aModel) : base(aModel)
		{
		}

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("ScheduleDatePanel_FormTitle");

			AddHeader(Txt.Get("ScheduleDatePanel_Header"));
			AddSmallText(Txt.Get("ScheduleDatePanel_Info"));

			m_aDateComp = AddDatePickerComponent(null);
			// Dates before today cannot be picked.
			m_aDateComp.SetDateRange(DateTime.Today, DateTime.MaxValue);
		}

		protected override void OnFormFillIn(Object aObject)
		{
			IEnumerable aaObjs = (IEnumerable)aObject;

			DateTime aSchedDate = DateTime.MinValue;
			foreach (AcctPaymt aPaymt in aaObjs)
			{
				if (aPaymt.ScheduledDate.IsNull == false)
				{
					aSchedDate = aPaymt.ScheduledDate.ToDateTime();
					break;
				}
			}

			m_aDateComp.Date = aSchedDate;
		}

		protected override void OnFormReadOut(Object aObject)
		{
			IEnumerable aaObjs = (IEnumerable)aObject;

			SwiftDate tScheduleDate = new SwiftDate(m_aDateComp.Date);
			// The same SwiftDate is applied to each object, which is cast to AcctPaymt.
			ModelObjectList.ForEach(aaObjs, delegate (ModelObject aMob)
			{
				((AcctPaymt)aMob).SetScheduledDate(tScheduleDate);
			});
		}

		private FormDateComponent m_aDateComp;
	}
}
