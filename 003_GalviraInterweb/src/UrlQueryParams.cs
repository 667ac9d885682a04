namespace Galvira.Interweb;

using System.Collections;

/// <summary>
///   A collection of query parameters. 
/// </summary>
public class UrlQueryParams : ICollection
{
  private List<UrlQueryParam> m_vParams = new();

  public UrlQueryParams()
  {
  }

  /// <summary>
  ///   Creates query parameter from an encoded query string. The '+' character is not decoded as space.
  /// </summary>
  public UrlQueryParams(string sUrlEncodedQueryParams)
    : this(sUrlEncodedQueryParams,false)
  {
  }

  /// <summary>
  ///   Creates query parameter from an encoded query string with arguments URL escaped using Uri.UnescapeDataString. 
  /// </summary>
  public UrlQueryParams(string sUrlEncodedQueryParams, bool fDecodePlusAsSpace)
  {
    _ParseQuery(sUrlEncodedQueryParams,fDecodePlusAsSpace);
  }

  /// <summary>
  ///   Creates query parameter from the URL query string. The '+' character is decoded as space.
  /// </summary>
  public UrlQueryParams(Uri aUri)
  {
    // Get URL-escaped query string from Uri.
    string sQuery = aUri.Query;
    // An empty query leaves the collection empty. Uri.Query includes the leading '?', so it is
    // removed first.
    if (!String.IsNullOrEmpty(sQuery))
    {
      // Remove leading '?' if one exists.
      sQuery = sQuery.Substring(1);

      // Parse query params into this collection. Escaping is undone per parameter after splitting.
      // Consider '+' as a space since Uri.EscapeDataString does not do that for us.
      _ParseQuery(sQuery,true);
    }
  }

  /// <summary>
  ///   Returns the query parameter at the specified index.
  /// </summary>
  public UrlQueryParam this[int nIndex]
  {
    get { return m_vParams[nIndex]; }
  }

  /// <summary>
  ///   Returns the first parameter with the specified name, or null if there is no parameter with the specified name.
  /// </summary>
  public UrlQueryParam this[string sName]
  {
    get
    {
      foreach (UrlQueryParam aParam in m_vParams)
      {
        // This lookup matches names exactly and is case-sensitive, unlike GetValue, which lets the
        // caller choose the comparison.
        if (aParam.Name==sName)
        {
          return aParam;
        }
      }
      return null;
    }
  }

  /// <summary>
  ///   Adds a query parameter.
  /// </summary>
  public void Add(string sName, string sValue)
  {
    Add(new UrlQueryParam(sName,sValue));
  }

  /// <summary>
  ///   Adds a query parameter.
  /// </summary>
  public void Add(UrlQueryParam aParam)
  {
    m_vParams.Add(aParam);
  }

  /// <summary>
  ///   Inserts a query parameter at the specified index.
  /// </summary>
  public void Insert(UrlQueryParam aParam, int nIndex)
  {
    m_vParams.Insert(nIndex,aParam);
  }

  /// <summary>
  ///   Removes all parameters with the specified name. If sValue is not null, the parameter is removed
  ///   only if its value equals sValue. 
  /// </summary>
  public void RemoveAll(string sName, string sValue = null)
  {
    // Iterate in reverse so we do not visit the same parameter twice if
    // we loop again after removing a parameter.
    for (int i = m_vParams.Count-1; i>=0; i--)
    {
      UrlQueryParam aParam = m_vParams[i];
      if (sName==aParam.Name)
      {
        if (sValue==null || sValue==aParam.Value)
        {
          m_vParams.Remove(aParam);
        }
      }
    }
  }

  /// <summary>
  ///   Removes all parameters with the specified name.
  /// </summary>
  public void Remove(string sName)
  {
    RemoveAll(sName,null);
  }

  /// <summary>
  ///   Sets the value of a query parameter, or adds a new one if none exists with the specified name.
  /// </summary>
  public UrlQueryParam Set(string sName, string sValue)
  {
    // Set value of existing parameter and return it, if found.
    UrlQueryParam aParam = this[sName];
    if (aParam==null)
    {
      Add(sName,sValue);
    }
    else
    {
      aParam.Value = sValue;
    }

    // Returns null when a new parameter was added; a parameter object is returned only when an
    // existing one was updated.
    return aParam;
  }

  /// <summary>
  ///   Returns the first value of a parameter name. Returns null if no query parameter with that name.
  /// </summary>
  public string GetValue(string sName, StringComparison nStringComparison = StringComparison.Ordinal)
  {
    foreach (UrlQueryParam aParam in m_vParams)
    {
      if (String.Compare(aParam.Name,sName,nStringComparison)==0)
      {
        return aParam.Value;
      }
    }
    return null;
  }

  /// <summary>
  ///   Returns a debug string of this query parameter collection.
  /// </summary>
  public string ToDebug()
  {
    StringBuilder sbld = new();

    foreach (UrlQueryParam aParam in m_vParams)
    {
      if (sbld.Length>0)
      {
        sbld.Append("\r\n");
      }

      sbld.Append(aParam.ToDebug());
    }

    return sbld.ToString();
  }

  public byte[] ToBytes()
  {
    return Encoding.UTF8.GetBytes(ToString());
  }

  /// <summary>
  ///   Returns a URL-escaped string of query parameters separated by '&'.
  /// </summary>
  public override string ToString()
  {
    StringBuilder sbld = new();

    foreach (UrlQueryParam aParam in m_vParams)
    {
      if (sbld.Length>0)
      {
        // Parameters are joined with '&' in insertion order, with no leading '?'.
        sbld.Append("&");
      }

      sbld.Append(aParam.ToString());
    }

    return sbld.ToString();
  }

  /// <summary>
  ///   Returns an enumerate for all query parameters in this collection.
  /// </summary>
  public IEnumerator GetEnumerator()
  {
    return m_vParams.GetEnumerator();
  }

  /// <summary>
  ///   Copies all query parameters in this collection to a one-dimensional array.
  /// </summary>
  public void CopyTo(Array vArray, int nIndex)
  {
    ((ICollection)m_vParams).CopyTo(vArray,nIndex);
  }

  /// <summary>
  ///   Returns the number of query parameters in this collection.
  /// </summary>
  public int Count
  {
    get { return m_vParams.Count; }
  }

  /// <summary>
  ///   Returns true if this collection is thread safe.
  /// </summary>
  public bool IsSynchronized
  {
    get { return ((ICollection)m_vParams).IsSynchronized; }
  }

  /// <summary>
  ///   Returns the syncronization root for this query parameter collection.
  /// </summary>
  public object SyncRoot
  {
    get { return ((ICollection)m_vParams).SyncRoot; }
  }

  /// <summary>
  ///   Adds the parameters from a url-encoded query string to this collection.
  /// </summary>
  private void _ParseQuery(string sUrlEncodedQueryParams, bool fDecodePlusAsSpace)
  {
    if (!String.IsNullOrEmpty(sUrlEncodedQueryParams))
    {
      // Empty pieces from "&&" or a trailing '&' are skipped. Repeated names are all kept in their
      // original order.
      foreach (string sParam in sUrlEncodedQueryParams.Split('&'))
      {
        if (!String.IsNullOrEmpty(sParam))
        {
          m_vParams.Add(new UrlQueryParam(sParam,fDecodePlusAsSpace));
        }
      }
    }
  }
}
