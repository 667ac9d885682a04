using System;
using System.IO;

namespace Galvira.Swift
{
/// <summary>Swift Message</summary>
public class SwiftMessage
	{
	/// <summary>Initialize a Swift Message</summary>
	public SwiftMessage()
		{
		}

	/// <summary>Return block sequence consisting of nested blocks</summary>
	/// <remarks>
	/// <para>
	/// Use this property to access blocks after a call to <c>Read(Stream, int)</c>.
	/// </para>
	/// </remarks>
	public SwiftBlockSequence Blocks
		{
		get
			{
			return m_aBlockSequence;
			}
		}

	/// <summary>Return LT (logical terminal) address</summary>
	public SwiftBIC LogicalTerminalID
		{
		get
			{
			SwiftBIC aLTAddress = SwiftBIC.NullBIC;
			// Blocks are looked up by their identifier. A message without block 1 gives NullBIC
			// rather than an error.
			SwiftBlock aBlock = m_aBlockSequence["1"];
			if (aBlock != null)
				{
				string sValue = aBlock.Value;
				if (sValue != null && sValue != "")
					{
					try
						{
						// <Application Identifier><Service Identifier><LT Identifier><BIC>
						aLTAddress = SwiftBIC.ParseAddress(sValue.Substring(3, 12));
						}
					// Catch everything that might happen during parsing
					catch
						{
						// Any parse failure, including a value shorter than 15 characters, is
						// reported as a malformed block.
						throw new SwiftException(SwiftExceptionCode.MalformedBlock);
						}
					}
				}
			return aLTAddress;
			}
		}

	/// <summary>Return MT (message type)</summary>
	public int MessageType
		{
		get
			{
			int nMT = 0;
			SwiftBlock aBlock = m_aBlockSequence["2"];
			if (aBlock != null)
				{
				string sValue = aBlock.Value;
				if (sValue != null && sValue != "")
					{
					try
						{
						// <Input/Output><MT><Receiver Address><Message Priority>
						nMT = Int32.Parse(sValue.Substring(1, 3));
						}
					// Catch everything that might happen during parsing
					catch
						{
						throw new SwiftException(SwiftExceptionCode.MalformedBlock);
						}
					}
				}
			return nMT;
			}
		}

	/// <summary>Return text block (block sequence 4) if specified, otherwise null</summary>
	public string TextBlock
		{
		get
			{
			string sText = null;
			SwiftBlock aBlock = m_aBlockSequence["4"];
			if (aBlock != null)
				{
				sText = aBlock.Value;
				// An empty text block is reported as null, just like an absent one.
				if (sText == "")
					sText = null;
				}
			return sText;
			}
		}

	/// <summary>Read a SWIFT message from a stream</summary>
	/// <param name="aInputStream">Stream which persists the message</param>
	/// <param name="nMaxBytes">Maximum number of bytes to read of <paramref name="aInputStream"/></param>
	/// <remarks>
	/// <para>
	/// Use this method to load a previously created message. Any former message
	/// is cleared before reading.
	/// </para>
	/// </remarks>
	/// <returns>Number of bytes read</returns>
	/// <exception cref="System.ArgumentNullException"><paramref name="aInputStream"/> is null</exception>
	/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="nMaxBytes"/> is negative</exception>
	/// <exception cref="System.IO.IOException">Error accessing <paramref name="aInputStream"/></exception>
	/// <exception cref="System.ArgumentException">Malformed SWIFT input stream</exception>
	public int Read(Stream aInputStream, int nMaxBytes)
		{
		if (aInputStream == null)
			throw new ArgumentNullException();
		if (nMaxBytes < 0)
			throw new ArgumentOutOfRangeException();
		// Clear former message
		m_aBlockSequence.Clear();
		// Parse stream into blocks
		return m_aBlockSequence.Read(aInputStream, nMaxBytes);
		}

	private SwiftBlockSequence m_aBlockSequence = new SwiftBlockSequence();
	} // End class SwiftMessage
}
