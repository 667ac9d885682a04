using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvira.Swift
{
	/// <summary><c>SwiftStatement</c> objects represent Swift MT 940 datagrams.</summary>
	public sealed class SwiftStatement : Swift9xxBase
	{
		#region Fields

		private SwiftBalance m_aClosingAvailableBalance;
		private List<SwiftBalance> m_vaForwardAvailableBalances = new List<SwiftBalance>();

		#endregion

		#region Constructors

		public SwiftStatement(string sAccountIdentification, SwiftBalance aOpeningBalance)
		{
			if (sAccountIdentification == null)
			{
				throw new ArgumentNullException();
			}
			if (aOpeningBalance == null)
			{
				// A missing opening balance becomes a default balance whose date is expected to be
				// null, which lets the first added line set the dates.
				aOpeningBalance = new SwiftBalance();
			}

			// Every statement built this way uses this fixed transaction reference.
			TransactionReference = "STARTUMS";
			AccountIdentification = sAccountIdentification;
			// Both balances start as separate copies of the same value, so later adjustments to
			// one do not change the other or the caller's object.
			OpeningBalance = aOpeningBalance.Clone();
			ClosingBalance = aOpeningBalance.Clone();
		}

		/// <summary>
		/// Initializes a new uninitialized instance of the class <see cref="SwiftStatement"/>.
		/// </summary>
		public SwiftStatement()
		{
		}

		#endregion

		#region Properties

		public SwiftBalance ClosingAvailableBalance
		{
			get
			{
				return m_aClosingAvailableBalance;
			}
			set
			{
				m_aClosingAvailableBalance = value;
			}
		}

		/// <summary>
		/// This returns the live list; items added through it are written as field 65 and must be
		/// SwiftBalance instances.
		/// </summary>
		public IList ForwardAvailableBalances
		{
			get
			{
				return m_vaForwardAvailableBalances;
			}
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Loads a <c>SwiftStatement</c> instance from an MT 940 formatted text file.
		/// </summary>
		/// <param name="sFilename">
		/// The path and name of the file.
		/// </param>
		/// <returns>
		/// A <c>SwiftStatement</c> instance when the method is successful.
		/// </returns>
		/// <exception cref="IOException">
		/// An error occurs accessing the file.
		/// </exception>
		/// <exception cref="SwiftException">
		/// The file cannot be parsed into a <c>SwiftStatement</c> object.
		/// </exception>
		public static SwiftStatement Load(string sFilename)
		{
			if (sFilename == null)
			{
				throw new ArgumentNullException();
			}

			using (FileStream fs = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return Load(fs);
			}
		}

		/// <summary>
		/// Loads a <c>SwiftStatement</c> instance from an MT 940 formatted input stream.
		/// </summary>
		/// <param name="aStream">
		/// The input stream.
		/// </param>
		/// <returns>
		/// A <c>SwiftStatement</c> instance when the method is successful.
		/// </returns>
		public static SwiftStatement Load(Stream aStream)
		{
			if (aStream == null)
			{
				throw new ArgumentNullException();
			}

			// Disposing the reader here also closes the caller's stream.
			using (TextReader tr = new StreamReader(aStream, SwiftReader.Encoding))
			{
				return Load(tr);
			}
		}

		/// <summary>
		/// Loads a <c>SwiftStatement</c> instance from an MT 940 formatted text reader.
		/// </summary>
		/// <param name="aReader">
		/// The text reader.
		/// </param>
		/// <returns>
		/// A <c>SwiftStatement</c> instance when the method is successful.
		/// </returns>
		/// <exception cref="IOException">
		/// An error occurs accessing the input stream.
		/// </exception>
		/// <exception cref="SwiftException">
		/// The input stream cannot be parsed into a <c>SwiftStatement</c> object.
		/// </exception>
		public static SwiftStatement Load(TextReader aReader)
		{
			if (aReader == null)
			{
				throw new ArgumentNullException();
			}

			// Loading uses maximum tolerance and reads all message copies, whereas saving uses
			// default options.
			return ReadMT940(
				new SwiftStatementReader(new SwiftReader(aReader, SwiftOptions.MaxTolerance), 940),
				   true);
		}

		/// <summary>
		/// Saves the <c>SwiftStatement</c> instance to an MT 940 formatted text file.
		/// </summary>
		/// <param name="sFilename">
		/// The path and name of the file.
		/// </param>
		/// <exception cref="IOException">
		/// An error occurs accessing the output stream.
		/// </exception>
		public void Save(string sFilename)
		{
			if (sFilename == null)
			{
				throw new ArgumentNullException();
			}

			using (SwiftWriter w = new SwiftWriter(sFilename, SwiftOptions.Default))
			{
				WriteMT940(w);
			}
		}

		/// <summary>
		/// Reads a <c>SwiftStatement</c> object from an open <c>SwiftReader</c> instance
		/// where <c>MT == 940</c>.
		/// </summary>
		/// <param name="nMT">
		/// The MT identification number. Must be 940 for this overload.
		/// </param>
		/// <param name="aSwiftReader">
		/// The open <c>SwiftReader</c> instance.
		/// </param>
		/// <returns>
		/// The new <c>SwiftStatement</c> instance or <c>null</c> if there are no message copies in the input.
		/// </returns>
		public static SwiftStatement Read(int nMT, SwiftReader aSwiftReader)
		{
			if (nMT != 940)
			{
				throw new ArgumentException();
			}
			if (aSwiftReader == null)
			{
				throw new ArgumentNullException();
			}
			return ReadMT940(
				new SwiftStatementReader(aSwiftReader, nMT),
				false);
		}

		/// <summary>
		/// Reads one or all MT 940 message copies from an open <c>SwiftStatementReader</c> instance.
		/// </summary>
		/// <param name="aStatementReader">
		/// The open <c>SwiftStatementReader</c> instance and must not be <c>null</c>.
		/// </param>
		/// <param name="fAll">
		/// Indicates if all message copies are read.
		/// </param>
		/// <returns>
		/// The new <c>SwiftStatement</c> instance with the remaining lines or <c>null</c> if there
		/// are no message copies in the input.
		/// </returns>
		public static SwiftStatement ReadMT940(SwiftStatementReader aStatementReader, bool fAll)
		{
			if (aStatementReader == null)
			{
				throw new ArgumentNullException();
			}

			SwiftStatement aStatement;

			// A null return means the input held no message copy at all, not a parse failure.
			if (!(aStatement = new SwiftStatement()).ReadMessage(aStatementReader))
			{
				return null;
			}

			// With fAll false only the first message copy is read and the reader is left
			// positioned after it.
			while (fAll)
			{
				// Read and integrate the next message copy.
				SwiftStatement aMoreStatement;

				if (!(aMoreStatement = new SwiftStatement()).ReadMessage(aStatementReader))
				{
					break;
				}

				// The first copy keeps its opening balance unless it had none, while the closing
				// balances always come from the latest copy read, so copies are expected in
				// chronological order.
				if (aStatement.OpeningBalance == null)
				{
					aStatement.OpeningBalance = aMoreStatement.OpeningBalance;
				}

				foreach (SwiftStatementLine sl in aMoreStatement.StatementLines)
				{
					// Lines of further copies go through Insert, the same path AddStatementLine
					// uses, but without balance adjustment, because each copy carries its own
					// balances.
					aStatement.Insert(sl);
				}

				aStatement.ClosingBalance = aMoreStatement.ClosingBalance;
				// This overwrites an earlier closing available balance with null when the later
				// copy has no field 64. Forward available balances stay those of the first copy.
				aStatement.ClosingAvailableBalance = aMoreStatement.ClosingAvailableBalance;
			}

			return aStatement;
		}

		/// <summary>
		/// Reads one or all MT 940 message from an <c>MT940 (*.DTA)</c> input stream.
		/// </summary>
		/// <param name="aStream">
		/// The input stream.
		/// </param>
		/// <param name="fAll">
		/// Indicates if all messages are read.
		/// </param>
		/// <returns>
		/// The new <c>SwiftStatement</c> instance with the remaining lines or <c>null</c> if there
		/// are no message in the input stream.
		/// </returns>
		public static SwiftStatement ReadMT940(Stream aStream, bool fAll)
		{
			if (aStream == null)
			{
				throw new ArgumentNullException();
			}
			return ReadMT940(
				new SwiftStatementReader(new SwiftReader(aStream, SwiftOptions.MaxTolerance), 940),
				   fAll);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Writes the <c>SwiftStatement</c> instance to an open <c>SwiftWriter</c> instance.
		/// </summary>
		/// <param name="aSwiftWriter">
		/// The open <c>SwiftWriter</c> instance.
		/// </param>
		public void WriteMT940(SwiftWriter aSwiftWriter)
		{
			if (aSwiftWriter == null)
			{
				throw new ArgumentNullException();
			}

			// Field order follows MT 940: the opening balance 60F, statement lines, closing
			// balance 62F, then the optional 64 and any number of 65.
			WriteProlog(aSwiftWriter, "28C");
			aSwiftWriter.WriteField("60F", OpeningBalance.ToString());
			WriteStatementLines(aSwiftWriter);
			aSwiftWriter.WriteField("62F", ClosingBalance.ToString());
			if (ClosingAvailableBalance != null)
			{
				aSwiftWriter.WriteField("64", ClosingAvailableBalance.ToString());
			}
			foreach (SwiftBalance aBalance in ForwardAvailableBalances)
			{
				aSwiftWriter.WriteField("65", aBalance.ToString());
			}
			WriteEpilog(aSwiftWriter);
		}

		/// <summary>
		/// Writes the <c>SwiftStatement</c> instance to a <c>MT940 (*.DTA)</c> stream.
		/// </summary>
		/// <param name="aStream">
		/// The output <c>Stream</c> to which the Swift datagram is to be written.
		/// </param>
		/// <exception cref="IOException">
		/// An error occurs accessing the output stream.
		/// </exception>
		public void WriteMT940(Stream aStream)
		{
			if (aStream == null)
			{
				throw new ArgumentNullException();
			}

			// The writer is flushed but not disposed, so the caller's stream stays open.
			SwiftWriter w = new SwiftWriter(aStream, SwiftOptions.Default);
			WriteMT940(w);
			w.Flush();
		}

		public void AddStatementLine(SwiftStatementLine aStatementLine)
		{
			if (aStatementLine == null)
			{
				throw new ArgumentNullException();
			}
			// A line needs an entry date because the balance dates are ordered by it.
			if (aStatementLine.EntryDate.IsNull)
			{
				throw new ArgumentOutOfRangeException();
			}

			Insert(aStatementLine);

			// Balances are only adjusted when both exist; a statement built with the parameterless
			// constructor may have neither.
			if (OpeningBalance != null && ClosingBalance != null)
			{
				// Adjust the Opening Balance and the Closing Balance if the new line
				// is the first or last statement line.

				if (OpeningBalance.Date.IsNull)
				{
					OpeningBalance.Date = aStatementLine.EntryDate;
					ClosingBalance.Date = aStatementLine.EntryDate;
					ClosingBalance.Currency = aStatementLine.Currency;
					ClosingBalance.DecValue = OpeningBalance.DecValue;
				}

				// Opening and closing balances are kept as the balances just before the earliest
				// line and just after the latest line. A line dated before the opening date
				// therefore undoes its effect on the opening balance: a debit of 50 on an opening
				// balance of 1000 moves it back to 1050.
				if (aStatementLine.EntryDate < OpeningBalance.Date)
				{
					OpeningBalance.Date = aStatementLine.EntryDate;

					if (aStatementLine.IsDebit)
					{
						OpeningBalance.Add(aStatementLine.Amount.Value);
					}
					else
					{
						OpeningBalance.Sub(aStatementLine.Amount.Value);
					}
				}
				else
				{
					// Any other line is booked into the closing balance, so a credit of 50 on 1000
					// yields 1050; a line dated on or after the closing date moves it forward.
					if (aStatementLine.EntryDate >= ClosingBalance.Date)
					{
						ClosingBalance.Date = aStatementLine.EntryDate;
					}

					if (aStatementLine.IsDebit)
					{
						ClosingBalance.Sub(aStatementLine.Amount.Value);
					}
					else
					{
						ClosingBalance.Add(aStatementLine.Amount.Value);
					}
				}
			}
		}

		protected override void ParseField(SwiftStatementReaderState nState, SwiftField aField)
		{
			switch (nState)
			{
				case SwiftStatementReaderState.ClosingBal:
					// A closing balance field starts a fresh trailer, so values from an earlier
					// message copy or an earlier read are dropped before fields 64 and 65 are
					// parsed.
					m_aClosingAvailableBalance = null;
					m_vaForwardAvailableBalances.Clear();
					break;

				case SwiftStatementReaderState.ClosingAvailBal:
					m_aClosingAvailableBalance = aField.ParseBalance();
					break;

				case SwiftStatementReaderState.ForwardAvailBal:
					m_vaForwardAvailableBalances.Add(aField.ParseBalance());
					break;
			}
		}

		#endregion
	}
}
