using System;

namespace Galvira.Sepa {
	/// <summary>
	/// Zuordnung einer Pseudo-Kontonummer zur echten Kontonummer bei einer Bankleitzahl.
	/// </summary>
	internal class SepaGermanPseudoAcctInfo {
		public SepaGermanPseudoAcctInfo(string sBankCode, string sPseudoAcctNo, string sRealAcctNo) {
			this.BankCode     = sBankCode;
			// Leading zeros are removed so "00123" and "123" compare equal; all zeros become "". A
			// null argument throws here.
			this.PseudoAcctNo = sPseudoAcctNo.TrimStart('0');
			this.RealAcctNo   = sRealAcctNo.TrimStart('0');
		}//Konstruktor

		public	string	BankCode;
		public	string	PseudoAcctNo;
		public	string	RealAcctNo;
	}

}//namespace Galvira.Sepa
