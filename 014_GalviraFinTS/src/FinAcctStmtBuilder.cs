namespace Galvira.FinTS
{
	/// <summary>
	/// Builder class for FinAcctStmtOrder instances. Represents a task to obtain statements for a bank account
	/// in a certain statement file format, using one of the HKEKA segment versions.
	/// Bank response segment is HIEKA.
	/// </summary>
	public class FinAcctStmtBuilder : FinAcknowledgeableBuilder
	{
		#region CTOR

		/// <summary>
		/// Initializes the FinAcctStmtBuilder instance.
		/// </summary>
		/// <param name="aContact">User context.</param>
		public FinAcctStmtBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			// Versions are listed newest first; the order presumably lets Init prefer the highest
			// version the bank supports, so new versions belong at the top.
			var vInfo = new FinOrderSegmentInfo[]
				{
					new FinOrderSegmentInfo(HKEKA.SegType, HIEKAS.SegType, 6, 300, true),
					new FinOrderSegmentInfo(HKEKA.SegType, HIEKAS.SegType, 5, 300, true),
					new FinOrderSegmentInfo(HKEKA.SegType, HIEKAS.SegType, 4, 300, true),
					new FinOrderSegmentInfo(HKEKA.SegType, HIEKAS.SegType, 3, 300),
					new FinOrderSegmentInfo(HKEKA.SegType, HIEKAS.SegType, 2, 300),
					new FinOrderSegmentInfo(HKEKA.SegType, HIEKAS.SegType, 1, 300),
				};
			this.Init(vInfo);
		}

		#endregion

		#region PROPS

		/// <summary>
		/// Gets a value indiciating whether the bank supports an "Auszugsnummer" in account statement requests.
		/// Bank parameter 1 in HIEKA.
		/// </summary>
		public bool StmtNoAllowed => this.GetBoolParameter(1);

		/// <summary>
		/// Gets a value indicating whether the bank requires network layer acknowledgements after statement requests.
		/// Bank parameter 2 in HIEKA.
		/// </summary>
		public override bool AcknowledgementRequired => this.GetBoolParameter(2);

		/// <summary>
		/// Gets a value indiciating whether the bank supports an "Anzahl Eintraege" in account statement requests.
		/// Bank parameter 3 in HIEKA.
		/// </summary>
		public bool MaxEntriesAllowed => this.GetBoolParameter(3);

		/// <summary>
		/// Gets an array containing all supported account statement formats.
		/// Bank parameter 4 in HIEKA.
		/// </summary>
		public FinAcctStmtFormat[] StmtFormats
		{
			get
			{
				// Parameters 1 to 3 are flags, so every parameter from index 4 on is a format
				// code; five parameters yield two formats.
				int nCount = this.ParameterCount - 3;
				var arrTypes = new FinAcctStmtFormat[nCount];
				for (int n = 0 ; n < nCount; n++)
				{
					arrTypes[n] = (FinAcctStmtFormat) this.GetIntegerParameter(4 + n);
				}
				return arrTypes;
			}
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Scans the same parameter range as StmtFormats without building an array.
		/// </summary>
		public bool SupportsStmtFormat(FinAcctStmtFormat nFormat)
		{
			int nCount = this.ParameterCount - 3;
			for (int n = 0 ; n < nCount; n++)
			{
				if (this.GetIntegerParameter(4 + n) == (int) nFormat)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a ready-to-execute request for a certain account's statement, based on the parameters of
		/// another <c>FinAcctStmt</c> object.
		/// </summary>
		/// <param name="aOrderAcct">Account to order statements for.</param>
		/// <param name="nStmtFormat">The statement format to use.</param>
		/// <param name="aStmt">The statement object to base the order on.</param>
		/// <returns></returns>
		public FinAcctStmtOrder Build(FinAcct aOrderAcct, FinAcctStmtFormat nStmtFormat, FinAcctStmt aStmt)
		{
			// The statement ID is passed along so that version 6 segments can address the
			// statement by ID instead of by number.
			return this._Build(aOrderAcct, nStmtFormat, aStmt.StmtNo, aStmt.StmtYear, aStmt.StmtID, 0, null);
		}

		/// <summary>
		/// Builds a ready-to-execute account statement order, based on certain request parameters.
		/// <para>See: <see cref="FinAcctStmtBuilder"/>, <seealso cref="FinAcctStmtOrder"/>.</para>
		/// <para>See: <see cref="FinAcctStmt"/> for statement parameters.</para>
		/// </summary>
		/// <param name="aOrderAcct">Account to order statements for.</param>
		/// <param name="nStmtFormat">The statement format to use.</param>
		/// <param name="nStmtNo">Statement number. May be zero to obtain the latest statement.</param>
		/// <param name="nStmtYear">Fiscal year of statement. May be zero to obtain the latest statement.</param>
		/// <param name="nMaxNoEntries">Maximum number of statement events to obtain. May be zero to obtain all events.</param>
		/// <param name="sScrollRef">Scroll reference to continue the request from an earlier date.</param>
		/// <returns></returns>
		public FinAcctStmtOrder Build(FinAcct aOrderAcct, FinAcctStmtFormat nStmtFormat, int nStmtNo, int nStmtYear, int nMaxNoEntries, string sScrollRef)
		{
			return this._Build(aOrderAcct, nStmtFormat, nStmtNo, nStmtYear, null, nMaxNoEntries, sScrollRef);
		}

		/// <summary>
		/// Each element slot is advanced even when its value is omitted, so later elements keep
		/// their fixed positions in the segment.
		/// </summary>
		public FinAcctStmtOrder _Build(FinAcct aOrderAcct, FinAcctStmtFormat nStmtFormat, int nStmtNo, int nStmtYear, string sStmtID, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = this.BuildOrderSegment(aOrderAcct);
			int nGD = 3;
			if (nStmtFormat != FinAcctStmtFormat.Null)
				aSegment.SetIntegerElement(nGD, 1, (int) nStmtFormat);
			nGD++;
			if (nStmtNo != 0)
			{
				// From version 6 on, a number and an ID are exclusive; the ID wins when both are
				// given.
				if (aSegment.Version < 6 || string.IsNullOrEmpty(sStmtID))
					aSegment.SetIntegerElement(nGD, 1, nStmtNo);
			}
			nGD++;
			// The year element only exists from version 3 on, so older versions shift the later
			// elements one slot forward.
			if (aSegment.Version >= 3)
			{
				if (nStmtYear != 0)
					aSegment.SetIntegerElement(nGD, 1, nStmtYear);
				nGD++;
			}
			if (nMaxNoEntries != 0)
				aSegment.SetIntegerElement(nGD, 1, nMaxNoEntries);
			nGD++;
			if (sScrollRef != null)
				aSegment.SetStringElement(nGD, 1, sScrollRef);
			nGD++;
			// The ID slot exists only from version 6 and is filled whenever an ID was given.
			if (aSegment.Version >= 6)
			{
				if (!string.IsNullOrEmpty(sStmtID))
					aSegment.SetStringElement(nGD, 1, sStmtID);
				nGD++;
			}
			return new FinAcctStmtOrder(aSegment, aOrderAcct, this);
		}
		
		#endregion
	}
}
