/*
 * Holds the single active session over a Model: the selected account choice, the list of choices
 * offered, a banking-in-progress flag and a small key/value store. Create disposes any previous
 * session and builds a new one, which prepares the model, builds the choices list, subscribes to
 * account, group and app-update changes and selects a default account. Every selection change goes
 * through _SetAcctChoice, which raises SelectedAcctsChanged and maintains the anchor account that
 * ExtendAcctChoice needs. ToggleAcctChoice and ExtendAcctChoice compute account arrays that
 * _SelectAccts turns into a single account or a new AcctSet. When accounts or groups change, the
 * choices list is rebuilt and a selection missing from it is dropped.
 */
namespace Galvira.FinModel {

public sealed class ModelSession {
    public event System.EventHandler BankingInProgressChanged;
    public event System.EventHandler<ModelSessionSelectionChangeEventArgs> SelectedAcctsChanged;

    /// <summary>
    /// Minutes; _WantsRundrufOnStart subtracts this from the current time to get the cutoff for a
    /// stale account.
    /// </summary>
    internal const int DEFAULT_RUNDRUFONSTARTGRACEPERIOD = 30;

    /// <summary>
    /// Current session, set by Create and cleared by Dispose, so Singleton is null before Create
    /// and after Dispose.
    /// </summary>
    private static ModelSession g_aSingleton;
    private Model m_aModel;
    private bool m_fRundrufOnStart;
    private bool m_fBankingInProgress = false;
    private AllAccts m_aAllAcctsChoice = null;
    /// <summary>
    /// Always starts with m_aAllAcctsChoice; rebuilt by _AcctsChanged, which compares it element by
    /// element with the new list to decide whether the choices changed.
    /// </summary>
    private AcctChoice[] m_vAvailableAcctChoices = null;
    private AcctChoice m_aSelectedAcctChoice = null;
    /// <summary>
    /// Start of the range for ExtendAcctChoice; set when a single account is selected and cleared
    /// when a group or set is.
    /// </summary>
    private Acct m_aAnchorAcct = null;
    /// <summary>
    /// Arbitrary per-session values keyed by string; lost when the session is disposed or replaced
    /// by Create.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, object> m_vSessionState
        = new System.Collections.Generic.Dictionary<string, object>();


    // static operations...
    public static void Create(Model aModel) {
        // Disposing the old session unhooks its model events and nulls g_aSingleton before the new
        // instance is stored.
        if (g_aSingleton != null)
            g_aSingleton.Dispose();
        g_aSingleton = new ModelSession(aModel);
    }

    private ModelSession(Model aModel) {
        aModel.Prepare(); // some ModelSession initialization requires this

        this.m_aModel = aModel;
        this.m_fRundrufOnStart = _WantsRundrufOnStart(aModel);
        this.m_aAllAcctsChoice = new AllAccts(aModel);
        // Order matters: m_aModel and m_aAllAcctsChoice must be set before
        // _GetAvailableAcctChoices reads them, and the choices must exist before GetDefaultAcct
        // iterates them.
        this.m_vAvailableAcctChoices = _GetAvailableAcctChoices();

        aModel.Accts.CollectionChanged += Accts_Changed;
        if (m_aModel.Groups != null)
            aModel.Groups.CollectionChanged += Groups_Changed;

        if (Galvira.AppBase.App.Singleton.Update != null)
            Galvira.AppBase.App.Singleton.Update.Changed += AppUpdate_Changed;

        // this is the inital selection...
        this._SetAcctChoice(this.GetDefaultAcct());
    }

    /// <summary>
    /// Clears the subscriber lists so no later raise reaches old handlers, detaches from the same
    /// model and app-update events the constructor hooked, and nulls every reference;
    /// GetChoicesCount still works afterwards because it checks for the null list.
    /// </summary>
    public void Dispose() {
        this.BankingInProgressChanged = null;
        this.SelectedAcctsChanged = null;

        if (m_aModel != null) {
            m_aModel.Accts.CollectionChanged -= Accts_Changed;
            if (m_aModel.Groups != null)
                m_aModel.Groups.CollectionChanged -= Groups_Changed;

            m_aModel.KillEvents();
            m_aModel = null;
        }
        if (Galvira.AppBase.App.Singleton.Update != null)
            Galvira.AppBase.App.Singleton.Update.Changed -= AppUpdate_Changed;

        this.m_aAllAcctsChoice = null;
        this.m_vAvailableAcctChoices = null;
        this.m_aSelectedAcctChoice = null;
        this.m_aAnchorAcct = null;
        this.m_vSessionState = null;
        g_aSingleton = null;
    }


