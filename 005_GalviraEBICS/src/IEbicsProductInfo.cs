namespace Galvira.EBICS
{
   /// <summary>
   /// Product identification supplied by the host application.
   /// </summary>
   public interface IEbicsProductInfo
   {
      /// <summary>
      /// Gets the name of the product.
      /// </summary>
      string ProductName { get; }

      /// <summary>
      /// Gets the product language.
      /// </summary>
      string ProductLanguage { get; }

   }
}
