/*
 * Shared model-layer types: a callback taking a Model, combinable view-identifier bits, a
 * three-way value state and split display modes.
 */
using System;


namespace Galvira.FinModel
{
public delegate void UpdateModelCallback(Model aModel);


[Flags]
public enum ViewID
{
	None,

	Home = 1 << 0,
	Welcome = 1 << 1,
	Acct = 1 << 2,
	Payments = 1 << 3,
	StandingOrders = 1 << 4,
	PayChecks = 1 << 5,
	Portfolio = 1 << 6,
	PortfolioTransactions = 1 << 7,
	Assets = 1 << 8,
	Files = 1 << 9,
	Accts = 1 << 10,
	Groups = 1 << 11,
	Categories = 1 << 12,
	Payees = 1 << 13,
	Payers = 1 << 14,
	Mandates = 1 << 15,
	ExchangeRates = 1 << 16,
	Invoices = 1 << 17,
	SearchResult = 1 << 18,
	Totals = 1 << 19,
	Contacts = 1 << 20,
	Outbox = 1 << 21,
	Traces = 1 << 22,
	AtmSearch = 1 << 23,

	/// <summary>
	/// Ors the eight account views, bits 2 through 9, giving 1020; the trailing 0 adds nothing, so
	/// every member line can end with a bar.
	/// </summary>
	AllAcctViews =
		Acct |
		Payments |
		StandingOrders |
		PayChecks |
		Portfolio |
		PortfolioTransactions |
		Assets |
		Files |
		0
};


public enum UtilValueState
{
	Default,
	Assigned,
	Indeterminate
};


public enum ViewSettingsShowSplits
{
	ShowExpandable = 0,
	ShowSlavesOnly,
	ShowMastersOnly
};


}
