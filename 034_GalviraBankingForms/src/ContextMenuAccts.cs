using Galvira;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The Context Menu for the Account (<see cref="Acct"/>) grid panel (<see cref="AccountsPanel"/>).
	/// 
	/// Used anywhere where the user can select one or more <see cref="Acct"/> item - this is where
	/// the context menu items that can be applied to one or more Item are managed to be reused.
	/// 
	/// This edit menu can only work with <see cref="Acct"/> items, but all those known in the system...
	/// </summary>
	public class ContextMenuAccts : ContextMenu
	{
		private const string	MENUID = "ContextMenuAccts";

		/// <summary>
		/// The Edit and Delete header is desktop-only; on mobile Delete is appended at the end
		/// instead.
		/// </summary>
		public ContextMenuAccts(IMainWindow aMainWindow)
			: base(MENUID, aMainWindow)
		{
			// 1) Header [Records]
			if (App.Singleton.IsDesktop)
			{
				// Item 1: Bearbeiten...
				AddMenuItem(new ContextMenuItemAcctsEdit(aMainWindow));
				// Item 2: Löschen
				AddMenuItem(new ContextMenuItemAcctsDelete(aMainWindow));
				// Divider
				AddDivider();
			}

			// 2) Group
			// Item 1: Alle Buchungen einblenden...
			AddMenuItem(new ContextMenuItemHomeInfo(aMainWindow));
			// Item 2: Zukünftige Zahlungen...
			AddMenuItem(new ContextMenuItemHomeDetails(aMainWindow));
			// Item 3: Konto-Einstellungen...
			AddMenuItem(new ContextMenuItemHomeSettings(aMainWindow));
			// Item 4: Computing Kontostand...
			AddMenuItem(new ContextMenuItemHomeBalance(aMainWindow));
			// Item 5: Finanzamt-Ausnahmen...
			AddMenuItem(new ContextMenuItemHomeTaxExemptions(aMainWindow));
			// Divider
			AddDivider();

			// 3) Item: All Accounts...
			AddMenuItem(new ContextMenuItemHomeAccountList(aMainWindow));

			// Mobile places Delete last because the desktop header block was skipped.
			if (App.Singleton.IsMobile)
			{
				// Item: Löschen
				AddMenuItem(new ContextMenuItemAcctsDelete(aMainWindow));
			}
		}
	}

	/// <summary>
	/// The Context Menu Item to delete the user's selection of Accounts.
	/// 
	/// The <see cref="ContextMenuItemAcctsDelete"/> is a cached context menu item!
	/// 
	/// This context menu item only works with <see cref="Acct"/> items!!!
	/// </summary>
	public class ContextMenuItemAcctsDelete : ContextMenuItemDelete
	{
		public const string MENUITEMID = "ContextMenuItemAcctsDelete";

		public ContextMenuItemAcctsDelete(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
		{
			// Every selected item must be an Acct for the typed array conversion.
			aPayments.DeleteAccts(vSelectedItems.ToTypedArray<Acct>(), null);
		}
	}

	/// <summary>
	/// The Context Menu Item to show the dialog for the user to edit the selected Account.
	/// 
	/// The <see cref="ContextMenuItemAcctsEdit"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemAcctsEdit : ContextMenuItemEdit
	{
		public const string MENUITEMID = "ContextMenuItemAcctsEdit";

		public ContextMenuItemAcctsEdit(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		protected override void OnEdit(Payments aPayments, ModelObject aObject)
		{
			// The account is opened in Details mode.
			aPayments.ShowAcctDetails((Acct)aObject, FormMode.Details);
		}
	}
}
