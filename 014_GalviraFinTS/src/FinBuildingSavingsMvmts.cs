using System;
using System.Collections.Generic;

using Galvira.Swift;

namespace Galvira.FinTS
{

  /// <summary>
  /// A booking in a building saving contract.
  /// </summary>
  public class FinBuildingSavingsMvmt
  {
    private SwiftAmt m_tEntryAmt;
    private SwiftDate m_tValueDate;
    private SwiftDate m_tEntryDate;
    private string m_sEntryText;

    /// <summary>
    /// Each booking occupies one DEG of the response segment, with amount, sign, value date, entry
    /// date and text as its elements 1 to 5.
    /// </summary>
    internal FinBuildingSavingsMvmt(FinSegment tDIBUM, int nDEG, string sCurrency)
    {
      decimal nAmount = tDIBUM.GetDecimalElement(nDEG, 1);
      // The amount arrives unsigned; a "D" marker turns it into a negative entry, any other marker
      // keeps it positive.
      if (tDIBUM.GetStringElement(nDEG, 2) == "D") nAmount = -nAmount;
      m_tEntryAmt = new SwiftAmt(nAmount, sCurrency);
      m_tValueDate = tDIBUM.GetDateElement(nDEG, 3);
      m_tEntryDate = tDIBUM.GetDateElement(nDEG, 4);
      m_sEntryText = tDIBUM.GetStringElement(nDEG, 5);
    }

    public SwiftAmt EntryAmount {get {return m_tEntryAmt;}}
    public SwiftDate ValueDate {get {return m_tValueDate;}}
    public SwiftDate EntryDate {get {return m_tEntryDate;}}
    public string EntryText {get {return m_sEntryText;}}
  }

  /// <summary>
  /// Result of an execution of a DKBUM message.
  /// </summary>
  public class FinBuildingSavingsMvmts : FinOrder
  {
    private string m_sContractNumber;
    private string m_sContractCurrency;
    private SwiftBalance m_tOpeningBalance;
    private SwiftBalance m_tClosingBalance;
    private FinBuildingSavingsMvmt[] m_vMvmts;

    public FinBuildingSavingsMvmts()
    {
    }

    public FinBuildingSavingsMvmts(FinSegment aDKBUM, FinAcct aOrderAcct) : base(aDKBUM, aOrderAcct)
    {
    }

    /// <summary>
    /// The building saving cotract number.
    /// </summary>
    public string ContractNumber {get {return m_sContractNumber;}}

    /// <summary>
    /// The currency of the contract.
    /// </summary>
    public string ContractCurrency {get {return m_sContractCurrency;}}

    /// <summary>
    /// The opening balance of the contract
    /// </summary>
    public SwiftBalance OpeningBalance {get {return m_tOpeningBalance;}}

    /// <summary>
    /// The closing balance of the contract.
    /// </summary>
    public SwiftBalance ClosingBalance {get {return m_tClosingBalance;}}

    /// <summary>
    /// The bookings (excerpt of balance) of the building saving contract.
    /// </summary>
    public FinBuildingSavingsMvmt[] BuildingSavingsMvmts {get {return m_vMvmts;}}

    /// <summary>
    /// Insert scroll reference into FinTS order.
    /// </summary>
    /// <param name="sScrollRef">The scroll reference to insert.</param>
    /// <returns>True, if the scroll reference was inserted into the order.</returns>
    protected override bool InsertScrollRef(string sScrollRef)
    {
      // Element 5 must match where the builder places the scroll reference, so follow-up requests
      // resume the same listing.
      OrderSegment.SetStringElement(5, 1, sScrollRef);
      return true;
    }

