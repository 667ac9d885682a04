/*
 * Holds one validated mapping from an order type and its admin order type to the EBICS service
 * fields (service name, scope, option, container type, message name, version and variant). The
 * constructor checks every argument, then splits the scope, option and container type strings at
 * '|' into lists of accepted alternatives. All state is set there and never changed afterwards.
 * MatchService compares a parsed EbicsService against the record through _MatchAlternatives, where
 * "*" accepts anything. The ServiceScope, ServiceOption and ContainerType getters return the first
 * alternative as the value to write, with "*" turned into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.EBICS
{
  /// <summary>
  /// Maps EBICS XML fields to an EBICS function.
  /// </summary>
  public class EbicsServiceMapRecord
  {
    /// <summary>
    /// Construct EBICS XML mapping.
    /// </summary>
    /// <param name="sOrderType"></param>
    /// <param name="sAdminOrderType"></param>
    /// <param name="sServiceName"></param>
    /// <param name="sServiceScopes"></param>
    /// <param name="sServiceOptions"></param>
    /// <param name="sMsgName"></param>
    /// <param name="sContainerTypes"></param>
    /// <param name="sMsgVersion"></param>
    /// <param name="sMsgVariant"></param>
    public EbicsServiceMapRecord(string sOrderType, string sAdminOrderType, string sServiceName, // EbicsService
                                 string sServiceScopes/*|*/,     // EbicsServiceScope
                                 string sServiceOptions/*|*/,    // EbicsServiceOption
                                 string sMsgName,                // EbicsService.MsgName
                                 string sContainerTypes /*|*/ = null, // EbicsService.ContainerType
                                 string sMsgVersion = null,      // EbicsService.MsgVersion
                                 string sMsgVariant = null       // EbicsService.MsgVariant
      )
    {
      // Order type and admin order type must both pass EbicsUtil.IsValidOrderType, and the service
      // name must be exactly three characters long.
      if (sOrderType == null)
        throw new ArgumentNullException("sOrderType");
      if (!EbicsUtil.IsValidOrderType(sOrderType))
        throw new ArgumentException(sOrderType, "sOrderType");

      if (sAdminOrderType == null)
        throw new ArgumentNullException("sAdminOrderType");
      if (!EbicsUtil.IsValidOrderType(sAdminOrderType))
        throw new ArgumentException(sAdminOrderType, "sAdminOrderType");

      if (sServiceName == null)
        throw new ArgumentNullException("sServiceName");
      if (sServiceName.Length != 3)
        throw new ArgumentException(sServiceName, "sServiceName");

      if (sMsgName == null)
        throw new ArgumentNullException("sMsgName");
      // A message name must have 1 to 10 characters.
      if (sMsgName.Length < 1 || sMsgName.Length > 10)
        throw new ArgumentException(sMsgName, "sMsgName");

      if (sMsgVersion != null)
      {
        // A version must be two characters that pass EbicsUtil.IsDigits (for example "03"), and a
        // variant must be three (for example "001"). Null leaves either one unset.
        if (sMsgVersion.Length != 2 || !EbicsUtil.IsDigits(sMsgVersion))
          throw new ArgumentException(sMsgVersion, "sMsgVersion");
      }

      if (sMsgVariant != null)
      {
        if (sMsgVariant.Length != 3 || !EbicsUtil.IsDigits(sMsgVariant))
          throw new ArgumentException(sMsgVariant, "sMsgVariant");
      }

      m_sOrderType = sOrderType;
      m_sAdminOrderType = sAdminOrderType;

      m_sServiceName = sServiceName;
      List<string> lstScopes = new List<string>();
      if (sServiceScopes != null)
      {
        lstScopes.AddRange(sServiceScopes.Split('|'));
        // An empty scope and "GLB" are treated as the same thing, so whichever is listed gets the
        // other added. For example, "DE|" splits to ["DE", ""] and becomes ["DE", "", "GLB"].
        if (lstScopes.Contains(String.Empty) && !lstScopes.Contains("GLB"))
          lstScopes.Add("GLB");
        else if (!lstScopes.Contains(String.Empty) && lstScopes.Contains("GLB"))
          lstScopes.Add(String.Empty);
      }
      else
      {
        // With no scopes given, the record accepts either an empty scope or "GLB".
        lstScopes.Add(String.Empty);
        lstScopes.Add("GLB");
      }
      m_vsServiceScopes = lstScopes.ToArray();
      // Options and container types are not normalized. A null list accepts only an empty value,
      // and "" splits to [""], which does the same.
      m_vsServiceOptions = sServiceOptions == null ? null : sServiceOptions.Split('|');
      m_vsContainerTypes = sContainerTypes == null ? null : sContainerTypes.Split('|');

      m_sMsgName = sMsgName;
      m_sMsgVersion = sMsgVersion;
      m_sMsgVariant = sMsgVariant;
    }

    /// <summary>
    /// The Order Type represented by this record.
    /// </summary>
    public string OrderType
    {
      get { return m_sOrderType; }
    }

    /// <summary>
    /// The associated admin order type for this data transmission.
    /// </summary>
    public string AdminOrderType
    {
      get { return m_sAdminOrderType; }
    }

    /// <summary>
    /// EBICS XML ServiceName.
    /// </summary>
    public string ServiceName
    {
      get { return m_sServiceName; }
    }

    /// <summary>
    /// EBICS XML ServiceScope, returns default first alternative.
    /// </summary>
    public string ServiceScope
    {
      get { return _GetDefaultAlternative(m_vsServiceScopes); }
    }

    /// <summary>
    /// EBICS XML ServiceOption, returns default first alternative.
    /// </summary>
    public string ServiceOption
    {
      get { return _GetDefaultAlternative(m_vsServiceOptions); }
    }

    /// <summary>
    /// EBICS XML ContainerType, returns default first alternative.
    /// </summary>
    public string ContainerType
    {
      get { return _GetDefaultAlternative(m_vsContainerTypes); }
    }

    /// <summary>
    /// EBICS XML MsgName.
    /// </summary>
    public string MsgName
    {
      get { return m_sMsgName; }
    }

    /// <summary>
    /// EBICS XML MsgVersion.
    /// </summary>
    public string MsgVersion
    {
      get { return m_sMsgVersion; }
    }

    /// <summary>
    /// EBICS XML MsgVariant.
    /// </summary>
    public string MsgVariant
    {
      get { return m_sMsgVariant; }
    }

    internal bool MatchService(string sAdminOrderType, EbicsService aService)
    {
      if (aService == null)
        return false;

      // The OrderType field itself is not compared here. A null or empty admin order type skips
      // that check, and every other field must match.
      if ((String.IsNullOrEmpty(sAdminOrderType) || m_sAdminOrderType == sAdminOrderType) &&
          m_sServiceName == aService.ServiceName && _MatchServiceScope(aService.Scope) &&
          _MatchServiceOption(aService.ServiceOption) && _MatchContainerType(aService.ContainerType) &&
          m_sMsgName == aService.MsgName)
        return true;
      return false;
    }

    #region Implementation

    private bool _MatchServiceScope(string sScope)
    {
      return _MatchAlternatives(sScope, m_vsServiceScopes);
    }

    private bool _MatchServiceOption(string sOption)
    {
      return _MatchAlternatives(sOption, m_vsServiceOptions);
    }

    private bool _MatchContainerType(string sContainerType)
    {
      return _MatchAlternatives(sContainerType, m_vsContainerTypes);
    }

    private static bool _MatchAlternatives(string sValue, string[] vsAcceptableValues)
    {
      // An empty value matches when there is no list, or when the list holds an empty or null
      // entry or "*".
      if (String.IsNullOrEmpty(sValue))
      {
        if (vsAcceptableValues == null)
          return true;
        // Make sure an empty value and wildcardand null are acceptable values.
        foreach (string sAccepted in vsAcceptableValues)
          if (String.IsNullOrEmpty(sAccepted) || sAccepted == "*")
            return true;
      }
      else
      {
        // A non-empty value needs a list that holds it exactly or holds "*". For example, option
        // "X" against a null option list fails.
        if (vsAcceptableValues == null)
          return false;
        foreach (string sAccepted in vsAcceptableValues)
          if (sAccepted == sValue || sAccepted == "*")
            return true;
      }
      return false;
    }

    private static string _GetDefaultAlternative(string[] vsAcceptableValues)
    {
      string sValue = null;
      if (vsAcceptableValues != null && vsAcceptableValues.Length > 0)
      {
        sValue = Txt.NullTrim(vsAcceptableValues[0]);
        // A wildcard is not a concrete value to write, so it yields null.
        if (sValue == "*")
          sValue = null;
      }
      return sValue;
    }

    #endregion
    //---
    private string m_sOrderType;
    private string m_sAdminOrderType;
    private string m_sServiceName;
    private string[] m_vsServiceScopes;
    private string[] m_vsServiceOptions;
    private string[] m_vsContainerTypes;
    private string m_sMsgName;
    private string m_sMsgVersion;
    private string m_sMsgVariant;
  }
}
