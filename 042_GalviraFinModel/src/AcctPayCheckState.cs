namespace Galvira.FinModel;

public enum AcctPayCheckState
{
    /// <summary>
    /// Null is 0, meaning no pay check state has been set.
    /// </summary>
    Null,

    /// <summary>
    /// Each Outbox state has a Sent and an Error outcome; Error states keep the pay check
    /// retryable.
    /// </summary>
    OutboxSignature,            // User has signed the paycheck.           --> Send paycheck signature to FMS user admin
    OutboxSignatureSent,        // Sending has completed with result code "SUCCESS".
    OutboxSignatureError,       // Sending has errored.                    --> Keep paycheck (re)tryable,

    OutboxCancellation,         // User sets paycheck state to cancelled (when changing master data w/ launchpad) --> Send "Cancel" request to FMS user admin

    OutboxCancellationSent,     // Sending has completed with result code "SUCCESS". --> Clear paycheck
    OutboxCancellationError,    // Sending has errored.                              --> Keep paycheck (re)tryable, don't clear because paycheck has become incompatible to server

    SignatureDone,              // FMS user admin has acknowledged the paycheck signature.
}
