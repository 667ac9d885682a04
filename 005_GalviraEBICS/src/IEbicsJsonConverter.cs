using Galvira.Json;

namespace Galvira.EBICS
{
   /// <summary>
   /// Two-way mapping between an object's properties and JSON. ToJson fills the given object and
   /// returns it, which allows calls to be chained.
   /// </summary>
   public interface IEbicsJsonConverter
   {
      /// <summary>
      /// Copies the object properties to JSON.
      /// </summary>
      /// <param name="jsonObject">The json object.</param>
      JsonObject ToJson(JsonObject jsonObject);

      /// <summary>
      /// Copies the JSON properties to object.
      /// </summary>
      /// <param name="jsonObject">The json object.</param>
      void FromJson(JsonObject jsonObject);

   }
}
