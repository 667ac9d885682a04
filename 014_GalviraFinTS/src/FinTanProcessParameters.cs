namespace Galvira.FinTS {
	/// <summary>
	/// Die bei der Nutzerin registrierten TAN-Verfahren (aka TAN-Mechanismen)
	/// HITANS Segment version 3 - 7:
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "In FinTS it is spelled Parameters")]
	public class FinTanProcessParameters {
		public int SegmentVersion;

		/// <summary>
		/// Sicherheitsfunktion, kodiert (Security function, ISO code)
		/// </summary>
		public int SecurityFunction;

		/// <summary>
		/// 1=Einschrittverfahren, 2=Zweischrittverfahren, 3=Zweischrittverfahren mit mehreren TAN-Einreichungen pro Dialog
		/// </summary>
		public int TanProcess;

		/// <summary>
		/// Technical identification of the TAN procedure.
		/// </summary>
		public string TechnicalIdentification;

		/// <summary>
		/// Name (de)
		/// </summary>
		public string Name;

		/// <summary>
		/// Maximale Länge der TAN
		/// </summary>
		public int MaxTanLength;

		/// <summary>
		/// TAN-Format
		/// </summary>
		public int TanFormat;

		/// <summary>
		/// Bezeichnung des Rueckgabewertes (Challenge Text).
		/// </summary>
		public string ChallengeLabel;
		public int MaxChallengeLength;

		public bool MultiTanAllowed;				// ('J'=true, 'N'=false)
		public int ActiveTanListCount;

		public bool PostponedTanAllowed;
		public bool TanListNoReqd;					// "TAN benötigt Listennummer"
		public bool CancelOrderAllowed;

		public bool ChallengeClassReqd;				// ('J'=true, 'N'=false)
		public bool ChallengeAmountReqd;			// ('J'=true, 'N'=false)

		public string TanMediaInitMode;
		public int TanMediaNameReqd;

		/// <summary>
		/// Number of active TAN media, if indicated.
		/// </summary>
		public int? ActiveTanMediaCount;

		// only version 7
		public string ZkaTanProc;                       // Name of ZKA-TAN-procedure e.g. "Decoupled"
		public string ZkaTanProcVersion;

		public bool SmsChargingAcctReqd;			// ('J'=true, 'N'=false)
		public bool ChallengeStructd;				// ('J'=true, 'N'=false)
		public bool OrderingAcctReqd;					// ('J'=true, 'N'=false)

		public bool MultipleTanOrdersAllowed;		// ('J'=true, 'N'=false)
		public FinHash OrderHashMode;

		public bool ResponseHHDUCReqd;

		public bool DecoupledPollingAllowed						// whether to use HKTAN polling
		{
			get { return fDecoupledPollingAllowed; }
			set { fDecoupledPollingAllowed = value; }
		}
		private bool fDecoupledPollingAllowed;

		private const int DEFAULT_DECOUPLEDMAXPOLLSALLOWED = 300;
		private const int MAX_DECOUPLEDMINSECONDS = 10;
		public int DecoupledMaxPollsAllowed;
		public int DecoupledMinSecondsBeforePolling;
		public int DecoupledMinSecondsBetweenPolls;
		public bool DecoupledManualConfirmationPossible;

		/// <summary>
		/// Falls back to the technical identification when no procedure name is set, and matches
		/// prefixes case-insensitively. Returns "M" for mobile, "G" for generator, otherwise null.
		/// Throws if both names are null.
		/// </summary>
		public string GetTanMediaClass() {
			string sZKATanProc = ZkaTanProc;
			if (string.IsNullOrEmpty(sZKATanProc))
				sZKATanProc = TechnicalIdentification;

			sZKATanProc = sZKATanProc.ToUpperInvariant();

			if (sZKATanProc.StartsWith("MTAN") || sZKATanProc.StartsWith("SMSTAN") || sZKATanProc.StartsWith("MOBILETAN"))
				return "M";
			if (sZKATanProc.StartsWith("CHIPTAN") || sZKATanProc.StartsWith("HHD"))
				return "G";

			return null;
		}

		/// <summary>
		/// Decoupled requires segment version 7, a two-step process and one of the two exact,
		/// case-sensitive procedure names.
		/// </summary>
		public bool IsDecoupled { get { return (SegmentVersion >= 7) && (TanProcess == 2) && ((ZkaTanProc == "Decoupled") || (ZkaTanProc == "DecoupledPush")); } }

		/// <summary>
		/// Targobank app requires special handling for polling
		/// </summary>
		internal bool IsTargobankDecoupled { get {
				// Targobank "easyTAN" push app
				if ((SecurityFunction == 923) && (TechnicalIdentification == "easyTAN"))
				{
					return true;
				}
				return false;
		} }

		/// <summary>
		/// For the special case the total default budget is spread over the fixed interval: 300 / 5
		/// = 60 polls.
		/// </summary>
		public int GetDecoupledMaxPollsAllowed() {
			if (IsTargobankDecoupled)
				return DEFAULT_DECOUPLEDMAXPOLLSALLOWED / GetDecoupledMinSecondsBetweenPolls();

			// Zero or negative means the bank gave no limit, so 300 is used.
			int n = DecoupledMaxPollsAllowed;
			if (n <= 0)
				n = DEFAULT_DECOUPLEDMAXPOLLSALLOWED;
			return n;
		}

		public int GetDecoupledMinSecondsBeforePolling() {
			if (IsTargobankDecoupled)
				return 5;

			// Clamped to 1..10 seconds, so 0 becomes 1 and 30 becomes 10.
			int n = DecoupledMinSecondsBeforePolling;
			if (n < 1)
				n = 1;
			else if (n > MAX_DECOUPLEDMINSECONDS)
				n = MAX_DECOUPLEDMINSECONDS;
			return n;
		}

		public int GetDecoupledMinSecondsBetweenPolls() {
			if (IsTargobankDecoupled)
				return 5;

			// Same 1..10 clamp as the delay before the first poll.
			int n = DecoupledMinSecondsBetweenPolls;
			if (n < 1)
				n = 1;
			else if (n > MAX_DECOUPLEDMINSECONDS)
				n = MAX_DECOUPLEDMINSECONDS;
			return n;
		}

		public override string ToString() {
			return this.Name + " (" + this.SecurityFunction.ToString() + ")";
		}
	}
}
