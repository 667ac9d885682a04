using System.Windows.Forms;

namespace Galvira.Telvolix
{
   #region public enum TelvolixSystemMetric

   /// <summary>
   /// Values are system metric indexes, so they must keep the numbers they have here.
   /// </summary>
   public enum TelvolixSystemMetric : int
   {
      /// <summary>Screen width</summary>
      CXScreen = 0,
      /// <summary>Screen height</summary> 
      CYScreen = 1,
      /// <summary>Windows Mobile System metrics.</summary> 
      CXVScroll = 2,
      /// <summary>Windows Mobile System metrics.</summary> 
      CYHScroll = 3,
      /// <summary>Windows Mobile System metrics.</summary> 
      CYCaption = 4,
      /// <summary>Windows Mobile System metrics.</summary>
      CXBorder = 5,
      /// <summary>Windows Mobile System metrics.</summary> 
      CYBorder = 6,
      /// <summary>Windows Mobile System metrics.</summary>
      CXDlgFrame = 7,
      /// <summary>Windows Mobile System metrics.</summary>
      CYDlgFrame = 8,
      /// <summary>Windows Mobile System metrics.</summary> 
      CXIcon = 11,
      /// <summary>Windows Mobile System metrics.</summary>
      CYIcon = 12,
      /// <summary>Windows Mobile System metrics.</summary>
      CXCursor = 13,
      /// <summary>Windows Mobile System metrics.</summary>
      CYCursor = 14,
      /// <summary>Windows Mobile System metrics.</summary>
      CYMenu = 15,
      /// <summary>Windows Mobile System metrics.</summary>
      CXFullScreen = 16,
      /// <summary>Windows Mobile System metrics.</summary>
      CYFullScreen = 17,
      /// <summary>Windows Mobile System metrics.</summary>
      MousePresent = 19,
      /// <summary>Windows Mobile System metrics.</summary>
      CYVScroll = 20,
      /// <summary>Windows Mobile System metrics.</summary>
      CXHScroll = 21,
      /// <summary>Windows Mobile System metrics.</summary>
      Debug = 22,
      /// <summary>Windows Mobile System metrics.</summary>
      CXDoubleClk = 36,
      /// <summary>Windows Mobile System metrics.</summary>
      CYDoubleClk = 37,
      /// <summary>Windows Mobile System metrics.</summary>
      CXIconSpacing = 38,
      /// <summary>Windows Mobile System metrics.</summary>
      CYIconSpacing = 39,
      /// <summary>Windows Mobile System metrics.</summary>
      CXEdge = 45,
      /// <summary>Windows Mobile System metrics.</summary>
      CYEdge = 46,
      /// <summary>Windows Mobile System metrics.</summary>
      CXSmIcon = 49,
      /// <summary>Windows Mobile System metrics.</summary>
      CYSmIcon = 50,
      /// <summary>Windows Mobile System metrics.</summary>
      XVirtualScreen = 76,
      /// <summary>Windows Mobile System metrics.</summary>
      YVirtualScreen = 77,
      /// <summary>Windows Mobile System metrics.</summary>
      CXVirtualScreen = 78,
      /// <summary>Windows Mobile System metrics.</summary>
      CYVirtualScreen = 79,
      /// <summary>Windows Mobile System metrics.</summary>
      CMonitors = 80,
      /// <summary>Windows Mobile System metrics.</summary>
      SameDisplayFormat = 81,


      // Windows CE only
      CXFixedFrame = CXDlgFrame,
      CYFixedFrame = CYDlgFrame
   }

   #endregion

   #region public interface ITelvolixStringSet

   /// <summary>
   /// StartsWith takes a prefix and returns one matching string from the set.
   /// </summary>
   public interface ITelvolixStringSet
      {
      string StartsWith( string s );
   }

   #endregion
}
