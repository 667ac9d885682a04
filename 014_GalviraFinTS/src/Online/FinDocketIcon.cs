namespace Galvira.FinTS.Online;

/// <summary>
/// Specifies an icon used in a docket.
/// </summary>
public enum FinDocketIcon
{
    /// <summary>
    /// Non-step icons sort below zero; severity rises from Success upward.
    /// </summary>
    None = -2,
    SendRecv = -1,
    Success = 0,
    Info = 1,
    Error = 2,
    Fatal = 3,
}
