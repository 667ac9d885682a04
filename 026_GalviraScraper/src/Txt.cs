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


 #endregion //Static Methods------------------------------------------------
	

	
}// class Txt

}// namespace Galvira.Scraper
