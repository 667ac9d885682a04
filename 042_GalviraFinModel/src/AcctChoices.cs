/*
 * Keeps an ordered list of accounts and account groups for selection and reordering. The list is
 * built once in the constructor: grouped through the model's groups when they exist, otherwise as
 * a flat list of all accounts. A separate sorted set records which accounts are selected, looked
 * up by list position. Moving an entry removes and reinserts it, then writes each account's and
 * group's Position, and each account's GroupOID, back into the model based on where the entry now
 * stands.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Swift;
using Galvira.Forms;
using Galvira.Interweb;
using Galvira.EBICS;
using Galvira.FinTS;

namespace Galvira.FinModel
{
  /// <summary>
  /// Provides an ordered list of AcctChoice objects.
  /// </summary>
  public class AcctChoices : IEnumerable<AcctChoice>
  {
    #region Init

    public AcctChoices( Model aModel ) {
      m_vAccts = aModel.Accts;
      m_vGroups = aModel.Groups;
      // Selection is kept apart from the list, so moving entries does not change which accounts
      // are selected.
      m_vSelectedAccts = new SortedSet<Acct>();

      _RebuildChoices();
      }
    #endregion
    #region Public methods

    // Count

    public int Count {
      get { return m_vChoices.Count;  }
      }


    // PositionOf

    public int PositionOf( AcctChoice aChoice ) {
      if( aChoice == null )
        return -1;

      return m_vChoices.IndexOf( aChoice );
      }


    // GetChoiceType

    public AcctChoiceType GetChoiceType( int nPosition ) {
      AcctChoice aChoice = GetAcctChoice( nPosition );

      if( aChoice == null )
        return AcctChoiceType.None;

      return aChoice.ChoiceType;
      }


    // GetAcct

    public Acct GetAcct( int nPosition ) {
      // Returns null for out-of-range positions and for entries that are not accounts.
      return GetAcctChoice( nPosition ) as Acct;
      }


    // Selected Acct

    public bool IsSelectedAcct( int nPosition ) {
      Acct aAcct = GetAcct( nPosition );
      return aAcct != null ? m_vSelectedAccts.Contains( aAcct ) : false;
      }


    /// <summary>
    /// Returns false when the position holds no account. It also returns false when the account is
    /// already in the requested state, because Add and Remove report no change.
    /// </summary>
    public bool SelectAcct( int nPosition, bool fSelect ) {
      Acct aAcct = GetAcct( nPosition );

      if( aAcct == null )
        return false;

      if( fSelect )
        return m_vSelectedAccts.Add( aAcct );
      else
        return m_vSelectedAccts.Remove( aAcct );
      }
    

    public void SelectAllAccts() {
      foreach( AcctChoice aChoice in m_vChoices ) {
        if( aChoice.ChoiceType == AcctChoiceType.Acct )
          m_vSelectedAccts.Add( (Acct)aChoice );
        }
      }


    public void UnselectAllAccts() {
      m_vSelectedAccts.Clear();
      }


    public int CountSelectedAccts {
      get { return m_vSelectedAccts.Count; }
      }


    /// <summary>
    /// The array follows the SortedSet ordering, not the list order.
    /// </summary>
    public Acct[] GetSelectedAccts() {
      Acct[] vSelected = new Acct[m_vSelectedAccts.Count];
      m_vSelectedAccts.CopyTo( vSelected );
      return vSelected;
      }


    // GetAcctChoice

    public AcctChoice GetAcctChoice( int nPosition ) {
      if( nPosition >= 0 && nPosition < m_vChoices.Count )
        return m_vChoices[nPosition];

      return null;
      }


    // MovingChoice

    public bool CanDragAcctChoice( int nPosition ) {
      AcctChoice aChoice = GetAcctChoice( nPosition );
      return CanDragAcctChoice( aChoice );
      }


    /// <summary>
    /// Only accounts can be dragged; groups keep their place unless accounts move around them.
    /// </summary>
    public bool CanDragAcctChoice( AcctChoice aChoice ) {
      return aChoice != null && aChoice.ChoiceType == AcctChoiceType.Acct;
      }


    public bool CanMoveUpAcctChoice( AcctChoice aChoice ) {
      if( aChoice == null )
        return false;

      if( !CanDragAcctChoice( aChoice ) )
        return false;

      return m_vChoices.IndexOf( aChoice ) > 0;
      }


    /// <summary>
    /// A position at or beyond Count is not checked before indexing and throws.
    /// </summary>
    public bool MoveUpAcctChoice( int nPosition ) {
      // Check if choice can move up
      if( nPosition < 1 )
        return false;

      AcctChoice aChoice = m_vChoices[nPosition];

      if( !CanDragAcctChoice( aChoice ) )
        return false;

      // Swap choices
      return MoveAcctChoice( aChoice, nPosition - 1 );
      }


    public bool MoveUpAcctChoice( AcctChoice aChoice ) {
      if( !CanDragAcctChoice( aChoice ) )
        return false;

      int nFromPosition = m_vChoices.IndexOf( aChoice );

      if( nFromPosition < 1 )
        return false;

      return MoveAcctChoice( aChoice, nFromPosition - 1 );
      }


    public bool CanMoveDownAcctChoice( AcctChoice aChoice ) {
      if( aChoice == null )
        return false;

      if( !CanDragAcctChoice( aChoice ) )
        return false;

      int nChoice = m_vChoices.IndexOf( aChoice );

      if( nChoice < 0 )
        return false;

      return nChoice < m_vChoices.Count - 1;
      }


    /// <summary>
    /// A negative position is not checked before indexing and throws.
    /// </summary>
    public bool MoveDownAcctChoice( int nPosition ) {
      // Check if choice can move down
      if( nPosition + 1 >= m_vChoices.Count )
        return false;

      AcctChoice aChoice = m_vChoices[nPosition];

      if( !CanDragAcctChoice( aChoice ) )
        return false;

      // Swap choices
      return MoveAcctChoice( aChoice, nPosition + 1 );
      }


    public bool MoveDownAcctChoice( AcctChoice aChoice ) {
      if( !CanDragAcctChoice( aChoice ) )
        return false;

      int nFromPosition = m_vChoices.IndexOf( aChoice );

      if( nFromPosition < 0 || nFromPosition + 1 >= m_vChoices.Count )
        return false;

      return MoveAcctChoice( aChoice, nFromPosition + 1 );
      }


    /// <summary>
    /// The target index is applied after the entry is removed, so it refers to the shortened list.
    /// Example: moving the entry at 0 to 2 in [A, B, C] gives [B, C, A]. Equal positions return
    /// false and skip reindexing.
    /// </summary>
    public bool MoveAcctChoice( int nFromPosition, int nToPosition ) {
      if( nFromPosition == nToPosition )
        return false;

      AcctChoice aChoice = GetAcctChoice( nFromPosition );

      if( aChoice == null )
        return false;

      m_vChoices.Remove( aChoice );
      m_vChoices.Insert( nToPosition, aChoice );
      _ReindexChoices();
      return true;
      }


    public bool MoveAcctChoice( AcctChoice aDragChoice, int nToPosition ) {
      // A choice not in the list gives -1. GetAcctChoice then returns null, so the move returns
      // false.
      int nFromPosition = m_vChoices.IndexOf( aDragChoice );
      return MoveAcctChoice( nFromPosition, nToPosition );
      }


    // Empty Group

    public int GetFirstEmptyGroupPosition() {
      // A group counts as empty when its Count is 0. Returns -1 when no group is empty.
      for( int i = 0; i < m_vChoices.Count; i++ ) {
        if( m_vChoices[i].ChoiceType == AcctChoiceType.AcctGroup &&
            ((AcctGroup)m_vChoices[i]).Count == 0 )
          return i;
        }

      return -1;
      }


    // IEnumerable<AcctChoice>

    public IEnumerator<AcctChoice> GetEnumerator() {
      return m_vChoices.GetEnumerator();
      }


    IEnumerator IEnumerable.GetEnumerator() {
      return m_vChoices.GetEnumerator();
      }
    #endregion
    #region Private

    /// <summary>
    /// Walks the list in order, numbering accounts and groups separately. Each account takes the
    /// OID of the nearest group above it, or 0 before any group. Example: [A, G(OID 7), B] gives A
    /// Position 0, GroupOID 0; G Position 0; B Position 1, GroupOID 7. Moving an account past a
    /// group header therefore changes its group. Updates are bracketed so the collections see one
    /// batch.
    /// </summary>
    private void _ReindexChoices() {
      int nAcctPos = 0;
      int nGroupPos = 0;
      int nGroupOID = 0;
      m_vAccts.BeginUpdate();
      m_vGroups?.BeginUpdate();

      foreach( AcctChoice aChoice in m_vChoices ) {
        if( aChoice.ChoiceType == AcctChoiceType.Acct ) {
          Acct aAcct = (Acct)aChoice;
          aAcct.Position = nAcctPos++;
          aAcct.GroupOID = nGroupOID;
          }
        else if( aChoice.ChoiceType == AcctChoiceType.AcctGroup ) {
          AcctGroup aGroup = (AcctGroup)aChoice;
          aGroup.Position = nGroupPos++;
          nGroupOID = aGroup.OID;
          }
        }

      m_vAccts.EndUpdate();
      m_vGroups?.EndUpdate();
      }


    private void _RebuildChoices() {
      // Rebuild list of grouped and ungrouped accounts
      m_vChoices = new List<AcctChoice>();

      // The three flags are passed as given to AddGroupedAcctChoices.
      if( m_vGroups != null )
        m_vGroups.AddGroupedAcctChoices( m_vChoices, true, true, true );
      else
        m_vChoices.AddRange( m_vAccts.GetAllAccts() );
      }
    #endregion
    #region Private

    private Accts m_vAccts;
    private AcctGroups m_vGroups;
    private List<AcctChoice> m_vChoices;
    private SortedSet<Acct> m_vSelectedAccts;
    #endregion
    }
}
