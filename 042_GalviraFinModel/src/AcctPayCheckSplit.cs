/*
 * Models one split line of a pay check: debit flag, amount, currency, payee or payer name, account
 * and bank code, a one-line purpose, and a Vop status with a creditor name. Its binary constructor
 * and WriteBin read and write the same fields in the same fixed order, so a split written by one
 * round-trips through the other. Public setters mark the object dirty only when the value actually
 * changes. The Vop status and creditor name can be changed only through the internal SetVopStatus
 * or by loading, and they drive the Vop icon and several table columns.
 */
using System;

using Galvira.Sepa.VerificationOfPayee;

namespace Galvira.FinModel
{
	public class AcctPayCheckSplit : MonetaryObject
	{
		private int m_nPayCheckOID;
		private int m_nPosition;
		private bool m_fDebit;
		private decimal m_nAmount;
		private string m_sCurrencyCode;
		private string m_sPayeeName;
		private string m_sPayeeAcctNo;
		private string m_sPayeeBankCode;
		private string m_sPurpose;
		private VopStatusCode m_nVopStatusCode;
		private string m_sVopCreditorName;

		/// <summary>
		/// Only the owning pay check is set here; every other field keeps its type default until a
		/// setter assigns it.
		/// </summary>
		public AcctPayCheckSplit(Model aModel, int nPayCheckOID) : base(aModel)
		{
			m_nPayCheckOID = nPayCheckOID;
		}

		internal AcctPayCheckSplit(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			// The base constructor has already consumed its own data, so reading starts at this
			// class's first field, which is the same point at which WriteBin starts writing after
			// base.WriteBin.
			m_nPayCheckOID = aBinData.ReadInt32();

			// A flags byte in which only bit 0 is used, holding the debit flag; any other bits are
			// ignored on load.
			byte btData = aBinData.ReadByte();
			m_fDebit = (btData & 0x01) != 0;

			m_nAmount = aBinData.ReadDecimal();
			// The currency is stored as a fixed three-character code, mirroring WriteCode(…, 3).
			m_sCurrencyCode = aBinData.ReadCode(3);

			m_sPayeeName = aBinData.ReadString();
			m_sPayeeAcctNo = aBinData.ReadString();
			m_sPayeeBankCode = aBinData.ReadString();

			m_sPurpose = aBinData.ReadString();

			// The stored byte is cast to VopStatusCode without a range check.
			m_nVopStatusCode = (VopStatusCode)(aBinData.ReadByte());
			m_sVopCreditorName = aBinData.ReadString();

			m_nPosition = aBinData.ReadInt32(); // last so as to not break backwards compatibility with iOS

			// Purposes are kept on a single line: a stored "A\nB" loads as "A B", the same form
			// SetPurposeLines produces, and a null purpose stays null.
			if(m_sPurpose != null)
			{
				m_sPurpose = m_sPurpose.Replace('\n', ' ');
			}
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);

			aBinData.WriteInt32(m_nPayCheckOID);

			// The flag is packed into bit 0, so the value is 1 for debit and 0 otherwise.
			byte btData = (byte)(m_fDebit ? 1 : 0);
			aBinData.WriteByte(btData);

			aBinData.WriteDecimal(m_nAmount);
			aBinData.WriteCode(m_sCurrencyCode, 3);

			aBinData.WriteString(m_sPayeeName);
			aBinData.WriteString(m_sPayeeAcctNo);
			aBinData.WriteString(m_sPayeeBankCode);

			aBinData.WriteString(m_sPurpose);

			aBinData.WriteByte((byte)m_nVopStatusCode);
			aBinData.WriteString(m_sVopCreditorName);

			aBinData.WriteInt32(m_nPosition); // last so as to not break backwards compatibility with iOS
		}

		public int PayCheckOID
		{
			get
			{
				return m_nPayCheckOID;
			} 

			set
			{
				// Assigning a value equal to the current one leaves the object clean; the other
				// setters follow the same rule, and string values are compared by content.
				if(value != m_nPayCheckOID)
				{
					m_nPayCheckOID = value;
					SetDirty(false);
				}
			}
		}

		public int Position
		{
			get
			{
				return m_nPosition;
			}

			set
			{
				if(value != m_nPosition)
				{
					m_nPosition = value;
					SetDirty(false);
				}
			}
		}

		public override bool Debit
		{
			get
			{
				return m_fDebit;
			} 

			set
			{
				if(value != m_fDebit)
				{
					m_fDebit = value;
					SetDirty(false);
				}
			}
		}

