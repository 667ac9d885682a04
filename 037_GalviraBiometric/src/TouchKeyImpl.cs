using System;
using AppKit;

namespace Galvira.Biometric
{
    using Security;
    using Galvira.Mac;

    /// <summary>
    /// Reference implementation of Touch ID access on Apple platforms, which
    /// depends on Xamarin.Mac (and hoping that we don't have to drag in the whole of Xamarin.Forms!).
    /// This extends TouchKeyApple to include checks that the OS version on macOS >= 10.12.2.
    /// To adapt this, subclass TouchKeyApple, and implement IsValidOS(), GetTouchKeyQueryRecord()
    /// and InvokeOnMainThread().
    /// </summary>
    public class TouchKeyImpl : TouchKeyApple
    {
        /// <summary>
        /// Cached result of the OS version test; only meaningful once m_fHasTestedOSVersion is
        /// true.
        /// </summary>
        bool m_fIsValidOS;
        bool m_fHasTestedOSVersion;
    
        /// <summary>
        /// macOS Constructor.
        /// </summary>
        public TouchKeyImpl()
        {
        }

        /// <summary>
        /// Platform-specific method to invoke the given action on the main UI thread.
        /// </summary>
        /// <param name="aAction">Action.</param>
        protected override void InvokeOnMainThread(Action aAction)
        {
            // Completion callbacks from LocalAuthentication arrive off the UI thread, so handlers
            // are marshalled back here.
            NSApplication.SharedApplication.InvokeOnMainThread(aAction);
        }

        /// <summary>
        /// Platform-specific method to test whether the current OS is valid for Touch ID.
        /// </summary>
        /// <returns><c>true</c>, if OS is supports Touch ID, <c>false</c> otherwise.</returns>
        protected override bool IsValidOS()
        {
            // The version check runs at most once per instance; later calls return the cached
            // answer.
            if (!m_fHasTestedOSVersion)
            {
                m_fHasTestedOSVersion = true;
                // Touch ID support requires macOS 10.12.2 or later, so anything older reports no
                // biometrics.
                m_fIsValidOS = MacVersion.IsVersion(10, 12, 2);
            }
            return m_fIsValidOS;
        }

        /// <summary>
        /// Platform-specific method to create an appropriate keychain SecRecord for the given Touch ID key name.
        /// </summary>
        /// <returns>Platform-specific query record.</returns>
        /// <param name="sTouchKeyName">Touch ID key name to look for.</param>
        protected override SecRecord GetTouchKeyQueryRecord(String sTouchKeyName)
        {
            SecRecord aRecord = base.GetTouchKeyQueryRecord(sTouchKeyName);

            // Query must fail rather than show a keychain prompt; the biometric prompt has already
            // been shown by EvaluatePolicy.
            aRecord.AuthenticationUI = SecAuthenticationUI.Fail;

            return aRecord;
        }
    }
}
