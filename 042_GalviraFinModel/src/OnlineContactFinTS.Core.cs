using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.Attestation;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinModel
{
	/// <summary>
	/// The core of the FinTS online contact that its other parts (OnlineContact.FinTS.cs,
	/// OnlineContactFinTS*.cs) build on: the FinContact it wraps and its folder, and the
	/// contact's properties as OnlineContact declares them, taken from the FinContact.
	/// </summary>
	public partial class OnlineContactFinTS
	{
		/// <summary>
		/// Bank messages of a download below this code (the 0xxx successes) stay off the docket.
		/// </summary>
		private const int DOWNLOADSTATUSTHRESHOLD = 1000;

		/// <summary>
		/// Days back that statements are asked for; banks keep booked movements about this long.
		/// </summary>
		private const int MAXSTATEMENTHISTORY = 365;

		private const string ATTR_EXPERTMODE = "ExpertMode";
		private const string ATTR_PREFERHKEKA = "PreferHKEKA";
		private const string ATTR_PREFERMT940 = "PreferMT940";
		private const string ATTR_HVBDISTORDER = "HvbDistOrder";

		/// <summary>
		/// The product registration number the FinTS dialogs send (HKVVB) when a contact has none:
		/// the one entered in the developer settings, when there is one.
		/// </summary>
		internal static void UpdateProdReg()
		{
			string sProductRegisterNo = DeveloperSettings.ProductRegisterNo;
			if (!String.IsNullOrEmpty(sProductRegisterNo))
				FinDialog.ProductRegisterNo = sProductRegisterNo;
		}

		private IFinContactFolder m_aContactFolder;
		private FinContact m_aFinContact;
		private FinBanking m_aBanking;
		private Dictionary<BuilderType, FinOrderBuilder> m_vBuilders = new Dictionary<BuilderType, FinOrderBuilder>();

		// the attestation last obtained (SetupAttestationHeader), for this user, customer and day
		private string m_sAttestationUserID;
		private string m_sAttestationCustID;
		private DateTime m_tAttestationDate;
		private string m_sAttestationHeader;
		private string m_sAttestationToken;

		/// <summary>
		/// Attests the app to banks that ask for it (set by the app where the platform offers it).
		/// </summary>
		public static IAttestationProvider AttestationProvider { get; set; }

		internal OnlineContactFinTS(Model aModel, IFinContactFolder aContactFolder, FinContact aFinContact)
			: base(aModel)
		{
			m_aContactFolder = aContactFolder;
			m_aFinContact = aFinContact;
		}

		/// <summary>
		/// The FinTS contact (bank access) this online contact stands for.
		/// </summary>
		public FinContact FinContact => m_aFinContact;

		public override string Caption => Txt.Get("OnlineContactFinTS_Caption");

		/// <summary>
		/// New while the user has no keys (RDH/RAH) or the bank's parameters are missing, waiting
		/// for activation while the bank's keys are missing, in need of synchronisation while no
		/// user parameters (accounts) are known.
		/// </summary>
		public override OnlineContactStatus Status
		{
			get
			{
				if (m_aFinContact.IsRSA && m_aFinContact.PublicUserKeyModulus == null)
					return OnlineContactStatus.New;
				if (m_aFinContact.IsRSA && m_aFinContact.BankKeyFingerprint == null)
					return OnlineContactStatus.WaitForActivation;
				if (m_aFinContact.BPD == null || m_aFinContact.UPD == null)
					return OnlineContactStatus.NeedSynchronization;
				return OnlineContactStatus.Ready;
			}
		}

		public override Guid ContactGuid => m_aFinContact.ContactGuid;

		public override string ContactName
		{
			get { return m_aFinContact.ContactName; }
			set { m_aFinContact.ContactName = value; SetDirty(); }
		}

		public override string CountryCode
		{
			get { return m_aFinContact.CountryCode; }
			set { m_aFinContact.CountryCode = value; SetDirty(); }
		}

		public override string BankCode
		{
			get { return m_aFinContact.BankCode; }
			set { m_aFinContact.BankCode = value; SetDirty(); }
		}

		public override string UserID
		{
			get { return m_aFinContact.UserID; }
			set { m_aFinContact.UserID = value; SetDirty(); }
		}

		public override string CustomerID
		{
			get { return m_aFinContact.DefaultCustID; }
			set { m_aFinContact.InternalSetUserID(m_aFinContact.UserID, value); SetDirty(); }
		}

		/// <summary>
		/// The bank's server address (URL for PIN/TAN, host for the others).
		/// </summary>
		public override string Internet
		{
			get { return m_aFinContact.CommAddress; }
			set { m_aFinContact.SetCommService(m_aFinContact.CommService, value); SetDirty(); }
		}

		public override OnlineContactProtocol Protocol => OnlineContactProtocol.FinTS;

		public override string TanProcedure
		{
			get { return m_aFinContact.TanProcedure; }
			set { m_aFinContact.TanProcedure = value; SetDirty(); }
		}

		public override OnlineContactSecurityMediaType SecurityMediaType
		{
			get
			{
				switch (m_aFinContact.SecurityMediaType)
				{
					case FinSecurityMediaType.KeyFile:		return OnlineContactSecurityMediaType.KeyFile;
					case FinSecurityMediaType.SmartCard:	return OnlineContactSecurityMediaType.SmartCard;
				}
				return m_aFinContact.IsPinTan ? OnlineContactSecurityMediaType.TanList : OnlineContactSecurityMediaType.None;
			}
		}

		public override string SecurityMediaID
		{
			get { return m_aFinContact.SecurityMediaID; }
			set { m_aFinContact.SelectSecurityMedia(value); SetDirty(); }
		}

		public override int MaxStatementHistory => MAXSTATEMENTHISTORY;

		/// <summary>
		/// An account the bank lists in its user parameters; while it lists none, every account
		/// at the contact's bank code.
		/// </summary>
		public override bool SupportsAccount(Acct aAcct)
		{
			if (aAcct == null)
				return false;
			FinUserParamData aUPD = m_aFinContact.UPD;
			if (aUPD == null || aUPD.Count == 0)
				return aAcct.BankCode == m_aFinContact.BankCode;
			return _FindAcctInfo(aAcct) != null;
		}

		/// <summary>
		/// Opens a dialog with the bank: creates the FinBanking on the model thread (its forms
		/// ask the user), then begins the dialog for the customer ID.
		/// </summary>
		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			_MayQueryFinBanksService(false);
			_InvokeCreateBanking();
			if (m_aBanking == null)
				return false;
			FinDialogResult aResult = m_aBanking.BeginDialog(m_aFinContact.DefaultCustID);
			_AppendDialogResult(aResult);
			if (aResult.Code != FinDialogResultCode.Success)
			{
				_DisposeBanking();
				return false;
			}
			return true;
		}

		/// <summary>
		/// The user may edit the server address (the contact was set up in expert mode).
		/// </summary>
		public bool ExpertModeContact
		{
			get { return m_aFinContact[ATTR_EXPERTMODE] == "1"; }
			set { m_aFinContact[ATTR_EXPERTMODE] = value ? "1" : null; SetDirty(); }
		}

		/// <summary>
		/// Statements are fetched as electronic statements (HKEKA) before booked movements.
		/// </summary>
		public bool PreferHKEKA
		{
			get { return m_aFinContact[ATTR_PREFERHKEKA] == "1"; }
			set { m_aFinContact[ATTR_PREFERHKEKA] = value ? "1" : null; SetDirty(); }
		}

		/// <summary>
		/// The user's choice of MT940 statements over camt (kept with the contact, as the contact
		/// panel sets it).
		/// </summary>
		public bool PreferMT940
		{
			get { return m_aFinContact[ATTR_PREFERMT940] == "1"; }
			set { m_aFinContact[ATTR_PREFERMT940] = value ? "1" : null; SetDirty(); }
		}

		/// <summary>
		/// The bank takes distributed signatures the HypoVereinsbank way (kept with the contact,
		/// as the contact panel sets it).
		/// </summary>
		public bool HvbDistOrder
		{
			get { return m_aFinContact[ATTR_HVBDISTORDER] == "1"; }
			set { m_aFinContact[ATTR_HVBDISTORDER] = value ? "1" : null; SetDirty(); }
		}

		/// <summary>The FinTS version of the contact (300 = 3.0).</summary>
		public int Version
		{
			get { return m_aFinContact.FinTSVersion; }
			set { m_aFinContact.FinTSVersion = value; SetDirty(); }
		}

		public override void SetAttribute(string sAttrName, string sAttrValue)
		{
			m_aFinContact[sAttrName] = sAttrValue;
		}

		public override string GetAttribute(string sAttrName)
		{
			return m_aFinContact[sAttrName];
		}

		/// <summary>
		/// Saves the contact into its folder (adds it there the first time).
		/// </summary>
		public override void Save()
		{
			IFinContactFolder aFolder = m_aFinContact.ContactFolder ?? m_aContactFolder;
			if (aFolder == null)
				return;
			try
			{
				if (m_aFinContact.ContactFolder == null)
					aFolder.Add(m_aFinContact);
				else
					aFolder.Update(m_aFinContact);
			}
			catch (Exception aException)
			{
				App.Singleton.Logging.Exception(aException, "OnlineContactFinTS.Save");
			}
		}

		protected override void OnDelete()
		{
			IFinContactFolder aFolder = m_aFinContact.ContactFolder;
			if (aFolder != null)
				aFolder.Remove(m_aFinContact);
		}
	}
}