    // instance properties...
    public static ModelSession Singleton {
        get { return g_aSingleton; }
    }

    public Model Model {
        get { return m_aModel; }
    }

    public bool RundrufOnStart {
        get { return m_fRundrufOnStart; }
        set { m_fRundrufOnStart = value; }
    }

    public bool BankingInProgress {
        get { return m_fBankingInProgress; }
        // Raises BankingInProgressChanged only when the value actually changes; assigning the same
        // value is silent.
        set {
            if (value != m_fBankingInProgress) {
                m_fBankingInProgress = value;
                this.OnBankingInProgressChanged(System.EventArgs.Empty);
            }
        }
    }

    public AcctChoice SelectedAcctChoice {
        get { return this.m_aSelectedAcctChoice; }
    }

    public AcctChoiceType SelectedAcctChoiceType {
        get {
            if (m_aSelectedAcctChoice == null)
                return AcctChoiceType.None;
            else
                return m_aSelectedAcctChoice.ChoiceType;
        }
    }

    /// <summary>
    /// Returns a new empty array rather than null when nothing is selected, so callers can iterate
    /// without a null check.
    /// </summary>
    public Acct[] SelectedAccts {
        get {
            if (m_aSelectedAcctChoice == null)
                return new Acct[0];
            else
                return m_aSelectedAcctChoice.GetAccts();
        }
    }

    public int SelectedAcctCount {
        get {
            if (m_aSelectedAcctChoice == null)
                return 0;
            else
                return m_aSelectedAcctChoice.GetAccts().Length;
        }
    }

    public bool HaveSelection {
        get { return m_aSelectedAcctChoice != null; }
    }

    public bool IsSelectedAcct(Acct aAcct) {
        if (m_aSelectedAcctChoice == null)
            return false;
        Acct[] a_aAccts = m_aSelectedAcctChoice.GetAccts();
        return System.Array.IndexOf(a_aAccts, aAcct) >= 0;
    }

    /// <summary>
    /// True for the selected choice itself and for every choice when AllAccts is selected, while a
    /// single-account selection highlights only itself. For a group or set selection, a choice is
    /// highlighted when it has at least one account and all of them are selected: selection {A,B,C}
    /// highlights group {A,B} but not {A,D}.
    /// </summary>
    public bool IsHighlight(AcctChoice aChoice) {
        if (m_aSelectedAcctChoice == null)
            return false;
        if (m_aSelectedAcctChoice == aChoice)
            return true;
        if (m_aSelectedAcctChoice.ChoiceType == AcctChoiceType.Acct)
            return false;
        if (m_aSelectedAcctChoice.ChoiceType == AcctChoiceType.AllAccts)
            return true;
        Acct[] a_aAccts = aChoice.GetAccts();
        return a_aAccts != null && a_aAccts.Length > 0 &&
            this._SelectionContainsAccts(aChoice.GetAccts());
    }

    public Acct FirstAcct {
        get {
            if (m_aSelectedAcctChoice == null)
                return null;
            Acct[] a_aAccts = m_aSelectedAcctChoice.GetAccts();
            return a_aAccts.Length == 0 ? null : a_aAccts[0];
        }
    }

    public Acct SingleAcct {
        get {
            if (m_aSelectedAcctChoice == null)
                return null;
            Acct[] a_aAccts = m_aSelectedAcctChoice.GetAccts();
            return a_aAccts.Length != 1 ? null : a_aAccts[0];
        }
    }

