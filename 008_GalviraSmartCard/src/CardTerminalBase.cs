/*
 * Provides the shared front end for card reader drivers. Each public operation checks that the
 * object is not disposed, that Init has run and that the slot number is in range, then calls the
 * matching abstract Internal hook under a lock on the instance. Subclasses supply the hardware
 * work through those hooks and fill the protected description fields, which the read-only
 * properties return. Init must succeed once before any other operation. Dispose clears the
 * description and makes every later call throw ObjectDisposedException.
 */
using System;

namespace Galvira.SmartCard
{
	/// <summary>
	/// Implements operations on a components card reader.
	///</summary>
	public abstract class CardTerminalBase : IDisposable, ICardTerminal
	{
		/// <summary>
		/// Set by Dispose(bool) and checked first by every public operation, so a disposed terminal
		/// reports ObjectDisposedException before any other error.
		/// </summary>
		protected	bool							m_fDisposed;
		protected	bool 							m_fIsInitialised = false;
		protected	CardTerminalConfig				m_aConfig;
		protected	string							m_sInternalName = null;
		protected	string							m_sManufacturerName = null;
		protected	string							m_sProductName = null;
		protected	string 							m_sProductVersion = null;
		protected	string							m_sProductAdditionalInfo = null;
		protected	string							m_sPhysicalConnection = null;
		protected	CardTerminalFunctionalUnits		m_nFunctionalUnits = CardTerminalFunctionalUnits.None;
		/// <summary>
		/// Valid slot numbers run from 0 to m_nSlots minus one, so with the default of 1 only slot
		/// 0 passes the range checks.
		/// </summary>
		protected	int 							m_nSlots = 1;
		protected	int 							m_nUserSlots = 1;
		/// <summary>
		/// Written by ConnectCard just before the connect hook runs, so the subclass reads the
		/// requested card type from here rather than from a parameter.
		/// </summary>
		protected	CardTypes						m_nCardType;


		//
		// Internal methods.
		//

		protected abstract void InternalInit(string sXmlConfig);
		protected abstract void InternalResetCardTerminal();
		protected abstract bool InternalIsCardPresent(int nSlot);
		protected abstract CardActivationResult InternalConnectCard(int nSlot, out byte[] vbATR);
		protected abstract CardActivationResult InternalReconnectCard(int nSlot);
		protected abstract CardResponseAPDU InternalSendCommand(int nSlot, CardCommandAPDU aCommand);
		protected abstract void InternalDisconnectCard(int nSlot);
		protected abstract void InternalDeliverCard(int nSlot, bool fCapture);




		//
		// Construction.
		//
		protected CardTerminalBase()
		{
		}

		/// <summary>
		/// Runs only if Dispose was never called, because Dispose suppresses finalisation; it
		/// passes false to the shared cleanup.
		/// </summary>
		~CardTerminalBase()
		{
			Dispose(false);
		}


		//
		// IDisposable implementation
		//
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clears state the same way whether called from Dispose or from the finaliser, and the
		/// flag check makes a second call do nothing. Setting m_nSlots to 0 leaves no valid slot
		/// numbers.
		/// </summary>
		protected virtual void Dispose(bool fDisposing)
		{
			if (m_fDisposed == false)
			{
				m_aConfig = null;
				m_sInternalName = null;
				m_sManufacturerName = null;
				m_sProductName = null;
				m_sProductVersion = null;
				m_sProductAdditionalInfo = null;
				m_sPhysicalConnection = null;
				m_nFunctionalUnits = CardTerminalFunctionalUnits.None;
				m_nSlots = 0;
				m_fIsInitialised = false;
				m_fDisposed = true;
			}
		}


		//
		// ICardTerminal implementation.
		//
		public CardTerminalConfig Config {get{return m_aConfig;}}

		public string InternalName {get{return m_sInternalName;}}

		public string ManufacturerName {get{return m_sManufacturerName;}}

		public string ProductName {get{return m_sProductName;}}

		public string ProductVersion {get{return m_sProductVersion;}}

		public string ProductAdditionalInfo {get{return m_sProductAdditionalInfo;}}

		public string PhysicalConnection {get{return m_sPhysicalConnection;}}

		public CardTerminalFunctionalUnits FunctionalUnits {get{return m_nFunctionalUnits;}}

		public int Slots {get{return m_nSlots;}}
		public int UserSlots {get{return m_nUserSlots;}}



		/// <summary>
		/// Stores the configuration and hands its Config string to InternalInit without taking the
		/// lock. The initialised flag is set only after InternalInit returns, so if the hook
		/// throws, the terminal stays uninitialised and Init may be called again. After a
		/// successful call, a second call throws InvalidOperationException.
		/// </summary>
		public void Init(CardTerminalConfig aConfig)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == true)
			{
				throw new InvalidOperationException();
			}
			if (aConfig == null)
			{
				throw new ArgumentNullException();
			}
	
			m_aConfig = aConfig;
			InternalInit(m_aConfig.Config);

			m_fIsInitialised = true;
		}



		public void ResetCardTerminal()
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}

			// Locking on the instance serialises this hook with every other locked operation on
			// the same terminal.
			lock(this)
			{
				InternalResetCardTerminal();
			}
		}



		public bool IsCardPresent(int nSlot)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}
			// With m_nSlots of 2, for example, slots 0 and 1 pass, while 2 or -1 throw
			// ArgumentOutOfRangeException.
			if (nSlot < 0 || nSlot >= m_nSlots)
			{
				throw new ArgumentOutOfRangeException();
			}

			lock(this)
			{
				return InternalIsCardPresent(nSlot);
			}
		}



		public CardActivationResult ConnectCard(int nSlot, CardTypes nCardType, out byte[] vbATR)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}
			if (nSlot < 0 || nSlot >= m_nSlots)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Assigned outside the lock, before InternalConnectCard runs. The ATR bytes come back
			// from the hook through the out parameter.
			m_nCardType = nCardType;

			lock(this)
			{
				return InternalConnectCard(nSlot, out vbATR);
			}
		}



		public CardActivationResult ReconnectCard(int nSlot)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}
			if (nSlot < 0 || nSlot >= m_nSlots)
			{
				throw new ArgumentOutOfRangeException();
			}

			lock(this)
			{
				return InternalReconnectCard(nSlot);
			}
		}



		public CardResponseAPDU SendCommand(int nSlot, CardCommandAPDU aCommand)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}
			if (nSlot < 0 || nSlot >= m_nSlots)
			{
				throw new ArgumentOutOfRangeException();
			}
			// The null check comes after the slot check, so a bad slot paired with a null command
			// reports the range error.
			if (aCommand == null)
			{
				throw new ArgumentNullException();
			}

			lock(this)
			{
				return InternalSendCommand(nSlot, aCommand);
			}
		}



		public void DisconnectCard(int nSlot)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}
			if (nSlot < 0 || nSlot >= m_nSlots)
			{
				throw new ArgumentOutOfRangeException();
			}

			lock(this)
			{
				InternalDisconnectCard(nSlot);
			}
		}


		/// <summary>
		/// fCapture is passed unchanged to InternalDeliverCard, which decides what it means.
		/// </summary>
		public void DeliverCard(int nSlot, bool fCapture)
		{
			if (m_fDisposed == true)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			if (m_fIsInitialised == false)
			{
				throw new InvalidOperationException();
			}
			if (nSlot < 0 || nSlot >= m_nSlots)
			{
				throw new ArgumentOutOfRangeException();
			}

			lock(this)
			{
				InternalDeliverCard(nSlot, fCapture);
			}
		}
	}
}
