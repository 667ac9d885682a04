namespace Galvira.Sepa
{
    /// <summary>ISO 20022 SEPA: Status Code.</summary>
    public enum SepaStatusCode
    {
        /// <summary>RCVD: Received: Payment initiation has been received by the receiving agent.</summary>
        Received = 1,

        /// <summary>PDNG: Pending: Payment initiation is pending.</summary>
        /// <remarks>Further checks and status update will be performed.</remarks>
        Pending = 2,

        /// <summary>PART: Partially Accepted: A number of transactions have been accepted,whereas another number of transactions have not yet achieved 'accepted' status.</summary>
        PartiallyAccepted = 3,

        /// <summary>ACTC: AcceptedTechnicalValidation: Authentication and syntactical and semantical validation are successful.</summary>
        AcceptedTechnicalValidation = 4,

        /// <summary>ACCP: AcceptedCustomerProfile: Preceding check of technical validation was successful. Customer profile check was also successful.</summary>
        AcceptedCustomerProfile = 5,

        /// <summary>ACWC: AcceptedWithChange: Instruction is accepted but a change will be made, such as date or remittance not sent.</summary>
        AcceptedWithChange = 6,

        /// <summary>ACSP: AcceptedSettlementInProcess: All preceding checks malformed 'accepted' status code are successfully completed. The instruction is now ready for settlement.</summary>
        AcceptedSettlementInProcess = 7,

        /// <summary>ACSC: Accepted Settlement Completed Credit Account: Settlement on the creditor's account has been completed.</summary>
        AcceptedSettlementCompletedCreditorAccount = 8,

        /// <summary>ACSC: AcceptedSettlementCompletedDebitorAccount: Settlement on the debtor's account has been completed.</summary>
        AcceptedSettlementCompletedDebitorAccount = 9,

        /// <summary>RJCT: Rejected: Payment initiation has been rejected.</summary>
        Rejected = 10,

        /// <summary>
        /// Unknown is negative, so it stays apart from the values from 1 to 10.
        /// </summary>
        Unknown = -1,
    }
}
