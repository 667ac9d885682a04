/*
 * Shows and edits the online banking settings of one or several accounts: the contact for
 * downloads, optionally a separate contact for orders, and the auto-update and auto-download
 * flags. OnFormFillIn combines the values of every online account in the AcctChoice; when a
 * combined contact is not assigned the selector stays at index -1, and the checkboxes take the
 * combined flag values as their check state. OnFormReadOut writes back only the choices that are
 * definite. Item 0 of each selector is the offline entry, which _GetSelectedContact and
 * _SetSelectedContact map to a null contact, and the change handlers keep checkboxes, order
 * selector and supported-orders list in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public sealed class AcctSettingsBankingPanel : BankingPanelImpl
	{
		/// <summary>
		/// Bit mask tested with a bitwise AND: an account counts as online when its type shares any
		/// bit with it.
		/// </summary>
		private const AcctTypes					OnlineAcctTypes = ( AcctTypes ) 61;

		private bool							m_fSingleAcct;
		/// <summary>
		/// True only if the OEM allows order contacts and the account types include Bank; only then
		/// are the order selector and its checkbox created, so both stay null otherwise and every
		/// use checks for null.
		/// </summary>
		private bool							m_fWithOrderContacts;

		private FormSelectorComponent			m_aContactSelector;
		private FormCheckBoxComponent			m_aContactCheckBox;

		private FormSelectorComponent			m_aOrderContactSelector;
		private FormCheckBoxComponent			m_aOrderContactCheckBox;

		private FormComponent					m_aSupportedOrdersHeader;
		private FormComponent					m_aSupportedOrdersInfo;
		private FormListBoxComponent			m_aSupportedOrdersListBox;


		//----------------------------------------------------------------------

		public AcctSettingsBankingPanel ( Model aModel, AcctTypes nAcctTypes, bool fSingleAcct ) : base ( aModel )
		{
			FormIconName = "PrefsBanking";
			FormTitle = Txt.Get ( "AcctSettingsBankingPanel_TabTitle" );

			m_fSingleAcct = fSingleAcct;
			m_fWithOrderContacts = ( ! ModelOEM.NoOrderContact ) && nAcctTypes.HasFlag ( AcctTypes.Bank );
		}


		//----------------------------------------------------------------------

		protected override void OnFormCreate ()
		{
			AddHeader ( Txt.Get ( "AcctSettingsBankingPanel_Header" ) );

			AddSmallText ( Txt.Format ( "AcctSettingsBankingPanel_Info", ViewName.GetViewDisplayName ( ViewID.OnlineBanking ) ) );

			m_aContactSelector = AddSelectorComponent ( m_fWithOrderContacts ? Txt.Get ( "AcctSettingsBankingPanel_ContactForDownloads" ) : Txt.Get ( "AcctSettingsBankingPanel_Contact" ) );

			m_aContactSelector.NullChoiceText = Txt.Get ( "AcctSettingsBankingPanel_Indeterminate" );
			// With one account a contact is required and the box is two-state; with several, the
			// box allows an undetermined state so differing accounts can be left as they are.
			m_aContactSelector.Mandatory = m_fSingleAcct;
			m_aContactSelector.SelectedIndexChanged += ContactSelector_SelectedIndexChanged;

			m_aContactCheckBox = AddCheckBoxComponent ( string.Empty, Txt.Get ( "AcctSettingsBankingPanel_ContactCheckBox" ) );
			m_aContactCheckBox.ThreeState = ( ! m_fSingleAcct );

			if ( m_fWithOrderContacts )
			{
				m_aOrderContactSelector = AddSelectorComponent ( Txt.Get ( "AcctSettingsBankingPanel_ContactForOrders" ) );

				m_aOrderContactSelector.NullChoiceText = Txt.Get ( "AcctSettingsBankingPanel_Indeterminate" );
				m_aOrderContactSelector.Mandatory = m_fSingleAcct;
				m_aOrderContactSelector.SelectedIndexChanged += OrderContactSelector_SelectedIndexChanged;

				m_aOrderContactCheckBox = AddCheckBoxComponent ( string.Empty, Txt.Get ( "AcctSettingsBankingPanel_ContactCheckBox" ) );
				m_aOrderContactCheckBox.ThreeState = ( ! m_fSingleAcct );
			}

			// The supported-orders controls exist only for a single account with order contacts;
			// _FillSupportedOrdersListBox returns early while these three fields are null.
			if ( m_fSingleAcct && m_fWithOrderContacts )
			{
				m_aSupportedOrdersHeader = AddHeader ( Txt.Get ( "AcctSettingsBankingPanel_SupportedOrdersHeader" ) );

				m_aSupportedOrdersInfo = AddSmallText ( Txt.Get ( "AcctSettingsBankingPanel_SupportedOrdersInfo" ) );

				m_aSupportedOrdersListBox = AddListBoxComponent ( null );
				m_aSupportedOrdersListBox.Flags = FormSelectorComponentFlags.Disabled;
			}
		}


		//----------------------------------------------------------------------

		protected override void OnFormFillIn ( object aObject )
		{
			var aAcctChoice = ( AcctChoice ) aObject;

			Acct[] aAccts = aAcctChoice.GetAccts ();

			SortedSet<OnlineContact> aOnlineContacts = new SortedSet<OnlineContact> ();

			UtilValueObject<OnlineContact> aContactValueObj = new UtilValueObject<OnlineContact> ();
			UtilValueObject<OnlineContact> aOrderContactValueObj = new UtilValueObject<OnlineContact> ();

			UtilValue<bool> aAutoUpdateValue = new UtilValue<bool> ();
			UtilValue<bool> aAutoDownloadValue = new UtilValue<bool> ();

			foreach ( Acct aAcct in aAccts )
			{
				// Accounts outside the online types add nothing to the combined values or to the
				// contact list.
				if ( ( aAcct.AcctType & OnlineAcctTypes ) != 0 )
				{
					aContactValueObj.CombineWith ( aAcct.Contact );
					aAutoUpdateValue.CombineWith ( aAcct.Flags.HasFlag ( AcctFlags.AutoUpdate ) );

					aOrderContactValueObj.CombineWith ( aAcct.OrderContact );
					aAutoDownloadValue.CombineWith ( aAcct.Flags.HasFlag ( AcctFlags.AutoDownload ) );

					// Collects every model contact that supports at least one online account; the
					// SortedSet keeps a contact serving several accounts only once.
					foreach ( OnlineContact aOnlineContact in Model.Contacts )
					{
						if ( aOnlineContact.SupportsAccount ( aAcct ) )
						{
							aOnlineContacts.Add ( aOnlineContact );
						}
					}
				}
			}

			m_aContactSelector.ClearItems ();

			// The offline entry is added first so it sits at index 0, which _GetSelectedContact
			// and _SetSelectedContact rely on.
			m_aContactSelector.AddString ( Txt.Get ( "AcctSettingsBankingPanel_Offline" ) );
			m_aContactSelector.AddObjects ( aOnlineContacts );

			if ( m_aOrderContactSelector != null )
			{
				m_aOrderContactSelector.ClearItems ();

				m_aOrderContactSelector.AddString ( Txt.Get ( "AcctSettingsBankingPanel_Offline" ) );
				m_aOrderContactSelector.AddObjects ( aOnlineContacts );
			}

			if ( aContactValueObj.IsAssigned )
			{
				_SetSelectedContact ( m_aContactSelector, aContactValueObj.Value );
			}
			else
			{
				// Index -1 leaves no contact chosen, so read-out keeps each account's own contact.
				m_aContactSelector.SelectedIndex = -1;
			}

			m_aContactCheckBox.CheckedState = aAutoUpdateValue.Value;

			if ( m_aOrderContactSelector != null )
			{
				if ( aOrderContactValueObj.IsAssigned )
				{
					_SetSelectedContact ( m_aOrderContactSelector, aOrderContactValueObj.Value );
				}
				else
				{
					m_aOrderContactSelector.SelectedIndex = -1;
				}
			}

			if ( m_aOrderContactCheckBox != null )
			{
				m_aOrderContactCheckBox.CheckedState = aAutoDownloadValue.Value;
			}

			// Runs last, once both selectors hold their final selection, because it reads them
			// through _GetOrderContact.
			_FillSupportedOrdersListBox ();
		}


		//----------------------------------------------------------------------

		protected override void OnFormReadOut ( object aObject )
		{
			var aAcctChoice = ( AcctChoice ) aObject;

			Acct[] aAccts = aAcctChoice.GetAccts ();

			// All account changes are batched in one update on the accounts collection, and each
			// online account also gets its own BeginUpdate/EndUpdate.
			Model.Accts.BeginUpdate ();

			foreach ( Acct aAcct in aAccts )
			{
				// An account outside the online types always has its contact reset to null; its
				// flags and order contact are not touched.
				if ( ( aAcct.AcctType & OnlineAcctTypes ) == 0 )
				{
					aAcct.Contact = null;
				}
				else
				{
					aAcct.BeginUpdate ();

					AcctFlags nFlags = aAcct.Flags;

					// Index -1 keeps each account's own contact; index 0 stores null, meaning
					// offline.
					if ( m_aContactSelector.SelectedIndex >= 0 )
					{
						aAcct.Contact = _GetSelectedContact ( m_aContactSelector );
					}

					// A null check state leaves AutoUpdate as each account had it; otherwise the
					// flag is set only when the account ends up with a contact, so offline with
					// the box checked still clears it.
					if ( m_aContactCheckBox.CheckedState.HasValue )
					{
						if ( ( aAcct.Contact != null ) && m_aContactCheckBox.Checked )
						{
							nFlags |= AcctFlags.AutoUpdate;
						}
						else
						{
							nFlags &= ~AcctFlags.AutoUpdate;
						}
					}

					if ( m_aOrderContactSelector != null && m_aOrderContactCheckBox != null )
					{
						// Exact equality: an account whose type combines Bank with other bits
						// takes the else branch and loses its order contact and AutoDownload.
						if ( aAcct.AcctType == AcctTypes.Bank )
						{
							if ( m_aOrderContactSelector.SelectedIndex >= 0 )
							{
								OnlineContact aOrderContact = _GetSelectedContact ( m_aOrderContactSelector );

								// An order contact equal to the download contact is stored as null
								// rather than repeated.
								if ( aOrderContact == aAcct.Contact )
								{
									aAcct.OrderContact = null;
								}
								else
								{
									aAcct.OrderContact = aOrderContact;
								}
							}

							if ( m_aOrderContactCheckBox.CheckedState.HasValue )
							{
								// OrderContact itself falls back to the download contact, so an
								// order contact stored as null does not clear auto-download.
								if ( ( aAcct.OrderContact != null ) && m_aOrderContactCheckBox.Checked )
								{
									nFlags |= AcctFlags.AutoDownload;
								}
								else
								{
									nFlags &= ~AcctFlags.AutoDownload;
								}
							}
						}
						else
						{
							// Online accounts that are not plain bank accounts keep no separate
							// order contact and never auto-download.
							aAcct.OrderContact = null;

							nFlags &= ~AcctFlags.AutoDownload;
						}
					}

					aAcct.Flags = nFlags;

					aAcct.EndUpdate ();
				}
			}

			Model.Accts.EndUpdate ();
		}


		//----------------------------------------------------------------------

		private void ContactSelector_SelectedIndexChanged ( object sender, EventArgs e )
		{
			// Index -1 (undetermined) re-enables the dependent controls so each field can still be
			// chosen.
			if ( m_aContactSelector.SelectedIndex < 0 )
			{
				m_aContactCheckBox.Enabled = true;

				if ( m_aOrderContactSelector != null )
				{
					m_aOrderContactSelector.Enabled = true;
				}
			}
			else
			{
				OnlineContact aContact = _GetSelectedContact ( m_aContactSelector );

				// Offline was chosen: auto-update is cleared and locked, and the order selector is
				// forced to offline (index 0) and locked too.
				if ( aContact == null )
				{
					m_aContactCheckBox.Checked = false;
					m_aContactCheckBox.Enabled = false;

					if ( m_aOrderContactSelector != null )
					{
						m_aOrderContactSelector.SelectedIndex = 0;
						m_aOrderContactSelector.Enabled = false;
					}
				}
				else
				{
					m_aContactCheckBox.Enabled = true;

					// The order selector is synced only when an earlier offline choice locked it;
					// otherwise a separately chosen order contact stays.
					if ( m_aOrderContactSelector != null && ( ! m_aOrderContactSelector.Enabled ) )
					{
						m_aOrderContactSelector.SelectedObject = aContact;
						m_aOrderContactSelector.Enabled = true;
					}
				}
			}

			_FillSupportedOrdersListBox ();
		}


		//----------------------------------------------------------------------

		private void OrderContactSelector_SelectedIndexChanged ( object sender, EventArgs e )
		{
			if ( m_aOrderContactSelector.SelectedIndex < 0 )
			{
				m_aOrderContactCheckBox.Enabled = true;
			}
			else
			{
				OnlineContact aContact = _GetSelectedContact ( m_aOrderContactSelector );

				if ( aContact == null )
				{
					m_aOrderContactCheckBox.Checked = false;
					m_aOrderContactCheckBox.Enabled = false;
				}
				else
				{
					m_aOrderContactCheckBox.Enabled = true;
				}
			}

			_FillSupportedOrdersListBox ();
		}


		//----------------------------------------------------------------------

		OnlineContact _GetOrderContact ()
		{
			Acct aAcct = FormObject as Acct;

			// Returns null unless the form object is an Acct of exactly type Bank with a valid
			// IBAN and BIC.
			if ( ( aAcct == null ) ||
				 ( ! SepaIBAN.IsValid ( aAcct.IBAN ) ) ||
				 ( ! SepaBIC.IsValid ( aAcct.BIC ) ) ||
				 ( aAcct.AcctType != AcctTypes.Bank ) )
			{
				return null;
			}

			OnlineContact aOrderContact;

			// Without a separate order selector, orders go through the download contact.
			if ( m_aOrderContactSelector != null )
			{
				aOrderContact = _GetSelectedContact ( m_aOrderContactSelector );
			}
			else
			{
				aOrderContact = _GetSelectedContact ( m_aContactSelector );
			}

			return aOrderContact;
		}

		/// <summary>
		/// Lists the order types that the OEM enables and the order contact supports for the form's
		/// account, and shows the three controls only while such a contact exists.
		/// </summary>
		void _FillSupportedOrdersListBox ()
		{
			if ( m_aSupportedOrdersHeader == null ||
				 m_aSupportedOrdersInfo == null ||
				 m_aSupportedOrdersListBox == null )
			{
				return;
			}

			Acct aAcct = ( Acct ) FormObject;

			List<FormSelectorItem> aItems = new List<FormSelectorItem> ();

			OnlineContact aOrderContact = _GetOrderContact ();

			if ( aOrderContact != null )
			{
				foreach ( OutboxOrderType nType in OutboxOrderTypeConverter.GetAllOrderTypes () )
				{
					if ( ModelOEM.SupportsOrder ( nType ) )
					{
						if ( aOrderContact.SupportsOrder ( aAcct, nType ) )
						{
							aItems.Add ( new FormSelectorItem ( OutboxOrderTypeConverter.GetOrderTypeText ( nType ) ) );
						}
					}
				}

				// A placeholder entry keeps the visible list from being empty when the contact
				// supports none of the types.
				if ( aItems.Count == 0 )
				{
					aItems.Add ( new FormSelectorItem ( Txt.Get ( "AcctSettingsBankingPanel_NoOrderTypes" ) ) );
				}

				m_aSupportedOrdersHeader.Visible = true;
				m_aSupportedOrdersInfo.Visible = true;
				m_aSupportedOrdersListBox.Visible = true;
			}
			else
			{
				m_aSupportedOrdersHeader.Visible = false;
				m_aSupportedOrdersInfo.Visible = false;
				m_aSupportedOrdersListBox.Visible = false;
			}

			// With no order contact the list is emptied as well as hidden.
			m_aSupportedOrdersListBox.Items = aItems.ToArray ();
		}


		//----------------------------------------------------------------------

		private void _SetSelectedContact ( FormSelectorComponent aContactSelector, OnlineContact aContact )
		{
			if ( aContact == null )
			{
				// A null contact means offline, which is the fixed entry at index 0.
				aContactSelector.SelectedIndex = 0;
			}
			else
			{
				aContactSelector.SelectedObject = aContact;
			}
		}

		private static OnlineContact _GetSelectedContact ( FormSelectorComponent aContactSelector )
		{
			// Both -1 (nothing chosen) and 0 (offline) give null, so callers check SelectedIndex
			// first when they must tell them apart.
			if ( aContactSelector.SelectedIndex <= 0 )
			{
				return null;
			}
			else
			{
				return ( OnlineContact ) aContactSelector.SelectedObject;
			}
		}

	}

}
