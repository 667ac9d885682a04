namespace Galvira.FinTS
{
   /// <summary>
   /// A FinConsentDeclarationBuilder builds orders that submit a user's consent declaration.
   /// </summary>
   public class FinConsentDeclarationBuilder : FinOrderBuilder
   {
      /// <summary>
      /// Initializes a new instance of FinConsentDeclarationBuilder.
      /// </summary>
      /// <param name="aContact">FinContact instance.</param>
      public FinConsentDeclarationBuilder(FinContact aContact)
         : base(aContact)
      {
         // initialize the order group of order types we support
         FinOrderSegmentInfo[] aTypes =
         {
            new FinOrderSegmentInfo("HKWEK", "HIWEKS", 1, 300, true)
         };
         // One segment type, HKWEK with response HIWEKS; its trailing true flag is passed to
         // FinOrderSegmentInfo.
         Init(aTypes);
      }

      /// <summary>True if the prompt from the bank should be communicated using structured data, false if it should be communicated using human readable text.</summary>
      /// <remarks>
      /// This property reflects a parameter provided by the BPD.
      /// </remarks>
      public bool StructuredConsentText
      {  
         // Parameter 1 of this order's parameter segment; it decides which of the text or code
         // arguments a caller should supply.
         get { return this.GetBoolParameter(1); }
      }

      /// <summary>
      /// Builds the order.
      /// </summary>
      /// <param name="nConsentDeclaration">FinConsentDeclaration (flag) indicating action to take regarding consent declaration.</param>
      /// <param name="sConsentText">If StructuredConsentText is false, it contains the user's consent text.</param>
      /// <param name="aConsentCode">If StructuredConsentText is false, it contains the code provided by the applicable server platform, otherwise null.</param>
      /// <param name="sOrderReference">For batch requests only. Must be null when this builder is used to specify a segment.</param>
      /// <returns>FinOrder object that represents this order.</returns>
      public FinOrder Build(FinConsentDeclaration nConsentDeclaration, string sConsentText = null, FinByteBuffer aConsentCode = null, string sOrderReference = null)
      {
         FinSegment aSegment = base.BuildOrderSegment();
         // The declaration is written as its integer enum value into element 2.
         aSegment.SetIntegerElement(2, 1, (int)nConsentDeclaration);

         // Elements 3 to 5 are optional. Null or empty text and references, and a null code, leave
         // the element unset.
         if (!string.IsNullOrEmpty(sConsentText))
            aSegment.SetStringElement(3, 1, sConsentText);

         if (aConsentCode != null)
            aSegment.SetBinaryElement(4, 1, aConsentCode);

         // order reference for batch requests
         if (!string.IsNullOrEmpty(sOrderReference))
            aSegment.SetStringElement(5, 1, sOrderReference);
         
         return new FinOrder(aSegment, null);
      }
   };
}
