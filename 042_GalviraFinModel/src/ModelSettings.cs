/*
 * Stores model settings as ModelSetting objects in the model collection and keeps a name-indexed
 * dictionary in step through the load, add and remove hooks. GetValue prefers a model entry and
 * falls back to the app-wide settings for names the model lacks; SetValue creates, updates or
 * removes entries and raises SettingChanged. The typed properties pass this collection to
 * AppSettingsExtensions along with a key and a default, and two of them cache their value in a
 * field after the first read.
 */
using System.Collections.Generic;

namespace Galvira.FinModel {

using IAppSettings = Galvira.AppBase.IAppSettings;
using App = Galvira.AppBase.App;
using SepaTriState = Galvira.Sepa.SepaTriState;
using AppSettingsExtensions = Galvira.AppBase.AppSettingsExtensions;

public class ModelSettings: ModelCollection, IAppSettings {
    public const string KEY_OUTBOX_SENDIMMEDIATELY = "Outbox_SendImmediately";
    public const string KEY_OUTBOX_STORAGEPERIOD = "Outbox_StoragePeriod";
    public const string KEY_PRINTING_TEXTSIZEFIXED = "PrintingTextSizeFixed";
    public const string KEY_PRINTING_TEXTSIZE = "PrintingTextSize";
    public const string KEY_PRINTING_TABLELANDSCAPE = "PrintingTableLandscape";
    public const string KEY_PRINTING_FORMSLANDSCAPE = "PrintingFormsLandscape";
    public const float DEFAULT_PRINTING_TEXTSIZE = 9.0f;

    public const string KEY_AUTO_DONOTAUTOADDACCTS = "DoNotAutoAddAccts";
    public const string KEY_AUTO_DONOTAUTOADDPAYEES = "DoNotAutoAddPayees";
    public const string KEY_AUTO_DONOTAUTOVOPPAYEES = "DoNotAutoVopPayees";
    public const string KEY_AUTO_DONOTAUTOADDSTOS = "DoNotAutoAddStos";
    public const string KEY_AUTO_DONOTAUTODETECTCROSSENTRIES = "DoNotAutoDetectCrossEntries";
    public const string KEY_AUTO_DONOTAUTOIMPORTSEPAFILES = "DoNotAutoImportSepaFiles";
    public const string KEY_AUTO_RUNDRUFONSTART = "AutoRundrufOnStart";
    public const string KEY_CREDITBATCHBOOKINGPREFERENCE = "CreditBatchBookingPreference";
    public const string KEY_DEBITBATCHBOOKINGPREFERENCE = "DebitBatchBookingPreference";

    public const string SETTING_TOTALS_NETAMOUNTS = "Totals_NetAmounts";

    public event SettingsChangedEventHandler SettingChanged;

    /// <summary>
    /// Lookup mirror of the collection, keyed by setting name; entries with a null or empty name
    /// are not indexed.
    /// </summary>
    private IDictionary<string, ModelSetting> m_vDictionary = new SortedList<string, ModelSetting>();
    /// <summary>
    /// App-wide settings captured at construction and read by GetValue when the model has no entry.
    /// </summary>
    private IAppSettings m_aLocalSettings;
    /// <summary>
    /// Lazily parsed cache; IsNull means the stored value has not been read yet.
    /// </summary>
    private ModelStoragePeriod m_tOutboxStoragePeriod;
    /// <summary>
    /// Null until TotalsNetAmounts is first read or set.
    /// </summary>
    private bool? m_fTotalsNetAmounts;


    internal ModelSettings(Model aModel): base(aModel, aModel) {
        m_aLocalSettings = Galvira.AppBase.App.Singleton.Settings;
    }

    /// <summary>
    /// Indexes each loaded setting by name; if two share a name, the later one wins in the
    /// dictionary while both are returned to the collection.
    /// </summary>
    protected override ModelObject OnLoadObject(PersistBinData aBinData) {
        ModelSetting r_aSetting = new ModelSetting(this.Model, aBinData);
        if (!string.IsNullOrEmpty(r_aSetting.Name))
            m_vDictionary[r_aSetting.Name] = r_aSetting;

        return r_aSetting;
    }


