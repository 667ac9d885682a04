/*
 * Base contract that lets the reader fill and the writer emit any QIF record.
 */
namespace Galvira.Qif
{
   public abstract class QifDataItem
   {
      internal abstract void
      WriteFields(QifWriter aWriter);
      internal abstract bool
      SetField(QifReader aReader, char chFieldLetter, string sFieldValue);	
   }
}
