using System;
using System.Runtime.InteropServices;

namespace Galvira.SimpleMAPI
{
   /// <summary>
   /// Simple MAPI of Windows (mapi32.dll): hands a message to the user's mail program.
   /// </summary>
   public static class Mapi
   {
      //-------------------------------------------------------------------------
      /// <summary>
      /// Returns 0 (SUCCESS_SUCCESS) or a MAPI error code.
      /// </summary>
      public static int SendMail(IntPtr hWndParent, MapiMessage aMessage, UInt32 nFlags)
      {
         return MAPISendMail(IntPtr.Zero, hWndParent, aMessage, nFlags, 0);
      }

      //-------------------------------------------------------------------------
      [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
      private static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, UInt32 flFlags, UInt32 ulReserved);
   }
}
