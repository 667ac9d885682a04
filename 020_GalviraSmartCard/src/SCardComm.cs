using System;

namespace Galvira.SmartCard
{
	/// <summary>
	/// Smart card communication session class
	/// </summary>
	public class SCardComm : IDisposable
	{
		/// <summary>
		/// Has object been disposed?
		/// </summary>
		private bool m_fDisposed;


		/// <summary>
		/// Resource manager
		/// </summary>
		private SCardResourceManager m_aResourceManager;

		/// <summary>
		/// NULL handle constant
		/// </summary>
		internal const int NULL = 0;

		/// <summary>
		/// Connected card handle (NULL if none)
		/// </summary>
		private int m_hCard;

		/// <summary>
		/// Active card protocol
		/// </summary>
		private uint m_dwActiveProtocol;


		/// <summary>
		/// Connected reader (or null if none)
		/// </summary>
		private string m_sConnectedReader;
		
		
		/// <summary>
		/// Have cached control codes been initialized yet?
		/// </summary>
		private bool m_fGotFeatureCtlCodes;

		/// <summary>
		/// Cached FEATURE_VERIFY_PIN_DIRECT control code
		/// </summary>
		private int m_nCtlVerifyPinDirect;

		/// <summary>
		/// Cached FEATURE_MODIFY_PIN_DIRECT control code
		/// </summary>
		private int m_nCtlModifyPinDirect;

		/// <summary>
		/// Cached FEATURE_MCT_READERDIRECT control code
		/// </summary>
		private int m_nCtlMctReaderDirect;

		/// <summary>
		/// Cached FEATURE_MCT_UNIVERSAL control code
		/// </summary>
		private int m_nCtlMctUniversal;

		/// <summary>
		/// Cached FEATURE_IFD_PIN_PROP control code
		/// </summary>
		private int m_nCtlIfdPinProp;


		/// <summary>
		/// Have cached PIN properties been initialized yet?
		/// </summary>
		private bool m_fGotPinProps;

		/// <summary>
		/// Cached entry validation condition
		/// </summary>
		private byte m_bPinPropEntryValidationCondition;

		/// <summary>
		/// Cached TimeOut2
		/// </summary>
		private byte m_bPinPropTimeOut2;


		/// <summary>
		/// Generate an SCard IO Control Code.
		/// </summary>
		/// <param name="nFunctionCode"> Control Function Code </param>
		/// <returns> IO Control Code </returns>
		public static int SCardCtlCode(int nFunctionCode)
		{
			// The function code is ORed into the fixed high bits: 0x0D48 gives 0x42000D48. Bits
			// already set in the argument stay set.
			return 0x42000000 | nFunctionCode;
		}


		/// <summary>
		/// Construct a new SCard communication session object for
		/// the default reader.  Call Connect() to establish a communication
		/// channel.
		/// </summary>
		/// <param name="aResourceManager"> Resource manager for smart cards </param>
		public SCardComm(SCardResourceManager aResourceManager)
		{
			if (aResourceManager == null)
				throw new ArgumentNullException();

			m_aResourceManager = aResourceManager;
			// The protocol stays undefined until Connect succeeds, so Transmit refuses before
			// that.
			m_dwActiveProtocol = WinSCard.SCARD_PROTOCOL_UNDEFINED;
			_ResetCachedAttributes();
		}


		/// <summary>
		/// Destructor
		/// </summary>
		~SCardComm()
		{
			// _Dispose does not look at its flag, so the finalizer path also disconnects the card.
			_Dispose(false);
		}


		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			_Dispose(true);
			// Keeps the finalizer from running again after explicit disposal.
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// Dispose this object
		/// </summary>
		/// <param name="fDisposing"> True if called from Dispose() </param>
		private void _Dispose(bool fDisposing)
		{
			// A second call is a no-op.
			if (!m_fDisposed)
			{
				//
				// Disconnect from card
				//

				if (m_hCard != NULL)
				{
					// The result is ignored, so disposal, also from the finalizer, does not throw
					// here. The handle state is cleared either way.
					WinSCard.SCardDisconnect(m_hCard, 3);

					m_hCard = NULL;
					m_dwActiveProtocol = WinSCard.SCARD_PROTOCOL_UNDEFINED;
					m_sConnectedReader = null;
				}

				//
				// Release the managed resource
				//

				m_fDisposed = true;
				// After disposal ResourceManager returns null.
				m_aResourceManager = null;
				_ResetCachedAttributes();
			}
		}


		/// <summary>
		/// Reset all cached protocol attributes
		/// </summary>
		private void _ResetCachedAttributes()
		{
			//
			// Control code cache
			//

			m_fGotFeatureCtlCodes = false;
			m_nCtlVerifyPinDirect = NULL;
			m_nCtlModifyPinDirect = NULL;
			m_nCtlMctReaderDirect = NULL;
			m_nCtlMctUniversal = NULL;
			m_nCtlIfdPinProp = NULL;

			//
			// PIN properties cache
			//

			m_fGotPinProps = false;
			// These defaults stay in effect until _GetPinProps reads the reader's values; until
			// then TimeOut2 is reported as unsupported.
			m_bPinPropEntryValidationCondition = 7;
			m_bPinPropTimeOut2 = 0;
		}


		/// <summary>
		/// Resource manager
		/// </summary>
		public SCardResourceManager ResourceManager
		{
			get { return m_aResourceManager; }
		}


