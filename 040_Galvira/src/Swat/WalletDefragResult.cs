/*
 * Records the outcome of compacting one wallet, with its sizes before and after, and picks a
 * display message from these.
 */
using System;
using Galvira.Cloud;
using Galvira.SubFileSystem;

namespace Galvira.Swat
{
    /// <summary>
    /// Outcome of compacting one wallet. It starts as a failure, so a result that is never updated
    /// reports FileIoError.
    /// </summary>
    public sealed class WalletDefragResult
    {
        internal WalletDefragResult(WalletInfo aWalletInfo)
        {
            Wallet = aWalletInfo;
            Result = SubFileResult.FileIoError;
        }

        public WalletInfo Wallet { get; private set; }
        public SubFileResult Result { get; internal set; }
        public bool Success { get { return Result == SubFileResult.Success; } }

        public Int32 SizeBefore { get; internal set; }
        public Int32 SizeAfter { get; internal set; }

        public string ResultDisplayText
        {
            get
            {
                string sText;
                if (Success)
                {
                    // Success with equal sizes means nothing was gained, and a separate message
                    // reports that.
                    if (SizeBefore == SizeAfter)
                    {
                        sText = Txt.Get("WalletDefragResult_DefragVain");
                    }
                    else
                    {
                        // Integer division truncates, e.g. 5000 bytes before and 3000 after show
                        // as 4 and 2.
                        sText = Txt.Format("WalletDefragResult_DefragSucceeded", new Object[] {
                            SizeBefore / 1024, SizeAfter / 1024  /* Integer sizes in kb */ });
                    }
                }
                else
                {
                    // Failures, including the initial FileIoError of a result never updated, take
                    // their text from the wallet for the result code.
                    sText = Wallet.GetErrorMessage(Result);
                }
                return sText;
            }
        }
    };

}
