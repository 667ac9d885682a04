using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
   /// <summary>
   /// A class that describes a TAN process 2 challenge.
   /// </summary>
   public class FinChallengeInfo
   {
      /// <summary>
      /// Its length decides the prompt: null or empty uses the default, up to 4 characters is shown
      /// as an index, anything longer is shown verbatim.
      /// </summary>
      public  string             Challenge;              // challenge text
      public  SwiftDate          ChallengeExpiryDate;    // expiration date of the challenge, or null
      public  SwiftTime          ChallengeExpiryTime;    // expiration time of the challenge, or null
      public  string             ChallengeHHDUC;         // pmatrix/HHDUC encoded challenge, or null
      public  string             ChallengeHTML;          // HTML encoded challenge, or null
      public  FinByteBuffer      ChallengeBinary;        // implementation-specific binary challenge, or null
      public  byte[]             ChallengeMatrixCode;    // a QR code visualizing the challenge, or null

      /// <summary>
      /// Gets the appropriate text to prompt the user to enter a TAN.
      /// </summary>
      /// <param name="aTanProc">FinTanProcessParameters object that contains the call-back.</param>
      /// <returns>String containing the TAN prompt.</returns>
      public string GetChallengePrompt(FinTanProcessParameters aTanProc)
      {
         // The callback object is needed only for the default prompt, but it is required on every
         // call.
         if (aTanProc == null)
            throw new ArgumentNullException();

         string s;
         string sChallenge = this.Challenge;

         // no valid challenge; use default prompt
         if (string.IsNullOrEmpty(sChallenge))
            s = GetDefaultPrompt(aTanProc);

         // challenge is a full text
         else if (sChallenge.Length > 4)
            s = sChallenge;

         // short challenge is used as an index
         else
            s = Txt.Format("FinChallengeInfo_TanPromptIndex", sChallenge);

         return s;
      }

      /// <summary>
      /// Gets the appropriate text to prompt the user to enter a TAN.
      /// </summary>
      /// <param name="aTanProc">FinTanProcessParameters object that contains the call-back.</param>
      /// <returns>String containing the TAN prompt.</returns>
      public static string GetDefaultPrompt(FinTanProcessParameters aTanProc)
      {
         // Accepts null and then falls back to the ordinary TAN prompt.
         if (aTanProc != null && aTanProc.IsDecoupled)
            return Txt.Get("FinChallengeInfo_DecoupledPrompt");
         else
            return Txt.Get("FinChallengeInfo_TanPrompt");
      }
   };   
}
