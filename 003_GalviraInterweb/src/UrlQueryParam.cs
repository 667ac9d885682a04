namespace Galvira.Interweb;

/// <summary>
///   URL query parameter name and value.
/// </summary>
public class UrlQueryParam
{
  private string m_sName;
  private string m_sValue;

  public string Name
  {
    get { return m_sName; }
    set { m_sName = value; }
  }

  public string Value
  {
    get { return m_sValue; }
    set { m_sValue = value; }
  }

  /// <summary>
  /// Construct a query parameter from an encoded query parameter, e.g. "abc=123"
  /// </summary>
  public UrlQueryParam(string sEncodedParam)
    : this(sEncodedParam,false)
  {
  }

  public UrlQueryParam(string sEncodedParam, bool fDecodePlusAsSpace)
  {
    if (sEncodedParam!=null && sEncodedParam!="")
    {
      // Splits at the first '=', so the value may contain '='. With no '=', the whole text is the
      // name and the value is empty.
      int nPos = sEncodedParam.IndexOf('=');
      string sName,sValue;
      if (nPos<0)
      {
        sName  = sEncodedParam;
        sValue = "";
      }
      else
      {
        sName  = (sEncodedParam.Substring(0,nPos));
        sValue = (sEncodedParam.Substring(nPos+1));
      }

      // '+' has to become a space before unescaping; otherwise an encoded "%2B" would also turn
      // into a space.
      if (fDecodePlusAsSpace)
      {
        sName  = sName.Replace('+',' ');
        sValue = sValue.Replace('+',' ');
      }

      m_sName  = Uri.UnescapeDataString(sName);
      m_sValue = Uri.UnescapeDataString(sValue);
    }
  }

  public UrlQueryParam(string sName, string sValue)
  {
    m_sName  = sName;
    m_sValue = sValue;
  }

  public string ToDebug()
  {
    return m_sName + ": " + m_sValue;
  }

  public override string ToString()
  {
    // Do custom url encode for viewstate because it has odd characters
    // that need to be escaped only be the minimum required (%2B for +).
    if (m_sName=="__VIEWSTATE")
    {
      // Only '+', '/' and '=' are escaped here; every other character is left as it is.
      String sValue = m_sValue.Replace("+","%2B");
      sValue = sValue.Replace("/","%2F");
      sValue = sValue.Replace("=","%3D");
      return m_sName + "=" + sValue;
    }

    string sName = PercentEncode(m_sName);
    string sValue2 = PercentEncode(m_sValue);
    return sName + "=" + sValue2;
  }

  public static string PercentEncode(string s)
  {
    if (s==null)
    {
      // A null name or value is encoded as empty text, so it shows up as "name=".
      return String.Empty;
    }

    return Uri.EscapeDataString(s);
  }
}
