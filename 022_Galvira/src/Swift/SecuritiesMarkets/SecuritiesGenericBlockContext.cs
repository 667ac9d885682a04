/*
 * Pairs the name a block was opened with and the sequence that receives its fields. Parse keeps
 * these on a stack and checks each end-of-block name against the Name of the top entry.
 */
namespace Galvira.Swift.SecuritiesMarkets
{


internal class SecuritiesGenericBlockContext
{
    internal SecuritiesGenericBlockContext(string sName, ISecuritiesSequence aContext)
    {
        m_sName = sName;
        m_aBlock = aContext;
    }

    public string Name
    {
        get
        {
            return m_sName;
        }
    }

    public ISecuritiesSequence Block
    {
        get
        {
            return m_aBlock;
        }
    }




    private string m_sName;
    private ISecuritiesSequence m_aBlock;
}

} // namespace
