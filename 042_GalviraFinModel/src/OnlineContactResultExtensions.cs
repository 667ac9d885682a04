/*
 * Sorts contact results into those after which work goes on and those that end the connection.
 */
namespace Galvira.FinModel
{
    public static class OnlineContactResultExtensions
    {
        public static bool  ShallContinue(this OnlineContactResult nResult)
        {
            return (nResult == OnlineContactResult.NotSupportedContinue
                    || nResult == OnlineContactResult.SuccessContinue
                    || nResult == OnlineContactResult.ErrorContinue
                    || nResult == OnlineContactResult.CancelContinue);
        }

        public static bool  ShallDisconnect(this OnlineContactResult nResult)
        {
            // Results named in neither method return false from both.
            return (nResult == OnlineContactResult.ErrorDisconnect
                    || nResult == OnlineContactResult.CancelDisconnect
                    || nResult == OnlineContactResult.CancelScript);
        }
    }
}
