using System;

namespace Galvira.Biometric
{
	using Security;
    using Foundation;
    using LocalAuthentication;

    /// <summary>
    /// Implements Touch ID access on Apple platforms, which depends on Xamarin.iOS (and hoping
    /// that we don't have to drag in the whole of Xamarin.Forms!). To adapt this, subclass
    /// TouchKeyApple, and implement IsValidOS(), GetTouchKeyQueryRecord() and InvokeOnMainThread().
    /// </summary>
    public abstract class TouchKeyApple : ITouchKey
    {
        const string ERROR_TOUCHID = "Touch-ID Fehler";
        const string ERROR_FACEID = "Face-ID Fehler";
        const string ERROR = "Fehler";
        const string ERROR_TOUCHKEY = "Schlüssel nicht im Schlüsselbund";
        const string NAME_FACEUNLOCK = "Face ID";
        const string NAME_TOUCHUNLOCK = "Touch ID";

		/// <summary>
		/// Non-null only while an EvaluatePolicy call is in flight; it doubles as the busy flag for
		/// RetrieveTouchKey.
		/// </summary>
		LAContext m_aLAContext;             // handling of Touch ID with Apple
        /// <summary>
        /// Never set in the shown code, so the biometrics-only policy is always used.
        /// </summary>
        bool m_fFakeTouchID;                // when macOS/Linux/Simulator don't have Touch ID, call it what we need
        BiometricType m_aBiometricType;

        /// <summary>
        /// Platform-specific method to invoke the given action on the main UI thread.
        /// </summary>
        /// <param name="aAction">Action.</param>
        protected abstract void InvokeOnMainThread(Action aAction);

        /// <summary>
        /// Platform-neutral constructor.
        /// </summary>
        public TouchKeyApple()
		{
		}

        /// <summary>
        /// Indicates whether Touch ID or Face ID is available to access the Touch key (thumbprint) API.
        /// </summary>
        /// <returns><c>true</c>, if Touch key unlocking is available, <c>false</c> otherwise.</returns>
        public virtual bool HasBiometricAvailable()
        {
            if (!IsValidOS())
            {
                return false;
            }

            // An evaluation in progress implies biometrics were available when it started, so skip
            // re-checking.
            if (m_aLAContext != null)
            {
                return true;
            }

            using (var aContext = new LAContext())
            {
                NSError aError;
                bool fAvailable = aContext.CanEvaluatePolicy(_GetPolicyType(), out aError);
                // BiometryType is read only after CanEvaluatePolicy, and only where the OS offers it;
                // otherwise Touch ID is assumed.
                m_aBiometricType = !fAvailable ? BiometricType.None :
                    (aContext.RespondsToSelector(new ObjCRuntime.Selector("biometryType")) &&
                     aContext.BiometryType == LABiometryType.FaceId) ? BiometricType.FaceID : BiometricType.TouchID;
                return fAvailable;
            }
        }

        /// <summary>
        /// Store a Touch Key (fingerprint) in the system's secure storage.
        /// </summary>
        /// <returns><c>true</c>, if Touch key was stored, <c>false</c> otherwise.</returns>
        /// <param name="sTouchKeyName">Touch ID key name to look for.</param>
        public bool StoreTouchKey(String sTouchKeyName, Byte[] vbTouchKey)
		{
            // Stored as the UTF-8-free base64 text of the bytes; _RetrieveTouchKey reverses this
            // with FromBase64String, so both must change together.
            NSData aTouchKeyData = NSData.FromString(Convert.ToBase64String(vbTouchKey));
            SecRecord aRecord = GetTouchKeyQueryRecord(sTouchKeyName);
            SecStatusCode aStatus;

            // Adding an existing item fails with a duplicate status, so an existing key is updated
            // in place instead.
            if (TouchKey.HaveTouchKey(sTouchKeyName))
            {
                SecRecord aNewRecord = new SecRecord();
                aNewRecord.ValueData = aTouchKeyData;
                aStatus = SecKeyChain.Update(aRecord, aNewRecord);
            }
            else
            {
                // Accessibility is set only on creation; an update keeps the original setting. The
                // item vanishes if the device passcode is removed.
                aRecord.Accessible = SecAccessible.WhenPasscodeSetThisDeviceOnly;
                aRecord.ValueData = aTouchKeyData;
                aStatus = SecKeyChain.Add(aRecord);
            }

            return aStatus == SecStatusCode.Success;
        }

