namespace Galvira.FinTS
{
   /// <summary>
   /// TanList is 1 and the rest number on from it.
   /// </summary>
   public enum FinTanProcType
   {
      Unknown        = 0,
      TanList        = 1,
      TanGenerator      ,
      ChipTan           ,
      MobileTan         ,
      PushTan           ,
      PhotoTan          ,
      BestSign          ,
   }


   public enum FinTanProcessStep
   {
      Undefined      =  0,
      Step1          =  1,
      Step2          =  2,
      Step3          =  3,
      Step4          =  4,
      /// <summary>
      /// Status is pinned to 28.
      /// </summary>
      Status         = 28
   }
}
