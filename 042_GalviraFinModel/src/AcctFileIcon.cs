using Galvira.FinModel;
namespace Galvira.FinModel
{
    /// <summary>
    /// Identifiziert die Icons für Kontodokumente
    /// </summary>
    public enum AcctFileIcon
    {
        /// <summary>
        /// Icons for account documents, from requested through loaded and acknowledged to
        /// discarded.
        /// </summary>
        DocumentRequest,            // Dokument angefordert und noch nicht geladen
        DocumentRequestFailed,      // fehlgeschlagener Dokumentabruf
        Document,                   // regulärer Dokument(abruf)
        DocumentAcknowledged,       // Dokument vom Benutzer zur Kenntnis genommen
        DocumentDiscarded,          // Dokument wurde gelöscht/verworfen
    }

}
