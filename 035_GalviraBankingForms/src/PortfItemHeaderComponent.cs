/*
 * Abstract form component holding a portfolio item header's texts (name, quantity, performance and
 * value) plus a loss flag. Each raises a change event only when set to a different value.
 * StockValue and StockValueLoss share StockValueChanged, so a handler for that event should read
 * both. Strings are compared with the string inequality operator: assigning an equal string raises
 * nothing, but switching between null and empty does raise the event.
 */
using System;

using Galvira.Forms;

namespace Galvira.BankingForms
{
	public abstract class PortfItemHeaderComponent : FormComponentImpl
	{

		public event EventHandler StockNameChanged;
		public event EventHandler StockQuantityChanged;
		public event EventHandler StockPerformanceChanged;
		public event EventHandler StockValueChanged;

		private string m_sStockName;
		private string m_sStockQuantity;
		private string m_sStockPerformance;
		private string m_sStockValue;
		/// <summary>
		/// Has no event of its own; changing it raises StockValueChanged.
		/// </summary>
		private bool m_fStockValueLoss;

		// Constructors

		protected PortfItemHeaderComponent(FormPanelImpl aPanel) :
			base(aPanel)
		{ }

		// Properties

		// -----------------------------------------------------------------------------
		// /Text
		// -----------------------------------------------------------------------------
		public sealed override string Text
		{
			// Returns StockValue unchanged, which is null until it is set. The setter discards any
			// assignment.
			get { return m_sStockValue; }
			set { }
		}

		// -----------------------------------------------------------------------------
		// /StockName
		// -----------------------------------------------------------------------------
		public string StockName
		{
			get
			{
				return m_sStockName;
			}

			set
			{
				// Passing null after a non-null name counts as a change and raises
				// StockNameChanged.
				if (value != m_sStockName)
				{
					m_sStockName = value;

					OnStockNameChanged(EventArgs.Empty);
				}
			}
		}

		// -----------------------------------------------------------------------------
		// /StockQuantity
		// -----------------------------------------------------------------------------
		public string StockQuantity
		{
			get
			{
				return m_sStockQuantity;
			}

			set
			{
				if (value != m_sStockQuantity)
				{
					m_sStockQuantity = value;

					OnStockQuantityChanged(EventArgs.Empty);
				}
			}
		}

		// -----------------------------------------------------------------------------
		// /StockPerformance
		// -----------------------------------------------------------------------------
		public string StockPerformance
		{
			get
			{
				return m_sStockPerformance;
			}

			set
			{
				if (value != m_sStockPerformance)
				{
					m_sStockPerformance = value;

					OnStockPerformanceChanged(EventArgs.Empty);
				}
			}
		}

		// -----------------------------------------------------------------------------
		// /StockValue
		// -----------------------------------------------------------------------------
		public string StockValue
		{
			get
			{
				return m_sStockValue;
			}

			set
			{
				if (value != m_sStockValue)
				{
					m_sStockValue = value;

					OnStockValueChanged(EventArgs.Empty);
				}
			}
		}

		// -----------------------------------------------------------------------------
		// /StockValueLoss
		// -----------------------------------------------------------------------------
		public bool StockValueLoss
		{
			get
			{
				return m_fStockValueLoss;
			}

			set
			{
				if (value != m_fStockValueLoss)
				{
					// Raises StockValueChanged rather than a separate event, so a single handler
					// can refresh both the value text and its loss state.
					m_fStockValueLoss = value;

					OnStockValueChanged(EventArgs.Empty);
				}
			}
		}

		// Protected

		// -----------------------------------------------------------------------------
		// /OnStockNameChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnStockNameChanged(EventArgs e)
		{
			// Each raiser checks for subscribers before invoking. An override that skips the base
			// call stops the event from reaching them.
			if (StockNameChanged != null)
			{
				StockNameChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnStockQuantityChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnStockQuantityChanged(EventArgs e)
		{
			if (StockQuantityChanged != null)
			{
				StockQuantityChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnStockPerformanceChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnStockPerformanceChanged(EventArgs e)
		{
			if (StockPerformanceChanged != null)
			{
				StockPerformanceChanged(this, e);
			}
		}

		// -----------------------------------------------------------------------------
		// /OnStockValueChanged
		// -----------------------------------------------------------------------------
		protected virtual void OnStockValueChanged(EventArgs e)
		{
			// Raised for changes to both StockValue and StockValueLoss, so the event alone does
			// not say which of the two changed.
			if (StockValueChanged != null)
			{
				StockValueChanged(this, e);
			}
		}

	}
}
