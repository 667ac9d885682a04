/*
 * Submits many payments to the outbox in one pass. Payments are grouped by account, so each
 * account's payment collection is opened for update once, inside model-wide and outbox-wide update
 * brackets.
 */
using System;
using System.Collections.Generic;

using Galvira.AppBase;

namespace Galvira.FinModel
{
	public static class BulkOrders
	{
		/// <summary>
		/// Null or empty input gives false; otherwise every payment must pass CanSubmitOrder.
		/// </summary>
		public static bool CanBulkSubmitOrder(IEnumerable<AcctPaymt> vPaymts)
		{
			if (vPaymts == null)
				return false;

			bool fResult = false;

			foreach (var aPaymt in vPaymts)
			{
				fResult = true;

				if (!BulkOrders.CanSubmitOrder(aPaymt))
					return false;
			}

			return fResult;
		}

		public static bool CanSubmitOrder(AcctPaymt aAcctPaymt)
		{
			if (!aAcctPaymt.IsLocal || aAcctPaymt.IsBatchSlave)
				return false;

			return (aAcctPaymt.GetValidatedOrderType() != OutboxOrderType.None);
		}

		/// <summary>
		/// Unlike CanSubmitOrder, grouping does not check IsLocal; batch slaves, payments without a
		/// valid order type and payments without an account are skipped silently.
		/// </summary>
		public static OutboxOrder[] BulkSubmitOrder(Model aModel, IEnumerable<AcctPaymt> vPaymts)
		{
			List<OutboxOrder> vResult = new List<OutboxOrder>();
			Dictionary<int, List<AcctPaymt>> vPaymtsByAcct = new Dictionary<int, List<AcctPaymt>>();

			foreach (AcctPaymt aPaymt in vPaymts)
			{
				if (aPaymt.IsBatchSlave)
					continue;

				if (aPaymt.GetValidatedOrderType() == OutboxOrderType.None)
					continue;

				Acct aAcct = aPaymt.Acct;

				if(aAcct == null)
					continue;

				int nAcctOID = aAcct.OID;

				List<AcctPaymt> vPaymts2Acct;

				if (!vPaymtsByAcct.TryGetValue(nAcctOID, out vPaymts2Acct))
				{
					vPaymts2Acct = new List<AcctPaymt>();

					vPaymtsByAcct.Add(nAcctOID, vPaymts2Acct);
				}

				vPaymts2Acct.Add(aPaymt);
			}

			Outbox aOutbox = aModel.Outbox;

			AcctPaymts aPaymts = null;

			aModel.BeginUpdate();
			aOutbox.BeginUpdate();

			try
			{
				foreach (List<AcctPaymt> vPaymts2Acct in vPaymtsByAcct.Values)
				{
					// Each group's collection comes from its first payment, and aPaymts holds it
					// while its update is open so that finally can close it after an exception.
					aPaymts = vPaymts2Acct[0].Paymts;
					aPaymts.BeginUpdate();

					foreach (AcctPaymt aPaymt in vPaymts2Acct)
					{
						OutboxOrderType tpOrder = aPaymt.GetValidatedOrderType();

						OutboxOrder aOrder = aPaymt.SubmitOrder(aOutbox, tpOrder);

						if (aOrder != null)
							vResult.Add(aOrder);
					}

					aPaymts.EndUpdate();
					// Cleared after a normal EndUpdate so that finally does not close it a second
					// time.
					aPaymts = null;
				}
			}
			catch (Exception aException)
			{
				// The exception is logged and swallowed, and orders submitted before the failure
				// are still returned.
				App.Singleton.Logging.Exception(aException, "BulkSubmitOrder");
			}
			finally
			{
				if(aPaymts != null)
					aPaymts.EndUpdate();

				aOutbox.EndUpdate();
				aModel.EndUpdate();
			}


			return vResult.ToArray();
		}
	}
}
