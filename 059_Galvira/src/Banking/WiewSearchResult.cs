using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;

namespace Galvira.Banking;

/// <summary>
/// Grid tab showing payments that match the search term, with a search box in the toolbar.
/// </summary>
internal class WiewSearchResult : WiewGridBase, IViewSearchResult
{
    // ############################################################
    // # Private fields
    // ############################################################

    private SearchView m_aSearchView;

    // ############################################################
    // # Constructors
    // ############################################################

    public WiewSearchResult(MainForm aMainForm)
    : base(aMainForm, ViewID.SearchResult)
    {
        // Holds only while ViewID.SearchResult maps to a SearchView.
        m_aSearchView = (SearchView)ModelObjectView;
    }

    // ############################################################
    // # Public Methods
    // ############################################################

    public void UpdateSearch(string sSearchTerm, bool fImmediately)
    {
        // With fImmediately false the search view decides when the new term takes effect.
        m_aSearchView.UpdateSearch(sSearchTerm, fImmediately);
    }

    /// <summary>
    /// Bypasses the empty override below and runs the base selection, for callers that explicitly
    /// want the search box focused.
    /// </summary>
    public void ForceSelectDefaultControl()
    {
        base.OnSelectDefaultControl();
    }

    public override void Reload()
    {
        // Reruns the current term at once instead of reloading the grid directly, so the result
        // reflects the term as it stands.
        m_aSearchView.UpdateSearch(m_aSearchView.SearchTerm, true);
    }

    // ############################################################
    // # Protected Methods
    // ############################################################

    protected override void OnInitializeComponent()
    {
        GridInitialize(2, true, true);
    }

    /// <summary>
    /// The status is set before the objects are fetched, so it is in place when the grid is filled.
    /// </summary>
    protected override ModelObject[] OnRefillGrid()
    {
        // The search view has a special status

        SetPrimaryStatus(
            m_aSearchView.StatusLabel,
            m_aSearchView.StatusValueDisplayString,
            m_aSearchView.StatusValue
        );

        return m_aSearchView.GetObjects(); // Get the search result
    }

    /// <summary>
    /// Left empty on purpose, so activating the tab does not move focus into the search box.
    /// </summary>
    protected override void OnSelectDefaultControl()
    {
        // Don't select the search box which is a big input field the user
        // will not want to use often. If the search view is activated from
        // the nav bar, then the regular behavior of selecting the first
        // item is preferred.
    }

    protected override void OnShowObject(Payments aPayments, ModelObject aModelObject)
    {
        // Search results are payments only, so each row casts to Paymt.
        aPayments.ShowPaymt((Paymt)aModelObject);
    }
}