		/// <summary>
		/// Is the session currently established with a reader?
		/// </summary>
		public bool IsConnected
		{
			// This is based on the reader name alone; Reconnect clears the name together with the
			// card handle.
			get { return (m_sConnectedReader != null); }
		}


		/// <summary>
		/// Name of reader for the current session (if connected)
		/// </summary>
		public string ConnectedReader
		{
			get { return m_sConnectedReader; }
		}


		/// <summary>
		/// Establish a session with a reader and card
		/// </summary>
		/// <param name="sReader"> Name of smart card reader </param>
		/// <param name="nAccessMode"> Requested access mode </param>
		/// <param name="nPreferredProtocols"> Preferred protocol(s) </param>
		/// <returns>
		/// True if connection succeeded, false if card is
		/// missing or otherwise unpowered.
		/// </returns>
		public bool Connect(string sReader, SCardAccessMode nAccessMode, SCardProtocolIdentifiers nPreferredProtocols)
		{
			if (m_fDisposed)
				throw new ObjectDisposedException("SCardComm");

			// A second Connect on a live handle is refused, as is one when the resource manager
			// has no context.
			if ((m_hCard != NULL) ||
			    (m_aResourceManager.Context == NULL) ||
			    (m_sConnectedReader != null))
			{
				throw new InvalidOperationException();
			}

			uint dwShareMode = (uint) nAccessMode;
			uint dwPreferredProtocols = (uint) nPreferredProtocols;

			m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Verbose,
							$"SCardConnect({sReader}, {nAccessMode})");


			uint dwResult = WinSCard.SCardConnect(m_aResourceManager.Context,
			                                      sReader,
			                                      dwShareMode,
			                                      dwPreferredProtocols,
			                                      out m_hCard,
			                                      out m_dwActiveProtocol);
			if (dwResult == WinSCard.S_SUCCESS)
			{
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Verbose,
							"SCardConnect: SCARD_S_SUCCESS");

				// Only success records the reader, so IsConnected stays false after a removed-card
				// result.
				m_sConnectedReader = sReader;
				return true;
			}

			if (dwResult == WinSCard.SCARD_W_REMOVED_CARD)
			{
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Verbose,
							"SCardConnect: SCARD_W_REMOVED_CARD");

