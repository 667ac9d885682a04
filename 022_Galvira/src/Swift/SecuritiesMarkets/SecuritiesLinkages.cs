/*
 * Defines the LINK block with one registered field, a 20C reference with qualifier RELA, exposed
 * as RelatedReference.
 */
namespace Galvira.Swift.SecuritiesMarkets
{


public class SecuritiesLinkages : SecuritiesBlock
{
	public const string BLOCKNAME = "LINK";

	public SecuritiesLinkages() : base("LINK")
	{
		AddField(m_aRelatedReference, true);
	}

    public SecuritiesReferenceField RelatedReference
    {
        get
        {
            return m_aRelatedReference;
        }
    }




    private SecuritiesReferenceField m_aRelatedReference = new SecuritiesReferenceField("20C","RELA");
}

} // namespace
