using System;
using System.Collections.Generic;

using Galvira.Swift;

namespace Galvira.FinTS
{

  /// <summary>
  /// Base class for building account statement query messages in CAMT format.
  /// </summary>
  public abstract class FinCamtOrderBuilder : FinOrderBuilder
  {
    internal abstract int GetParamGD(Param nParam);

    protected FinCamtOrderBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
    {
    }

    /// <summary>
    /// Whether the bank requires acct movments (i.e. mutations less billings) be sent in COMPLETE and
    /// since when.
    /// </summary>
    /// <returns>
    /// 0 (zero): The bank requires that the acct balance be sent, 1 (one): The bank requires that acct movements be
    /// sent only starting at the date and time indicated with the second data element, (=> only VZ can be responded in MT940 format),
    /// 2 (two): The bank requires that the acct balance be sent, starting at the date and time indicated with the second data element,
    /// in any other case: The bank does not make a statement about whether machine-readable balances are requested.
    /// </returns>
    public int AcctMvmtDataCutoff
    {
      get
      {
        int nGD = GetParamGD(Param.AcctMvmtDataCutoff);
        if (nGD == 0) return 0;
        // A parameter DEG of 0 means the builder does not define it, and 0 is then returned.
        return GetIntegerParameter(nGD);
      }
    }

    /// <summary>
    /// Response formats supported by CAMT_Request_Supported Version
    /// </summary>
    public string[] SupportedCamtFormats
    {
      get
      {
        int nGD = GetParamGD(Param.SupportedCamtFormats);
        // Null here makes Build fail on aCamtFormats.Length, so every subclass maps this
        // parameter.
        if (nGD == 0) return null;
        var aSupportedCamtFormats = new List<string>();
        // The formats are read from consecutive DEGs starting at nGD, at most 99 of them, until
        // the first missing one.
        int nTo = nGD+99;
        for (int i = nGD; i < nTo; i++)
        {
          string s = GetStringParameter(i);
          if (s == null) break;
          aSupportedCamtFormats.Add(s);
        }
        return aSupportedCamtFormats.ToArray();
      }
    }

    /// <summary>
    /// Construct the subclassed order object with the passed transaction.
    /// </summary>
    /// <param name="aOrderAcct">Account from which to statement (transaction list).</param>
    /// <param name="aStartDate">The start date for querying account balances.</param>
    /// <param name="aEndDate">The end date for querying account balances.</param>
    /// <returns>The CAMT statement order object.</returns>
    /// <exception cref="ArgumentNullException">Null is not an acceptable value for aOrderAcct.</exception>
    public FinCamtStatement Build(FinAcct aOrderAcct, SwiftDate aStartDate, SwiftDate aEndDate)
    {
      if (aOrderAcct == null) throw new ArgumentNullException(nameof(aOrderAcct));

      FinSegment aHKCAZ = this.BuildOrderSegment(aOrderAcct);

      string[] aCamtFormats = this.SupportedCamtFormats;

      // Each supported format goes into its own repetition of DEG 3, so the request offers all
      // formats the bank lists.
      for (int i = 0; i < aCamtFormats.Length; i++)
      {
        aHKCAZ.SetStringElement(3, 1 + i, aCamtFormats[i]);
      }

      // Element 4 is always sent as false.
      aHKCAZ.SetBoolElement(4, 1, false); // NoOfEntries

      // Null dates leave their element out so the bank chooses the range bound.
      if (!aStartDate.IsNull)
      {
        aHKCAZ.SetDateElement(5, 1, aStartDate);
      }
      if (!aEndDate.IsNull)
      {
        aHKCAZ.SetDateElement(6, 1, aEndDate);
      }

      return new FinCamtStatement(aHKCAZ, aOrderAcct);
    }

    /// <summary>
    /// Construct the subclassed order object with the passed transaction.
    /// </summary>
    /// <param name="aOrderAcct">Account from which to statement (transaction list).</param>
    /// <param name="tStartDate">The start date for querying account balances.</param>
    /// <param name="tEndDate">The end date for querying account balances.</param>
    /// <returns>The CAMT statement order object.</returns>
    /// <exception cref="ArgumentNullException">Null is not an acceptable value for aOrderAcct.</exception>
    public FinCamtStatement Build(FinAcct aOrderAcct, DateTime tStartDate, DateTime tEndDate)
    {
      // Dates are converted to German time first so the calendar day matches the bank's local
      // date.
      return Build(aOrderAcct, new SwiftDate(FinUtil.ConvertToGermanTime(tStartDate)), new SwiftDate(FinUtil.ConvertToGermanTime(tEndDate)));
    }

    internal enum Param
    {
      AcctMvmtDataCutoff = 1,
      SupportedCamtFormats = 5
    }
  } // FinCamtOrderBuilder

}
