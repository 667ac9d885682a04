/*
 * Holds the assets belonging to a single account and loads each stored record as an AcctAsset tied
 * to that account. Set replaces the whole contents inside one BeginUpdate/EndUpdate pair.
 * TotalValue and GetSummaryItems read every asset in the collection to produce a currency total or
 * summary rows for the account.
 */
namespace Galvira.FinModel
{
  public sealed class AcctAssets : ModelCollection
  {
    internal AcctAssets( Model aModel, Acct aAcct ) :
      base( aModel, aAcct ) {
      m_aAcct = aAcct;
      }


    #region Properties

    public Acct Acct {
      get { return m_aAcct; }
      }
    #endregion
    #region Public methods

    /// <summary>
    /// Clear and InsertObjects run inside one update bracket, so the replacement counts as one
    /// change.
    /// </summary>
    public void Set( AcctAsset[] vAssets ) {
      BeginUpdate();
      Clear();
      InsertObjects( vAssets );
      EndUpdate();
      }


    public AcctAsset AssetAt( int nIndex ) {
      return (AcctAsset)ObjectAt( nIndex );
      }


    /// <summary>
    /// Each asset converts its own value into the requested currency, and the results are summed.
    /// An empty collection gives 0.
    /// </summary>
    public decimal TotalValue( string sCurrencyCode ) {
      decimal nTotal = 0.0M;

      foreach( AcctAsset aAsset in this )
        nTotal += aAsset.DecValueInCurrency( sCurrencyCode );

      return nTotal;
      }

    #endregion
    #region Internal methods

    /// <summary>
    /// Adds one summary row per asset, labelled by ListPrimaryText and dated by its expiry date.
    /// </summary>
    internal void GetSummaryItems( AcctSummaryItems vItems ) {
      foreach( AcctAsset aAsset in this ) {
        vItems.Add( new AcctSummaryItem(
          m_aAcct,
          AcctSummaryFlags.None,
          aAsset.ListPrimaryText,
          aAsset.ExpiryDate.ToDateTime(),
          aAsset.DecValue,
          aAsset.CurrencyCode ) );
        }
      }
    #endregion
    #region Implementation

    /// <summary>
    /// Passes the owning account in, because the stored record does not contain it.
    /// </summary>
    protected override ModelObject OnLoadObject( PersistBinData aBinData ) {
      return new AcctAsset( this.Model, m_aAcct, aBinData );
      }
    #endregion
    #region Private

    private Acct m_aAcct;
    #endregion
    }
}
