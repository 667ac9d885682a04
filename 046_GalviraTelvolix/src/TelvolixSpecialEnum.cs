using System;

namespace Galvira.Telvolix
{
   #region public enum TelvolixOrigin

   public enum TelvolixOrigin
   {
      TopLeft,
      TopRight,
      BottomLeft,
      BottomRight,
      Default = TopLeft
   }

   #endregion
   #region public enum TelvolixShellFolder

   /// <summary>
   /// Values are shell folder identifiers, so the numbers must not change.
   /// </summary>
   public enum TelvolixShellFolder : int
   {
      Programs = 0x0002, // %WINDIR%\Start Menu\Programs
      Personal = 0x0005, // My Documents
      StartUp = 0x0007, // %WINDIR%\Start Menu\Programs\Startup
      StartMenu = 0x000B, // %WINDIR%\Start Menu
      Fonts = 0x0014,
      Favourites = 0x0016, // %WINDIR%\Favorites
      AppData = 0x001A
   }

   #endregion
   #region public enum TelvolixMetric

   public enum TelvolixMetric
   {
      Invalid,
      FontSizePoint,
      FontSizePixel,
      FontSizePercentage
   }

   #endregion
   #region public enum TelvolixConnMgrStatus

   // By internet we mean to any network in general not necessarily TCP/IP
   public enum TelvolixConnMgrStatus
   {
      Unknown = 0, // Unknown status value.
      Connected = 0x10, // The connection to the destination network has been established for the connection request.
      Disconnected = 0x20, // The connection has been disconnected, either by the client application or the network.
      ConnectionFailed = 0x21, // The connection failed for an undetermined reason.
      ConnectionCanceled = 0x22, // The connection was canceled by the user.
      ConnectionDisabled = 0x23, // The connection was disabled by the device user. The connection can be 
                                 // reenabled by using the Connections control panel.
      NoPathToDestination = 0x24, // The connection failed because the requested destination was not reachable.
      WaitingForPath = 0x25, // The connection manager is waiting for a path to the destination, either because
                             // there is no available connection, or because the destination is not reachable 
                             // as of that time. This only occurs when CONNMGR_FLAG_PROXY is used.
      WaitingForPhone = 0x26, // The connection manager is waiting for the cellular network to become available.

      WaitingConnection = 0x40, // The connection manager is waiting to make the connection.
      WaitingForResource = 0x41, // The connection manager is waiting for a connection to complete before setting
                                 // this connection.
      WaitingForNetwork = 0x42, // The connection manager is waiting for the network to become available.
      WaitingDisconnection = 0x80, // The connection manager is waiting for the underlying connection to transition
                                   // to the disconnected state because the resource is no longer needed.
      WaitingConnectionAbort = 0x81 // The connection manager is waiting for the underlying connection's state to become 
                     // disconnected or connection failed before abandoning the connection attempt.
   }

  #endregion
   #region public enum TelvolixConnMgrPriority	

   /// <summary>
   /// Higher values mean higher priority; each value is a single bit.
   /// </summary>
   public enum TelvolixConnMgrPriority
   {
      Voice				= 0x00020000,
      UserInteractive		= 0x00008000, //  Used when the user directly requests a connection, such as by selecting a hyperlink.
      UserBackground		= 0x00002000, //  Used by user-configured applications that conduct communication without direct interaction, such as Exchange ActiveSync.
      UserIdle			= 0x00000800, //  Manually schedulable tasks or period jobs such as IE refresh and inbox delivery.
      HighPriorityBackground	= 0x00000200, //  System user connections typically used for updating Today items or important applications.
      IdleBackground		= 0x00000080, //  System user connection typically used for updating Today items.
      ExternalInteractive		= 0x00000020, //  Similar to user interactive, but is used by an external process, such as Remote Access Service.
      LowBackground		= 0x00000008, //  Low priority user connections that access mail servers, such as phone to email, and can tolerate significant delay.
      Cached			= 0x00000002, //  Potential communication that has not yet been scheduled. For example, when communication is driven by a cached location.
   }

   #endregion
   #region public enum TelvolixDatePickerFormat

   public enum TelvolixDatePickerFormat
   {
      Short = 0x00000000, //   System default short date format.
      Long = 0x00000004, //  System default long date format.
      /// <summary>
      /// ShortCentury includes the Long bit, so test for it before testing for Long.
      /// </summary>
      ShortCentury = 0x0000000C //  Short date format with four-digit year.
   }

   #endregion
   #region public enum TelvolixTickStyle

   public enum TelvolixTickStyle
   {
      Bottom,
      Top
   }

   #endregion
   #region public enum TelvolixListViewState

