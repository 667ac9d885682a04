/*
 * Three public string constants, each holding its own field name as its value.
 */
namespace Galvira.FinModel {
   public static class SepaLocalInstrumentCode {
      public const string CORE = "CORE";
      public const string B2B  = "B2B";
      public const string INST = "INST";
   }
}
