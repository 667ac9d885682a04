using System;
using System.Runtime.InteropServices;

namespace Galvira.SimpleMAPI
{
   /// <summary>
   /// The MapiFileDesc structure of Simple MAPI: one attachment, read from lpszPathName and shown
   /// as lpszFileName.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
   public class MapiFileDesc
   {
      public UInt32 ulReserved;
      public UInt32 flFlags;
      public Int32 nPosition = -1;
      public string lpszPathName;
      public string lpszFileName;
      public IntPtr lpFileType;

      //-------------------------------------------------------------------------
      /// <summary>
      /// Copies the attachments into one unmanaged array; free it with Free (MapiMessage.Dispose).
      /// </summary>
      public static IntPtr Alloc(MapiFileDesc[] vFiles)
      {
         int nSize = Marshal.SizeOf(typeof(MapiFileDesc));
         IntPtr pArray = Marshal.AllocHGlobal(nSize * vFiles.Length);

         for (int i = 0; i < vFiles.Length; i++)
         {
            Marshal.StructureToPtr(vFiles[i], IntPtr.Add(pArray, i * nSize), false);
         }
         return pArray;
      }

      //-------------------------------------------------------------------------
      public static void Free(IntPtr pArray, int nCount)
      {
         if (pArray == IntPtr.Zero)
            return;

         int nSize = Marshal.SizeOf(typeof(MapiFileDesc));
         for (int i = 0; i < nCount; i++)
         {
            Marshal.DestroyStructure(IntPtr.Add(pArray, i * nSize), typeof(MapiFileDesc));
         }
         Marshal.FreeHGlobal(pArray);
      }
   }
}