				return false;
			}

			m_aResourceManager.TraceLine(
						System.Diagnostics.TraceLevel.Verbose,
						"SCardConnect: 0x" + dwResult.ToString("X8"));

			// The throw after this call keeps the method from falling through without a result if
			// RaiseWin32ResponseCode returns.
			SCardException.RaiseWin32ResponseCode(dwResult);
			throw new InvalidProgramException();
		}


		/// <summary>
		/// Re-establish a session with a reader and card
		/// </summary>
		/// <param name="nAccessMode"> Requested access mode </param>
		/// <param name="nPreferredProtocols"> Preferred protocol(s) </param>
		/// <param name="nInitialization"> Requested initialization action </param>
		/// <returns>
		/// True if connection succeeded, false if card is
		/// missing or otherwise unpowered.
		/// </returns>
		public bool Reconnect(SCardAccessMode nAccessMode, SCardProtocolIdentifiers nPreferredProtocols, SCardDisposition nInitialization)
		{
			if (m_fDisposed)
				throw new ObjectDisposedException("SCardComm");

			if ((m_hCard == NULL) ||
			    (m_sConnectedReader == null))
			{
				throw new InvalidOperationException();
			}

			// Ejecting is not accepted as an initialization action.
			if (nInitialization == SCardDisposition.EjectCard)
				throw new ArgumentException();

			// Cleared before the call, which writes the negotiated protocol back through its out
			// argument.
			m_dwActiveProtocol = WinSCard.SCARD_PROTOCOL_UNDEFINED;

			m_aResourceManager.TraceLine(
						System.Diagnostics.TraceLevel.Verbose,
						"SCardReconnect(" + nAccessMode.ToString() +
						", " + nInitialization.ToString() + ")");

			uint dwResult = WinSCard.SCardReconnect(
			                            m_hCard,
			                            (uint) nAccessMode,
			                            (uint) nPreferredProtocols,
			                            (uint) nInitialization,
			                            out m_dwActiveProtocol);

			//
			// Special case after a successful card reset
			//

			if ((dwResult == 0) && (nInitialization == SCardDisposition.ResetCard))
			{
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Verbose,
							"SCardReconnect(" + nAccessMode.ToString() +
							", LeaveCard)");

				// After a successful reset, a second reconnect with LeaveCard follows, and its
				// result and protocol replace those of the first.
				dwResult = WinSCard.SCardReconnect(
			                            m_hCard,
			                            (uint) nAccessMode,
			                            (uint) nPreferredProtocols,
			                            (uint) SCardDisposition.LeaveCard,
			                            out m_dwActiveProtocol);
			}

			//
			// Evaluate result
			//

			if (dwResult == WinSCard.S_SUCCESS)
				return true;

			if (dwResult == WinSCard.SCARD_W_REMOVED_CARD)
			{
				// The handle is released and the session state cleared, so IsConnected reports
				// false and Connect can be called again.
				WinSCard.SCardDisconnect(m_hCard, (uint) SCardDisposition.LeaveCard);
				m_hCard = NULL;
				m_dwActiveProtocol = WinSCard.SCARD_PROTOCOL_UNDEFINED;
				m_sConnectedReader = null;
				_ResetCachedAttributes();
				return false;
			}

			SCardException.RaiseWin32ResponseCode(dwResult);
			throw new InvalidProgramException();
		}


		/// <summary>
		/// Terminate communication with current reader/card
		/// </summary>
		/// <param name="nDisposition"> Disposition for the card </param>
		public void Disconnect(SCardDisposition nDisposition)
		{
			if (m_fDisposed)
				throw new ObjectDisposedException("SCardComm");
			
			if ((m_hCard == NULL) ||
			    (m_sConnectedReader == null))
			{
				throw new InvalidOperationException();
			}

			m_aResourceManager.TraceLine(
						System.Diagnostics.TraceLevel.Verbose,
						"SCardDisconnect(" + nDisposition.ToString() + ")");

			uint dwResult = WinSCard.SCardDisconnect(m_hCard, (uint) nDisposition);

			// Local state and caches are cleared before the result is checked, so the session is
			// closed even when the call fails and an exception follows.
			m_hCard = NULL;
			m_dwActiveProtocol = WinSCard.SCARD_PROTOCOL_UNDEFINED;
			m_sConnectedReader = null;
			_ResetCachedAttributes();

			if (dwResult != WinSCard.S_SUCCESS)
				SCardException.RaiseWin32ResponseCode(dwResult);
		}


		/// <summary>
		/// Send and receive raw data using the active protocol
		/// </summary>
		/// <param name="vbSendBuffer"> Byte vector for sending data </param>
		/// <param name="vbRecvBuffer"> Byte vector for returning received data </param>
		public void Transmit(byte[] vbSendBuffer, out byte[] vbRecvBuffer)
		{
			if (m_fDisposed)
				throw new ObjectDisposedException("SCardComm");
			
			// Transmit also needs a negotiated protocol, which Reconnect clears before its call.
			if ((m_hCard == NULL) ||
			    (m_sConnectedReader == null) ||
			    (m_dwActiveProtocol == WinSCard.SCARD_PROTOCOL_UNDEFINED))
			{
				throw new InvalidOperationException();
			}

			//
			// Form request packets
			//

			var aSendReq = new WinSCard.SCARD_IO_REQUEST();
			aSendReq.dwProtocol = m_dwActiveProtocol;
			// cbPciLength must hold the marshalled size of the structure.
			aSendReq.cbPciLength = (uint) System.Runtime.InteropServices.Marshal.SizeOf(aSendReq);


			var aRecvReq = new WinSCard.SCARD_IO_REQUEST();
			aRecvReq.dwProtocol = m_dwActiveProtocol;
			aRecvReq.cbPciLength = (uint) System.Runtime.InteropServices.Marshal.SizeOf(aRecvReq);

			//
			// Transmit/Receive
			//

			const int RECV_BUF_SIZE = 4096 + 2;

			// Room for 4096 data bytes plus the two status bytes of a response APDU.
			byte[] vbRecvApduBytes = new byte[RECV_BUF_SIZE];
			uint dwRecvLength = (uint) vbRecvApduBytes.Length;

			// vbSendBuffer must not be null; its Length is read without a check.
			uint dwResult = WinSCard.SCardTransmit(
								m_hCard,
								aSendReq,
								vbSendBuffer,
								(uint) vbSendBuffer.Length,
								aRecvReq,
								vbRecvApduBytes,
								ref dwRecvLength);

			if (dwResult == WinSCard.S_SUCCESS)
			{
				// The reply is trimmed to the length the call reports.
				vbRecvBuffer = new byte[(int) dwRecvLength];
				System.Buffer.BlockCopy(vbRecvApduBytes, 0, vbRecvBuffer, 0, (int) dwRecvLength);
			}
			else
			{
				SCardException.RaiseWin32ResponseCode(dwResult);
				throw new InvalidProgramException();
			}
		}


		/// <summary>
		/// Send and receive APDU's using the active protocol
		/// </summary>
		/// <param name="aCommandAPDU"> Command APDU to send </param>
		/// <returns> Response APDU received </returns>
		public CardResponseAPDU TransmitAPDU(CardCommandAPDU aCommandAPDU)
		{
			//
			// Send APDU
			//

			m_aResourceManager.TraceLine(
						System.Diagnostics.TraceLevel.Verbose,
						aCommandAPDU.ToString());

			byte[] vbRecvAPDU;
			Transmit(aCommandAPDU.GenerateBytes(), out vbRecvAPDU);
			CardResponseAPDU aResponseAPDU = CardResponseAPDU.ParseBytes(vbRecvAPDU);

			//
			// Trace result
			//
			
			if (aResponseAPDU != null)
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Verbose,
							aResponseAPDU.ToString());

			// A null parse result is only skipped for tracing and is returned unchanged.
			return aResponseAPDU;
		}


		/// <summary>
		/// Issue a control command to the IFD
		/// </summary>
		/// <param name="nControlCode"> Control code </param>
		/// <param name="vbInBuffer"> Input buffer </param>
		/// <param name="vbOutBuffer"> Output buffer (or null if IFD returns no data) </param>
		/// <remarks>
		/// If the input buffer argument is null, the method will transparently pass
		/// a null value for the input buffer length argument to the IFD.  This is in
		/// contrast to passing a 0-length buffer, which causes the lengths to be
		/// passed through as 0 to the IFD.  The distinction between a 0-length input
		/// buffer and a null input buffer is needed for some IFD control routines.
		/// </remarks>
		public void Control(int nControlCode, byte[] vbInBuffer, out byte[] vbOutBuffer)
		{
			if (m_fDisposed)
				throw new ObjectDisposedException("SCardComm");
			
			if ((m_hCard == NULL) || (m_sConnectedReader == null))
				throw new InvalidOperationException();

			//
			// Form argument block for control call
			//
			
			byte[] vbRecvIfdBytes = new byte[4096];
			// A null input is still passed as a null buffer with length 0, unlike an empty array,
			// as the remarks above require.
			uint dwInBufferLength = (uint) ((vbInBuffer != null) ? vbInBuffer.Length : 0);

			uint dwOutBufferLength = 0;

			// Feature names are resolved only once the feature codes are cached.
			string sFunctionName = _GetFeatureCtlCodeName(nControlCode);

			m_aResourceManager.TraceLine(
						System.Diagnostics.TraceLevel.Verbose,
						"SCardControl(" + sFunctionName + ")");
			
			// Only non-empty input is traced.
			if ((vbInBuffer != null) && (vbInBuffer.Length > 0))
			{
				m_aResourceManager.TraceLine(
						System.Diagnostics.TraceLevel.Verbose,
						"    IN: " + CardHex.FromByteArray(vbInBuffer));
			}

			//
			// Call IFD
			//

			uint dwResult = WinSCard.SCardControl(m_hCard,
								(uint) nControlCode,
								vbInBuffer, dwInBufferLength,
								vbRecvIfdBytes, (uint) vbRecvIfdBytes.Length,
								out dwOutBufferLength);

			if (dwResult == WinSCard.S_SUCCESS)
			{
				// A reply with no data is returned as null, not as an empty array, so callers test
				// for null.
				if (dwOutBufferLength > 0)
				{
					vbOutBuffer = new byte[(int) dwOutBufferLength];
					System.Buffer.BlockCopy(vbRecvIfdBytes, 0,
								vbOutBuffer, 0, (int) dwOutBufferLength);

					m_aResourceManager.TraceLine(
								System.Diagnostics.TraceLevel.Verbose,
								"   OUT: " + CardHex.FromByteArray(vbOutBuffer));
				}
				else
				{
					vbOutBuffer = null;
				}
			}
			else
			{
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Warning,
							string.Format("SCardControl failed:  0x{0:X8}", dwResult));

				SCardException.RaiseWin32ResponseCode(dwResult);
				throw new InvalidProgramException();
			}
		}


		/// <summary>
		/// Convert control code number to friendly name for tracing
		/// </summary>
		/// <param name="nControlCode"> Control code </param>
		/// <returns> Friendly name string </returns>
		private string _GetFeatureCtlCodeName(int nControlCode)
		{
			// This is the fallback name, for example "IOCTL 0x42000D48". Once codes are cached,
			// the first matching field wins, so a code equal to several cached values gets the
			// first name.
			string sFunctionName = string.Format("IOCTL 0x{0:X8}", nControlCode);

			if (m_fGotFeatureCtlCodes)
			{
				if (nControlCode == m_nCtlVerifyPinDirect)
					sFunctionName = "FEATURE_VERIFY_PIN_DIRECT";
				else if (nControlCode == m_nCtlModifyPinDirect)
					sFunctionName = "FEATURE_MODIFY_PIN_DIRECT";
				else if (nControlCode == m_nCtlMctReaderDirect)
					sFunctionName = "FEATURE_MCT_READERDIRECT";
				else if (nControlCode == m_nCtlMctUniversal)
					sFunctionName = "FEATURE_MCT_UNIVERSAL";
				else if (nControlCode == m_nCtlIfdPinProp)
					sFunctionName = "FEATURE_IFD_PIN_PROP";
			}

			return sFunctionName;
		}


		/// <summary>
		/// Active protocol for the session (if connected)
		/// </summary>
		public SCardProtocolIdentifiers ActiveProtocol
		{
			get { return (SCardProtocolIdentifiers) m_dwActiveProtocol; }
		}


		/// <summary>
		/// IOCTL code for FEATURE_VERIFY_PIN_DIRECT
		/// </summary>
		public int FeatureVerifyPinDirect
		{
			get
			{
				_EnsureFeatureCtlCodes();
				return m_nCtlVerifyPinDirect;
			}
		}


		/// <summary>
		/// IOCTL code for FEATURE_MODIFY_PIN_DIRECT
		/// </summary>
		public int FeatureModifyPinDirect
		{
			get
			{
				_EnsureFeatureCtlCodes();
				return m_nCtlModifyPinDirect;
			}
		}


		/// <summary>
		/// IOCTL code for FEATURE_MCT_READERDIRECT
		/// </summary>
		public int FeatureMctReaderDirect
		{
			get
			{
				_EnsureFeatureCtlCodes();
				return m_nCtlMctReaderDirect;
			}
		}


		/// <summary>
		/// IOCTL code for FEATURE_MCT_UNIVERSAL
		/// </summary>
		public int FeatureMctUniversal
		{
			get
			{
				_EnsureFeatureCtlCodes();
				return m_nCtlMctUniversal;
			}
		}


		/// <summary>
		/// IOCTL code for FEATURE_IFD_PIN_PROP
		/// </summary>
		public int FeatureIfdPinProp
		{
			get
			{
				_EnsureFeatureCtlCodes();
				return m_nCtlIfdPinProp;
			}
		}



		/// <summary>
		/// Perform direct PIN verification
		/// </summary>
		/// <param name="aPinBlock"> PIN block params </param>
		/// <param name="bTimeOut"> Timeout in seconds (0 for default) </param>
		/// <param name="bTimeOut2"> Timeout in seconds after first key stroke (0 for default) </param>
		/// <param name="bEntryValidationCondition"> Entry validation condition </param>
		/// <param name="vbData"> CCID command data </param>
		/// <returns> Card response </returns>
		public int VerifyPinDirect(SCardPinBlock aPinBlock, byte bTimeOut, byte bTimeOut2,
					byte bEntryValidationCondition, byte[] vbData)
		{
			//
			// Check parameters and capability
			//

			if ((aPinBlock == null) || (vbData == null))
				throw new ArgumentNullException();

			// Throws InvalidOperationException if the codes are not cached yet and there is no
			// session.
			_EnsureFeatureCtlCodes();

			// NULL means the reader did not list this feature and the Secoder probe did not mark
			// it.
			if (m_nCtlVerifyPinDirect == NULL)
				throw new NotSupportedException(
							"FEATURE_VERIFY_PIN_DIRECT");

			//
			// Build PC/SC structure
			//

			var vbIfdCmd = _BuildPinVerifyStructure(
						aPinBlock, bTimeOut, bTimeOut2,
						bEntryValidationCondition, vbData);

			//
			// Secoder legacy support
			//

			byte[] vbReplyIfdBuffer;

			// -1 is set only by _SecoderInfo. The structure is then sent as an APDU through
			// Transmit instead of an IFD control call.
			if (m_nCtlVerifyPinDirect == -1)
			{
				// The only difference from the ModifyPinDirect wrapper is P1, which is 0x00 here
				// and 0x01 there.
				CardCommandAPDU aSecoderPinVerifyAPDU = new CardCommandAPDU(
							0xFF, 0x91, 0x00, 0x01, vbIfdCmd);

				// The extended form is forced for the wrapped structure.
				aSecoderPinVerifyAPDU.AlwaysExtended = true;

				CardResponseAPDU aResponseAPDU = TransmitAPDU(
						aSecoderPinVerifyAPDU);

				// The whole response, status included, becomes the reply, so only a bare two-byte
				// status word passes the check below.
				vbReplyIfdBuffer = aResponseAPDU.GenerateBytes();
			}
			else
			{
				Control(m_nCtlVerifyPinDirect,
						vbIfdCmd,
						out vbReplyIfdBuffer);
			}

			//
			// Returns two bytes response value
			//

			if ((vbReplyIfdBuffer == null) || (vbReplyIfdBuffer.Length != 2))
			{
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Error,
							"FEATURE_VERIFY_PIN_DIRECT: Illegal result value!");

				// A reply that is not exactly two bytes is reported as 0x6B80, which the caller
				// cannot tell apart from that status coming from the card.
				return 0x6B80;
			}

			// The first byte is the high byte: 90 00 gives 0x9000.
			int nResponseValue = (vbReplyIfdBuffer[0] << 8) +
						vbReplyIfdBuffer[1];

			return nResponseValue;
		}
		

		/// <summary>
		/// Perform direct PIN modification
		/// </summary>
		/// <param name="aPinBlock"> PIN block parameters </param>
		/// <param name="bTimeOut"> Timeout in seconds (0 for default) </param>
		/// <param name="bTimeOut2"> Timeout in seconds after first key stroke (0 to disable) </param>
		/// <param name="bInsertionOffsetOld"> Insertion char position in block for old PIN </param>
		/// <param name="bInsertionOffsetNew"> Insertion char position in block for new PIN </param>
		/// <param name="bConfirmPIN"> Require PIN entry twice (yes or no) </param>
		/// <param name="bEntryValidationCondition"> Entry validation condition </param>
		/// <param name="vbData"> CCID command data </param>
		/// <returns> Card response </returns>
		public int ModifyPinDirect(SCardPinBlock aPinBlock, byte bTimeOut, byte bTimeOut2,
					byte bInsertionOffsetOld, byte bInsertionOffsetNew,
					byte bConfirmPIN, byte bEntryValidationCondition, byte[] vbData)
		{
			//
			// Check parameters and capability
			//

			if ((aPinBlock == null) || (vbData == null))
				throw new ArgumentNullException();

			_EnsureFeatureCtlCodes();

			if (m_nCtlModifyPinDirect == NULL)
				throw new NotSupportedException(
							"FEATURE_MODIFY_PIN_DIRECT");

			//
			// Build PC/SC structure
			//

			var vbIfdCmd = _BuildModifyPinStructure(
						aPinBlock, bTimeOut, bTimeOut2,
						bInsertionOffsetOld, bInsertionOffsetNew,
						bConfirmPIN, bEntryValidationCondition, vbData);

			//
			// Secoder legacy support
			//
			byte[] vbReplyIfdBuffer;
			if (m_nCtlModifyPinDirect == -1)
			{
				CardCommandAPDU aSecoderPinModifyAPDU = new CardCommandAPDU(
							0xFF, 0x91, 0x01, 0x01, vbIfdCmd);

				aSecoderPinModifyAPDU.AlwaysExtended = true;

				CardResponseAPDU aResponseAPDU = TransmitAPDU(
						aSecoderPinModifyAPDU);

				vbReplyIfdBuffer = aResponseAPDU.GenerateBytes();
			}
			else
			{
				Control(m_nCtlModifyPinDirect,
						vbIfdCmd,
						out vbReplyIfdBuffer);
			}

			//
			// Returns two bytes response value
			//

			if ((vbReplyIfdBuffer == null) || (vbReplyIfdBuffer.Length != 2))
			{
				// Gives the same 0x6B80 result as VerifyPinDirect, but without a trace line.
				return 0x6B80;
			}

			int nResponseValue = (vbReplyIfdBuffer[0] << 8) + vbReplyIfdBuffer[1];

			return nResponseValue;
		}


		/// <summary>
		/// Send raw bytes to reader using FEATURE_MCT_READERDIRECT
		/// </summary>
		/// <param name="vbMctIn"> CCID packet to send </param>
		/// <returns> RDR_to_PC/CCID response packets from reader </returns>
		public byte[] MctReaderDirect(byte[] vbMctIn)
		{
			_EnsureFeatureCtlCodes();

			// A null vbMctIn is passed through Control as a null input.
			if (m_nCtlMctReaderDirect == NULL)
				throw new NotSupportedException("FEATURE_MCT_READERDIRECT");

			byte[] vbResult;
			Control(m_nCtlMctReaderDirect, vbMctIn, out vbResult);

			return vbResult;
		}


		/// <summary>
		/// Send and receive bytes to reader using FEATURE_MCT_UNIVERSAL
		/// </summary>
		/// <param name="nSAD"> Source address </param>
		/// <param name="nDAD"> Destination address </param>
		/// <param name="vbCmdAPDU"> Command APDU </param>
		/// <returns> Response APDU </returns>
		public byte[] MctUniversal(ref byte nSAD, ref byte nDAD, byte[] vbCmdAPDU)
		{
			_EnsureFeatureCtlCodes();

			if (m_nCtlMctUniversal == NULL)
				throw new NotSupportedException("FEATURE_MCT_UNIVERSAL");

			//
			// Form command block
			//

			int nCmdAPDU_length = vbCmdAPDU.Length;
			// The header is 4 bytes (SAD, DAD and a 16-bit length) followed by the APDU. vbCmdAPDU
			// must not be null.
			byte[] vbIfdCmd = new byte[4 + nCmdAPDU_length];

			vbIfdCmd[0] = nSAD;
			vbIfdCmd[1] = nDAD;

			// BitConverter uses host byte order, so on a little-endian host a 5-byte APDU gives 05
			// 00. Lengths above 65535 are truncated by the cast.
			System.Buffer.BlockCopy(BitConverter.GetBytes((ushort) nCmdAPDU_length), 0,
									  vbIfdCmd, 2, 2);

			System.Buffer.BlockCopy(vbCmdAPDU, 0,
									  vbIfdCmd, 4, nCmdAPDU_length);

			//
			// Call IFD
			//

			byte[] vbReplyIfdBuffer;
			Control(m_nCtlMctUniversal, vbIfdCmd, out vbReplyIfdBuffer);

			//
			// Parse output block
			//

			if ((vbReplyIfdBuffer == null) || (vbReplyIfdBuffer.Length < 6))
			{
				// A reply shorter than six bytes (the 4-byte header plus a two-byte status) ends
				// here.
				throw new ApplicationException("FEATURE_MCT_UNIVERSAL");
			}

			// The reply's addresses are written back to the caller through the ref arguments.
			nSAD = vbReplyIfdBuffer[0];
			nDAD = vbReplyIfdBuffer[1];

			// The length is not checked against the reply; a value beyond the bytes received makes
			// BlockCopy throw ArgumentException.
			int nRespAPDU_length = BitConverter.ToUInt16(vbReplyIfdBuffer, 2);

			byte[] vbRespAPDU = new byte[nRespAPDU_length];
			System.Buffer.BlockCopy(	vbReplyIfdBuffer, 4,
										vbRespAPDU, 0,
										nRespAPDU_length);

			//
			// Done
			//

			return vbRespAPDU;
		}



		/// <summary>
		/// Current PIN entry validation condition
		/// </summary>
		public byte PinPropEntryValidationCondition
		{
			get
			{
				_EnsurePinProps();
				return m_bPinPropEntryValidationCondition;
			}
		}


		/// <summary>
		/// Whether TimeOut2 is supported by the IFD
		/// </summary>
		public bool PinPropTimeOut2
		{
			get
			{
				_EnsurePinProps();
				// Any nonzero reported byte counts as supported; with no reported properties this
				// is false.
				return (m_bPinPropTimeOut2 != 0);
			}
		}



		/// <summary>
		/// Cache feature IOCTL codes if needed
		/// </summary>
		private void _EnsureFeatureCtlCodes()
		{
			if (!m_fGotFeatureCtlCodes)
			{
				if (m_fDisposed)
					throw new ObjectDisposedException("SCardComm");

				if ((m_hCard == NULL) || (m_sConnectedReader == null))
					throw new InvalidOperationException();
		
				_GetFeatureCtlCodes();
				// This is set even when the fetch failed, so the fetch is not retried until
				// Disconnect or disposal resets the cache. It is set after the fetch, so the
				// fetch's own Control call is traced under its raw hex name.
				m_fGotFeatureCtlCodes = true;
			}
		}


		/// <summary>
		/// Obtain current values of the direct I/O control codes in the SCARD PIN framework
		/// </summary>
		private void _GetFeatureCtlCodes()
		{
			byte[] vbReplyIfdBuffer;

			try
			{
				// GET_FEATURE_REQUEST is sent with a null input buffer.
				Control(SCardCtlCode((int) WinSCard.CTL_CODE.GET_FEATURE_REQUEST),
						null,
						out vbReplyIfdBuffer);
			}
			catch (SCardException e)
			{
				//
				// Secoder Reader req : If feature request is not supported,
				//  probe the reader for secoder support
				//

				if (e.ResponseCode == SCardResponseCode.UnsupportedFeature)
				{
					// Only UnsupportedFeature triggers the probe. Any other failure leaves every
					// code NULL, so the feature methods throw NotSupportedException.
					_SecoderInfo();
				}
				return;
			}
			catch
			{
				return;
			}

			//
			// Parse feature request reply
			//

			if (vbReplyIfdBuffer == null)
				return;
			
			// Each entry is 6 bytes: a tag, a length byte that is not read, and a 4-byte control
			// code. A trailing partial entry is skipped, and an empty reply sets nothing.
			for (int nRdrIndex = 0; (nRdrIndex + 6) <= vbReplyIfdBuffer.Length; nRdrIndex += 6)
			{
				byte nTag = vbReplyIfdBuffer[nRdrIndex + 0];

				// The code is read little-endian first. A high half other than 0x0031 or 0x0022 is
				// taken as a big-endian reader and read again. Example: bytes 00 31 20 30 give
				// 0x30203100, which fails the test, so they are read again as 0x00312030.
				int nIoctlCode =	(vbReplyIfdBuffer[nRdrIndex + 2]) +
									(vbReplyIfdBuffer[nRdrIndex + 3] << 8) +
									(vbReplyIfdBuffer[nRdrIndex + 4] << 16) +
									(vbReplyIfdBuffer[nRdrIndex + 5] << 24);

				if (((nIoctlCode & 0xFFFF0000) != 0x00310000) &&
						((nIoctlCode & 0xFFFF0000) != 0x00220000))
				{
					//
					// Big endian reader!
					//

					nIoctlCode =	(vbReplyIfdBuffer[nRdrIndex + 2] << 24) +
									(vbReplyIfdBuffer[nRdrIndex + 3] << 16) +
									(vbReplyIfdBuffer[nRdrIndex + 4] << 8) +
									(vbReplyIfdBuffer[nRdrIndex + 5]);
				}

				// Unknown tags are ignored, and a repeated tag overwrites the earlier code.
				switch (nTag)
				{
					case (byte) WinSCard.CTL_CODE.FEATURE_VERIFY_PIN_DIRECT:
						m_nCtlVerifyPinDirect = nIoctlCode;
						break;

					case (byte) WinSCard.CTL_CODE.FEATURE_MODIFY_PIN_DIRECT:
						m_nCtlModifyPinDirect = nIoctlCode;
						break;

					case (byte) WinSCard.CTL_CODE.FEATURE_MCT_READERDIRECT:
						m_nCtlMctReaderDirect = nIoctlCode;
						break;

					case (byte) WinSCard.CTL_CODE.FEATURE_MCT_UNIVERSAL:
						m_nCtlMctUniversal = nIoctlCode;
						break;

					case (byte) WinSCard.CTL_CODE.FEATURE_IFD_PIN_PROP:
						m_nCtlIfdPinProp = nIoctlCode;
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Secoder : Init all ioctls for secoder reader
		/// </summary>
		/// <returns>
		/// True if success, false if fail
		/// </returns>
		private bool _SecoderInfo()
		{
			try
			{
				//
				// Prepare a Secoder APDU request
				//
				CardCommandAPDU aSecoderAPDU = new CardCommandAPDU(
							0xFF, 0x91, 0, 0, new byte[1], 0);

				aSecoderAPDU.AlwaysExtended = true;

				CardResponseAPDU aResponseAPDU = TransmitAPDU(
									aSecoderAPDU);

				//
				// The reader accepts the SECODER command
				//
				if (!aResponseAPDU.IsError)
				{
					// Only verify and modify are routed this way; the other feature codes stay
					// NULL. A non-error reply is the only thing that marks the reader.
					m_nCtlVerifyPinDirect = -1;
					m_nCtlModifyPinDirect = -1;
				}
			}
			catch
			{
				// Any failure of the probe is swallowed, and the caller ignores the returned
				// false.
				m_aResourceManager.TraceLine(
							System.Diagnostics.TraceLevel.Error,
							"SECODER INFO exception!");
				return false;
			}
			return true;
		}


		/// <summary>
		/// Cache PIN properties if needed
		/// </summary>
		private void _EnsurePinProps()
		{
			if (!m_fGotPinProps)
			{
				//
				// GET_FEATURE_REQUEST
				//

				_EnsureFeatureCtlCodes();

				//
				// GET_READER_PIN_PROPERTIES
				//

				if (m_nCtlIfdPinProp != 0)
					_GetPinProps();

				//
				// Done
				//

				m_fGotPinProps = true;
			}
		}


		/// <summary>
		/// Get PIN properties on IFD
		/// </summary>
		private void _GetPinProps()
		{
			byte[] vbReplyIfdBuffer;

			try
			{
				Control(m_nCtlIfdPinProp, null, out vbReplyIfdBuffer);
			}
			catch
			{
				//
				// This API is optional, use defaults
				//

				return;
			}

			if (vbReplyIfdBuffer == null)
				return;
			
			// Fewer than four bytes keeps the defaults; only bytes 2 and 3 are read.
			if (vbReplyIfdBuffer.Length < 4)
				return;

			m_bPinPropEntryValidationCondition = vbReplyIfdBuffer[2];
			m_bPinPropTimeOut2 = vbReplyIfdBuffer[3];
		}


		/// <summary>
		/// Build PIN block structure for direct PIN verification
		/// </summary>
		/// <param name="aPinBlock"> PIN block params </param>
		/// <param name="bTimeOut"> Timeout in seconds (0 for default) </param>
		/// <param name="bTimeOut2"> Timeout in seconds after first key stroke (0 for default) </param>
		/// <param name="bEntryValidationCondition"> Entry validation condition </param>
		/// <param name="vbData"> CCID command data </param>
		/// <returns> Byte vector containing structurte </returns>
		private byte[] _BuildPinVerifyStructure(SCardPinBlock aPinBlock,
					byte bTimeOut, byte bTimeOut2,
					byte bEntryValidationCondition, byte[] vbData)
		{
			// A 19-byte fixed header is followed by the command data, so 5 data bytes give 24
			// bytes.
			var vbStruct = new byte[19 + vbData.Length];

			//
			// Fixed header
			//

			vbStruct[0] = bTimeOut;
			vbStruct[1] = bTimeOut2;
			vbStruct[2] = aPinBlock.GetPinFormatString();
			vbStruct[3] = aPinBlock.GetPinBlockString();
			vbStruct[4] = aPinBlock.GetPinLengthFormat();
			// Values above 255 wrap in the byte cast: 300 becomes 44.
			vbStruct[5] = (byte) aPinBlock.NbCharMax;
			vbStruct[6] = (byte) aPinBlock.NbCharMin;
			vbStruct[7] = bEntryValidationCondition;
			vbStruct[8] = 1;			// Number of messages = 1
			vbStruct[9] = 7;
			vbStruct[10] = 4;
			vbStruct[11] = 0;
			vbStruct[12] = 0;
			vbStruct[13] = 0;
			vbStruct[14] = 0;

			// The data length is written as four bytes in host byte order at offsets 15 to 18; on
			// a little-endian host 5 becomes 05 00 00 00.
			System.Buffer.BlockCopy(BitConverter.GetBytes((uint) vbData.Length), 0,
									  vbStruct, 15, 4);

			//
			// Command data block
			//

			System.Buffer.BlockCopy(vbData, 0,
									  vbStruct, 19, vbData.Length);

			//
			// Done
			//

			return vbStruct;
		}


		/// <summary>
		/// Build PIN block structure for direct PIN modification
		/// </summary>
		/// <param name="aPinBlock"> PIN block parameters </param>
		/// <param name="bTimeOut"> Timeout in seconds (0 for default) </param>
		/// <param name="bTimeOut2"> Timeout in seconds after first key stroke (0 to disable) </param>
		/// <param name="bInsertionOffsetOld"> Insertion char position in block for old PIN </param>
		/// <param name="bInsertionOffsetNew"> Insertion char position in block for new PIN </param>
		/// <param name="bConfirmPIN"> Require PIN entry twice (yes or no) </param>
		/// <param name="bEntryValidationCondition"> Entry validation condition </param>
		/// <param name="vbData"> CCID command data </param>
		/// <returns> Byte block representing structure </returns>
		private byte[] _BuildModifyPinStructure(SCardPinBlock aPinBlock,
					byte bTimeOut, byte bTimeOut2, byte bInsertionOffsetOld, byte bInsertionOffsetNew,
					byte bConfirmPIN, byte bEntryValidationCondition, byte[] vbData)
		{
			// A 24-byte fixed header is followed by the data, with the length at offsets 20 to 23.
			var vbStruct = new byte[24 + vbData.Length];

			//
			// Fixed header
			//

			vbStruct[0] = bTimeOut;
			vbStruct[1] = bTimeOut2;
			vbStruct[2] = aPinBlock.GetPinFormatString();
			vbStruct[3] = aPinBlock.GetPinBlockString();
			vbStruct[4] = aPinBlock.GetPinLengthFormat();
			vbStruct[5] = bInsertionOffsetOld;
			vbStruct[6] = bInsertionOffsetNew;
			vbStruct[7] = (byte) aPinBlock.NbCharMax;
			vbStruct[8] = (byte) aPinBlock.NbCharMin;
			vbStruct[9] = bConfirmPIN;
			vbStruct[10] = bEntryValidationCondition;
			vbStruct[11] = 3;			// Number of messages = 3
			vbStruct[12] = 7;
			vbStruct[13] = 4;
			vbStruct[14] = 0;
			vbStruct[15] = 1;
			vbStruct[16] = 2;
			vbStruct[17] = 0;
			vbStruct[18] = 0;
			vbStruct[19] = 0;

			System.Buffer.BlockCopy(BitConverter.GetBytes((uint) vbData.Length), 0,
									  vbStruct, 20, 4);

			//
			// Command data block
			//

			System.Buffer.BlockCopy(vbData, 0,
									  vbStruct, 24, vbData.Length);

			//
			// Done
			//

			return vbStruct;
		}
	}
}
