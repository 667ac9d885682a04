using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builder class for FinAcctStmtOrder instances. Represents a task to obtain statements for a bank account
	/// in CAMT XML statement file format, using one of the HKECA segment versions.
	/// Bank response segment is HIECA.
	/// </summary>
	public class FinAcctStmtCamtBuilder : FinAcknowledgeableBuilder
	{
		#region CTOR

		/// <summary>
		/// Initializes the FinAcctStmtCamtBuilder instance.
		/// </summary>
		/// <param name="aContact">User context.</param>
		public FinAcctStmtCamtBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			var vInfo = new FinOrderSegmentInfo[]
				{
					new FinOrderSegmentInfo(HKECA.SegType, HIECAS.SegType, 1, 300, true),
				};
			this.Init(vInfo);
		}

		#endregion

		#region PROPS

		/// <summary>
		/// Gets a value indiciating whether the bank supports an "Auszugsnummer" in account statement requests.
		/// Bank parameter 1 in HIECA.
		/// </summary>
		public bool StmtNoAllowed => this.GetBoolParameter(1);

		/// <summary>
		/// Gets a value indicating whether the bank requires network layer acknowledgements after statement requests.
		/// Bank parameter 2 in HIECA.
		/// </summary>
		public override bool AcknowledgementRequired => this.GetBoolParameter(2);

		/// <summary>
		/// Gets a value indiciating whether the bank supports an "Anzahl Eintraege" in account statement requests.
		/// Bank parameter 3 in HIECA.
		/// </summary>
		public bool MaxEntriesAllowed => this.GetBoolParameter(3);

		/// <summary>
		/// Gets an array containing all supported account camt statement formats.
		/// Bank parameters 4-102 in HIECA.
		/// </summary>
		public string[] SupportedCamtFormats
		{
			get
			{
				var aList = new List<string>();
				// Collects the formats from parameter 4 until the first missing one, at most up to
				// parameter 102.
				for (int n = 4 ; n < 103; n++)
				{
					string sFormat = this.GetStringParameter(n);
					if (sFormat == null)
						break;
					aList.Add(sFormat);
				}
				return aList.ToArray();
			}
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Builds a ready-to-execute account statement order, based on certain request parameters.
		/// <para>See: <see cref="FinAcctStmtCamtBuilder"/>, <seealso cref="FinAcctStmtOrder"/>.</para>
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
			// Unlike the other builders, a null account is rejected here before a segment is
			// built.
			if (aOrderAcct == null)
				throw new ArgumentNullException(nameof(aOrderAcct));

			FinSegment aSegment = this.BuildOrderSegment(aOrderAcct);
			// All supported CAMT formats go into the repeated elements of slot 3, so the request
			// accepts every one the bank offers.
			int nGD = 3;
			{
				int nBaseGD = nGD;
				string[] arrCamtFormats = this.SupportedCamtFormats;
				for (int n = 0; n < arrCamtFormats.Length; n++)
				{
					aSegment.SetStringElement(nBaseGD, 1 + n, arrCamtFormats[n]);
				}
				nGD++;
			}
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
