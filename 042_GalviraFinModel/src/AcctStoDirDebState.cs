namespace Galvira.FinModel;

public enum AcctStoDirDebState
{
    /// <summary>
    /// Null is 0 for a direct-debit state that has not been set.
    /// </summary>
    Null,

    New,            // new AcctSto has been created (in ModelTool or in ModelSetupEngine),
    Used,           // it's information is up-to-date with last statement synchronization (filed in ModelSetupEngine),
    Declined,       // it's thinned out from ModelTool UI list after statement synchronization.
    Revoked,        // remittee has revoked permission for direct debit.
}