        /// <summary>
        /// Retrieve a Touch Key (fingerprint) from the system's secure storage.
        /// </summary>
        /// <returns><c>true</c>, if retrieval started, <c>false</c> otherwise.</returns>
        /// <param name="sTouchKeyName">Touch ID key name to look for.</param>
        /// <param name="sPrompt">Prompt to display while waiting for Touch ID unlocking.</param>
        /// <param name="fnSuccessHandler">Handler to invoke when the key is successfully retrieved.</param>
        /// <param name="fnFailureHandler">Handler to invoke when the key cannot be retrieved.</param>
        public bool RetrieveTouchKey(String sTouchKeyName, String sPrompt, TouchKeySuccessHandler fnSuccessHandler, TouchKeyFailureHandler fnFailureHandler)
        {
            // Returns false without calling either handler, so callers must treat false as
            // "nothing will be reported".
            if (!HasBiometricAvailable() || !HaveTouchKey(sTouchKeyName))
            {
                return false;
            }

            // Only one evaluation at a time; a second request while one is pending is refused
            // rather than queued.
            if (m_aLAContext != null)
            {
                return false;
            }

            m_aLAContext = new LAContext();
            // An empty fallback title hides the "Enter Password" button so the app can ask for its
            // own password instead.
            m_aLAContext.LocalizedFallbackTitle = "";      // disable button, app can handle user password
            m_aLAContext.EvaluatePolicy(_GetPolicyType(), sPrompt,
                delegate (bool fSuccess, NSError aError)
                {
                    InvokeOnMainThread(() =>
                    {
                        if (fSuccess)
                        {
                            Byte[] vbTouchKey = _RetrieveTouchKey(sTouchKeyName);
                            if (vbTouchKey != null)
                            {
                                fnSuccessHandler(vbTouchKey);
                            }
                            else
                            {
                                fnFailureHandler(ERROR_TOUCHKEY);
                            }
                        }
                        else
                        {
                            // When the user or the system cancels, or the user chooses the fallback,
                            // we should not display an error or offer a retry. Here we call the failure
                            // handler with a NULL error so the app should move on to requestng the password.

                            if (aError.Domain == LAContext.ErrorDomain)
                            {
                                // Error codes are only interpreted as LAStatus when the domain is
                                // LocalAuthentication.
                                LAStatus aErrorStatus = (LAStatus)(long)aError.Code;
                                if (aErrorStatus == LAStatus.UserCancel ||
                                    aErrorStatus == LAStatus.UserFallback ||
                                    aErrorStatus == LAStatus.SystemCancel)
                                {
                                    // A null message tells the caller to go straight to password
                                    // entry without showing an error or retry. The context is
                                    // released here because of the early return.
                                    fnFailureHandler(null);
                                    m_aLAContext.Dispose();
                                    m_aLAContext = null;
                                    return;
                                }
                            }

                            // Take every bit of failure information we can get.

                            String sFailureMessage = String.Empty;
                            // Each available localized part goes on its own line, so the message
                            // starts with a newline, e.g. "\nDescription\nReason".
                            if (!String.IsNullOrEmpty(aError.LocalizedDescription))
                            {
                                sFailureMessage += "\n" + aError.LocalizedDescription;
                            }
                            if (!String.IsNullOrEmpty(aError.LocalizedFailureReason))
                            {
                                sFailureMessage += "\n" + aError.LocalizedFailureReason;
                            }
                            if (aError.LocalizedRecoveryOptions != null)
                            {
                                foreach (String sRecoveryOption in aError.LocalizedRecoveryOptions)
                                {
                                    if (!String.IsNullOrEmpty(sRecoveryOption))
                                    {
                                        sFailureMessage += "\n" + sRecoveryOption;
                                    }
                                }
                            }
                            if (!String.IsNullOrEmpty(aError.LocalizedRecoverySuggestion))
                            {
                                sFailureMessage += "\n" + aError.LocalizedRecoverySuggestion;
                            }
                            // If no localized text was provided, fall back to the raw error
                            // description.
                            if (String.IsNullOrWhiteSpace(sFailureMessage))
                            {
                                sFailureMessage = aError.Description;
                            }

                            String sMessageBase;
                            switch (m_aBiometricType)
                            {
                                case BiometricType.TouchID:
                                    sMessageBase = ERROR_TOUCHID;
                                    break;
                                
                                case BiometricType.FaceID:
                                    sMessageBase = ERROR_FACEID;
                                    break;
                                
                                default:
                                    sMessageBase = ERROR;
                                    break;
                            }

                            // Final message is the German heading followed by the details, e.g.
                            // "Touch-ID Fehler\n\n..." with a blank second line from the leading
                            // newline.
                            sMessageBase += "\n" + sFailureMessage;
                            fnFailureHandler(sMessageBase);
                        }

                        // Release on every path that reaches here, so a new retrieval can start.
                        m_aLAContext.Dispose();
                        m_aLAContext = null;
                    });
                }
            );

            // True means exactly one handler will later be called on the main thread.
            return true;
        }

