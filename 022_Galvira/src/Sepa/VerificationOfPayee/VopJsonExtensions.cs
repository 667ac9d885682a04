/*
 * Reads and writes VOP status codes, reason codes, counts and amounts as named properties of a
 * JsonObject. Each setter leaves its property out when the value is Undefined, null or zero, so an
 * absent property stands for that value. Enum codes pass through the matching extension class's
 * ToString and FromString, and amounts are stored as strings.
 */
using System.Xml;
using Galvira.Json;

namespace Galvira.Sepa.VerificationOfPayee {
  static class VopJsonExtensions
  {
    public static void SetVopGroupStatusCode(this JsonObject js, string sName, VopGroupStatusCode nCode)
    {
      // Undefined is not written, so the object holds a property only for a real code.
      if (nCode != VopGroupStatusCode.Undefined) {
        js[sName] = VopGroupStatusCodeExtensions.ToString(nCode);
      }
    }

    public static VopGroupStatusCode GetVopGroupStatusCode(this JsonObject js, string sName)
    {
      return VopGroupStatusCodeExtensions.FromString(js.GetIfNotEmpty(sName));
    }

    public static void SetVopStatusCode(this JsonObject js, string sName, VopStatusCode nCode)
    {
      if (nCode != VopStatusCode.Undefined) {
        js[sName] = VopStatusCodeExtensions.ToString(nCode);
      }
    }

    public static VopStatusCode GetVopStatusCode(this JsonObject js, string sName)
    {
      return VopStatusCodeExtensions.FromString(js.GetIfNotEmpty(sName));
    }

    public static void SetVopNotApplicableReasonCode(this JsonObject js, string sName, VopNotApplicableReasonCode nCode)
    {
      if (nCode != VopNotApplicableReasonCode.Undefined) {
        js[sName] = VopNotApplicableReasonCodeExtensions.ToString(nCode);
      }
    }

    public static VopNotApplicableReasonCode GetVopNotApplicableReasonCode(this JsonObject js, string sName)
    {
      return VopNotApplicableReasonCodeExtensions.FromString(js.GetIfNotEmpty(sName));
    }

    public static void SetCount(this JsonObject js, string sName, int? nValue)
    {
      if (nValue.HasValue) {
        js[sName] = nValue.Value;
      }
    }

    public static int? GetCount(this JsonObject js, string sName)
    {
      // A missing property gives null, while a present one is read through GetIfNotNaN with 0 as
      // its fallback.
      if (js.HasOwnProperty(sName)) {
        return js.GetIfNotNaN<int>(sName, 0);
      } else {
        return null;
      }
    }

    public static void SetAmountIfNotZero(this JsonObject js, string sName, decimal nAmount)
    {
      if (nAmount != 0) {
        // XmlConvert writes the decimal culture-invariantly, e.g. 1234.5m becomes "1234.5" with no
        // group separator, which GetAmount reads back with XmlConvert.ToDecimal.
        js[sName] = XmlConvert.ToString(nAmount);
      }
    }

    public static decimal GetAmount(this JsonObject js, string sName)
    {
      decimal nAmount = 0;
      string sAmount = js.GetIfNotEmpty(sName);
      // A value GetIfNotEmpty reports as null reads as 0, matching SetAmountIfNotZero, which never
      // writes 0; a present but non-numeric string makes XmlConvert.ToDecimal throw a
      // FormatException.
      if (sAmount != null) {
        nAmount = XmlConvert.ToDecimal(sAmount);
      }
      return nAmount;
    }
  }
}
