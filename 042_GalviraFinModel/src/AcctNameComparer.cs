/*
 * Orders model objects by name without regard to case, using AcctName for accounts and ToString
 * for any other object, with nulls sorted first.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	public class AcctNameComparer: IComparer<ModelObject>
	{
		public int Compare(ModelObject x, ModelObject y)
		{
            if (x == null) return (y == null) ? 0 : -1;
			if (y == null) return 1;
			
			string sAcctNameX = (x is Acct) ? ((Acct)x).AcctName : x.ToString();
			string sAcctNameY = (y is Acct) ? ((Acct)y).AcctName : y.ToString();

			// Passing true ignores case, so "bank" and "Bank" compare equal.
			return String.Compare(sAcctNameX, sAcctNameY, true);
        }
	}
}
