/*
 * Keeps a collection of "Othr" identifiers and gives keyed access to it by issuer or by
 * proprietary scheme name. Lookups scan the items in order and return the first match. The Set
 * methods reuse a match or append a new mandatory entry carrying the key, then assign the id. The
 * Remove methods drop only that first match.
 */
using System;

namespace Galvira.Sepa;

/// <summary>
/// Represents an SepaOtherIds.
/// </summary>
public sealed class SepaOtherIds : SepaCollection<SepaOtherId>
{
  // internal ctor
  internal SepaOtherIds() { }

  // simple Identification

  public SepaOtherId AddIdentification(string sId)
  {
    // Only null is rejected here; an invalid id is left to the Identification setter, which throws
    // ArgumentException.
    if (null == sId)
      throw new ArgumentNullException(nameof(sId));

    var oId = new SepaOtherId(true);
    oId.Identification = sId;
    Add(oId);
    return oId;
  }

  // Issuer Identification

  public string GetIssuerIdentification(string sIssuer)
  {
    var oId = _FindIssuerId(sIssuer);
    return oId?.Identification;
  }
  public SepaOtherId SetIssuerIdentification(string sIssuer, string sId)
  {
    var oId = _FindIssuerId(sIssuer);
    if (null == oId)
    {
      oId = new SepaOtherId(true);
      oId.Issuer = sIssuer;
      Add(oId);
    }
    // This runs for both found and new entries, so an existing id under this key is overwritten.
    oId.Identification = sId;
    return oId;
  }
  public SepaOtherId RemoveIssuerIdentification(string sIssuer)
  {
    var oId = _FindIssuerId(sIssuer);
    if (null != oId)
      Remove(oId);
    return oId;
  }

  // Proprietary Name Identification

  public string GetProprietaryNameIdentification(string sSchmeNmPrtry)
  {
    var oId = _FindSchmeNmPrtryId(sSchmeNmPrtry);
    return oId?.Identification;
  }
  public SepaOtherId SetProprietaryNameIdentification(string sSchmeNmPrtry, string sId)
  {
    var oId = _FindSchmeNmPrtryId(sSchmeNmPrtry);
    if (null == oId)
    {
      oId = new SepaOtherId(true);
      oId.SchemeNameProprietary = sSchmeNmPrtry;
      Add(oId);
    }
    oId.Identification = sId;
    return oId;
  }
  public SepaOtherId RemoveProprietaryNameIdentification(string sSchmeNmPrtry)
  {
    var oId = _FindSchmeNmPrtryId(sSchmeNmPrtry);
    if (null != oId)
      Remove(oId);
    return oId;
  }

  // Virtual IBAN

  internal SepaIBAN GetVirtualIBAN()
  {
    // Identification
    var sId = GetProprietaryNameIdentification("VA");
    // sId is null when no entry has the proprietary scheme name "VA".
    return SepaIBAN.TryCapture(sId);
  }

  // ---- OtherId ----

  private SepaOtherId _FindIssuerId(string sIssuer)
  {
    // An empty key throws ArgumentNullException too, not only null, so every Get, Set and Remove
    // call needs a non-empty key.
    if (string.IsNullOrEmpty(sIssuer))
      throw new ArgumentNullException(nameof(sIssuer));

    foreach (var oId in this)
    {
      // Plain string equality, so the match is case-sensitive.
      if (oId.Issuer == sIssuer)
        return oId;
    }
    return null;
  }
  private SepaOtherId _FindSchmeNmPrtryId(string sSchmeNmPrtry)
  {
    if (string.IsNullOrEmpty(sSchmeNmPrtry))
      throw new ArgumentNullException(nameof(sSchmeNmPrtry));

    foreach (var oId in this)
    {
      if (oId.SchemeNameProprietary == sSchmeNmPrtry)
        return oId;
    }
    return null;
  }
}
