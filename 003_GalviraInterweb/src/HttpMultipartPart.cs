namespace Galvira.Interweb;

/// <summary>
///   A part for an HttpMultipartFormData.
/// </summary>
public class HttpMultipartPart
{
  /// <summary>
  ///   Name of the form data (form element).
  /// </summary>
  public string ContentName { get; set; }

  /// <summary>
  ///   Name of the data's file (only used if the form element is a file input).
  /// </summary>
  public string ContentFileName { get; set; }

  /// <summary>
  ///   Content_Type of the form data.
  /// </summary>
  public string ContentType { get; set; }

  /// <summary>
  ///   Binary data of the form data.
  /// </summary>
  public byte[] ContentBytes { get; set; }

  /// <summary>
  ///   Returns the "Content_Disposition" header.
  /// </summary>
  public string ContentDisposition
  {
    // Name and filename are inserted without escaping, so quotes in them would break the header.
    get
    {
      StringBuilder sbld = new();
      sbld.Append("form-data");
      
      if (ContentName!=null)
      {
        sbld.Append("; name=\"");
        sbld.Append(ContentName);
        sbld.Append("\"");
      }

      if (ContentFileName!=null)
      {
        sbld.Append("; filename=\"");
        sbld.Append(ContentFileName);
        sbld.Append("\"");
      }
      
      return sbld.ToString();
    }
  }
}
