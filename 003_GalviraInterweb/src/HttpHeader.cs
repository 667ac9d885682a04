namespace Galvira.Interweb;

/// <summary>
///   HTTP header name and value.
/// </summary>
/// <remarks>
///   From Section 13 of RFC 2616: HTTP header field names are case-insensitive.
/// </remarks>
public sealed class HttpHeader : IComparable
{
  private string m_sName;
  private string m_sValue;

  public HttpHeader(string sName, string sValue)
  {
    m_sName  = sName;
    m_sValue = sValue;
  }

  /// <summary>
  /// Splits at the first colon, so a value may itself contain colons. A line with no colon makes
  /// IndexOf return -1 and Substring throw.
  /// </summary>
  public HttpHeader(string sHeaderLine)
  {
    int nPos = sHeaderLine.IndexOf(':');
    m_sName  = sHeaderLine.Substring(0, nPos).Trim();
    m_sValue = sHeaderLine.Substring(nPos + 1).Trim();
  }

  public string Name => m_sName;

  public string Value => m_sValue;

  public void NormalizeName()
  {
    if (m_sName!=null)
    {
      // Lowercasing uses the invariant culture, so the result is the same on every machine locale.
      m_sName = m_sName.ToLowerInvariant();
    }
  }

  /// <summary>
  ///   Returns a printable representation of the header.
  /// </summary>
  public override string ToString()
  {
    // Obscure Authorization header.
    if (String.Compare(m_sName,"Authorization",StringComparison.OrdinalIgnoreCase)==0)
    {
      // The Authorization value is kept out of printable output so credentials do not end up in
      // traces or logs.
      return m_sName + ": [not disclosed]";
    }
    return m_sName + ": " + m_sValue;
  }

  /// <summary>
  ///   Compares this header to another header. Returns a value less than zero if this is less than the other object, 
  ///   zero if this is equal to the other object, or a value greater than zero than this is greater than the other object.
  /// </summary>
  public int CompareTo(Object aObject)
  {
    HttpHeader aOther = aObject as HttpHeader;
    if (aOther==null)
    {
      // A null or non-header object sorts before this header.
      return 1;
    }

    // Names compare case-insensitively, and values break ties the same way, so "Accept: A" and
    // "accept: a" compare equal.
    int nComp = String.Compare(m_sName,aOther.Name,StringComparison.OrdinalIgnoreCase);
    if (nComp==0)
    {
      nComp = String.Compare(m_sValue,aOther.Value,StringComparison.OrdinalIgnoreCase);
    }
    return nComp;
  }
}
