namespace Galvira.FinTS
{
	/// <summary>
	/// Builder class for FinAcctStmtOrder instances. Represents a task to obtain statements for a bank account
	/// in PDF statement file format, using one of the HKEKP segment versions.
	/// Bank response segment is HIEKP.
	/// </summary>
	public class FinAcctStmtPdfBuilder : FinAcknowledgeableBuilder
	{
		#region CTOR

		/// <summary>
		/// Initializes the FinAcctStmtPdfBuilder instance.
		/// </summary>
		/// <param name="aContact">User context.</param>
		public FinAcctStmtPdfBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			var vInfo = new FinOrderSegmentInfo[]
				{
					new FinOrderSegmentInfo(HKEKP.SegType, HIEKPS.SegType, 2, 300, true),
					new FinOrderSegmentInfo(HKEKP.SegType, HIEKPS.SegType, 1, 300, true),
				};
			this.Init(vInfo);
		}

		#endregion

		#region PROPS

		/// <summary>
		/// Gets a value indiciating whether the bank supports an "Auszugsnummer" in account statement requests.
		/// Bank parameter 1 in HIEKP.
		/// </summary>
		public bool StmtNoAllowed => this.GetBoolParameter(1);

		/// <summary>
		/// Gets a value indicating whether the bank requires network layer acknowledgements after statement requests.
		/// Bank parameter 2 in HIEKP.
		/// </summary>
		public override bool AcknowledgementRequired => this.GetBoolParameter(2);

		/// <summary>
		/// Gets a value indiciating whether the bank supports an "Anzahl Eintraege" in account statement requests.
		/// Bank parameter 3 in HIEKP.
		/// </summary>
		public bool MaxEntriesAllowed => this.GetBoolParameter(3);

		/// <summary>
		/// Gets a value indicating whether the account statement reponse segment in which the database
		/// block containing the PDF statement is contained uses Base64 encoding. Segment versions below 2
		/// always assume Base64, later versions take it from bank parameter 4.
		/// </summary>
		public bool Base64Encoded => (this.SegmentVersion < 2) || this.GetBoolParameter(4);

		#endregion

		#region METHODS

		/// <summary>
		/// Builds a ready-to-execute account statement order, based on certain request parameters.
		/// <para>See: <see cref="FinAcctStmtPdfBuilder"/>, <seealso cref="FinAcctStmtOrder"/>.</para>
		/// <para>See: <see cref="FinAcctStmt"/> for statement parameters.</para>
		/// </summary>
		/// <param name="aOrderAcct">Account to order statements for.</param>
		/// <param name="nStmtNo">Statement number. May be zero to obtain the latest statement.</param>
		/// <param name="nStmtYear">Fiscal year of statement. May be zero to obtain the latest statement.</param>
		/// <param name="nMaxNoEntries">Maximum number of statement events to obtain. May be zero to obtain all events.</param>
		/// <param name="sScrollRef">Scroll reference to continue the request from an earlier date.</param>
		/// <returns></returns>
		public FinAcctStmtOrder Build(FinAcct aOrderAcct, int nStmtNo, int nStmtYear, int nMaxNoEntries, string sScrollRef)
		{
			// Slots are advanced even when empty so the scroll reference always stays in slot 6.
			FinSegment aSegment = this.BuildOrderSegment(aOrderAcct);
			int nGD = 3;
			if (nStmtNo != 0)
				aSegment.SetIntegerElement(nGD, 1, nStmtNo);
			nGD++;
			if (nStmtYear != 0)
				aSegment.SetIntegerElement(nGD, 1, nStmtYear);
			nGD++;
			if (nMaxNoEntries != 0)
				aSegment.SetIntegerElement(nGD, 1, nMaxNoEntries);
			nGD++;
			if (sScrollRef != null)
				aSegment.SetStringElement(nGD, 1, sScrollRef);
			nGD++;

			return new FinAcctStmtOrder(aSegment, aOrderAcct, this);
		}

		#endregion
	}
}
