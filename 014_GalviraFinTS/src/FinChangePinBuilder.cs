using System;

namespace Galvira.FinTS
{
   /// <summary>
   /// A FinChangePinBuilder builds orders to change the online TAN PIN.
   /// </summary>
   public class FinChangePinBuilder : FinOrderBuilder
   {
      /// <summary>
      /// Builds the order.
      /// </summary>
      /// <param name="sNewPin">The new PIN you want to set as a string.</param>
      /// <returns>FinOrder object that represents this order.</returns>
      public FinOrder Build(string sNewPin)
      {
         if (sNewPin == null)
            throw new ArgumentNullException();
         // Accepts 1 to 99 characters; anything else is rejected before a segment is built.
         if (sNewPin.Length == 0 || sNewPin.Length > 99)
            throw new ArgumentException();    

         // create order segment
         FinSegment aSegment = base.BuildOrderSegment();

         // set alphanumeric parameter
         aSegment.SetStringElement(2, 1, sNewPin);

         // create finorder object
         FinOrder aOrder = new FinOrder(aSegment, null);
         // The visualization class is set on the order after construction, so it must follow the
         // FinOrder constructor.
         aOrder.OrderVisualizationClass = 63;   // change PIN order class
         return aOrder;
      }

      /// <summary><see cref="FinOrderBuilder.FinOrderBuilder(FinContact,FinAcctTypeClass)"/></summary>
      public FinChangePinBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
      {
         // initialize the order group of order types we support
         FinOrderSegmentInfo[] aTypes =
         {
            new FinOrderSegmentInfo("HKPAE", "HIPAES", 1, 300),
            new FinOrderSegmentInfo("DKPAE", "DIPAES", 1, 220),
         };
         // Both the HKPAE and DKPAE segment variants are registered; Init receives the order group
         // this builder supports.
         Init(aTypes);
      }
   };
}
