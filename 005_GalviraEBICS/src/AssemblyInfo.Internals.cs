// The EBICS dialogs (Galvira.EBICS.Admin) call the library's Galvira.Txt, as they did when
// both were built together; the tests journal a spooler upload as EbicsFileSpooler.UploadOutbox does after the
// licence check (EbicsFileTransferResult.FileName, EbicsFileSpoolerJournalEntry's constructor are internal).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Galvira.EBICS.Admin")]
[assembly: InternalsVisibleTo("Galvira.Tests")]