    /// <summary>
    /// Drops SettingChanged subscribers before the base class does its own cleanup.
    /// </summary>
    internal override void KillEvents() {
        this.SettingChanged = null;
        base.KillEvents();
    }


    protected override void OnObjectAdded(ModelObject aObject) {
        ModelSetting s_aSetting = (ModelSetting)aObject;
        if (!string.IsNullOrEmpty(s_aSetting.Name))
            m_vDictionary[s_aSetting.Name] = s_aSetting;
    }

    protected override void OnObjectRemoved(ModelObject aObject) {
        ModelSetting s_aSetting = (ModelSetting)aObject;
        if (!string.IsNullOrEmpty(s_aSetting.Name))
            m_vDictionary.Remove(s_aSetting.Name);
    }


    /// <summary>
    /// When a model entry exists its Value is returned as it stands, so local settings are
    /// consulted only for names with no model entry.
    /// </summary>
    public string GetValue(string sValueName) {
        ModelSetting s_aSetting= _FindSetting(sValueName);
        if (s_aSetting == null)
            return m_aLocalSettings.GetValue(sValueName);

        return s_aSetting.Value;
    }

    /// <summary>
    /// A null value removes the entry; otherwise an existing entry is updated or a new one is added
    /// with its value already set. SettingChanged is raised on every call, even when nothing
    /// changed.
    /// </summary>
    public void SetValue(string sValueName, string sValue) {
        ModelSetting s_aSetting = _FindSetting(sValueName);
        if (sValue == null) {
            if (s_aSetting != null)
                this.Remove(s_aSetting);
        }
        else {
            if (s_aSetting == null) {
                s_aSetting = new ModelSetting(this.Model, sValueName);
                s_aSetting.Value = sValue;
                this.Add(s_aSetting);
            }
            else {
                s_aSetting.Value = sValue;
            }
        }
        this.OnSettingChanged(sValueName);
    }

    /// <summary>
    /// Unlike SetValue with a null value, raises no SettingChanged event.
    /// </summary>
    public void DeleteValue(string sValueName) {
        ModelSetting s_aSetting = _FindSetting(sValueName);
        if (s_aSetting != null)
            this.Remove(s_aSetting);
    }

    /// <summary>
    /// Nothing is buffered here; SetValue writes into ModelSetting objects straight away.
    /// </summary>
    public void Flush() {
        // do nothing...
    }


