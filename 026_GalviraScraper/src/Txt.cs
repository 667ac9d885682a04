using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;


namespace Galvira.Scraper {
/// <summary>
/// Static lookup for library texts held in the embedded "Galvira.Scraper.Text" resources of this
/// assembly.
/// </summary>
internal sealed class Txt
{
 #region Helper: Lookup on demand

	//--------------------------------------------------------------------------
	// Lookup data to build message:
	private static ResourceManager g_aTextResource;
	
	
	//--------------------------------------------------------------------------
	// Lookup data on demand:
	static Txt() {
	  var typeInfo = typeof(Txt).GetTypeInfo();
	  // Resources are looked up in the assembly that defines this class.
	  g_aTextResource = new ResourceManager("Galvira.Scraper.Text", typeInfo.Assembly);
	}//.cctor
	
 #endregion //-------------------------------------------------------------------
 
 #region Static Methods

  //==============================================================
  public static string Get(string sResName)
  { if ( sResName == null || sResName==string.Empty) return null;
    // A missing resource yields the key itself, so callers always get printable text for a
    // non-empty key.
    return g_aTextResource.GetString(sResName) ?? sResName;
  }//Get
  
  
  //==============================================================
  public static string TryGet(string sResName)
  { if ( sResName == null || sResName==string.Empty) return null;
    // Returns null when the text is missing, letting callers tell an absent text from a present
    // one.
    return g_aTextResource.GetString(sResName);
  }//TryGet


  //==============================================================
  public static string Format(string sResName, params object[] vaParams)
  { return string.Format(Get(sResName), vaParams);
  }//Format


  //==============================================================
  // As the second Txt (namespace Galvira, QRCoder/Framework4/_0Methods/QRCoder.cs) has them:
    /// <summary>
    /// Trim excess white space from text string, and shorten to max length, if not null.
    /// </summary>
    /// <param name="s">Text string, or null.</param>
    /// <param name="nMaxLen">Maximum text length.</param>
    /// <returns>Text string, or null if input is null.</returns>
    public static String Trim(String s, Int32 nMaxLen) {
      if (s != null) {
        s = s.Trim();
        if (nMaxLen < s.Length) {
          // Trimming again after the cut drops any space left at the new end, so the result can be
          // shorter than nMaxLen, e.g. "ab cd" with 3 gives "ab". A negative nMaxLen makes
          // Substring throw.
          s = s.Substring(0, nMaxLen).Trim();
        }
      }
      return s;
    }



    /// <summary>
    /// Convert empty text string to null, and normalize.
    /// </summary>
    /// <param name="s">Text string to convert. Will be trimmed.</param>
    /// <returns>Trimmed text string, or null if input empty or null.</returns>
    public static String NullTrim(String s) {
      if (s != null) {
        s = s.Trim();
        if (s.Length == 0) {
          s = null;
        }
      }
      return s;
    }



    /// <summary>
    /// Convert empty text string to null, and normalize.
    /// </summary>
    /// <param name="s">Text string to convert. Will be trimmed.</param>
    /// <param name="nMaxLen">Maximum text length.</param>
    /// <returns>Trimmed text string, or null if input empty or null.</returns>
    public static String NullTrim(String s, Int32 nMaxLen) {
      if (s != null) {
        s = s.Trim();
        // Cutting comes before the empty check, so a limit of 0 also yields null.
        if (nMaxLen < s.Length) {
          s = s.Substring(0, nMaxLen).Trim();
        }
        if (s.Length == 0) {
          s = null;
        }
      }
      return s;
    }



    /// <summary>
    /// Normalize: Remove any internal white spaces.
    /// </summary>
    /// <param name="s">Text</param>
    /// <returns>Text without any white space, or null if input is null.</returns>
    public static String Squeeze(String s) {
      StringBuilder sb;
      Char c;


      if (s == null) {
        return null;
      }

      sb = new StringBuilder(s.Length);


      for (Int32 i = 0; i < s.Length; i++) {
        c = s[i];
        // Char.IsWhiteSpace also drops tabs, line breaks and no-break spaces, not just ASCII
        // spaces.
        if (!Char.IsWhiteSpace(c)) {
          sb.Append(c);
        }
      }

      return sb.ToString();
    }



    /// <summary>
    /// Get exception display text, consisting of all nested exception messages.
    /// </summary>
    /// <param name="x">An exception</param>
    /// <param name="sSeparator">Optional separator between exception messages, or use CR/LF if not set.</param>
    /// <returns>Text message, or null if exception input invalid.</returns>
    public static String GetExceptionText(Exception x, String sSeparator = null) {
      String  sDisplayText = null;

      if (x != null) {
        __AppendException(x);
      }



      void __AppendText(String s) {
        if (!String.IsNullOrEmpty(sDisplayText)) {
          // The separator goes only between texts; a first empty message adds nothing, so the next
          // one gets no separator in front.
          sDisplayText += (sSeparator ?? Environment.NewLine);
        }
        sDisplayText += s;
      }



      void __AppendException(Exception xx) {
        AggregateException axx;

        axx = xx as AggregateException;

        if (axx != null) {
          // Flatten removes nested AggregateException layers, so each real inner exception is
          // listed once with its own inner chain.
          foreach (var x in axx.Flatten().InnerExceptions) {
            __AppendException(x);
          }
        }
        else {
          __AppendText(xx.Message);

          if (xx.InnerException != null) {
            __AppendException(xx.InnerException);
          }
        }
      }


      return sDisplayText;
    }

 #endregion //Static Methods------------------------------------------------
	

	
}// class Txt

}// namespace Galvira.Scraper