    /// <summary>
    /// Called when response data has arrived.
    /// </summary>
    /// <param name="aDialog">The dialog used for execution.</param>
    protected override void OnExecuteComplete(FinDialog aDialog)
    {
      // Bookings from all response segments are collected into one list, while contract fields
      // keep the values of the last segment.
      List<FinBuildingSavingsMvmt> aMvmts = new List<FinBuildingSavingsMvmt>();
      foreach (FinSegment t in ResponseSegments)
      {
        m_sContractNumber = t.GetStringElement(2, 1);
        m_sContractCurrency = t.GetStringElement(3, 1);
        m_tOpeningBalance = t.GetBalance(4, 1);
        m_tClosingBalance = t.GetBalance(5, 1);
        int nMaxDEG = t.MaxDEG;
        // Bookings fall back to EUR when the response gives no contract currency.
        string sCurrency = m_sContractCurrency ?? "EUR";
        // DEGs 2 to 5 hold contract data, so bookings start at DEG 6; a segment with MaxDEG below
        // 6 adds no bookings.
        for (int i=6; i<=nMaxDEG; ++i)
        {
          FinBuildingSavingsMvmt tMvmt = new FinBuildingSavingsMvmt(t, i, sCurrency);
          aMvmts.Add(tMvmt);
        }
      }
      // After execution the array is never null, only empty when no booking arrived.
      m_vMvmts = aMvmts.ToArray();
    }
  }

  /// <summary>
  /// Build a DKBUM message to query account movements of bank building savings.
  /// </summary>
  public class FinBuildingSavingsMvmtsBuilder : FinOrderBuilder
  {
    public FinBuildingSavingsMvmtsBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.BuildingSaving)
    {
      FinOrderSegmentInfo[] vInfos = new FinOrderSegmentInfo[]
      {
        new FinOrderSegmentInfo("DKBUM", "DIBUMS", 3, 300)
      };
      Init(vInfos);
    }

    /// <summary>
    /// Whether specification of the number of entries is supported.
    /// </summary>
    public bool MaxEntriesAllowed
    {
      get {return GetBoolParameter(1);}
    }

    /// <summary>
    /// Build the DKBUM order object.
    /// </summary>
    /// <param name="aOrderAcct">The account to query.</param>
    /// <param name="sBuildingSavingsAcctType">The type of building saving account type.</param>
    /// <param name="nMaxNoEntries">The maximum number of entries to return in the response.</param>
    /// <param name="sScrollRef">Scroll reference for getting the next batch.</param>
    /// <returns>The order object.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public FinBuildingSavingsMvmts Build(FinAcct aOrderAcct, string sBuildingSavingsAcctType, int nMaxNoEntries, string sScrollRef)
    {
      // int.Parse throws on null or non-numeric text; any integer is accepted as an enum value
      // without range check.
      return Build(aOrderAcct, (FinBuildingSavingsAcctType) int.Parse(sBuildingSavingsAcctType), nMaxNoEntries, sScrollRef);
    }

    /// <summary>
    /// Build the DKBUM order object.
    /// </summary>
    /// <param name="aOrderAcct">The account to query.</param>
    /// <param name="nAcctType">The type of building saving account.</param>
    /// <param name="nMaxNoEntries">The maximum number of entries to return in the response.</param>
    /// <param name="sScrollRef">Scroll reference for getting the next batch.</param>
    /// <returns>The order object.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public FinBuildingSavingsMvmts Build(FinAcct aOrderAcct, FinBuildingSavingsAcctType nAcctType, int nMaxNoEntries, string sScrollRef)
    {
      if (aOrderAcct == null) throw new ArgumentNullException();
      FinSegment t = BuildOrderSegment();
      t.SetStringElement(2, 1, aOrderAcct.AcctNo);
      // The account type is always sent, unlike the optional count and scroll reference.
      t.SetIntegerElement(3, 1, (int)nAcctType);
      if (nMaxNoEntries > 0) t.SetIntegerElement(4, 1, nMaxNoEntries);
      if (sScrollRef != null) t.SetStringElement(5, 1, sScrollRef);
      return new FinBuildingSavingsMvmts(t, aOrderAcct);
    }
  }

}