        /// <summary>
        /// Gets the biometric hardware that is available. This will either be TouchID, FaceID, or None.
        /// </summary>
        /// <value>The type of the biometric.</value>
        public BiometricType BiometricType
        {
            get 
            {
                // Calls HasBiometricAvailable first so m_aBiometricType is populated before it is
                // read.
                if (!HasBiometricAvailable())
                {
                    return BiometricType.None;
                }

                return m_aBiometricType;
            }
        }

        /// <summary>
        /// Gets the friendly name for the biometric security provider.
        /// </summary>
        /// <value>The name of the biometric.</value>
        public String BiometricName
        {
            get 
            {
                // Reads the cached type without refreshing it, so this returns null until
                // availability has been checked.
                switch (m_aBiometricType)
                {
                    case BiometricType.TouchID:
                        return NAME_TOUCHUNLOCK;

                    case BiometricType.FaceID:
                        return NAME_FACEUNLOCK;
                }

                return null;
            }
        }

        /// <summary>
        /// Erase a Touch Key (fingerprint) from the system's secure storage.
        /// </summary>
        /// <param name="sTouchKeyName">Touch ID key name to look for.</param>
        public void EraseTouchKey(String sTouchKeyName)
        {
            SecKeyChain.Remove(GetTouchKeyQueryRecord(sTouchKeyName));
        }

        /// <summary>
        /// Determines whether we have a Touch Key (fingerprint) stored in the system's secure storage.
        /// </summary>
        /// <returns><c>true</c> if we have a Touch key, <c>false</c> otherwise.</returns>
        /// <param name="sTouchKeyName">Touch ID key name to look for.</param>
        public bool HaveTouchKey(String sTouchKeyName)
        {
            SecStatusCode aStatus;
            // Both a record and Success are required; with AuthenticationUI Fail a protected item
            // may not count as present.
            return SecKeyChain.QueryAsRecord(GetTouchKeyQueryRecord(sTouchKeyName), out aStatus) != null && aStatus == SecStatusCode.Success;
        }

        /// <summary>
        /// Platform-specific method to create an appropriate keychain SecRecord for the given Touch ID key name.
        /// </summary>
        /// <returns>Platform-specific query record.</returns>
        /// <param name="sTouchKeyName">Touch ID key name to look for.</param>
        protected virtual SecRecord GetTouchKeyQueryRecord(String sTouchKeyName)
        {
            // One generic-password item per key name under a fixed service; name and service
            // together identify the item.
            return new SecRecord(SecKind.GenericPassword)
            {
                Service = "com.galvira.TouchKey",
                Account = sTouchKeyName,
                AuthenticationUI = SecAuthenticationUI.Fail,
            };
        }

        /// <summary>
        /// Platform-specific method to test whether the current OS is valid for Touch ID.
        /// </summary>
        /// <returns><c>true</c>, if OS is supports Touch ID, <c>false</c> otherwise.</returns>
        protected virtual bool IsValidOS()
        {
            return true;
        }

        /// <summary>
        /// Retrieves the thumbprint-locked Touch key from the system's secure storage.
        /// </summary>
        /// <returns>The Touch key, or null if it's not currently available.</returns>
        /// <param name="sTouchKeyName">Touch key name.</param>
        byte[] _RetrieveTouchKey(String sTouchKeyName)
        {
            SecRecord aTouchIdRecord = GetTouchKeyQueryRecord(sTouchKeyName);
            SecStatusCode aStatus;
            Byte[] vbTouchKey = null;

            try
            {
                // Any failure here (missing record, null data, bad base64) lands in the catch and
                // yields null.
                vbTouchKey = Convert.FromBase64String(SecKeyChain.QueryAsRecord(aTouchIdRecord, out aStatus).ValueData.ToString());
            }
            catch
            {
                // Only remove it on exception, so we can handle cancel with retry button
                SecKeyChain.Remove(aTouchIdRecord);
            }

            return vbTouchKey;
        }

        /// <summary>
        /// Retrieves the appropriate evaluation policy based on whether we're fake-enabling Touch ID.
        /// </summary>
        /// <returns>LA evaluation policy.</returns>
        LAPolicy _GetPolicyType()
        {
            // Biometrics-only normally; the owner-authentication policy would also accept the
            // device password.
            if (!m_fFakeTouchID)
            {
                return LAPolicy.DeviceOwnerAuthenticationWithBiometrics;
            }

            return LAPolicy.DeviceOwnerAuthentication;
        }
    }
}
