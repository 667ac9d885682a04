using System;

namespace Galvira.Swift
{
/// <summary>
/// The structured data in the MT535 field 16R SUBBAL
/// </summary>

public sealed class SwiftStatementOfHoldingsSubBalance
{
	#region Constructors
	
		/// <summary>
		/// Construct an instance
		/// </summary>

		public SwiftStatementOfHoldingsSubBalance()
		{
		}

	#endregion	

	#region Properties

		/// <summary>
		/// AKA Balance type
		/// </summary>
		/// <value>
		/// Swift CHAR
		/// </value>


		public string Qualifier
			{ get { return m_sQualifier; }
			  // The qualifier is written back unchanged as the 93C qualifier by _GenerateField93C.
			  set { m_sQualifier = value; } }

		/// <summary>
		/// Available or total quantity
		/// </summary>
		/// <value>
		/// <see cref="SwiftQuantityType"/>
		/// </value>

		public SwiftQuantityType QuantityType
			{ get { return m_nQuantityType; }
			  set { m_nQuantityType = value; } }

		/// <summary>
		/// Is quantity available or not
		/// </summary>
		/// <value>
		/// <b>true</b> Quantity is available
		/// </value>

		public bool Available
			{ get { return m_fAvailable; }
			  set { m_fAvailable = value; } }

		/// <summary>
		/// Balance quantity
		/// </summary>
		/// <value>
		/// Signed quantity
		/// </value>
		/// <remarks>
		/// The MT535 field 16R SUBBAL amounts are always unsigned.
		/// Internally, sublalances are been kept as signed amounts, and the
		/// reader and writer handle the conversion transparently.
		/// </remarks>

		public decimal Quantity
			{ get { return m_dSignedQuantity; }
			  // The sign is kept here, but on the wire it is an "N" prefix. For example, -12.5 is
			  // written as "N" followed by SwiftAmt.Format(12.5).
			  set { m_dSignedQuantity = value; } }
	
		/// <summary>
		/// Country in which the securities are held
		/// </summary>
		/// <value>
		/// Swift N2!a
		/// </value>
		/// <remarks>
		/// Optional, might not be filled
		/// </remarks>

		public string CountryOfPortfolio
			{ get { return m_sCountryOfPortfolio; }
			  set { m_sCountryOfPortfolio = value; } }

		/// <summary>
		/// Optional, used by Euroclear
		/// </summary>
		/// <value>
		/// Swift 16x
		/// </value>

		public string PortfolioKey
			{ get { return m_sPortfolioKey; }
			  set { m_sPortfolioKey = value; } }

		/// <summary>
		/// Type of account repository
		/// </summary>
		/// <value>
		/// Swift N1n - see <see cref="SwiftStatementOfHoldingsRepositoryType"/> for enumeration
		/// </value>
		/// <remarks>
		/// It is recommended that senders no longer display code \"0\" in field 70C
		/// </remarks>

		public SwiftStatementOfHoldingsRepositoryType TypeOfRepository
			{ get { return m_nRepositoryType; }
			  set { m_nRepositoryType = value; } }

		/// <summary>
		/// SWIFT Plus sender\'s BIC &amp; additional position/safe keeping account information
		/// </summary>
		/// <value>
		/// Swift X35
		/// </value>

		public string PlaceOfDeposit
			{ get { return m_sPlaceOfDeposit; }
			  set { m_sPlaceOfDeposit = value; } }

		/// <summary>
		/// Blocked date
		/// </summary>
		/// <value>
		/// Swift 8n
		/// </value>
		/// <remarks>
		/// Optional, might not be filled.
		/// </remarks>

		public SwiftDate BlockedUntil
			{ get { return m_tBlockedUntil; }
			  set { m_tBlockedUntil = value; } }

		/// <summary>
		/// Blocking or other bank remarks
		/// </summary>
		/// <value>
		/// Swift 35x
		/// </value>
		/// <remarks>
		/// Optional, might not be filled.
		/// </remarks>

