namespace Galvira.FinTS
{
   /// <summary>
   /// Default means the request has not yet been set.
   /// </summary>
   public enum FinContactSCA
   {
      /// <summary>
      /// Request not initiallized.
      /// </summary>
      Default,
      /// <summary>
      /// SCA required.
      /// </summary>
      RequestSCA,
      /// <summary>
      /// No SCA required.
      /// </summary>
      NoSCA
   }
}
