namespace Galvira.FinModel;

public enum AcctChoiceType
{
    None,
    Acct,       // any reference to an Acct;        Choice holds a ModelArrayIndex, Data is null
    AcctSet,    // a specific set of Acct objects;  Choice holds a ModelArrayIndex, Data holds the array
    AcctGroup,  // an AcctGroup;                    Choice holds a ModelArrayIndex, Data is null
    /// <summary>
    /// AllAccts is the only kind that needs no collection index.
    /// </summary>
    AllAccts,   // the entire set of Acct objects;  Choice holds no collection index
}
