/*
 * Wraps a record URI handed to the app and turns it into model objects. TryGetAppSupaUrlRequest
 * builds an instance from the app's current request URI. IsSupported decides from the action, the
 * record type and the ModelOEM flags whether this build handles that request. Each Get method
 * creates one model object for a given Model and fills it through SupaConverter. The failures
 * caught here are reported as null rather than passed on as exceptions.
 */
using System;

using Galvira.AppBase;
using Galvira.Supa;

namespace Galvira.FinModel
{
	public class SupaUrlRequest : SupaRecordUri
	{
		public SupaUrlRequest(Uri aUri) : base(aUri)
		{
		}


		public static SupaUrlRequest TryGetAppSupaUrlRequest()
		{
			Uri tUri = App.Singleton.UrlRequest;
			if (tUri == null)
			{
				return null;
			}
			SupaUrlRequest tRequest = null;
			try
			{
				// If the constructor throws, the exception is logged and null is returned, so
				// callers need only one null check.
				tRequest = new SupaUrlRequest(tUri);
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "TryGetAppSupaUrlRequest");
			}

			return tRequest;
		}

		public bool IsSupported
		{
			get
			{
				// Remitt is accepted only for payment records; any other action, or an Import of a
				// record type not listed below, ends at false.
				if (Action == SupaRecordUriAction.Remitt &&	RecordType == SupaRecordType.Paymt)
				{
					return !ModelOEM.NoOrders;
				}
				else if (Action == SupaRecordUriAction.Import)
				{
					switch (RecordType)
					{
						case SupaRecordType.Paymt:
							return !ModelOEM.NoOrders && !ModelOEM.NoAcctPaymts;
						case SupaRecordType.Ntry:
							return true;
						case SupaRecordType.Invc:
							return !ModelOEM.NoOrders && !ModelOEM.NoInvoices;
						case SupaRecordType.Payer:
							return !ModelOEM.NoPayers;
						case SupaRecordType.Payee:
							return !ModelOEM.NoPayees;
					}
				}

				return false;
			}
		}

		public AcctStmtEntry GetStmtEntry(Model aModel)
		{
			AcctStmtEntry tStmtEntry = null;
			try
			{
				tStmtEntry = new AcctStmtEntry(aModel);
				SupaConverter.SupaToStmtEntry(this, tStmtEntry);
			}
			catch
			{
				// Any exception during conversion discards the partly filled entry and returns
				// null; the other Get methods follow the same pattern.
				tStmtEntry = null;
			}

			return tStmtEntry;
		}

		public Invoice GetInvoice(Model aModel)
		{
			Invoice tInvoice = null;
			try
			{
				tInvoice = new Invoice(aModel, InvoiceType.AccountsReceivable);
				SupaConverter.SupaToInvoice(this, tInvoice);
			}
			catch
			{
				tInvoice = null;
			}

			return tInvoice;
		}

		public Payee GetPayee(Model aModel)
		{
			Payee tPayee = null;
			try
			{
				tPayee = new Payee(aModel, PayeeTypes.Payee);
				SupaConverter.SupaToPayee(this, tPayee);
			}
			catch
			{
				tPayee = null;
			}

			return tPayee;
		}

		public Payer GetPayer(Model aModel)
		{
			Payer tPayer = null;
			try
			{
				// Unlike the other getters, the converter creates the Payer itself instead of
				// filling one prepared here.
				tPayer = SupaConverter.SupaToPayer(aModel, this);
			}
			catch
			{
				tPayer = null;
			}

			return tPayer;
		}

		public AcctPaymt GetPaymt(Model aModel)
		{
			AcctPaymt tPaymt = null;
			try
			{
				tPaymt = new AcctPaymt(aModel, PaymtSchemeType.Null);
				SupaConverter.SupaToPaymt(this, tPaymt);
			}
			catch
			{
				tPaymt = null;
			}

			return tPaymt;
		}
	}
}