		public override decimal Amount
		{
			get
			{
				return m_nAmount;
			}

			set
			{
				if(value != m_nAmount)
				{
					m_nAmount = value;
					SetDirty(false);
				}
			}
		}

		public override string CurrencyCode
		{
			get
			{
				return m_sCurrencyCode;
			}

			set
			{
				if(value != m_sCurrencyCode)
				{
					m_sCurrencyCode = value;
					SetDirty(false);
				}
			}
		}

		public string PayeePayerName
		{
			get
			{
				return m_sPayeeName;
			}

			set
			{
				if(value != m_sPayeeName)
				{
					m_sPayeeName = value;
					SetDirty(false);
				}
			}
		}

		public string PayeePayerAcctNo
		{
			get
			{
				return m_sPayeeAcctNo;
			}

			set
			{
				if(value != m_sPayeeAcctNo)
				{
					m_sPayeeAcctNo = value;
					SetDirty(false);
				}
			}
		}

		public string PayeePayerBankCode
		{
			get
			{
				return m_sPayeeBankCode;
			}

			set
			{
				if(value != m_sPayeeBankCode)
				{
					m_sPayeeBankCode = value;
					SetDirty(false);
				}
			}
		}

		public string Purpose
		{
			get
			{
				return m_sPurpose;
			}

			// Purpose is private to set; outside code goes through SetPurposeLines.
			private set
			{
				if(value != m_sPurpose)
				{
					m_sPurpose = value;
					SetDirty(false);
				}
			}
		}

		public void SetPurposeLines(string[] vsLines)
		{
			// For example, {"Rent", "May"} becomes "Rent May", while a null or empty array clears
			// the purpose to null.
			if(vsLines != null && (vsLines.Length > 0))
			{
				this.Purpose = String.Join(" ", vsLines);
			}
			else
			{
				this.Purpose = null;
			}
		}

		// Analysis results

		public VopStatusCode VopStatusCode
		{
			get
			{
				return m_nVopStatusCode;
			}
		}

		public string VopCreditorName
		{
			get
			{
				return m_sVopCreditorName;
			}
		}

		public ModelIcon VopIcon
		{
			get
			{
				// When the status is Undefined, an empty icon is returned; otherwise the
				// annotation comes from the status description, which is given the creditor name.
				if(m_nVopStatusCode != VopStatusCode.Undefined)
				{
					string sAnnotation = m_nVopStatusCode.GetDescription(m_sVopCreditorName);

					return new ModelIcon("Payee", PaymtVop.GetIconOverlay(m_nVopStatusCode), sAnnotation);
				}
				else
				{
					return new ModelIcon();
				}
			}
		}

		internal void SetVopStatus(VopStatusCode nVopStatusCode, string sVopCreditorName)
		{
			// A change to either value marks the object dirty under the name "VopStatusCode".
			if((nVopStatusCode != m_nVopStatusCode) || (m_sVopCreditorName != sVopCreditorName))
			{
				m_nVopStatusCode = nVopStatusCode;
				m_sVopCreditorName = sVopCreditorName;
				SetDirty("VopStatusCode", false);
			}
		}

		// Object overrides

		public override string Caption
		{
			get
			{
				return Txt.Get("AcctPayCheckSplit_Caption");
			}
		}

		public override string IconName
		{
			get
			{
				return @"SplitItem";
			}

			set 
			{
				// The icon name is fixed, so assigning one is rejected.
				throw new InvalidOperationException(); 
			}
		}

		public override string ListPrimaryText
		{
			get
			{
				return m_sPayeeName;
			}
		}

		public override string ListSecondaryText
		{
			get
			{
				return m_sPurpose;
			}
		}

		public override object GetTableValue(string sColumnTag)
		{
			object oValue = null;

			switch(sColumnTag)
			{
				case "Index":
					int nIndexValue = this.Position;
					// A Position of 0 or less leaves the Index cell null, so a split with no
					// position shows a blank index.
					if(nIndexValue > 0)
					{
						oValue = nIndexValue;
					}
					break;

				case "VopIcon":
					oValue = this.VopIcon;
					break;

				case "PayeePayerName":
					oValue = m_sPayeeName;
					break;

				case "PayeePayerAcctNo":
					oValue = m_sPayeeAcctNo;
					break;

				case "VopCorrectedPayeeName":
					oValue = m_sVopCreditorName;
					break;

				default:
					// Tags not handled here, such as amount or currency columns, are resolved by
					// the base class.
					oValue = base.GetTableValue(sColumnTag);
					break;
			}

			return oValue;
		}
	}
}
