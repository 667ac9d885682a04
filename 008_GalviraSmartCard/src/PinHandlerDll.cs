using System;
using System.Drawing.Text;
using System.Windows.Forms;

using Galvira.SmartCard;


namespace Galvira.SmartCard
{
   /// <summary>
   /// Represents a method that will handle a GetKeyPressed event.
   /// </summary>
   public delegate byte GetKeyPressedEventHandler ( object aSender, EventArgs aEventArgs );
}