		public string BlockingOtherBankRemarks1
			{ get { return m_sBlockingOtherBankRemarks1; }
			  set { m_sBlockingOtherBankRemarks1 = value; } }

		/// <summary>
		/// Other remarks
		/// </summary>
		/// <value>
		/// Swift 35x
		/// </value>
		/// <remarks>
		/// Optional, might not be filled.
		/// </remarks>
		
		public string BlockingOtherBankRemarks2
			{ get { return m_sBlockingOtherBankRemarks2; }
			  set { m_sBlockingOtherBankRemarks2 = value; } }

	#endregion	

	#region Optional Internals

		/// <summary>
		/// Builds the third subfield of 93C: an "N" prefix when the quantity is negative, then the
		/// formatted magnitude. Zero gets no prefix.
		/// </summary>
		internal string QuantityString
		{
			get
			{
				bool negative = (m_dSignedQuantity < (decimal)0);
				decimal unsigned_quantity = negative ? -m_dSignedQuantity : m_dSignedQuantity;
				string q = (negative ? "N" : "") + SwiftAmt.Format(unsigned_quantity);
				return q;
			}
		}

		/// <summary>
		/// Undefined is written as an empty string, so the first "+" subfield of 70C line 2 stays
		/// empty. Any other value is written as its integer code.
		/// </summary>
		internal string RepositoryTypeString
		{
			get
			{
				if (m_nRepositoryType != SwiftStatementOfHoldingsRepositoryType.Undefined)
					return ((int)m_nRepositoryType).ToString();
				return String.Empty;
			}
		}
		

		/// <summary>
		/// A null date is written as an empty subfield instead of a formatted date.
		/// </summary>
		internal string BlockedUntilString
		{
			get
			{
				if (!m_tBlockedUntil.IsNull)
					return m_tBlockedUntil.ToString();
				return String.Empty;
			}
		}

	#endregion

	#region Methods

		/// <summary>
		/// Writer
		/// </summary>
		/// <param name="aWriter"> SWIFT writer</param>
		/// <remarks>
		/// <para>
		/// Writes the SUBBAL block with fields 93C, 94C SAFE (if complete) and 70C SUBB.
		/// </para>
		/// </remarks>

		public void Write(SwiftWriter aWriter)
		{
			// Field order inside the block is fixed as 93C, then optional 94C, then 70C, between
			// the 16R and 16S markers for SUBBAL.
			aWriter.WriteStartOfBlock("SUBBAL");
			aWriter.WriteField(_GenerateField93C());
			// 94C is left out entirely when no country is set, so an empty SAFE field is never
			// written.
			if (IsCompleteField94C())
				aWriter.WriteField(_GenerateField94C());
			aWriter.WriteField(_GenerateField70C());
			aWriter.WriteEndOfBlock("SUBBAL");
		}

		/// <summary>
		/// Check whether all the information is present to
		/// generate field 94C
		/// </summary>
		/// <returns>
		/// True or false
		/// </returns>
		/// <remarks>
		/// In order to generate field 94C, all the
		/// subfields is needed to construct it.
		/// </remarks>

		public bool IsCompleteField94C()
		{
			// Only the country is checked, because that is the sole content _GenerateField94C
			// writes.
			return !string.IsNullOrEmpty(m_sCountryOfPortfolio);
		}

		internal static SwiftStatementOfHoldingsSubBalance Read(SwiftStatementOfHoldingsMT535Reader aReader)
		{
			SwiftStatementOfHoldingsSubBalance d = new SwiftStatementOfHoldingsSubBalance();
			d.ReadSubBalance(aReader);
			return d;
		}

