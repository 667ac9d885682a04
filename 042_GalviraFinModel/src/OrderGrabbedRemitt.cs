using Galvira.Swift;
using Galvira.Sepa;
using Galvira.FinTS;

namespace Galvira.FinModel
{
	/// <summary>
	/// Subclasses <see cref="OrderShinyRemitt"/> to represent a grabbed payment
	/// as a SEPA credit transfer order.
	/// </summary>

	public class OrderGrabbedRemitt : OrderShinyRemitt
	{
		#region Fields

		PaymtGrab m_aGrab;

		#endregion

		#region Constructors

		/// <summary>
		/// Copies the captured payment into the transfer fields. An IBAN that cannot be captured is
		/// passed on as the result of TryCapture.
		/// </summary>
		public OrderGrabbedRemitt(PaymtGrab aGrab)
		{
			m_aGrab = aGrab;
			OrderingCustAcct = aGrab.Acct;
			PayeeName = aGrab.Name;
			PayeeIBAN = SepaIBAN.TryCapture(aGrab.IBAN);
			Amount = aGrab.Amount;
			Purpose = aGrab.PaymtPurpose.ToString();
		}

		#endregion

		#region OrderShinyRemitt overrides

		/// <summary>
		/// Passes the submitted payment back to the grab that this order was built from.
		/// </summary>
		protected override void OnSubmitPaymt(AcctPaymt aPaymt)
		{
			m_aGrab.OnSubmitPaymt(aPaymt);
		}

		#endregion
	}
}
