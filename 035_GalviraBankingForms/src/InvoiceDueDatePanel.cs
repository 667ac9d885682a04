/*
 * Edits one due date for a collection of invoices. Fill-in shows the first invoice's date, or
 * DateTime.MinValue when the collection is empty, and read-out writes the picked date to every
 * invoice in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	using FinModel;

	public class InvoiceDueDatePanel : BankingPanelImpl
	{
		//==============================================================================
		private FormDateComponent m_aDateComp;

		public InvoiceDueDatePanel(Model aModel) : base(aModel)
		{
			FormTitle = Txt.Get("InvoiceDueDatePanel_FormTitle");
		}

		protected override void OnFormCreate()
		{
			AddHeader			(Txt.Get("InvoiceDueDatePanel_Header"));
			AddSmallText		(Txt.Get("InvoiceDueDatePanel_Info"));

			m_aDateComp			= AddDatePickerComponent(null);
		}

		protected override void OnFormFillIn(Object aObject)
		{
			// The object must be an IEnumerable of Invoice; other element types throw in the
			// foreach cast.
			IEnumerable aInvoices = (IEnumerable)aObject;

			DateTime tDueDate = DateTime.MinValue;
			foreach (Invoice aInvoice in aInvoices)
			{
				tDueDate = aInvoice.DueDate;		// show due date of first invoice only
				break;
			}

			m_aDateComp.Date = tDueDate;
		}

		protected override void OnFormReadOut(Object aObject)
		{
			IEnumerable aInvoices = (IEnumerable)aObject;

			DateTime tDueDate = m_aDateComp.Date;

			// Bracketing the loop with BeginUpdate and EndUpdate groups all due-date changes into
			// one update of the invoice list.
			Model.Invoices.BeginUpdate();
			foreach (Invoice aInvoice in aInvoices)
			{
				aInvoice.DueDate = tDueDate;
			}
			Model.Invoices.EndUpdate();
		}
	}
}
