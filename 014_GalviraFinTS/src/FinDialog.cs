using System;
using System.Diagnostics; // TraceSwitch might be enabled in Release build
using System.Globalization;
using System.Text;
using System.Xml;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    /// <summary>
    /// Manage a FinTS conversation or "dialog" between a client and a bank
    /// server.
    /// </summary>
    public class FinDialog : FinPersist, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Constructing a FinDialog does no synchronous communication, but if
        /// used asynchronously this construction would be the first thing to
        /// do.
        /// </summary>
        public FinDialog()
        {
            m_nState = FinDialogState.Null;
        }

        /// <summary>
        /// Most of the time this is how we want to construct a FinDialog.
        /// </summary>
        /// <param name="aContact">
        /// FinContact describes communication partner and user credentials.
        /// </param>
        public FinDialog(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            m_aContact = aContact;
            // Is set from the Contact but the client can change it during the
            // conversation.
            string sLanguage = m_aContact["DefaultLanguage"];
            // A missing or unparseable language gives 0; a missing timeout gives 60000 ms.
            m_nLanguage = (FinLanguage)FinUtil.TryParseInt32(sLanguage, 0);
            string sResponseTimeout = m_aContact["DefaultResponseTimeout"];
            m_nResponseTimeout = FinUtil.TryParseInt32(sResponseTimeout, 60000);
            m_nState = FinDialogState.Idle;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Normal .NET dispose idiom.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Implements .NET dispose idiom.
        /// </summary>
        /// <param name="fDisposing">
        /// True if called from the Dispose method.
        /// </param>
        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                // CancelDialog throws on a disposed dialog, so it is only called when not yet
                // Null; this lets Dispose run more than once.
                if (m_nState != FinDialogState.Null)
                {
                    CancelDialog();
                }

                // We do not own these instances, just releasing client's refs
                m_aContact = null;
                m_aCommService = null;
                m_aCommFilter = null;

                m_sDialogID = null;
                m_sCustID = null;

                // TAN process description:
                m_aTanProc = null;

                // We own this instance.
                m_aBankNotices = null;

                // Contains the accumulated trace text:
                m_sbTrace = null;

                // Contains secret user key:
                m_aAuthKey = null;
                m_sPin = null;

                // Null is the disposed state; later calls throw ObjectDisposedException.
                m_nState = FinDialogState.Null;
            }
        }

        #endregion

        #region Product registration

        /// <summary>
        /// This static property is used in HKVVB if the contact does not
        /// provide its own value.
        /// </summary>
        public static string ProductRegisterNo
        {
            get { return g_sProductRegisterNo; }
            set
            {
                // After trimming the number must have 1 to 25 characters.
                string s = FinUtil.Trim(value);
                if (s == null)
                    throw new ArgumentNullException();
                if (s.Length == 0 || s.Length > 25)
                    throw new ArgumentException();
                g_sProductRegisterNo = s;
            }
        }

        /// <summary>
        /// This static property is used in HKVVB if the contact does not
        /// provide its own value.
        /// </summary>
        public static string ProductVersion
        {
            get { return g_sProductVersion; }
            set
            {
                string s = FinUtil.Trim(value);
                if (s == null)
                    throw new ArgumentNullException();
                // After trimming the version must have 1 to 5 characters.
                int nLength = s.Length;
                if (nLength == 0 || nLength > 5)
                    throw new ArgumentException();
                g_sProductVersion = s;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the associated FinContact instance.
        /// </summary>
        public FinContact Contact => m_aContact;

        /// <summary>
        /// Implements a connection or communication service. If the client
        /// does not set this to a service, the contact creates one.
        /// </summary>
        public IFinCommService CommService
        {
            get
            {
                // Created on first use from the contact, so a dialog without a contact cannot
                // create one.
                if (m_aCommService == null)
                    m_aCommService 
                        = m_aContact.CreateCommService();
                return m_aCommService;
            }
            set
            {
                m_aCommService = value;
            }
        }

        /// <summary>
        /// Applies the the filter to all communication if there is one.
        /// </summary>
        public IFinFilter CommFilter
        {
            get
            {
                if (m_aCommFilter == null)
                    m_aCommFilter 
                        = m_aContact.CreateFilter();
                return m_aCommFilter;
            }
            set
            {
                m_aCommFilter = value;
            }
        }

        /// <summary>
        /// Returns ID if dialog is initialized.
        /// </summary>
        public string DialogID => m_sDialogID;

        /// <summary>
        /// Returns dialog type if dialog is initialized.
        /// </summary>
        public FinDialogType DialogType => m_nDialogType;

        /// <summary>
        /// Returns dialog type param if dialog is initialized.
        /// </summary>
        public string DialogTypeParam => m_sDialogTypeParam;

        /// <summary>
        /// Gets a code describing the current stage in the FinTS protocol.
        /// </summary>
        public FinDialogState State => m_nState;

        /// <summary>
        /// Gets the customer identifier associated with this dialog. Is null
        /// until this dialog has been initialized.
        /// </summary>
        public string CustID => m_sCustID;

        /// <summary>
        /// Determines the encryption mode of the dialog. This is RAH/RDH
        /// specific, and otherwise returns FinEncryption.None.
        /// </summary>
        public FinEncryption Encryption
        {
            get
            {
                // None also marks "not yet determined", so an unsigned dialog recomputes on every
                // read.
                if (m_nEncryption == FinEncryption.None)
                    m_nEncryption = _DetermineEncryption();
                return m_nEncryption;
            }
        }

        #region PIN/TAN-Spezifisches

        /// <summary>
        /// Only available if the FinContact does not provide a SecurityMedia.
        /// </summary>
        public FinTanProcessParameters TanProcess
        {
            get
            {
                if (m_aTanProc == null)
                    m_aTanProc = _DetermineTanProc();
                return m_aTanProc;
            }
        }

        /// <summary>
        /// True if PIN/TAN is used.
        /// </summary>
        /// <returns>
        /// FALSE if RAH or RDH is used.
        /// </returns>
        public bool IsPinTan => m_aContact.IsPinTan;

        /// <summary>
        /// The security function used in this dialog.
        /// </summary>
        public int SecurityFunction => m_nSecurityFunction;

        #endregion

        #region System Settings Management

        /// <summary>
        /// Set the wanted language. This should be set before the InitDialog
        /// is executed, because the bank answers all status and error messages
        /// in the language given in the initialising message.
        /// </summary>
        public FinLanguage Language
        {
            get { return m_nLanguage; }
            set { m_nLanguage = value; }
        }

        /// <summary>
        /// Set the wanted time-out. This defaults to 60 seconds.
        /// </summary>
        public int ResponseTimeout
        {
            get
            {
                return m_nResponseTimeout;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                m_nResponseTimeout = value;
            }
        }

        /// <summary>
        /// Gets the message number of the most recently sent message.
        /// </summary>
        public int MsgNo => m_nMsgNo;

        #endregion

        #region Bank Notices

        /// <summary>
        /// Gets the accumulated bank notices.
        /// </summary>
        public FinSegments BankNotices => m_aBankNotices;

        #endregion

        #region Getting performance info for the last dialog

        /// <summary>
        /// This just delivers some interesting info from the last
        /// execution of the dialog.
        /// </summary>
        public void GetPerformanceInfo(out int nSetup, out int nResponse, out int nProcess)
        {
            // TickCount values are subtracted as int, which wraps, so a difference stays right
            // across a TickCount overflow: called 950 and sent 1000 give a setup of 50 ms. Stamps
            // not set since the last call stay 0, for example when TermDialog sends nothing.
            nSetup = m_nSentTickCount 
                   - m_nCalledTickCount;
            nResponse = m_nReceivedTickCount 
                      - m_nSentTickCount;
            nProcess = m_nReturnedTickCount 
                     - m_nReceivedTickCount;
        }

        #endregion

        #endregion

        #region Dialog management methods

        /// <summary>
        /// This method starts a dialog and must be called first.
        /// </summary>
        /// <param name="nDialogType">
        /// </param>
        /// <param name="sCustID">
        /// The customer-ID. Keep in mind that the customer system ID is no
        /// customer-ID, this must not be confused.
        /// </param>
        /// <param name="sPin">
        /// This has no meaning and can be null for anonymous dialog types.
        /// </param>
        /// <param name="sDialogTypeParam"/>
        public FinDialogResult InitDialog(FinDialogType nDialogType, string sCustID, string sPin, string? sDialogTypeParam = null)
        {
            if (sCustID != null)
            {
                // According to the standard this is 30.
                if ( sCustID.Length == 0
                  || sCustID.Length > 30)
                    throw new ArgumentOutOfRangeException();
            }

            // Disposal is checked first, so a disposed dialog reports ObjectDisposedException
            // rather than a state error.
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));
            else if (m_nState != FinDialogState.Idle)
                throw new InvalidOperationException("InitDialog: FinDialog must be Idle!");

            if ( DialogProductRegisterNo == null 
              || DialogProductVersion == null)
                throw new InvalidOperationException("ProductRegisterNo and ProductVersion must be set");

            // Only continue if we have a valid LicenseToken:
            if (FinLicense.HaveValidLicense == false)
                throw new ApplicationException("No valid Galvira FinTS API license token found!");

            IFinSecurityMedia aSecurityMedia = m_aContact.SecurityMedia;
            if (aSecurityMedia != null)
            {
                if (aSecurityMedia.State != FinSecurityMediaState.Authenticated)
                {
                    // A given PIN authenticates the media and is kept for signing; if the media is
                    // already authenticated, the stored PIN stays as it was.
                    if (!string.IsNullOrEmpty(sPin))
                    {
                        m_aContact.Authenticate(sPin);
                        m_sPin = sPin;
                    }
                    else
                        throw new InvalidOperationException("InitDialog: SecurityMedia not Authenticated!");
                }
                m_aAuthKey = aSecurityMedia.ObtainKey(m_aContact,
                        FinSecureKeyType.UserAuthenticationKey, 999, 999);
            }
            else
            {   // Using PIN/TAN!
                // Only anonymous dialog types may run without a PIN.
                if ( (nDialogType & FinDialogType.AnyAnonymous)==0 
                  && string.IsNullOrEmpty(sPin))
                    throw new InvalidOperationException("InitDialog: PIN required!");
                m_aAuthKey = null;
                m_sPin = sPin;
            }

            // Performance Info is available after calling this method.
            m_nCalledTickCount = Environment.TickCount;
            m_nSentTickCount = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            // We copy the relevant contact settings to our dialog instance
            // members right before we enter the dialog.
            m_fSCA = m_aContact.RequestSCA;
            m_nFinTSVersion = m_aContact.FinTSVersion;
            // Requesting SCA overrides the contact's FinTS version with 300.
            if (m_fSCA)
                m_nFinTSVersion = 300;
            m_nSecurityFunction = m_aContact.SecurityFunction;

            // Allow the client to signal a refresh of the allowed TAN
            // procedures: this is done in a one-step dialog.
            if (((uint)nDialogType & (uint)FinDialogType.RefreshAllowedTanProcs) != 0)
            {
                m_fSCA = false;
                m_nSecurityFunction = 999;
                nDialogType &= ~(FinDialogType.RefreshAllowedTanProcs);
            }

            int nBPDVersion = m_aContact.BPDVersion;
            int nUPDVersion = m_aContact.UPDVersion;

            // Sending version 0 forces the bank to resend the BPD or UPD. The
            // refresh flags are not passed on to the dialog type.
            if (((uint)nDialogType & (uint)FinDialogType.RefreshBPD) != 0)
            {
                nBPDVersion = 0;
                nDialogType &= ~(FinDialogType.RefreshBPD);
            }

            if (((uint)nDialogType & (uint)FinDialogType.RefreshUPD) != 0)
            {
                nUPDVersion = 0;
                nDialogType &= ~(FinDialogType.RefreshUPD);
            }

            // Create FinMessage instance containing an HKIDN FinOrder with
            // related security and ctl segments.
            m_nDialogType  = nDialogType;
            m_sDialogTypeParam = sDialogTypeParam;
            // Encryption and TAN process are cached per dialog; clearing them makes the properties
            // recompute them for the new dialog type and security function.
            m_nEncryption = FinEncryption.None;
            m_aTanProc = null;
            if (sCustID != null)
            {
                m_sCustID = sCustID;
            }
            else if ((m_nDialogType & FinDialogType.AnyAnonymous)!=0)
            {
                // Anonymous dialogs without an explicit customer ID use this fixed ID.
                m_sCustID = "9999999999";
            }
            else
            {
                // Falls back to the user ID when the contact has no default customer ID.
                m_sCustID = m_aContact.DefaultCustID;
                if (string.IsNullOrEmpty(m_sCustID))
                    m_sCustID = m_aContact.UserID;
            }
            FinMessage aMessage;
            FinOrder aIDNOrder = new FinOrder(_CreateHKIDN(), null);

            FinProcPreparationOrder? aVOPOrder = null;

            FinTan? aTanOrder = null;
            FinSynchronisationOrder? aSYNOrder = null;

            FinDialogResult aResult = null;

            switch (m_nDialogType)
            {
                case FinDialogType.Standard:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        _AddObligatoryHKISA(aMessage);
                        aTanOrder = _AddObligatoryHKTAN(aMessage, aVOPOrder,
                            m_sDialogTypeParam?? "HKIDN");
                        SignMessage(aMessage, FinSignerRole.SignerIsIssuer, null);
                        break;
                    }
                case FinDialogType.KeyChange:
                case FinDialogType.KeyBlock:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        _AddObligatoryHKISA(aMessage);
                        SignMessage(aMessage, FinSignerRole.SignerIsIssuer, null);
                        break;
                    }
                case FinDialogType.Anonymous:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        aTanOrder = _AddAnonymousHKTAN(aMessage, aVOPOrder, "HKIDN");
                        break;
                    }
                case FinDialogType.RequestCommSettings:
                case FinDialogType.KeyBlockAnon:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        break;
                    }
                case FinDialogType.SyncCustSysID:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        _AddObligatoryHKISA(aMessage);
                        aTanOrder = _AddObligatoryHKTAN(aMessage, aVOPOrder, "HKIDN");
                        aSYNOrder = _AddHKSYN(aMessage,
                            FinSyncMode.SyncCustSysID);
                        SignMessage(aMessage, FinSignerRole.SignerSyncCustSysID, null);
                        break;
                    }
                case FinDialogType.SyncMsgNo:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        _AddObligatoryHKISA(aMessage);
                        aTanOrder = _AddObligatoryHKTAN(aMessage, aVOPOrder, "HKIDN");
                        aSYNOrder = _AddHKSYN(aMessage,
                            FinSyncMode.SyncMsgNo);
                        SignMessage(aMessage, FinSignerRole.SignerIsIssuer, null);
                        break;
                    }
                case FinDialogType.SyncSigID:
                    {
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        _AddObligatoryHKISA(aMessage);
                        aTanOrder = _AddObligatoryHKTAN(aMessage, aVOPOrder, "HKIDN");
                        aSYNOrder = _AddHKSYN(aMessage,
                            FinSyncMode.SyncSigID);
                        SignMessage(aMessage, FinSignerRole.SignerSyncSigID, null);
                        break;
                    }
                case FinDialogType.InitBankKey:
                    {
                        // This special dialog is needed when we have no
                        // stored bank keys. The message is not signed and
                        // requests the default bank keys with HKISA.
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aVOPOrder = _AddHKVVB(aMessage, nBPDVersion, nUPDVersion);
                        aMessage.AddOrderSegment(_CreateInitHKISA(FinSecureKeyType.BankAuthenticationKey));
                        aMessage.AddOrderSegment(_CreateInitHKISA(FinSecureKeyType.BankCipheringKey));
                        break;
                    }
                case FinDialogType.InitUserKey:
                    {
                        FinSecureKey aUserCipheringKey = m_aContact.SecurityMedia
                            .ObtainKey(m_aContact,
                            FinSecureKeyType.UserCipheringKey, 999, 999);
                        FinSecurityProfile aSecProf = m_aContact.SecurityProfile;
                        aMessage = CreateMessage();
                        aMessage.AddOrder(aIDNOrder);
                        aMessage.AddOrderSegment(_CreateHKSAK(m_aAuthKey, aSecProf));
                        aMessage.AddOrderSegment(_CreateHKSAK(aUserCipheringKey, aSecProf));
                        SignMessage(aMessage, FinSignerRole.SignerInitUserKey, null);
                        break;
                    }
                default:
                    throw new ArgumentException();
            }

            // Set up the protocol control variables (for first step):
            m_sDialogID = "0";
            // With dialog ID "0" the bank assigns a new dialog; _ProcessRespMsg stores its ID from
            // the first response.
            m_nMsgNo = 0;
            m_aBankNotices.Clear();

            m_nState = FinDialogState.Online;

            // This may throw a long list of exceptions.
            InternalExecuteMessage(aMessage);

            // Collect notices anyway
            foreach (FinSegment aSegment in aMessage.OrphanResponseSegments)
                if (aSegment.Type == "HIKIM")
                    m_aBankNotices.Add(aSegment);

            // Now collect dialog information
            aResult = new FinDialogResult(aMessage);

            if (aSYNOrder != null)
                aSYNOrder.SetExecuted(this);

            bool fNeedStep2And3 = false;

            if (aTanOrder != null)
            {
                aTanOrder.SetExecuted(this);
                // Steps 2 and 3 are only needed if the bank did not end the dialog and the TAN
                // order reports that a TAN is required.
                if (aMessage.DialogTerminated == false
                  && aTanOrder.StatusNeedTan)
                    fNeedStep2And3 = true;
            }

            // While a TAN is still pending, SetExecuted on the HKVVB order is skipped, except for
            // the one bank code checked here; otherwise it is always called.
            if (fNeedStep2And3)
            {
                aTanOrder!.SetupChallengeResult(aResult);
                if (m_aContact.BankCode == "70020270")
                {
                    if (aVOPOrder != null)
                        aVOPOrder.SetExecuted(this);
                }
            }
            else
            {
                if (aVOPOrder != null)
                    aVOPOrder.SetExecuted(this);
            }

            m_nReturnedTickCount = Environment.TickCount;

            return aResult;
        }

        /// <summary>
        /// Executes a prepared FinMessage. The result can be obtained from the
        /// FinMessage provided.
        /// </summary>
        public void ExecuteMessage(FinMessage aMessage)
        {
            if (aMessage == null)
                throw new ArgumentNullException();

            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));
            else if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("ExecuteMessage: Must be Online.");

            // Performance Info is available after calling this method.
            m_nCalledTickCount = Environment.TickCount;
            m_nSentTickCount = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            // Might throw a long list of exceptions.
            InternalExecuteMessage(aMessage);

            m_nReturnedTickCount = Environment.TickCount;
        }

        /// <summary>
        /// this method sends a segment to the bank.
        /// </summary>
        public FinMessage ExecuteSegment(FinSegment aSegment, string? sTan)
        {
            if (aSegment == null)
                throw new ArgumentNullException();
            FinOrder aOrder = new FinOrder(aSegment, null);
    #pragma warning disable CS8625
            return ExecuteOrder((FinVopOrder)null, aOrder
                 , (FinTan)null, sTan
                 , FinSignerRole.SignerIsIssuer
                 );
    #pragma warning restore CS8625
        }

        /// <summary>
        /// Convenience method which just passes through to
        /// ExecuteOrder(null, aOrder, null, sTan, FinSignerRole.SignerIsIssuer).
        /// </summary>
        public FinMessage ExecuteOrder(FinOrder aOrder, string? sTan)
        {
            return ExecuteOrder(null, aOrder, null, sTan);
        }

        /// <summary>
        /// Builds a TAN order in process step 4 from the given TAN info and
        /// executes it together with the given order.
        /// </summary>
        public FinMessage ExecuteOrderWithTanInfo(FinOrder aOrder, FinTanInfo aTanInfo, out FinTan aTanOrder)
        {
            if (aTanInfo == null)
                throw new ArgumentNullException(nameof(aTanInfo));
            aTanOrder = m_aContact.TanBuilder!.Build(TanProcess
                , aOrder, FinTanProcessStep.Step4, aTanInfo, false);
            return ExecuteOrder(null, aOrder, aTanOrder);
        }

        /// <summary>
        /// This method sends some order to the bank and can be used repeatedly.
        /// Before calling this method we must have set up a valid dialog.
        /// </summary>
        /// <param name="aVopOrder">
        /// </param>
        /// <param name="aOrder">
        /// Must be in the same FinTS protocol version as the current dialog.
        /// </param>
        /// <param name="aTanOrder">
        /// </param>
        /// <param name="sTan">
        /// </param>
        /// <param name="nRole">
        /// </param>
        /// <returns>
        /// The last message that was executed.
        /// </returns>
        public FinMessage ExecuteOrder(FinVopOrder? aVopOrder, FinOrder? aOrder, FinTan? aTanOrder
            , string? sTan = null
            , FinSignerRole nRole = FinSignerRole.SignerIsIssuer)
        {
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));
            else if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("Must be Online.");

            // A TAN, or a TAN order, is only accepted when the contact uses PIN/TAN.
            if (IsPinTan == false && sTan != null)
                throw new InvalidOperationException("Must only supply TAN when PIN/TAN security is used.");

            if (aTanOrder != null)
            {
                if (!IsPinTan)
                    throw new InvalidOperationException("Contact must use PIN/TAN security when TanOrder is given!");

                // HKTAN is only valid for security functions 900 to 997; 999 is the one-step
                // procedure without HKTAN.
                if (m_nSecurityFunction < 900 || m_nSecurityFunction > 997)
                {
                    throw new InvalidOperationException
                        ("SecurityFunction in Contact does not need HKTAN.");
                }

                if (m_aContact.TanBuilder == null
                  || m_aContact.TanBuilder.IsSupported==false)
                    throw new InvalidOperationException("No HITANS available!");
            }

            FinMessage aMessage;

            // Performance Info is available after calling this method.
            m_nCalledTickCount = Environment.TickCount;
            m_nSentTickCount = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            while (true)
            {
                aMessage = CreateMessage();
                aMessage.AddOrder(aVopOrder);
                aMessage.AddOrder(aOrder);
                aMessage.AddOrder(aTanOrder);
                // Messages are signed only in dialog types that include AnySigned.
                if ((m_nDialogType & FinDialogType.AnySigned) != 0)
                    SignMessage(aMessage, nRole, sTan);

                InternalExecuteMessage(aMessage);

                // now distribute the results to the orders.
                if (aVopOrder != null)
                    aVopOrder.SetExecuted(this);

                if (aTanOrder != null)
                {
                    if (aOrder != null)
                    {
                        if (aOrder.StatusSegment != null && aOrder.StatusSegment.ContainsCode(30))
                        {
                            // Status code 0030 (Auftrag ist noch nicht ausgeführt.)
                            // found. Assume that this is actually an answer to the TAN
                            // and put it there.
                            if (aTanOrder.StatusSegment == null)
                                aTanOrder.SetStatusSegment(aOrder.StatusSegment);
                            aOrder.SetStatusSegment(null);
                        }
                        // If the message failed and only the TAN order got a status, the order
                        // takes that status too, so a caller that reads only the order still sees
                        // the failure.
                        if (aMessage.Success==false && aOrder.StatusSegment
                            == null && aTanOrder.StatusSegment != null)
                            aOrder.SetStatusSegment(aTanOrder.StatusSegment);
                    }
                    aTanOrder.SetExecuted(this);

                    // The order itself is not marked executed on this path; the client is expected
                    // to call ExecuteOrder again to finish it with a TAN.
                    if (aTanOrder.StatusNeedTan)
                    {   // We expect the client to call ExecuteOrder() again to "complete" this order with TAN.
                        m_nReturnedTickCount = Environment.TickCount;
                        return aMessage;
                    }
                }

                // A repeated round sends the order again without the VOP order and without the
                // TAN, but with the same TAN order if one was given.
                if (aOrder!=null && aOrder.ExecuteAgain() )
                {
                    aVopOrder = null;
                    sTan = null;
                    continue;
                }
                break;
            }

            // The order is marked executed unless a TAN order came back with status 3945; in that
            // case the caller does not get the order's results from SetExecuted here.
            if ( (aTanOrder==null || aTanOrder.StatusContainsCode(3945)==false)
              && aOrder!= null )
                aOrder.SetExecuted(this);

            m_nReturnedTickCount = Environment.TickCount;

            return aMessage;
        }

        /// <summary>
        /// Sends a keep-alive message to the bank. If the dialog is not online
        /// nothing is sent.
        /// </summary>
        public FinDialogResult KeepAlive()
        {
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));

            FinDialogResult aResult = FinDialogResult.Success;

            if (m_nState == FinDialogState.Online)
            {
                _EnsureCommServiceConnected();

                // A keep-alive uses up a message number like any other message.
                m_nMsgNo += 1;
                FinMessageBuffer aMessageBuffer
                    = new FinMessageBuffer(m_nFinTSVersion
                            , m_sDialogID, m_nMsgNo, 0);
                FinSegment aSegment = _CreateHKLIF();
                aSegment.SegNo = 2;
                aMessageBuffer.Add(aSegment.GenerateBytes());

                try
                {
                    FinSegmentBuffer? asbHIRMG
                        = CommService.SendReceive(this, aMessageBuffer).FirstBuffer;
                    // Anything but an HIRMG as first response segment counts as a protocol error
                    // and ends the dialog.
                    if (asbHIRMG == null || asbHIRMG.SegmentType != "HIRMG")
                    {
                        aResult = new FinDialogResult(FinDialogResultCode.ErrorProtocol, null);
                        CancelDialog();
                    }
                    else
                    {
                        FinSegment aSegmentHIRMG = new FinSegment();
                        aSegmentHIRMG.ParseBytes(asbHIRMG);
                        FinStatusSegment aStatusSegment = new FinStatusSegment(aSegmentHIRMG);
                        if (aStatusSegment.Success == false)
                        {
                            aResult = new FinDialogResult(FinDialogResultCode.Error
                                , aStatusSegment.ToString());
                            CancelDialog();
                        }
                    }
                }
                catch (Exception ex)
                {   // In all exception cases, we cancel the connection.
                    aResult = new FinDialogResult(ex);
                    CancelDialog();
                    // no exception will be thrown!
                }
            }
            return aResult;
        }

        /// <summary>
        /// Terminate.
        /// 
        /// Caution: This method doesn't throw any exception, so without
        /// looking at the result you possibly will not notice any exception.
        /// </summary>
        public virtual FinDialogResult TermDialog()
        {
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));

            FinDialogResult aResult = FinDialogResult.Success;

            // Performance Info is available after calling this method.
            m_nCalledTickCount = Environment.TickCount;
            m_nSentTickCount = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            if (m_nState == FinDialogState.Online)
            {
                try
                {
                    FinMessage aMessage = CreateMessage();
                    aMessage.AddOrderSegment(_CreateHKEND());

                    if ((m_nDialogType & FinDialogType.AnySigned) != 0)
                    {
                        // HKEND is signed only when PIN/TAN is used or an active auth key is
                        // present; otherwise it is sent unsigned.
                        if (IsPinTan 
                        ||  m_aAuthKey != null 
                        &&  m_aAuthKey.KeyState==FinSecureKeyState.Active)
                            SignMessage(aMessage, FinSignerRole.SignerIsIssuer, null);
                    }

                    InternalExecuteMessage(aMessage);

                    aResult = new FinDialogResult(aMessage);
                }
    #pragma warning disable CS0168
                catch (Exception obEx)
                {
                    // ignored in this case
                }
    #pragma warning restore CS0168
            }

            // This method throws no exception, so we cancel the dialog anyway:
            CancelDialog();

            m_nReturnedTickCount = Environment.TickCount;

            return aResult;
        }

        /// <summary>
        /// Hard termination.
        /// 
        /// Disconnects the communication service if it is connected and
        /// returns the dialog to the Idle state.
        /// </summary>
        public virtual void CancelDialog()
        {
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));

            // PIN and auth key are dropped, so a later InitDialog needs the PIN again for a signed
            // dialog.
            if (CommService.State == FinCommServiceState.Connected)
                CommService.Disconnect();

            m_nState = FinDialogState.Idle;

            // Forget auth key and pin.
            m_aAuthKey = null;
            m_sPin = null;
        }

        #endregion

        #region KeyBlock und KeyChange on RSA security scheme

        /// <summary>
        /// Blocks the user keys. Only allowed in a KeyBlock dialog.
        /// </summary>
        public FinMessage KeyBlock()
        {
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));
            else if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("KeyBlock: Must be Online.");
            else if (m_nDialogType != FinDialogType.KeyBlock)
                throw new InvalidOperationException("KeyBlock: Wrong dialog type.");
            else if (m_aContact.IsRSA == false)
                throw new InvalidOperationException("KeyBlock: Only for RDH or RAH.");

            FinMessage aMessage;

            // Performance Info is available after calling this method.
            m_nCalledTickCount = Environment.TickCount;
            m_nSentTickCount = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            aMessage = CreateMessage();
            aMessage.AddOrderSegment(_CreateHKSSP());
            SignMessage(aMessage, FinSignerRole.SignerIsIssuer, null);

            InternalExecuteMessage(aMessage);

            m_nReturnedTickCount = Environment.TickCount;

            // Results are found in the executed message.
            return aMessage;
        }

        /// <summary>
        /// Sends the given new user keys to the bank. Only allowed in a
        /// KeyChange dialog.
        /// </summary>
        /// <remarks>RSA specific dialog</remarks>
        public FinMessage KeyChange(FinSecureKey aNewUserAuthenticationKey,
                     FinSecureKey aNewUserCipheringKey,
                     FinSecurityProfile aNewSecurityProfile)
        {
            if ( aNewUserAuthenticationKey == null
              || aNewUserCipheringKey==null
              || aNewSecurityProfile==null)
                throw new ArgumentNullException();

            if (    aNewUserAuthenticationKey.IsPrivateRSA==false
                || aNewUserCipheringKey.IsPrivateRSA==false)
                throw new ArgumentException();
                                              
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));
            else if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("KeyChange: Must be Online.");
            else if (m_nDialogType != FinDialogType.KeyChange)
                throw new InvalidOperationException("KeyChange: Wrong dialog type.");
            else if (m_aContact.IsRSA == false)
                throw new InvalidOperationException("KeyChange: Only for RDH or RAH.");

            FinMessage aMessage;

            // Performance Info is available after calling this method.
            m_nCalledTickCount = Environment.TickCount;
            m_nSentTickCount = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            aMessage = CreateMessage();
            aMessage.AddOrderSegment(
                _CreateHKSAK(aNewUserAuthenticationKey, aNewSecurityProfile));
            aMessage.AddOrderSegment(
                _CreateHKSAK(aNewUserCipheringKey, aNewSecurityProfile));

            SignMessage(aMessage, FinSignerRole.SignerIsIssuer, null);

            InternalExecuteMessage(aMessage);

            m_nReturnedTickCount = Environment.TickCount;

            // Results are found in the executed message.
            return aMessage;
        }

        #endregion

        #region PIN/TAN-Spezifisches

        /// <summary>
        /// Just set a new PIN that will be used for the following messages.
        /// </summary>
        public void ChangePin(string sNewPin)
        {
            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));

            // Attention: does not check any protocol state!
            m_sPin = sNewPin;
        }

        #endregion

        #region FinPersist members

        /// <summary>
        /// </summary>
        public override void WriteXml(XmlWriter aXmlWriter)
        {
            if (aXmlWriter == null)
                throw new ArgumentNullException();

            if (m_nState == FinDialogState.Null)
                throw new ObjectDisposedException(nameof(FinDialog));

            WriteXmlElementInt(aXmlWriter, "State", (int)m_nState);
            aXmlWriter.WriteStartElement("FinContact");
            m_aContact.WriteXml(aXmlWriter);
            aXmlWriter.WriteEndElement();

            WriteXmlElementInt(aXmlWriter, "Language", (int)m_nLanguage);
            WriteXmlElementInt(aXmlWriter, "ResponseTimeout", m_nResponseTimeout);

            WriteXmlElement(aXmlWriter, "DialogID", m_sDialogID);
            WriteXmlElementInt(aXmlWriter, "DialogType", (int)m_nDialogType);
            WriteXmlElement(aXmlWriter, "DialogTypeParam", m_sDialogTypeParam);
            WriteXmlElement(aXmlWriter, "CustID", m_sCustID);
            WriteXmlElementBool(aXmlWriter, "SCA", m_fSCA);
            WriteXmlElementInt(aXmlWriter, "SecurityFunction", m_nSecurityFunction);
            WriteXmlElementInt(aXmlWriter, "FinTSVersion", m_nFinTSVersion);
            WriteXmlElementInt(aXmlWriter, "MsgNo", m_nMsgNo);
            // The PIN is stored only when set, encrypted with the current dialog ID as password;
            // ReadXml needs that same ID to decrypt it.
            if (string.IsNullOrEmpty(m_sPin)==false)
                WriteXmlElement(aXmlWriter, "Pin", _Encrypt(m_sDialogID, m_sPin));
        }

        /// <summary>
        /// </summary>
        /// <remarks>
        /// Can only be read into a dialog constructed without a contact.
        /// </remarks>
        public override void ReadXml(XmlReader aXmlReader)
        {
            if (aXmlReader == null)
                throw new ArgumentNullException();

            if (m_nState != FinDialogState.Null)
                throw new InvalidOperationException();

            // Elements are read in exactly the order WriteXml writes them; any change to one
            // method must be made in the other.
            m_nState = (FinDialogState)ReadXmlElementInt(aXmlReader, "State");

            aXmlReader.ReadStartElement("FinContact");
            m_aContact = new FinContact();
            m_aContact.ReadXml(aXmlReader);
            aXmlReader.ReadEndElement();

            m_nLanguage = (FinLanguage)ReadXmlElementInt(aXmlReader, "Language");
            m_nResponseTimeout = ReadXmlElementInt(aXmlReader, "ResponseTimeout");

            m_sDialogID = ReadXmlElement(aXmlReader, "DialogID")!;
            m_nDialogType = (FinDialogType)ReadXmlElementInt(aXmlReader, "DialogType");
            m_sDialogTypeParam = ReadXmlElement(aXmlReader, "DialogTypeParam");

            m_sCustID = ReadXmlElement(aXmlReader, "CustID")!;
            m_fSCA = ReadXmlElementBool(aXmlReader, "SCA");
            m_nSecurityFunction = ReadXmlElementInt(aXmlReader, "SecurityFunction");
            m_nFinTSVersion = ReadXmlElementInt(aXmlReader, "FinTSVersion");
            m_nMsgNo = ReadXmlElementInt(aXmlReader, "MsgNo");

            string? sPin = ReadXmlElement(aXmlReader, "Pin");
            if (!string.IsNullOrEmpty(sPin))
            {
                // The PIN is decrypted with the dialog ID as password, so DialogID must already be
                // read; this matches the encryption in WriteXml.
                m_sPin = _Decrypt(m_sDialogID, sPin);
            }

            // The auth key is not written to XML, so for RDH/RAH it is obtained again after
            // authenticating with the restored PIN. Without a stored PIN this depends on what
            // Authenticate does with null.
            if (m_aContact.IsRSA)
            {
                if (m_aContact.Authenticate(m_sPin) == FinAuthenticateResult.Success)
                {
                    m_aAuthKey = m_aContact.SecurityMedia!.ObtainKey(m_aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
                }
            }
        }

        #endregion

        #region Internals

        internal string? DialogProductRegisterNo
        {
            get {
                // The contact setting wins over the static value, which wins over the license
                // claim.
                return m_aContact["ProductRegisterNo"]
                       ?? g_sProductRegisterNo
                       ?? FinLicense.GetClaim("product_register_no");
            }
        }

        internal string? DialogProductVersion
        {
            get {
                return m_aContact["ProductVersion"]
                       ?? g_sProductVersion;
            }
        }
        internal FinMessage CreateMessage()
        {
            return new FinMessage(m_nFinTSVersion );
        }

        /// <summary>
        /// </summary>
        internal void SignMessage(FinMessage aMessage, FinSignerRole nRole,
                                  string? sTan)
        {
            // Without a PIN or an auth key the message stays unsigned without error.
            if (IsPinTan)
            {
                if (!string.IsNullOrEmpty(m_sPin))
                    aMessage.Sign(m_aContact, nRole, m_nSecurityFunction, m_sPin, sTan);
            }
            else
            {
                if (m_aAuthKey != null)
                    aMessage.Sign(m_aContact, nRole, m_aAuthKey);
            }
        }

        /// <summary>
        /// </summary>
        internal void InternalExecuteMessage(FinMessage aMessage)
        {
            _EnsureCommServiceConnected();

            // The number is raised before the buffer is built, so the buffer carries the new
            // number; after InitDialog resets it to 0 the first message is number 1.
            m_nMsgNo += 1;

            // Convert our Order to a message.
            FinMessageBuffer aMessageBuffer = aMessage.GenerateReqMsgBuf(this);

            // Send that message and get the answer.
            m_nSentTickCount = Environment.TickCount;
            FinMessageBuffer aRespBuf = CommService.SendReceive(this, aMessageBuffer);
            m_nReceivedTickCount = Environment.TickCount;

            try
            {
                aMessage.ParseRespMsgBuf(this, aRespBuf);
                _ProcessRespMsg(aMessage);
            }
            catch (FinSecurityException ex)
            {
                // It's paranoia: we cancel the connection!
                TraceLine(TraceLevel.Error, "Response message raised security exception!");
                TraceLine(TraceLevel.Error, ex.ToString());
                CancelDialog();
                throw;
            }

            // When the bank ends the dialog, the state goes back to Idle and the connection is
            // closed.
            if (aMessage.DialogTerminated)
                CancelDialog();
        }
        #endregion

        #region Private methods

        private void _EnsureCommServiceConnected()
        {
            if (CommService.State != FinCommServiceState.Connected)
            {
                TraceLine(TraceLevel.Info, "Connect(" + m_aContact.CommAddress + ")");
                CommService.Connect(m_aContact.CommAddress, null, CommFilter);
            }
        }

        private static string _Encrypt(string sPassword, string sData)
        {
            CrySimpleCrypt aCrypt = new CrySimpleCrypt();
            aCrypt.SetPassword(sPassword);
            return aCrypt.Encrypt(sData);
        }

        private static string _Decrypt(string sPassword, string sCrypt)
        {
            CrySimpleCrypt aCrypt = new CrySimpleCrypt();
            aCrypt.SetPassword(sPassword);
            return aCrypt.Decrypt(sCrypt);
        }

        /// <summary>
        /// </summary>
        private FinEncryption _DetermineEncryption()
        {
            FinEncryption nEncryption = FinEncryption.None;
            // Unsigned dialog types never use encryption; RDH/RAH encrypts, PIN/TAN sends plain
            // text.
            if (m_aContact != null && (m_nDialogType & FinDialogType.AnySigned) != 0)
            {
                if (m_aContact.IsRSA)
                    nEncryption = FinEncryption.Encrypted;
                else
                    nEncryption = FinEncryption.PlainText;
            }
            return nEncryption;
        }

        /// <summary>
        /// </summary>
        private FinTanProcessParameters? _DetermineTanProc()
        {
            FinTanProcessParameters? aTanProc = null;

            // TAN process parameters only exist for PIN/TAN contacts (no security media) with a
            // security function set.
            if (m_aContact != null && m_aContact.SecurityMedia==null
                && m_nSecurityFunction!=0)
            {
                FinTanBuilder? aTanBuilder = m_aContact.TanBuilder;
                if (aTanBuilder != null)
                    aTanProc = aTanBuilder.FindTanProcessParameters(m_nSecurityFunction);
            }

            return aTanProc;
        }

        private FinSegment _CreateHKIDN()
        {
            FinSegment aSegment = new FinSegment("HKIDN", 2);

            aSegment.SetStringElement(2, 1, m_aContact.CountryCode);
            aSegment.SetStringElement(2, 2, m_aContact.BankCode);
            aSegment.SetStringElement(3, 1, m_sCustID);

            // Some specialties apply depending on dialog type:
            string sSystemID;
            int nCustSysStat;

            // InitUserKey sends system ID "0" with status 1, anonymous dialogs "0" with status 0.
            if (m_nDialogType == FinDialogType.InitUserKey)
            {
                sSystemID = "0";
                nCustSysStat = 1;
            }
            else if ((m_nDialogType & FinDialogType.AnyAnonymous) != 0)
            {
                sSystemID = "0";
                nCustSysStat = 0;
            }
            else
            {
                nCustSysStat = m_aContact.CustSysStat;
                sSystemID = m_aContact.CustSysID;
                // Status 0 means no customer system ID is used, so "0" is sent as well; a null ID
                // also becomes "0".
                if ((nCustSysStat == 0)
                    || (m_nDialogType == FinDialogType.SyncCustSysID)) // a new system ID is requested, we should not use the old one
                {
                    sSystemID = "0";
                }

                if (sSystemID == null)
                    sSystemID = "0";
            }

            aSegment.SetStringElement(4, 1, sSystemID);
            aSegment.SetIntegerElement(5, 1, nCustSysStat);

            return aSegment;
        }

        private FinProcPreparationOrder _AddHKVVB(FinMessage aMessage,
            int nBPDVersion, int nUPDVersion)
        {
            FinProcPreparationOrder aVOPOrder
                = FinProcPreparationOrder.Build(this, nBPDVersion, nUPDVersion);
            aMessage.AddOrder(aVOPOrder);
            return aVOPOrder;
        }

        private void _AddObligatoryHKISA(FinMessage aMessage)
        {
            // RDH and RAH want bank keys.
            if (m_aContact.IsRSA)
            {
                FinSecureKey? aKey;
                aKey = m_aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
                if (aKey != null)
                    aMessage.AddOrderSegment(_CreateHKISA(aKey));
                aKey = m_aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
                if (aKey != null)
                    aMessage.AddOrderSegment(_CreateHKISA(aKey));
            }
        }

        private FinTan? _AddObligatoryHKTAN(FinMessage aMessage,
            FinProcPreparationOrder? aOrderHKVVB, string? sSegmentType)
        {
            // HKTAN is only added with SCA, not for one-step function 999, and only for HKTAN
            // segment version 6 or higher.
            if (!m_fSCA)
                return null;

            // No HKTAN in 1-step:
            if (m_nSecurityFunction == 999)
                return null;

            FinTanProcessParameters? aTanProc = TanProcess;
            if (aTanProc == null || aTanProc.SegmentVersion < 6)
                return null;

            // TAN process 1 starts with step 1, all others with step 4.
            FinTanProcessStep nTanProcStep
                = (aTanProc.TanProcess==1 ? FinTanProcessStep.Step1
                                       : FinTanProcessStep.Step4);
            FinTanInfo aTanInfo = new FinTanInfo();
            aTanInfo.OrderSegmentType = sSegmentType;
            aTanInfo.TanSegmentVersion = aTanProc.SegmentVersion;
            aTanInfo.TanMediaName = m_aContact.TanMediaName;

            FinTan aTanOrder;
    #pragma warning disable CS8625
            aTanOrder = FinTanBuilder.InternalBuild(aTanProc,
                aOrderHKVVB, nTanProcStep, aTanInfo, false, false);
    #pragma warning restore CS8625

            aMessage.AddOrder(aTanOrder);
            return aTanOrder;
        }

        private FinTan? _AddAnonymousHKTAN(FinMessage aMessage,
            FinProcPreparationOrder? aOrderHKVVB, string? sSegmentType)
        {
            if (!m_fSCA)
                return null;

            // Without TAN process parameters we use segment version 6 and
            // process step 4:
            FinTanInfo aTanInfo = new FinTanInfo();
            aTanInfo.OrderSegmentType = sSegmentType;
            aTanInfo.TanSegmentVersion = 6;

            FinTan aTanOrder;
            aTanOrder = FinTanBuilder.InternalBuild(null,
                aOrderHKVVB, FinTanProcessStep.Step4, aTanInfo, false, false);

            aMessage.AddOrder(aTanOrder);
            return aTanOrder;
        }

        private FinSynchronisationOrder _AddHKSYN(FinMessage aMessage,
            FinSyncMode nSyncMode)
        {
            FinSynchronisationOrder aSYNOrder
                = FinSynchronisationOrder.Build(this, nSyncMode);
            aMessage.AddOrder(aSYNOrder);
            return aSYNOrder;
        }

        private FinSegment _CreateHKISA(FinSecureKey aBankKey)
        {
            // FinTS 3 (300 and up) uses segment version 3 with the security profile as element 4,
            // so the key name moves from element 4 to 5.
            bool fAfterFinTS2 = ((m_nFinTSVersion >= 300));

            int nElementCount = 2;
            FinSegment aSegment = new FinSegment("HKISA", (fAfterFinTS2 ? 3 : 2));

            aSegment.SetStringElement(nElementCount++, 1, "2");
            aSegment.SetStringElement(nElementCount++, 1, "124");

            if (fAfterFinTS2)
            {
                aSegment.SetStringElement(nElementCount, 1, m_aContact.SecurityProcCode);
                aSegment.SetIntegerElement(nElementCount, 2, m_aContact.SecurityProcVersion);
                ++nElementCount;
            }

            aSegment.SetStringElement(nElementCount, 1, aBankKey.CountryCode);
            aSegment.SetStringElement(nElementCount, 2, aBankKey.BankCode);
            aSegment.SetStringElement(nElementCount, 3, aBankKey.UserID);
            aSegment.SetStringElement(nElementCount, 4, aBankKey.KeyTypeLetter);
            aSegment.SetIntegerElement(nElementCount, 5, aBankKey.KeyNumber);
            aSegment.SetIntegerElement(nElementCount, 6, aBankKey.KeyVersion);

            return aSegment;
        }

        private FinSegment _CreateInitHKISA(FinSecureKeyType nKeyType)
        {
            bool fAfterFinTS2 = ((m_nFinTSVersion >= 300));

            int nElementCount = 2;
            FinSegment aSegment = new FinSegment("HKISA", (fAfterFinTS2 ? 3 : 2));

            aSegment.SetStringElement(nElementCount++, 1, "2");
            aSegment.SetStringElement(nElementCount++, 1, "124");

            if (fAfterFinTS2)
            {
                if (IsPinTan)
                {   // No security media and no bank key available.
                    // A PIN/TAN contact has no security profile of its own, so RDH version 2 is
                    // sent.
                    aSegment.SetStringElement(nElementCount, 1, "RDH");
                    aSegment.SetIntegerElement(nElementCount, 2, 2);
                }
                else
                {
                    aSegment.SetStringElement(nElementCount, 1, m_aContact.SecurityProcCode);
                    aSegment.SetIntegerElement(nElementCount, 2, m_aContact.SecurityProcVersion);
                }
                ++nElementCount;
            }

            // Key number and version are not known yet, so we fill with 999.
            aSegment.SetStringElement(nElementCount, 1, m_aContact.CountryCode);
            aSegment.SetStringElement(nElementCount, 2, m_aContact.BankCode);
            aSegment.SetStringElement(nElementCount, 3, "999");
            aSegment.SetStringElement(nElementCount, 4, (nKeyType
                == FinSecureKeyType.BankAuthenticationKey) ? "S" : "V");
            aSegment.SetStringElement(nElementCount, 5, "999");
            aSegment.SetStringElement(nElementCount, 6, "999");

            return aSegment;
        }

        private FinSegment _CreateHKSAK(FinSecureKey aUserKey, FinSecurityProfile aSecProf)
        {
            bool fAfterFinTS2 = ((m_nFinTSVersion >= 300));

            int nElementCount = 2;
            FinSegment aSegment = new FinSegment("HKSAK", (fAfterFinTS2 ? 3 : 2));

            aSegment.SetStringElement(nElementCount++, 1, "2");
            aSegment.SetStringElement(nElementCount++, 1, "112");

            if (fAfterFinTS2)
            {
                aSegment.SetStringElement(nElementCount, 1, aSecProf.SecurityProcCode);
                aSegment.SetIntegerElement(nElementCount, 2, aSecProf.SecurityProcVersion);
                ++nElementCount;
            }

            aSegment.SetStringElement(nElementCount, 1, aUserKey.CountryCode);
            aSegment.SetStringElement(nElementCount, 2, aUserKey.BankCode);
            aSegment.SetStringElement(nElementCount, 3, aUserKey.UserID);
            aSegment.SetStringElement(nElementCount, 4, aUserKey.KeyTypeLetter);
            aSegment.SetIntegerElement(nElementCount, 5, aUserKey.KeyNumber);
            aSegment.SetIntegerElement(nElementCount, 6, aUserKey.KeyVersion);
            ++nElementCount;

            int nOperationMode;

            // The ciphering key is sent with usage "5" and the cipher mode; other keys with "6"
            // and a signature mode. FinTS 2 always uses mode 16.
            if (aUserKey.KeyType == FinSecureKeyType.UserCipheringKey)
            {
                nOperationMode = fAfterFinTS2
                    ? (int)aSecProf.CipherOperationMode
                    : 16;
                aSegment.SetStringElement(nElementCount, 1, "5");
            }
            else
            {
                if (fAfterFinTS2)
                {
                    if (aUserKey.KeyType == FinSecureKeyType.UserSignatureKey)
                        nOperationMode = (int)aSecProf.DigitalSignatureOperationMode;
                    else
                        nOperationMode = (int)aSecProf.SignatureOperationMode;
                }
                else
                {
                    nOperationMode = 16;
                }
                aSegment.SetStringElement(nElementCount, 1, "6");
            }
            aSegment.SetIntegerElement(nElementCount, 2, nOperationMode);
            aSegment.SetStringElement(nElementCount, 3, "10");

            aSegment.SetBinaryElement(nElementCount, 4, aUserKey.GetPublicModulus());
            aSegment.SetStringElement(nElementCount, 5, "12");

            aSegment.SetBinaryElement(nElementCount, 6, aUserKey.GetPublicExponent());
            aSegment.SetStringElement(nElementCount, 7, "13");
            ++nElementCount;

            // Fill from certificate:
            int nCertType = aUserKey.CertificateType;
            byte[]? aCertData = aUserKey.Certificate;
            // The certificate element is only filled when both a positive type and data are
            // present.
            if (nCertType>0 && aCertData!=null)
            {
                aSegment.SetIntegerElement(nElementCount, 1, nCertType);
                aSegment.SetBinaryElement(nElementCount, 2, aCertData);
            }

            return aSegment;
        }

        private FinSegment _CreateHKSSP()
        {
            bool fAfterFinTS2 = ((m_nFinTSVersion >= 300));

            // Throws if there is no security media or it has no authentication key.
            FinSecureKey? aUserKeyOfUserID = Contact.SecurityMedia?.ObtainKey(Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999)
                ?? throw new InvalidOperationException("No UserKey found to block.");

            int nElementCount = 2;
            FinSegment aSegment = new FinSegment("HKSSP", (fAfterFinTS2 ? 3 : 2));

            aSegment.SetIntegerElement(nElementCount++, 1, 2);
            aSegment.SetIntegerElement(nElementCount++, 1, 130);

            if (aSegment.Version >= 3)
            {
                FinSecurityProfile aSecProf = Contact.SecurityProfile;
                aSegment.SetStringElement(nElementCount, 1, aSecProf.SecurityProcCode);
                aSegment.SetIntegerElement(nElementCount, 2, aSecProf.SecurityProcVersion);
                ++nElementCount;
            }

            // This procedure requires the UserAuthenticationKey:
            aSegment.SetStringElement(nElementCount, 1, aUserKeyOfUserID.CountryCode);
            aSegment.SetStringElement(nElementCount, 2, aUserKeyOfUserID.BankCode);
            aSegment.SetStringElement(nElementCount, 3, aUserKeyOfUserID.UserID);
            aSegment.SetStringElement(nElementCount, 4, aUserKeyOfUserID.KeyTypeLetter);
            aSegment.SetIntegerElement(nElementCount, 5, aUserKeyOfUserID.KeyNumber);
            aSegment.SetIntegerElement(nElementCount, 6, aUserKeyOfUserID.KeyVersion);
            ++nElementCount;

            aSegment.SetStringElement(nElementCount++, 1, "999");

            return aSegment;
        }

        private FinSegment _CreateHKEND()
        {
            FinSegment aSegment = new FinSegment("HKEND", 1);
            aSegment.SetStringElement(2, 1, m_sDialogID);
            return aSegment;
        }

        private FinSegment _CreateHKLIF()
        {
            return new FinSegment("HKLIF", 1);
        }

        private void _ProcessRespMsg(FinMessage aMessage)
        {
            // If this leads to an exception, the dialog is corrupt and we have
            // to cancel!
            aMessage.EvaluateMessageResult(this);

            // Store the dialog ID if this is the first message.
            if (m_sDialogID == "0")
                m_sDialogID = aMessage.DialogID;

            // Process separate security messages like keys:
            foreach (FinOrder aOrder in aMessage.Orders)
            {
                switch (aOrder.OrderType)
                {
                    case "HKISA":
                        _ProcessHKISA(aOrder, aMessage.BankSignature);
                        break;
                    case "HKSAK":
                        _ProcessHKSAK(aOrder, aMessage);
                        break;
                    case "HKSSP":
                        _ProcessHKSSP(aOrder, aMessage);
                        break;
                }
            }
        }

        private void _ProcessHKISA(FinOrder aOrder, FinMessageBankSignature nBankSignature)
        {
            // Anything but exactly one response segment is ignored.
            if (aOrder.ResponseSegments.Count != 1)
                return;

            FinSecureKey? aKey = null;
            aKey = FinSecureKey.ParseHIISA(aOrder.ResponseSegments[0]);
            if (aKey == null)
                return;

            // Key state follows how the bank signature was checked: a tentative check activates
            // only the ciphering key; an unsigned response yields a passive key.
            switch (nBankSignature)
            {
                case FinMessageBankSignature.Verified:
                    aKey.KeyState = FinSecureKeyState.Active;
                    break;
                case FinMessageBankSignature.TentativelyVerified:
                    aKey.KeyState = (aKey.KeyType == FinSecureKeyType.BankCipheringKey)
                        ? FinSecureKeyState.Active : FinSecureKeyState.DeRegistered;
                    break;
                case FinMessageBankSignature.None:
                    aKey.KeyState = FinSecureKeyState.Passive;
                    break;
            }

            // A passive key becomes active only if the contact has a stored fingerprint and it
            // matches the key's fingerprint byte for byte.
            if (aKey.KeyState == FinSecureKeyState.Passive)
            {
                // If a fingerprint of the bank key is known, then
                // compare it to see if the bank key is reliable:
                byte[]? aBankKeyFingerprint = m_aContact.BankKeyFingerprint;
                if (aBankKeyFingerprint !=null)
                {
                    byte[] arrValFingerprint = aKey.ComputeFingerprint(m_aContact.FingerprintHashAlgorithm);
                    if (FinUtil.CompareBytes(aBankKeyFingerprint, arrValFingerprint))
                        aKey.KeyState = FinSecureKeyState.Active;
                }
            }

            // Keep a prior stored bank key with the same number and version.
            if (m_nDialogType != FinDialogType.InitBankKey)
            {
                FinSecureKey? aPrevKey = m_aContact.GetBankKey(aKey.KeyType);
                if (aPrevKey != null
                && aPrevKey.KeyNumber == aKey.KeyNumber
                && aPrevKey.KeyVersion == aKey.KeyVersion)
                    return;
            }

            m_aContact.PutBankKey(aKey);
        }

        private void _ProcessHKSAK(FinOrder aOrder, FinMessage aMessage)
        {
            FinSegment aSegment = aOrder.OrderSegment!;
            FinStatusSegment? aStatusSegment = aOrder.StatusSegment;

            IFinSecurityMedia? aSecMed = m_aContact.SecurityMedia;
            if (aSecMed == null
             || (aSecMed.Capabilities & FinSecurityMediaCaps.CanUpdateUserKeys) == 0)
                return;

            // Code 20 or 3330 activates the key, any other success makes it passive, and failure
            // or no result leaves the key untouched.
            FinSecureKeyState nDestState = FinSecureKeyState.Null;
            if (aStatusSegment != null)
            {
                if (aStatusSegment.ContainsCode(20 )
                 || aStatusSegment.ContainsCode(3330) )
                {
                    nDestState = FinSecureKeyState.Active;
                }
                else if (aStatusSegment.Success)
                {
                    nDestState = FinSecureKeyState.Passive;
                }
            }
            else if (aMessage.Success)
            {
                nDestState = FinSecureKeyState.Passive;
            }

            if (nDestState == FinSecureKeyState.Null)
                return;

            // Matches the layout built by _CreateHKSAK: with segment version 3 the extra profile
            // element at position 4 moves the key name from 4 to 5.
            int nOffset = ((aSegment.Version >= 3) ? 5 : 4);

            string sKeyType = aSegment.GetStringElement(nOffset, 4)!;
            int nKeyNo = aSegment.GetIntegerElement(nOffset, 5);
            int nKeyVersion = aSegment.GetIntegerElement(nOffset, 6);

            FinSecureKeyType nKeyType;
            if (sKeyType == "D")
            {
                nKeyType = FinSecureKeyType.UserSignatureKey;
            }
            else if (sKeyType == "S")
            {
                nKeyType = FinSecureKeyType.UserAuthenticationKey;
            }
            else if (sKeyType == "V")
            {
                nKeyType = FinSecureKeyType.UserCipheringKey;
            }
            else
            {
                return;
            }

            FinSecureKey? aUserKeyOfUserID = aSecMed.ObtainKey
                (m_aContact, nKeyType, 999, 999);
            FinSecureKey? aUserKeyOfKeyNoVer = aSecMed.ObtainKey
                (m_aContact, nKeyType, nKeyNo, nKeyVersion);

            int nSecProfVersion = 1;
            // FinTS 2 segments carry no profile version, so 1 is assumed.
            if (aSegment.Version >= 3)
                nSecProfVersion = aSegment.GetIntegerElement(4, 2);
            // The key is only elevated when its current state compares at or below the target
            // state in the enum order.
            if (aUserKeyOfKeyNoVer != null
                && aUserKeyOfKeyNoVer.KeyState <= nDestState)
            {
                aUserKeyOfKeyNoVer.KeyNumber = nKeyNo;
                aUserKeyOfKeyNoVer.KeyVersion = nKeyVersion;
    #pragma warning disable CS8604
                aSecMed.ElevateKey(m_aContact, aUserKeyOfKeyNoVer, nDestState);
    #pragma warning restore CS8604
            }
            // If we succeeded with the key we requested, we have to reset
            // the older key.
            if (m_nDialogType == FinDialogType.KeyChange)
            {
                if (aStatusSegment!=null && aStatusSegment.ContainsCode(3250))
                {   // Hinweis, dass die Nutzung der Schlüsselversion in
                    // Kürze ausläuft! Bitte führen Sie rechtzeitig einen
                    // Schlüsselwechsel durch.
                    CancelDialog();
                }
                // The previous key of this type is reset only on a successful status without code
                // 3260 and only if it is a different instance from the new one.
                if (aStatusSegment!=null && aStatusSegment.Success 
                && !aStatusSegment.ContainsCode(3260) 
                && aUserKeyOfUserID != null 
                && aUserKeyOfUserID != aUserKeyOfKeyNoVer)
                {
                    aSecMed.ResetKey(m_aContact, aUserKeyOfUserID);
                    // In that case we have to use the new key for our current
                    // conversation.
                    if (ReferenceEquals(aUserKeyOfUserID, m_aAuthKey)
                    && m_aContact.SecurityProcVersion == nSecProfVersion)
                    {
                        m_aAuthKey = aUserKeyOfKeyNoVer;
                    }
                }
            }
        }

        private void _ProcessHKSSP(FinOrder aOrder, FinMessage aMessage)
        {
            FinStatusSegment aStatusSegment = aOrder.StatusSegment!;
            FinSegment aSegment = aOrder.ResponseSegment!;

            if (aStatusSegment.Success && aSegment != null)
            {
                IFinSecurityMedia aSecureMatter = m_aContact.SecurityMedia;

                FinSecureKey? aKey;
                aKey = aSecureMatter.ObtainKey(m_aContact,
                    FinSecureKeyType.UserAuthenticationKey, 999, 999);
                if (aKey != null)
                    aSecureMatter.ResetKey(m_aContact, aKey);
                aKey = aSecureMatter.ObtainKey(m_aContact,
                    FinSecureKeyType.UserCipheringKey, 999, 999);
                if (aKey != null)
                    aSecureMatter.ResetKey(m_aContact, aKey);
            }
        }

        #endregion

        #region Trace protocol

        /// <summary>
        /// Accesses the TraceSwitch with the name "Galvira.FinTS.TraceSwitch".
        /// </summary>
        public static TraceSwitch TraceSwitch => g_aTraceSwitch;

        /// <summary>
        /// This property accesses a text version of protocol trace facility.
        /// </summary>
        public string? TraceText =>
            m_sbTrace?.ToString();

        /// <summary>
        /// Reset the protocol trace.
        /// </summary>
        public void ClearTrace()
        {
            if (m_sbTrace != null)
                m_sbTrace.Length = 0;
        }

        /// <summary>
        /// Append text to protocol trace facility.
        /// </summary>
        public void TraceAppend(string sTraceText)
        {
            m_sbTrace?.AppendLine( sTraceText );
        }

        /// <summary>
        /// Append text to protocol trace facility.
        /// </summary>
        internal void TraceLine(TraceLevel nTraceLevel, string? sTraceText)
        {
            if (sTraceText != null)
            {
                // The switch only filters Trace output; the text is always added to the dialog's
                // own trace.
                if (nTraceLevel <= g_aTraceSwitch.Level)
                    Trace.WriteLine(sTraceText);
                TraceAppend(sTraceText);
            }
        }

        /// <summary>
        /// Dump a message buffer to protocol trace facility.
        /// </summary>
        internal void TraceMsgBuf(TraceLevel nTraceLevel, string? sHeader, FinMessageBuffer aMsgBuf)
        {
            if (sHeader != null)
                TraceLine(nTraceLevel, sHeader);
            foreach (FinSegmentBuffer aSegBuf in aMsgBuf.CreateMessageBuffers())
                TraceLine(nTraceLevel, aSegBuf.ToString());
        }

        #endregion

        #region Private fields

        private static string? g_sProductRegisterNo;
        private static string? g_sProductVersion;

        private FinDialogState
                    m_nState;

        private FinContact m_aContact;
        private IFinCommService? m_aCommService;
        private IFinFilter? m_aCommFilter;

        private FinLanguage
                    m_nLanguage;
        private int m_nResponseTimeout;

        private string? m_sDialogID;
        private FinDialogType m_nDialogType;
        private string? m_sDialogTypeParam;
        private string? m_sCustID;

        private bool
                    m_fSCA;
        private int m_nSecurityFunction;
        private int m_nFinTSVersion;

        private int m_nMsgNo;

        private FinTanProcessParameters? m_aTanProc;
        private FinEncryption m_nEncryption;

        private int m_nCalledTickCount;
        private int m_nSentTickCount;
        private int m_nReceivedTickCount;
        private int m_nReturnedTickCount;

        // Bank notices (HIKIM) received during dialog initialisation:
        private FinSegments m_aBankNotices = new FinSegments();

        // Needed to prove that you are who you are:
        private FinSecureKey? m_aAuthKey;

        private string? m_sPin;

        /// <summary>
        /// Dispose sets this to null, after which TraceText returns null and appends are skipped.
        /// </summary>
        private StringBuilder m_sbTrace = new StringBuilder(20000);

        private static TraceSwitch g_aTraceSwitch;

        static FinDialog()
        {
            g_aTraceSwitch = new TraceSwitch("Galvira.FinTS.TraceSwitch"
                                    , "Galvira.FinTS.TraceSwitch");
            // The API revision is the default product version unless the client or contact sets
            // one.
            g_sProductVersion 
                = FinUtil.ApiVersion.Revision.ToString(
                                    CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
