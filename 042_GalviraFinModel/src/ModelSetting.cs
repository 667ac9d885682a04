/*
 * A named string setting that belongs to a model. It persists its base data, then its name, then
 * its value, and the binary constructor reads them back in that order.
 */
namespace Galvira.FinModel {

public class ModelSetting: ModelObject {
    string m_sName;
    string m_sValue;


    public ModelSetting(Model aModel, string sName): base(aModel) {
        m_sName = sName;
    }


    internal ModelSetting(Model aModel, PersistBinData aBinData): base(aModel, aBinData) {
        m_sName = aBinData.ReadString();
        m_sValue = aBinData.ReadString();
    }


    internal override void WriteBin(PersistBinData aBinData) {
        base.WriteBin(aBinData);
        aBinData.WriteString(m_sName);
        aBinData.WriteString(m_sValue);
    }


    public override string Caption {
        get { return m_sName; }
    }

    public override string ListPrimaryText {
        get { return m_sName; }
    }

    public string Name {
        get { return m_sName; }
    }

    public string Value {
        get { return m_sValue; }
        // Only a real change marks the object dirty; assigning an equal string does nothing.
        set {
            if (value != m_sValue) {
                m_sValue = value;
                SetDirty(false);
            }
        }
    }
}

}
