using System;
using System.Collections.Generic;
using System.Diagnostics;

using Galvira.AppBase;
using Galvira.FinTS;

namespace Galvira.FinModel
{
    /// <summary>
    /// Holds a List of IOnlineScriptCallback instances.
    /// </summary>
    /// <remarks>
    /// This is an implementation class for OnlineScript.
    /// It forwards every callback to all registered callbacks, and an exception in one
    /// callback is reported without stopping the others.
    /// </remarks>
    public class OnlineScriptCallbacks : IOnlineScriptCallback
    {
        /// <summary>
        /// Always null, since this composite is not itself a plug-in; the per-callback DisplayName
        /// is what goes into error messages.
        /// </summary>
        public string DisplayName
        {
            get { return null; }
        }

        /// <summary>
        /// At most one callback per concrete type is kept, so registering the same kind of plug-in
        /// twice replaces the earlier instance instead of running it twice.
        /// </summary>
        public void Add(IOnlineScriptCallback aCallback)
        {
            // Remove any previous callbacks of the same concrete type.
            this.RemoveAll(aCallback.GetType());

            m_vCallbacks.Add(aCallback);
        }

        /// <summary>
        /// Matches the exact runtime type only; instances of subclasses of aCallbackClassType stay
        /// registered.
        /// </summary>
        public void RemoveAll(Type aCallbackClassType)
        {
            m_vCallbacks.RemoveAll(aCallback => aCallback.GetType() == aCallbackClassType);
        }

        /// <summary>
        /// Each callback runs in its own try block, so an exception in one plug-in is shown to the
        /// user and traced, and the remaining callbacks still run.
        /// </summary>
        public void AfterSynchroniseContact(OnlineScript aRunningScript, OnlineContact aContact, Acct[] vSyncAccts)
        {
            foreach (var kCallback in m_vCallbacks)
            {
                try
                {
                    kCallback.AfterSynchroniseContact(aRunningScript, aContact, vSyncAccts);
                }
                catch (Exception aException)
                {
                    // Output this as notification to our user but continue with the other callbacks.
                    aRunningScript.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScriptCallbacks_PluginException", kCallback.DisplayName));
                    aRunningScript.TraceAppendLine(TraceLevel.Error, "AfterSynchroniseContact callback Exception");
                    aRunningScript.TraceAppendLine(TraceLevel.Error, aException.ToString());
                }
            }
        }

        /// <summary>
        /// Same isolation as above: a failing plug-in produces a docket error and a trace entry,
        /// then the loop continues.
        /// </summary>
        public void AfterDownloadStatement(OnlineScript aRunningScript, Acct aAcct, DateTime tFromDate)
        {
            foreach (var kCallback in m_vCallbacks)
            {
                try
                {
                    kCallback.AfterDownloadStatement(aRunningScript, aAcct, tFromDate);
                }
                catch (Exception aException)
                {
                    // Output this as notification to our user but continue with the other callbacks.
                    aRunningScript.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScriptCallbacks_PluginException", kCallback.DisplayName));
                    aRunningScript.TraceAppendLine(TraceLevel.Error, "AfterDownloadStatement callback Exception");
                    aRunningScript.TraceAppendLine(TraceLevel.Error, aException.ToString());
                }
            }
        }

        /// <summary>
        /// Called per account, so a plug-in that throws here is reported once for each account it
        /// fails on.
        /// </summary>
        public void AfterSendReceiveAcct(OnlineScript aRunningScript, Acct aAcct, OnlineSendReceiveFlags nFlags)
        {
            foreach (var kCallback in m_vCallbacks)
            {
                try
                {
                    kCallback.AfterSendReceiveAcct(aRunningScript, aAcct, nFlags);
                }
                catch (Exception aException)
                {
                    // Output this as notification to our user but continue with the other callbacks.
                    aRunningScript.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScriptCallbacks_PluginException", kCallback.DisplayName));
                    aRunningScript.TraceAppendLine(TraceLevel.Error, "AfterSendReceiveAcct callback Exception");
                    aRunningScript.TraceAppendLine(TraceLevel.Error, aException.ToString());
                }
            }
        }

        /// <summary>
        /// Called once per send/receive run with the whole account array, after the per-account
        /// notifications.
        /// </summary>
        public void AfterSendReceive(OnlineScript aRunningScript, Acct[] vAccts, OnlineSendReceiveFlags nFlags)
        {
            foreach (var kCallback in m_vCallbacks)
            {
                try
                {
                    kCallback.AfterSendReceive(aRunningScript, vAccts, nFlags);
                }
                catch (Exception aException)
                {
                    // Output this as notification to our user but continue with the other callbacks.
                    aRunningScript.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScriptCallbacks_PluginException", kCallback.DisplayName));
                    aRunningScript.TraceAppendLine(TraceLevel.Error, "AfterSendReceive callback Exception");
                    aRunningScript.TraceAppendLine(TraceLevel.Error, aException.ToString());
                }
            }
        }

        /// <summary>
        /// Called once per order that was actually sent; exceptions are reported and do not stop
        /// sending.
        /// </summary>
        public void AfterSendOrder(OnlineScript aRunningScript, OnlineContact aContact, OutboxOrder aOrder)
        {
            foreach (var kCallback in m_vCallbacks)
            {
                try
                {
                    kCallback.AfterSendOrder(aRunningScript, aContact, aOrder);
                }
                catch (Exception aException)
                {
                    // Output this as notification to our user but continue with the other callbacks.
                    aRunningScript.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScriptCallbacks_PluginException", kCallback.DisplayName));
                    aRunningScript.TraceAppendLine(TraceLevel.Error, "AfterSendOrder callback Exception");
                    aRunningScript.TraceAppendLine(TraceLevel.Error, aException.ToString());
                }
            }
        }

        /// <summary>
        /// Receives only the orders that were sent, which may be an empty array when nothing went
        /// out.
        /// </summary>
        public void AfterSendOrders(OnlineScript aRunningScript, OutboxOrder[] vOrders)
        {
            foreach (var callback in m_vCallbacks)
            {
                try
                {
                    callback.AfterSendOrders(aRunningScript, vOrders);
                }
                catch (Exception aException)
                {
                    // Output this as notification to our user but continue with the other callbacks.
                    aRunningScript.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScriptCallbacks_PluginException", callback.DisplayName));
                    aRunningScript.TraceAppendLine(TraceLevel.Error, "AfterSendOrders callback Exception");
                    aRunningScript.TraceAppendLine(TraceLevel.Error, aException.ToString());
                }
            }
        }

        // Data

        private List<IOnlineScriptCallback> m_vCallbacks = new List<IOnlineScriptCallback>();
    }
}
