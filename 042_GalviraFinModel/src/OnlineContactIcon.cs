namespace Galvira.FinModel
    {
     /// <summary>
     /// Numeric values are implicit and follow declaration order, so inserting or reordering
     /// members changes the numbers of all members after it. Saved icons are stored by name through
     /// OnlineContactIconName; code that keeps the raw numbers must not have members reordered.
     /// </summary>
     public enum OnlineContactIcon
          {

          /// <summary>
          /// "SecurityDefault"
          /// </summary>
          Default = 0,


          /// <summary>
          /// "SecurityTanList"
          /// </summary>
          TanList,


          /// <summary>
          /// "SecurityChipTan"
          /// </summary>
          ChipTan,


          /// <summary>
          /// "SecurityMobileTan"
          /// </summary>
          MobileTan,


          /// <summary>
          /// "SecurityPushTan"
          /// </summary>
          PushTan,


          /// <summary>
          /// "SecurityPhotoTan"
          /// </summary>
          PhotoTan,


          /// <summary>
          /// "SecurityUsb"
          /// </summary>
          Usb,


          /// <summary>
          /// "SecurityKeyFile"
          /// </summary>
          KeyFile,


          /// <summary>
          /// "SecuritySmartCard"
          /// </summary>
          SmartCard,


          /// <summary>
          /// "SecurityPassword"
          /// </summary>
          Password,

          }
     }
