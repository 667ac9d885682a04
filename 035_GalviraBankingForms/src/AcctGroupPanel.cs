/*
 * Edits an account group's name, description and three display options, and when a new top-level
 * group is added it registers the group with the model and moves the accounts passed to the
 * constructor into it. OnFormCreate builds the controls, OnFormFillIn copies the group's values
 * into them, and OnFormReadOut writes them back inside one BeginUpdate/EndUpdate pair. The
 * anonymous checkbox governs the account-icon checkbox through _EnableAcctIcon, which runs after
 * fill-in and on every anonymous state change.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	sealed class AcctGroupPanel : BankingPanelImpl
	{
		private FormTextComponent       m_aNameTextComponent;
		private FormTextComponent       m_aDescriptionTextComponent;
		private FormCheckBoxComponent	m_aAcctIconCheckBox;
		private FormCheckBoxComponent	m_aAnonymousCheckBox;
		private FormCheckBoxComponent	m_aIncludeTotalCheckBox;
		/// <summary>
		/// Accounts to move into a newly added group; when null, OnFormAddObject adds the group but
		/// moves no accounts.
		/// </summary>
		private Acct[]					m_vGroupAccts;


		//----------------------------------------------------------------------

		public AcctGroupPanel ( Model aModel, Acct[] vGroupAccts = null ) : base ( aModel )
		{
			m_vGroupAccts = vGroupAccts;
		}


		//----------------------------------------------------------------------

		protected override void OnFormCreate ()
		{
			m_aNameTextComponent = AddTextComponent ( Txt.Get ( "AcctGroupPanel_NameLabel" ), FormTextInputMode.Normal );
			m_aNameTextComponent.Mandatory = true;

			m_aDescriptionTextComponent = AddTextComponent ( Txt.Get ( "AcctGroupPanel_DescriptionLabel" ), FormTextInputMode.Multiline );

			AddHeader ( Txt.Get ( "AcctGroupPanel_AcctIconHeader" ) );
			AddSmallText ( Txt.Get ( "AcctGroupPanel_AcctIconInfo" ) );

			m_aAcctIconCheckBox = AddCheckBoxComponent ( string.Empty, Txt.Get ( "AcctGroupPanel_AcctIconCheckBox" ) );

			AddHeader ( Txt.Get ( "AcctGroupPanel_AnonymousHeader" ) );
			AddSmallText ( Txt.Get ( "AcctGroupPanel_AnonymousInfo" ) );

			m_aAnonymousCheckBox = AddCheckBoxComponent ( string.Empty, Txt.Get ( "AcctGroupPanel_AnonymousCheckBox" ) );

			AddHeader ( Txt.Get ( "AcctGroupPanel_IncludeTotalHeader" ) );

			m_aIncludeTotalCheckBox = AddCheckBoxComponent ( string.Empty, Txt.Get ( "AcctGroupPanel_IncludeTotalCheckBox" ) );

			// Hooked up last, once the icon checkbox that the handler touches exists.
			m_aAnonymousCheckBox.CheckedChanged += ( a, e ) => _EnableAcctIcon ();
		}


		//----------------------------------------------------------------------

		protected override void OnFormFillIn ( object aObject )
		{
			var aGroup = ( AcctGroup ) aObject;

			FormTitle = aGroup.Caption;

			m_aNameTextComponent.Text = aGroup.Name;
			m_aDescriptionTextComponent.Text = aGroup.Description;

			m_aAcctIconCheckBox.Checked = aGroup.ShowFirstAcctIcon;

			m_aAnonymousCheckBox.Checked = aGroup.AnonymousGroup;

			// The group stores the inverse, so ExcludeFromTotals false shows this box checked.
			m_aIncludeTotalCheckBox.Checked = !aGroup.ExcludeFromTotals;

			// Applies the anonymous rule once after filling in, whether or not the assignment
			// above raised CheckedChanged.
			_EnableAcctIcon ();
		}


		//----------------------------------------------------------------------

		protected override void OnFormReadOut ( object aObject )
		{
			var aGroup = ( AcctGroup ) aObject;

			aGroup.BeginUpdate ();

			aGroup.Name = m_aNameTextComponent.Text;
			aGroup.Description = m_aDescriptionTextComponent.Text;
			aGroup.ShowFirstAcctIcon = m_aAcctIconCheckBox.Checked;
			aGroup.AnonymousGroup = m_aAnonymousCheckBox.Checked;

			aGroup.ExcludeFromTotals = !m_aIncludeTotalCheckBox.Checked;

			aGroup.EndUpdate ();
		}


		//----------------------------------------------------------------------

		protected override void OnFormAddObject ( object aObject )
		{
			var aGroup = ( AcctGroup ) aObject;

			// Only a group without a parent is added to Model.Groups; a null or nested group is
			// left alone and no accounts move.
			if ( aGroup != null && aGroup.Parent == null )
			{
				Model.Groups.Add ( aGroup );

				if ( m_vGroupAccts != null )
				{
					Accts aAccts = Model.Accts;

					// The GroupOID changes are batched in one update on the accounts collection;
					// each listed account gets the new group's OID, which moves it out of any
					// group it was in.
					aAccts.BeginUpdate ();

					foreach ( Acct aAcct in m_vGroupAccts )
					{
						aAcct.GroupOID = aGroup.OID;
					}

					aAccts.EndUpdate ();
				}
			}
		}


		//----------------------------------------------------------------------

		void _EnableAcctIcon ()
		{
			// An anonymous group cannot show the first account's icon, so the box is disabled and
			// cleared; otherwise it is re-enabled and reset to the form group's stored
			// ShowFirstAcctIcon, not to what the user last ticked.
			if ( m_aAnonymousCheckBox.Checked )
			{
				m_aAcctIconCheckBox.Enabled = false;
				m_aAcctIconCheckBox.Checked = false;
			}
			else
			{
				AcctGroup aAcctGroup = ( AcctGroup ) FormObject;

				m_aAcctIconCheckBox.Enabled = true;
				m_aAcctIconCheckBox.Checked = aAcctGroup.ShowFirstAcctIcon;
			}
		}

	}

}