   public enum TelvolixListViewState // TelvolixListView
   {
      Setup,
      Update,
      Operational
   }

   #endregion
   #region public enum TelvolixListViewCellFlags

   [Flags]
   public enum TelvolixListViewCellFlags
   {
      None = 0,
      AutoStretch = 0x01,
      LineBreak = 0x02,
      Icon = 0x04
   }
   #endregion

   #region public enum TelvolixEditMenuItems

   [Flags]
   public enum TelvolixEditMenuItems
   {
      None = 0,
      Cut = 0x01,
      Copy = 0x02,
      Paste = 0x04,
      Clear = 0x08,
      Undo = 0x10,
      Redo = 0x20,
      SelectAll = 0x40,
      /// <summary>
      /// All covers more bits than the named items, so new items up to 0x8000 are included.
      /// </summary>
      All = 0xFFFF
   }
   #endregion

   #region public enum TelvolixGradientMode

   public enum TelvolixGradientMode // TelvolixBrush
   {
      Horizontal,
      Vertical
   }

   #endregion

   #region public enum TelvolixFormStyle // TelvolixForm

   public enum TelvolixFormStyle
   {
      TwoColumns,
      OneColumn
   }
   #endregion
   #region public enum TelvolixFormItemType // TelvolixForm

   public enum TelvolixFormItemType
   {
      Text,
      Password,
      Number,
      Decimal,
      Choice,
      Date,
      SubHeader,
      Token,
      Multiline
   }
   #endregion
   #region public enum TelvolixFormItemCase // TelvolixFormItem

   public enum TelvolixFormItemCase
   {
      Normal,
      UpperCase,
      LowerCase,
      TitleCase,
      SentenceCase
   }
   #endregion

   #region public enum TelvolixTextBoxStyle // TelvolixTextBox

   /// <summary>
   /// Values are edit control style bits and may be combined with other window styles.
   /// </summary>
   public enum TelvolixTextBoxStyle
   {
      Default = 0x000,
      Number = 0x2000, // ES_NUMBER
      UpperCase = 0x8, // ES_UPPERCASE
      LowerCase = 0x10, // ES_LOWERCASE
   }
   #endregion

   #region public enum MessageBeepType

   public enum MessageBeepType
   {
      SystemOK = 0x00000000,
      SystemHand = 0x00000010,
      SystemQuestion = 0x00000020,
      SystemExclamation = 0x00000030,
      SystemAsterisk = 0x00000040,
      /// <summary>
      /// -1 plays the simple default beep and not a sound chosen by the user.
      /// </summary>
      SystemDefault = unchecked(-1)
   }
   #endregion
   #region public enum SoundFlags

   [Flags]
   public enum SoundFlags
   {
      Sync = 0x00000000,
      Async = 0x00000001,
      NoDefault = 0x00000002,
      Memory = 0x00000004,
      Loop = 0x00000008,
      NoStop = 0x00000010,
      NoWait = 0x00002000,
      Alias = 0x00010000,
      Filename = 0x00020000,
      /// <summary>
      /// Resource shares its low bit with Memory.
      /// </summary>
      Resource = 0x00040004,
      AliasID = 0x00110000,
      /// <summary>
      /// ValidFlags and TypeMask are masks for testing flags, not flags to pass alone.
      /// </summary>
      ValidFlags = 0x0017201F,
      TypeMask = 0x00170007,
      Reserved = unchecked((int)0xFF000000)
   }
   #endregion
   #region public enum TelvolixDeviceCaps

   /// <summary>
   /// Values are GetDeviceCaps indexes and must match the native numbering.
   /// </summary>
   public enum TelvolixDeviceCaps : int
   {
      DriverVersion = 0,
      Technology = 2,
      HorzSize = 4,
      VertSize = 6,
      HorzRes = 8,
      VertRes = 10,
      BitsPixel = 12,
      Planes = 14,
      NumBrushes = 16,
      NumPens = 18,
      NumMarkers = 20,
      NumFonts = 22,
      NumColors = 24,
      PDeviceSize = 26,
      CurveCaps = 28,
      LineCaps = 30,
      PolygonalCaps = 32,
      TextCaps = 34,
      ClipCaps = 36,
      RasterCaps = 38,
      AspectX = 40,
      AspectY = 42,
      AspectXY = 44,
      LogPixelsX = 88,
      LogPixelsY = 90,
      SizePalette = 104,
      NumReserved = 106,
      ColorRes = 108,
      PhysicalWidth = 110,
      PhysicalHeight = 111,
      PhysicalOffsetX = 112,
      PhysicalOffsetY = 113
   }
   #endregion
}
