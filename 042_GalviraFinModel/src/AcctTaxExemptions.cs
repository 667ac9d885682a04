using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	/// The tax exemption orders of an account, kept in the account's content file
	/// "AcctTaxExemptions" and replaced as a whole by each download.
	/// </summary>
	public class AcctTaxExemptions : ModelCollection
	{
		internal AcctTaxExemptions(Model aModel, Acct aAcct)
			: base(aModel, aAcct)
		{
		}

		protected override ModelObject OnLoadObject(PersistBinData aBinData)
		{
			return new AcctTaxExemption(Model, aBinData);
		}

		/// <summary>
		/// Replaces the stored exemptions with those the bank reported.
		/// </summary>
		public void ImportDownload(IEnumerable<AcctTaxExemption> vTaxExemptions)
		{
			BeginUpdate();
			Clear();
			foreach (AcctTaxExemption aTaxExemption in vTaxExemptions)
				Add(aTaxExemption);
			EndUpdate();
		}
	}
}