    public bool HaveOfflineAccts {
        get {
            if (m_aSelectedAcctChoice == null)
                return false;
            foreach (Acct a_aAcct in m_aSelectedAcctChoice.GetAccts()) {
                if (a_aAcct.IsOfflineAccount)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Bit test: matches an account whose type shares at least one flag with nType and that is
    /// offline.
    /// </summary>
    public bool HaveOfflineAcctTypes(AcctTypes nType) {
        AcctChoice a_aSelectedChoice = Galvira.FinModel.ModelSession.Singleton.SelectedAcctChoice;
        if (a_aSelectedChoice == null)
            return false;
        foreach (Acct a_aAcct in a_aSelectedChoice.GetAccts()) {
            if ((a_aAcct.AcctType & nType) != 0 && a_aAcct.IsOfflineAccount)
                return true;
        }
        return false;
    }

    public bool HaveOnlineAccts {
        get {
            if (m_aSelectedAcctChoice == null)
                return false;
            foreach (Acct a_aAcct in m_aSelectedAcctChoice.GetAccts()) {
                if (a_aAcct.IsOnlineAccount)
                    return true;
            }
            return false;
        }
    }

    public bool HaveOnlineAcctsTypes(AcctTypes nType) {
        AcctChoice a_aSelectedChoice = Galvira.FinModel.ModelSession.Singleton.SelectedAcctChoice;
        if (a_aSelectedChoice == null)
            return false;
        foreach (Acct a_aAcct in a_aSelectedChoice.GetAccts()) {
            if ((a_aAcct.AcctType & nType) != 0 && a_aAcct.IsOnlineAccount)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Uses exact equality with AcctTypes.Bank rather than a bit test, so a type combining Bank
    /// with other flags does not match.
    /// </summary>
    public bool HaveOrderAccts {
        get {
            if (m_aSelectedAcctChoice == null)
                return false;
            foreach (Acct a_aAcct in m_aSelectedAcctChoice.GetAccts()) {
                if (a_aAcct.IsOnlineAccount && a_aAcct.AcctType == AcctTypes.Bank)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Union of the selected accounts' type flags; an empty selection or no selection gives None.
    /// </summary>
    public AcctTypes SelectedAcctTypes {
        get {
            if (m_aSelectedAcctChoice == null)
                return AcctTypes.None;
            AcctTypes n_nTypes = AcctTypes.None;
            foreach (Acct a_aAcct in m_aSelectedAcctChoice.GetAccts()) {
                n_nTypes |= a_aAcct.AcctType;
            }
            return n_nTypes;
        }
    }

    public ViewID SupportedViews {
        get {
            if (m_aSelectedAcctChoice == null)
                return ViewID.None;
            return m_aSelectedAcctChoice.SupportedViews;
        }
    }

    /// <summary>
    /// Returns the currency shared by all selected accounts, or the default code when nothing is
    /// selected, the selection is empty or the codes differ: EUR, EUR gives EUR, while EUR, USD
    /// gives the default.
    /// </summary>
    public string CurrencyCode {
        get {
            if (m_aSelectedAcctChoice == null)
                return Galvira.World.WorldInfo.DefaultCurrencyCode;
            Acct[] a_aAccts = m_aSelectedAcctChoice.GetAccts();
            if (a_aAccts.Length == 0)
                return Galvira.World.WorldInfo.DefaultCurrencyCode;
            string s_sCurrencyCode = a_aAccts[0].CurrencyCode;
            for (int i = 1; i < a_aAccts.Length; i++) {
                if (s_sCurrencyCode != a_aAccts[i].CurrencyCode)
                    return Galvira.World.WorldInfo.DefaultCurrencyCode;
            }
            return s_sCurrencyCode;
        }
    }

    public string SelectionTitle {
        get {
            if (m_aSelectedAcctChoice == null)
                return string.Empty;
            return m_aSelectedAcctChoice.ListPrimaryText;
        }
    }

    public string SelectionSubTitle {
        get {
            if (m_aSelectedAcctChoice == null)
                return string.Empty;
            return m_aSelectedAcctChoice.ListSecondaryText;
        }
    }


    // select an account or set of accounts...
    public void SelectAcct(Acct aAcct) {
        this._SetAcctChoice(aAcct);
    }

    public void SelectAllAccts() {
        this._SetAcctChoice(this.m_aAllAcctsChoice);
    }

    /// <summary>
    /// Returns false only when aChoice is already selected; passing null clears a selection and
    /// returns true.
    /// </summary>
    public bool SelectAcctChoice(AcctChoice aChoice) {
        if (m_aSelectedAcctChoice == aChoice)
            return false;
        this._SetAcctChoice(aChoice);
        return true;
    }

    public void SelectDefaultAcct() {
        this._SetAcctChoice(this.GetDefaultAcct());
    }

    /// <summary>
    /// Returns true when the selection changed, and false for null, for the already selected
    /// choice, or when toggling would leave no account selected.
    /// </summary>
    public bool ToggleAcctChoice(AcctChoice aChoice) {
        if (aChoice == null)
            return false;

        if (m_aSelectedAcctChoice == null) {
            this._SetAcctChoice(aChoice);
            return true;
        }
        // clicking on the selected account...
        if (m_aSelectedAcctChoice == aChoice)
            return false;

        Acct[] vSelection = m_aSelectedAcctChoice.GetAccts();
        Acct[] vToggle = aChoice.GetAccts();
        var vSelectionSet = new System.Collections.Generic.List<Acct>(vSelection);

        switch (aChoice.ChoiceType) {

        case AcctChoiceType.AllAccts: {
                this._SetAcctChoice(aChoice);
                return true;
            }
        case AcctChoiceType.AcctGroup: {
                // Groups toggle as a whole: if every account of the group is already selected they
                // are all removed, otherwise only the missing ones are added, so selection {A}
                // plus group {A,B} gives {A,B}.
                if (this._SelectionContainsAccts(vToggle))
                    vSelectionSet.RemoveAll(aAcct => System.Array.IndexOf(vToggle, aAcct) >= 0);
                else {
                    foreach (Acct aAcct in vToggle) {
                        if (!vSelectionSet.Contains(aAcct))
                            vSelectionSet.Add(aAcct);
                    }
                }
                break;
            }
        case AcctChoiceType.Acct:
        case AcctChoiceType.AcctSet: {
                // Each account flips on its own: selection {A,B} toggled with C gives {A,B,C}, and
                // toggled with B gives {A}, which _SelectAccts turns back into a single-account
                // choice.
                foreach (Acct aAcct in vToggle) {
                    if (!vSelectionSet.Remove(aAcct))
                        vSelectionSet.Add(aAcct);
                }
                break;
            }
        }

        // An empty result leaves the selection unchanged and returns false.
        return this._SelectAccts(vSelectionSet.ToArray());
    }

    /// <summary>
    /// Range selection from the anchor account to aChoice, accepted only for single-account
    /// choices; other types return false and change nothing.
    /// </summary>
    public bool ExtendAcctChoice(AcctChoice aChoice) {
        if (aChoice == null)
            return false;
        if (aChoice.ChoiceType != AcctChoiceType.Acct)
            return false;

        // With no anchor, as after a group or set selection, the target becomes the selection and
        // the new anchor.
        if (m_aAnchorAcct == null) {
            this._SetAcctChoice(aChoice);
            return true;
        }

        // Indices come from this list, so the range follows its order, not the order in which
        // accounts were picked.
        Acct[] a_aAccts = m_aModel.Accts.GetAccts(AcctTypes.All, true, true, AcctFlags.Hide);
        int n_nIndexAnchor = System.Array.IndexOf(a_aAccts, m_aAnchorAcct);
        int n_nIndexTarget = System.Array.IndexOf(a_aAccts, (Acct)aChoice);
        // If either account is missing from the list, only the target is selected.
        if (n_nIndexAnchor < 0 || n_nIndexTarget < 0) {
            this._SetAcctChoice(aChoice);
            return true;
        }
        // Swap so the loop runs upward: anchor at 5 and target at 2 become 2..5, selecting four
        // accounts. The resulting AcctSet clears m_aAnchorAcct in _SetAcctChoice, so a further
        // extend selects only its target.
        if (n_nIndexTarget < n_nIndexAnchor) {
            int n_nT = n_nIndexAnchor;
            n_nIndexAnchor = n_nIndexTarget;
            n_nIndexTarget = n_nT;

        }
        var r_vSelection = new System.Collections.Generic.List<Acct>();
        for (int i = n_nIndexAnchor; i <= n_nIndexTarget; i++)
            r_vSelection.Add(a_aAccts[i]);
        return this._SelectAccts(r_vSelection.ToArray());
    }

    /// <summary>
    /// Prefers the first Bank account in choice order, otherwise the first account of any type;
    /// with no single-account choice it returns null, and selecting that leaves nothing selected.
    /// </summary>
    public Acct GetDefaultAcct() {
        Acct r_aDefaultAcct = null;
        foreach (AcctChoice s_aChoice in m_vAvailableAcctChoices) {
            if (s_aChoice.ChoiceType == AcctChoiceType.Acct) {
                Acct s_aAcct = s_aChoice as Acct;
                if (s_aAcct.AcctType == AcctTypes.Bank) {
                    r_aDefaultAcct = s_aAcct;
                    break;
                }
                if (r_aDefaultAcct == null)
                    r_aDefaultAcct = s_aAcct;
            }
        }
        return r_aDefaultAcct;
    }


    // choices list...
    public AcctChoice AllAcctsChoice {
        get { return m_aAllAcctsChoice; }
    }

    public AcctChoice[] GetChoices() {
        return m_vAvailableAcctChoices;
    }

    public int GetChoicesCount() {
        if (m_vAvailableAcctChoices == null)
            return 0;
        return m_vAvailableAcctChoices.Length;
    }

    /// <summary>
    /// Returns -1 when nothing is selected or when the selected choice is not found in the choices
    /// list.
    /// </summary>
    public int GetChoicesIndex() {
        if (m_aSelectedAcctChoice == null)
            return -1;
        return System.Array.IndexOf(m_vAvailableAcctChoices, m_aSelectedAcctChoice);
    }


    // app-lifetime state...
    public void SetSessionState(string sKey, object aValue) {
        m_vSessionState[sKey] = aValue;
    }

    public object GetSessionState(string sKey) {
        object r_aValue;
        m_vSessionState.TryGetValue(sKey, out r_aValue);
        return r_aValue;
    }

    /// <summary>
    /// Missing keys give 0; a stored value that is not a boxed int makes the cast throw.
    /// </summary>
    public int GetSessionStateInt(string sKey) {
        int r_nValue = 0;
        object n_aValue;
        if (m_vSessionState.TryGetValue(sKey, out n_aValue)) {
            r_nValue = (int)n_aValue;
        }
        return r_nValue;
    }

    /// <summary>
    /// Missing keys give null; a stored value that is not a string makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public string GetSessionStateString(string sKey) {
        string r_sValue = null;
        object n_aValue;
        if (m_vSessionState.TryGetValue(sKey, out n_aValue)) {
            r_sValue = (string)n_aValue;
        }
        return r_sValue;
    }


    // instance operations...
    private void OnBankingInProgressChanged(System.EventArgs e) {
        if (this.BankingInProgressChanged != null) {
            this.BankingInProgressChanged(this, e);
        }
    }

    private void OnSelectedAcctsChanged(ModelSessionSelectionChangeEventArgs aArgs) {
        if (this.SelectedAcctsChanged != null) {
            this.SelectedAcctsChanged(this, aArgs);
        }
    }

    private void Accts_Changed(object sender, System.EventArgs e) {
        this._AcctsChanged();
    }

    private void Groups_Changed(object sender, System.EventArgs e) {
        this._AcctsChanged();
    }

    /// <summary>
    /// Runs the notification producer inside Model.UpdateModel each time the app-update object
    /// reports a change.
    /// </summary>
    void AppUpdate_Changed(object sender, System.EventArgs e) {
        this.m_aModel.UpdateModel(aModel => {
            UpdateNotification.ProduceNotifications(aModel); // might produce the dirty flag
        });
    }

    /// <summary>
    /// Always raises SelectedAcctsChanged with at least the Accts flag. Choices is added when the
    /// rebuilt list differs from the old one, and Choice when the current selection is absent from
    /// the new list. Clearing the selection here does not go through _SetAcctChoice, so
    /// m_aAnchorAcct keeps its value.
    /// </summary>
    private void _AcctsChanged() {
        ModelSessionSelectionChange nChange = ModelSessionSelectionChange.Accts;
        AcctChoice[] vAvailableAcctChoices = _GetAvailableAcctChoices();
        if (!((System.Collections.IStructuralEquatable)vAvailableAcctChoices).Equals(m_vAvailableAcctChoices, System.Collections.Generic.EqualityComparer<AcctChoice>.Default)) {
            m_vAvailableAcctChoices = vAvailableAcctChoices;
            nChange |= ModelSessionSelectionChange.Choices;
            if (m_aSelectedAcctChoice != null &&
                    System.Array.IndexOf(m_vAvailableAcctChoices, m_aSelectedAcctChoice) < 0) {
                nChange |= ModelSessionSelectionChange.Choice;
                m_aSelectedAcctChoice = null;
            }
        }
        this.OnSelectedAcctsChanged(new ModelSessionSelectionChangeEventArgs(nChange));
    }

    /// <summary>
    /// True when every account in vAccts is in the current selection; an empty vAccts yields true,
    /// and no selection yields false.
    /// </summary>
    private bool _SelectionContainsAccts(Acct[] vAccts) {
        if (m_aSelectedAcctChoice == null)
            return false;
        Acct[] a_aAccts = m_aSelectedAcctChoice.GetAccts();
        foreach (Acct aAcct in vAccts) {
            if (System.Array.IndexOf(a_aAccts, aAcct) < 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Maps a computed account list to a choice: one account becomes that account, two or more a
    /// new AcctSet, and zero returns false without touching the selection.
    /// </summary>
    private bool _SelectAccts(Acct[] vAccts) {
        if (vAccts.Length == 1) {
            this._SetAcctChoice(vAccts[0]);
            return true;
        }
        if (vAccts.Length == 0)
            return false;
        this._SetAcctChoice(new AcctSet(m_aModel, vAccts));
        return true;
    }

    /// <summary>
    /// The event fires only when the choice reference changes, but the anchor is updated on every
    /// call: a single account becomes the anchor, a group or set clears it, and AllAccts or null
    /// leave it as it was.
    /// </summary>
    private void _SetAcctChoice(AcctChoice aChoice) {
        if (aChoice != m_aSelectedAcctChoice) {
            m_aSelectedAcctChoice = aChoice;
            this.OnSelectedAcctsChanged(new ModelSessionSelectionChangeEventArgs(ModelSessionSelectionChange.Choice));
        }
        if (aChoice != null) {
            switch (aChoice.ChoiceType) {
            case AcctChoiceType.Acct: {
                    m_aAnchorAcct = aChoice as Acct;
                    break;
                }
            case AcctChoiceType.AcctGroup:
            case AcctChoiceType.AcctSet: {
                    // this has resulted in a multi-account set...
                    m_aAnchorAcct = null;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// AllAcctsChoice always comes first; the rest is either the flat account list, when
    /// ModelOEM.NoGroups is set, or the group-structured choices added by the groups collection.
    /// </summary>
    private AcctChoice[] _GetAvailableAcctChoices() {
        var vAccts = new System.Collections.Generic.List<AcctChoice>();
        vAccts.Add(m_aAllAcctsChoice);
        if (Galvira.FinModel.ModelOEM.NoGroups) {
            vAccts.AddRange(m_aModel.Accts.GetAccts(AcctTypes.All, true, true, AcctFlags.Hide));
        }
        else {
            m_aModel.Groups.AddGroupedAcctChoices(vAccts, true, true, false);
        }
        return vAccts.ToArray();
    }

    /// <summary>
    /// True only when the AutoRundrufOnStart setting is on, the model has contacts, and some
    /// account from GetRundrufAccts has a SendRecvDateTime older than the grace cutoff; an account
    /// last synced 45 minutes ago passes the 30-minute cutoff, and one synced 10 minutes ago does
    /// not.
    /// </summary>
    static bool _WantsRundrufOnStart(Model aModel) {
        if (!aModel.Settings.AutoRundrufOnStart)
            return false;
        if (aModel.Contacts.Count == 0)
            return false;
        System.DateTime s_tDtGrace = System.DateTime.Now.AddMinutes(-DEFAULT_RUNDRUFONSTARTGRACEPERIOD);
        foreach (Acct s_aAcct in aModel.GetRundrufAccts()) {
            if (s_aAcct.SendRecvDateTime < s_tDtGrace)
                return true;
        }
        return false;
    }
}

}
