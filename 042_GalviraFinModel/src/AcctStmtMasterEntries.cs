/*
 * Holds the entries of one statement and remembers that statement. When entries are loaded from
 * binary data, each one is built with the statement's account, so the statement passed in is
 * needed at load time.
 */
namespace Galvira.FinModel
{
   internal sealed class AcctStmtMasterEntries : ModelCollection
   {
      #region Construction

      internal AcctStmtMasterEntries(Model aModel, AcctStmt aStmt) : base(aModel, null)
      {
         m_aStmt = aStmt;
      }

      #endregion
      #region Non-Public Members

      private AcctStmt m_aStmt;

      #endregion
      #region ModelCollection Members

      protected override ModelObject OnLoadObject(PersistBinData aBinData)
      {
         return new AcctStmtEntry(Model, m_aStmt.Acct, aBinData);
      }

      #endregion
      #region Public Members

      #endregion
      #region Internal Members

      internal AcctStmt Stmt
      {
         get { return m_aStmt; }
      }

      #endregion
   }
}