    public bool OutboxSendImmediately {
        // Defaults to true when the key has no value.
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_OUTBOX_SENDIMMEDIATELY, true); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_OUTBOX_SENDIMMEDIATELY, value); }
    }

    public ModelStoragePeriod OutboxStoragePeriod {
        get {
            // Missing or empty text gives Unlimited; once loaded, the cached value is returned
            // without reading the key again.
            if (m_tOutboxStoragePeriod.IsNull) {
                string s_sStoragePeriod = this.GetValue(ModelSettings.KEY_OUTBOX_STORAGEPERIOD);
                if (string.IsNullOrEmpty(s_sStoragePeriod)) {
                    m_tOutboxStoragePeriod = ModelStoragePeriod.Unlimited;
                }
                else {
                    m_tOutboxStoragePeriod = new ModelStoragePeriod(s_sStoragePeriod);
                }
            }
            return m_tOutboxStoragePeriod;
        }
        set {
            m_tOutboxStoragePeriod = value;
            // Stores the period as text, then produces a purge notification for the model.
            this.SetValue(ModelSettings.KEY_OUTBOX_STORAGEPERIOD, m_tOutboxStoragePeriod.ToString());
            PurgeNotification.ProduceNotification(Model);
        }
    }

    public bool PrintingTextSizeFixed {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_PRINTING_TEXTSIZEFIXED); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_PRINTING_TEXTSIZEFIXED, value); }
    }

    public float PrintingTextSize {
        // Stored as a double and narrowed to float; defaults to 9.0 when unset.
        get { return (float)AppSettingsExtensions.GetDoubleValue(this, ModelSettings.KEY_PRINTING_TEXTSIZE, ModelSettings.DEFAULT_PRINTING_TEXTSIZE); }
        set { AppSettingsExtensions.SetDoubleValue(this, ModelSettings.KEY_PRINTING_TEXTSIZE, value); }
    }

    public bool PrintingTableLandscape {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_PRINTING_TABLELANDSCAPE, true); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_PRINTING_TABLELANDSCAPE, value); }
    }

    public bool PrintingFormsLandscape {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_PRINTING_FORMSLANDSCAPE); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_PRINTING_FORMSLANDSCAPE, value); }
    }

    public bool DoNotAutoAddAccts {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOADDACCTS); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOADDACCTS, value); }
    }

    public bool DoNotAutoAddPayees {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOADDPAYEES); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOADDPAYEES, value); }
    }

    public bool DoNotAutoVopPayees {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOVOPPAYEES); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOVOPPAYEES, value); }
    }

    public bool DoNotAutoAddStos {
        // The default depends on ModelOEM.Business.
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOADDSTOS, ModelOEM.Business); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOADDSTOS, value); }
    }

    public bool DoNotAutoDetectCrossEntries {
        get {
            // With ModelOEM.NoCategories set the getter always returns true, while the setter
            // still stores the value.
            if (ModelOEM.NoCategories)
                return true;
            return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTODETECTCROSSENTRIES, ModelOEM.Business);
        }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTODETECTCROSSENTRIES, value); }
    }

    public bool DoNotAutoImportSepaFiles {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOIMPORTSEPAFILES); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_DONOTAUTOIMPORTSEPAFILES, value); }
    }

    public bool AutoRundrufOnStart {
        get { return AppSettingsExtensions.GetBoolValue(this, ModelSettings.KEY_AUTO_RUNDRUFONSTART); }
        set { AppSettingsExtensions.SetBoolValue(this, ModelSettings.KEY_AUTO_RUNDRUFONSTART, value); }
    }

    public bool TotalsNetAmounts {
        get {
            if (!m_fTotalsNetAmounts.HasValue) {
                m_fTotalsNetAmounts = AppSettingsExtensions.GetBoolValue(this, SETTING_TOTALS_NETAMOUNTS);
            }
            return m_fTotalsNetAmounts.Value;
        }
        set {
            // Compares against the getter, which loads the cache first, so a value equal to the
            // stored one writes nothing.
            if (value != this.TotalsNetAmounts) {
                m_fTotalsNetAmounts = value;
                AppSettingsExtensions.SetBoolValue(this, SETTING_TOTALS_NETAMOUNTS, m_fTotalsNetAmounts.Value);
            }
        }
    }

    public SepaTriState CreditBatchBookingPreference {
        // Stored as an int and cast to SepaTriState; an unset key reads as 0.
        get { return (SepaTriState)AppSettingsExtensions.GetIntValue(this, ModelSettings.KEY_CREDITBATCHBOOKINGPREFERENCE, 0); }
        set { AppSettingsExtensions.SetIntValue(this, ModelSettings.KEY_CREDITBATCHBOOKINGPREFERENCE, (int)value); }
    }

    public SepaTriState DebitBatchBookingPreference {
        get { return (SepaTriState)AppSettingsExtensions.GetIntValue(this, ModelSettings.KEY_DEBITBATCHBOOKINGPREFERENCE, 0); }
        set { AppSettingsExtensions.SetIntValue(this, ModelSettings.KEY_DEBITBATCHBOOKINGPREFERENCE, (int)value); }
    }

    protected void OnSettingChanged(string sSetting) {
        if (this.SettingChanged != null)
            this.SettingChanged(this, new SettingsChangedEventArgs(sSetting));
    }


    /// <summary>
    /// Returns null when the name is not indexed; a null name makes the SortedList lookup throw
    /// ArgumentNullException.
    /// </summary>
    private ModelSetting _FindSetting(string sValueName) {
        ModelSetting r_aSetting;
        m_vDictionary.TryGetValue(sValueName, out r_aSetting);
        return r_aSetting;
    }
}

}