		/// <summary>
		/// The reader must be positioned on the opening 16R of the sub-balance. Fields are then
		/// consumed until the closing 16S, and states other than the three handled here are
		/// skipped.
		/// </summary>
		internal void ReadSubBalance(SwiftStatementOfHoldingsMT535Reader aReader)
		{
			SwiftStatementOfHoldingsMT535ReaderState nState = aReader.State;
			
			// Calling this anywhere else would misread fields from another block, so it fails fast
			// instead.
			if (nState != SwiftStatementOfHoldingsMT535ReaderState.B1_16R)
				throw new InvalidOperationException();

			while (true)
			{
				// The loop ends only on B1_16S. Exceptions from the reader, such as an unexpected
				// field or the end of the stream, are the only other way out.
				nState = aReader.ReadField();
				SwiftField f = aReader.Field;
				if (nState == SwiftStatementOfHoldingsMT535ReaderState.B1_93C)
				{
					_ParseField93C(f);
				}
				else if (nState == SwiftStatementOfHoldingsMT535ReaderState.B1_94C)
				{
					_ParseField94C(f);
				}
				else if (nState == SwiftStatementOfHoldingsMT535ReaderState.B1_70C)
				{
					_ParseField70C(f);
				}
				else if (nState == SwiftStatementOfHoldingsMT535ReaderState.B1_16S)
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// A missing or unrecognised type or availability code falls back to Undefined and
		/// available, and a missing quantity becomes zero. So a partial 93C still yields a value.
		/// </summary>
		private void _ParseField93C(SwiftField aField)
		{
			if (aField.FieldType != SwiftFieldType.GenericField)
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);

			SwiftQuantityType nTypeOfQuantity = SwiftQuantityType.Undefined;
			bool fAvailable = true;
			decimal dSignedQuantity = 0;

			switch (aField.Subfield(0))
			{
			case "FAMT":	nTypeOfQuantity = SwiftQuantityType.FAMT;	break;
			case "UNIT":	nTypeOfQuantity = SwiftQuantityType.UNIT;	break;
			}
			
			switch (aField.Subfield(1))
			{
			case "AVAI":	fAvailable = true;		break;
			case "NAVL":	fAvailable = false;		break;
			}
			
			string sQuantity = aField.Subfield(2);
			bool fNegative = false;
			// The "N" prefix marks a negative quantity. It is removed before parsing so that
			// SwiftAmt sees digits only; "N100," becomes -100.
			if (sQuantity != null && sQuantity != "" && sQuantity[0] == 'N')
			{
				fNegative = true;
				sQuantity = sQuantity.Substring(1);
			}
			if (sQuantity != null && sQuantity != "")
			{
				dSignedQuantity = SwiftAmt.TryParse(sQuantity);
				if (fNegative)
				{
					dSignedQuantity = -dSignedQuantity;
				}
			}

			// Store final results:
			m_sQualifier = aField.Qualifier;
			m_nQuantityType = nTypeOfQuantity;
			m_fAvailable = fAvailable;
			m_dSignedQuantity = dSignedQuantity;
		}

		private void _ParseField94C(SwiftField aField)
		{
			// Any 94C qualifier other than SAFE is ignored, which leaves the country as it was.
			if (aField.Qualifier == "SAFE")
				m_sCountryOfPortfolio = SwiftUtil.NullTrim(aField.Content);
		}

		/// <summary>
		/// 70C SUBB holds up to four lines in a fixed order: portfolio key, then
		/// repository+place+blocked date, then two remark lines. Lines beyond the fourth are
		/// ignored.
		/// </summary>
		private void _ParseField70C(SwiftField aField)
		{
			string[] vsLines = aField.SplitLines();
			string sPortfolioKey = null;
			string sPlaceOfDeposit = null;
			SwiftStatementOfHoldingsRepositoryType nRepositoryType = SwiftStatementOfHoldingsRepositoryType.Undefined;
			SwiftDate tBlockedUntil = SwiftDate.NullDate;
			string sBlockingOtherBankRemarks1 = null;
			string sBlockingOtherBankRemarks2 = null;

			// Parse the four lines:
			for(int i = 0; i < vsLines.Length; ++i)
			{
				string sLine = vsLines[i];
				// The case number is the one-based line position, so a missing line leaves that
				// value null or undefined.
				switch(i+1)
				{
				case 1:
					sPortfolioKey = SwiftUtil.NullTrim(sLine);
					break;

				case 2:
					// Line 2 is split on "+". An empty line gives a single empty subfield, which
					// matches no repository code.
					string[] vsSubfields = sLine.Split('+');
					int nSubfields = vsSubfields.Length;
					if (nSubfields > 0)
					{
						switch (vsSubfields[0])
						{
						case "1":
							nRepositoryType = SwiftStatementOfHoldingsRepositoryType.CurrentAccountCollectiveRepository;
							break;

						case "2":
							nRepositoryType = SwiftStatementOfHoldingsRepositoryType.JacketCustody;
							break;

						case "3":
							nRepositoryType = SwiftStatementOfHoldingsRepositoryType.InhouseCollectiveCustody;
							break;

						case "4":
							nRepositoryType = SwiftStatementOfHoldingsRepositoryType.ComputationOfEffectiveInterestRate;
							break;

						case "9":
							nRepositoryType = SwiftStatementOfHoldingsRepositoryType.Miscellaneous;
							break;
						}
					}
					if (nSubfields > 1)
						sPlaceOfDeposit = SwiftUtil.NullTrim(vsSubfields[1]);
					if (nSubfields > 2)
					{
						tBlockedUntil = SwiftDate.TryParse(vsSubfields[2], SwiftDateFormat.SwiftDateYYYYMMDD);
						// A failed parse is taken to give year 1, which is turned into NullDate so
						// that BlockedUntilString writes nothing.
						if (tBlockedUntil.Year == 1)
							tBlockedUntil = SwiftDate.NullDate; // normalize
					}
					break;
				
				case 3:
					sBlockingOtherBankRemarks1 = SwiftUtil.NullTrim(sLine);
					break;

				case 4:
					sBlockingOtherBankRemarks2 = SwiftUtil.NullTrim(sLine);
					break;
				}
			}

			// Store final result:
			m_sPortfolioKey = sPortfolioKey;
			m_sPlaceOfDeposit = sPlaceOfDeposit;
			m_nRepositoryType = nRepositoryType;
			m_tBlockedUntil = tBlockedUntil;
			m_sBlockingOtherBankRemarks1 = sBlockingOtherBankRemarks1;
			m_sBlockingOtherBankRemarks2 = sBlockingOtherBankRemarks2;
		}

		private SwiftField _GenerateField93C()
		{
			string sContent =
				SwiftQuantityTypeExtensions.GetSwiftQuantityTypeString(m_nQuantityType)
				+ "/"
				+ (m_fAvailable ? "AVAI" : "NAVL")
				+ "/"
				+ QuantityString;

			return new SwiftField("93C", Qualifier, sContent);
		}

		private SwiftField _GenerateField94C()
		{
			return new SwiftField("94C", "SAFE", m_sCountryOfPortfolio);
		}

		private SwiftField _GenerateField70C()
		{
			// Line 2 is built first with "+" separators and then placed among the four lines. This
			// mirrors the layout _ParseField70C reads back.
			string sContent = SwiftStructuredFieldBuilderExtensions.Append(
				SwiftStructuredFieldBuilder.CreateLineAppender(null),
				new string[] {
					m_sPortfolioKey,
					SwiftStructuredFieldBuilderExtensions.Append(
						SwiftStructuredFieldBuilder.CreateFieldAppender('+', null),
						new string[] { RepositoryTypeString, m_sPlaceOfDeposit, BlockedUntilString })
						.ToString(),
					m_sBlockingOtherBankRemarks1,
					m_sBlockingOtherBankRemarks2 })
				.ToString();

			return new SwiftField("70C", "SUBB", sContent);
		}

	#endregion

	#region Data

		private string m_sQualifier;
		private SwiftQuantityType m_nQuantityType;
		private bool m_fAvailable;
		private decimal m_dSignedQuantity;
		private string m_sCountryOfPortfolio;
		private string m_sPortfolioKey;
		private SwiftStatementOfHoldingsRepositoryType m_nRepositoryType;
		private string m_sPlaceOfDeposit;
		private SwiftDate m_tBlockedUntil;
		private string m_sBlockingOtherBankRemarks1;
		private string m_sBlockingOtherBankRemarks2;

	#endregion
}
}
