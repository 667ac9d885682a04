namespace Galvira.Interweb;

using Galvira.Crypto;

/// <summary>
///   A collection of HttpMultipartParts used to create the body of a multipart/form-data HTTP Request.
/// </summary>
public class HttpMultipartFormData
{
  private List<HttpMultipartPart> m_vParts = [];

  /// <summary>
  ///   Adds a part to the form data.
  /// </summary>
  public void Add(HttpMultipartPart aContent)
  {
    m_vParts.Add(aContent);
  }

  /// <summary>
  ///   Adds a text field part to the form data.
  /// </summary>
  public void Add(string sName, string sValue)
  {
    if (sName==null)
    {
      throw new ArgumentNullException();
    }

    HttpMultipartPart aPart = new();
    aPart.ContentName  = sName;
    // A null value makes UTF8.GetBytes throw, so text fields need a non-null value.
    aPart.ContentBytes = Encoding.UTF8.GetBytes(sValue);
    Add(aPart);
  }

  /// <summary>
  ///   Adds a file contents part to the form data.
  /// </summary>
  public void Add(string sName, string sFileName, string sContentType, byte[] vbFileData)
  {
    if (sName==null)
    {
      throw new ArgumentNullException();
    }

    HttpMultipartPart aPart = new();
    aPart.ContentName     = sName;
    aPart.ContentFileName = sFileName;
    aPart.ContentType     = sContentType;
    aPart.ContentBytes    = vbFileData;
    Add(aPart);
  }

  /// <summary>
  ///   Generates a boundary string for the multipart/form-data
  ///   Consists of lower-case hex digits.
  ///   This boundary string needs to be sent with the Content_Type header of the request.
  ///   RFC 2046, Section 5.1.
  /// </summary>
  public string GenerateBoundary()
  {
    // Sixteen random bytes give a 32-character lower-case hex boundary, which is unlikely to
    // appear inside any part's data.
    return CryUtil.LowerHexFromByteArray(CryRandom.GetRandomBytes(16));
  }

  /// <summary>
  ///   Generates the post data that composes the HTTP Request body for a multipart/form-data POST.
  /// </summary>
  public byte[] GeneratePostData(string sBoundary)
  {
    // Text headers go through the writer while raw part bytes go straight to the stream, so the
    // writer must be flushed before each direct write to keep the output in order.
    MemoryStream      aMemoryStream     = new();
    StreamWriter      aStreamWriter     = new(aMemoryStream,new UTF8Encoding(false));
    
    foreach (HttpMultipartPart aPart in m_vParts)
    {
      aStreamWriter.Write("--");
      aStreamWriter.Write(sBoundary);
      aStreamWriter.Write("\r\n");

      aStreamWriter.Write("Content-Disposition: ");
      aStreamWriter.Write(aPart.ContentDisposition);
      aStreamWriter.Write("\r\n");

      if (!String.IsNullOrEmpty(aPart.ContentType))
      {
        aStreamWriter.Write("Content-Type: ");
        aStreamWriter.Write(aPart.ContentType);
        aStreamWriter.Write("\r\n");
      }
    
      aStreamWriter.Write("\r\n");
      // Without this flush, buffered header text would land after the binary data.
      aStreamWriter.Flush();

      byte[] vbData = aPart.ContentBytes;
      if (vbData!=null)
      {
        aMemoryStream.Write(vbData,0,vbData.Length);
        aMemoryStream.Flush();
      }

      aStreamWriter.Write("\r\n");
    }

    // The closing delimiter is the boundary followed by "--", and it ends the body.
    aStreamWriter.Write("--");
    aStreamWriter.Write(sBoundary);
    aStreamWriter.Write("--\r\n");
    aStreamWriter.Flush();
    aMemoryStream.Flush();

    // The array is taken before Close, because closing the writer also closes the memory stream.
    byte[] vb = aMemoryStream.ToArray();

    aStreamWriter.Close();
    aMemoryStream.Dispose();

    return vb;
  }
}
