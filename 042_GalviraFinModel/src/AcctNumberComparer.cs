using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	public class AcctNumberComparer: IComparer<ModelObject>
	{
		public int Compare(ModelObject x, ModelObject y)
		{
			// Nulls sort first.
            if (x == null) return (y == null) ? 0 : -1;  // ensure nulls sort first
			if (y == null) return 1;

			// Compare by BankCode followed by the AcctNo, which is left padded
			// with zeroes to 10 digits.

			string sBankCodeX = _GetBankCode(x);
			string sAcctNoX = _GetAcctNo(x);
			// BankCode is prefixed so Accts group by bank first; the result is compared as one
			// string.
			sAcctNoX = sBankCodeX + sAcctNoX;

			string sBankCodeY = _GetBankCode(y);
			string sAcctNoY = _GetAcctNo(y);
			sAcctNoY = sBankCodeY + sAcctNoY;

			return string.Compare(sAcctNoX, sAcctNoY, StringComparison.OrdinalIgnoreCase);
        }
        
		private static string _GetAcctNo(ModelObject aObject)
		{
			// The cast throws for any non-null object that is not an Acct.
			Acct aAcct = (Acct)aObject;
				
			// A missing AcctNo sorts first within its BankCode.
			return string.IsNullOrEmpty(aAcct.AcctNo) ? new string('0', 10) : aAcct.AcctNo.PadLeft(10, '0');
		}
				
		
		private static string _GetBankCode(ModelObject aObject)
		{
			// BankCodes starting with 0, including a missing one, sort last.
			string sBankCode = ((Acct)aObject).BankCode ?? "00000000";
			// Replacing a leading 0 with 9 moves these codes after all others, e.g. "01005000"
			// becomes "91005000".
			return sBankCode.StartsWith("0") ? ("9" + sBankCode.Substring(1)) : sBankCode;
		}
	}
}
