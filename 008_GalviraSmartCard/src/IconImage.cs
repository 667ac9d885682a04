using System;
using System.Drawing;
using System.Windows.Forms;


namespace Galvira.SmartCard
{
/*
    * custom control class that draws an image from an imagelist
    */

   internal class IconImage : Control
   {
      protected override void OnPaint (PaintEventArgs e)
      {
         // The range check covers the default index of -1, an image list that was never set, and
         // an index left stale after images are removed.
         if ( IconImageList != null
            && IconIndex >= 0
            && IconIndex < IconImageList.Images.Count )
         {
            // ( Graphics graph, int x, int y, int imageIndex )
            IconImageList.Draw ( e.Graphics, 0, 0, IconIndex );
         }
      }

      /// <summary>
      /// Changing either field does not repaint the control on its own; call Invalidate so OnPaint
      /// draws the new icon.
      /// </summary>
      public ImageList IconImageList = null;
      public int IconIndex = -1;
   }
}
