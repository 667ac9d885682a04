using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// Build a DKBKU message to query contracts of bank building savings.
  /// </summary>
  public class FinBuildingSavingsInfosBuilder : FinOrderBuilder
  {
    public FinBuildingSavingsInfosBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.BuildingSaving)
    {
      FinOrderSegmentInfo[] vInfos = new FinOrderSegmentInfo[]
      {
        new FinOrderSegmentInfo("DKBKU", "DIBKUS", 3, 300)
      };
      Init(vInfos);
    }

    /// <summary>
    /// Whether the order requires, that a contract number must be specified.
    /// </summary>
    public bool ContractNumberReqd
    {
      get {return GetBoolParameter(1);}
    }

    /// <summary>
    /// Whether specification of the number of entries is supported.
    /// </summary>
    public bool MaxEntriesAllowed
    {
      get {return GetBoolParameter(2);}
    }

    /// <summary>
    /// Build the DKBKU order object.
    /// </summary>
    /// <param name="aOrderAcct">The account to query.</param>
    /// <param name="nMaxNoEntries">The maximum number of entries to return in the response.</param>
    /// <param name="sScrollRef">Scroll reference for getting the next batch.</param>
    /// <returns>The order object.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public FinBuildingSavingsInfos Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
    {
      if (aOrderAcct == null) throw new ArgumentNullException();
      FinSegment t = BuildOrderSegment();
      t.SetStringElement(2, 1, aOrderAcct.AcctNo);
      // A non-positive count leaves the element unset, so the bank applies its own limit.
      if (nMaxNoEntries > 0) t.SetIntegerElement(3, 1, nMaxNoEntries);
      // Null omits the scroll reference; an empty string is still sent as a value.
      if (sScrollRef != null) t.SetStringElement(4, 1, sScrollRef);
      // The built order is only constructed here; execution happens elsewhere on the returned
      // object.
      return new FinBuildingSavingsInfos(t, aOrderAcct);
    }
  }

}
