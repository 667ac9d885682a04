/*
 * Forms the top level of a message. Write and CreateMessageData produce its text and close it with
 * an end-of-text marker, and Parse rebuilds it from a reader. Parse keeps a stack of open blocks
 * and asks the current sequence's StartBlock for each new block. It sends plain fields to the
 * innermost block and calls FinishBlock as each block closes, so nesting must balance and end
 * names must match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Galvira.Swift.SecuritiesMarkets
{


public abstract class SecuritiesMessage : SecuritiesSequence
{
    public SecuritiesMessage(int nMT)
    {
        m_nMT = nMT;
    }


    public int MessageType
    {
        get
        {
            return m_nMT;
        }
    }




    public void Write(SwiftWriter aWriter)
    {
        if (aWriter == null)
        {
            throw new ArgumentNullException("aWriter");
        }

        // Exceptions other than SwiftException are rethrown as SwiftException with CannotGenerate,
        // keeping only the original message.
        try
        {
            this.WriteSequence(aWriter);
        }
        catch (SwiftException)
        { // leave SwiftExceptions as they are
            throw;
        }
        catch (Exception e)
        { // convert all other exceptions
            throw new SwiftException(SwiftExceptionCode.CannotGenerate, e.Message);
        }
    }

    public byte[] CreateMessageData()
    {
        MemoryStream  aStream = new MemoryStream();
        byte[] aMessageData = null;

        using (SwiftWriter aWriter = new SwiftWriter(aStream))
        {
            this.Write(aWriter);
            // Flush runs first so buffered output reaches the stream; the array is taken while the
            // writer is still open.
            aWriter.Flush();
            aMessageData = aStream.ToArray();
        }

        return aMessageData;
    }


    public void Parse(SwiftReader aReader)
    {
        if (aReader == null)
        {
            throw new ArgumentNullException("aReader");
        }

        // Clearing first keeps values from an earlier parse out of the new message.
        this.Clear();
        Stack<SecuritiesGenericBlockContext> aContext = new Stack<SecuritiesGenericBlockContext>();

        while (true)
        {
            SwiftField aField = aReader.ReadField();

            if (aField == null)
            {
                // A missing end-of-text marker is accepted only when IgnoreMissingEndOfText is set
                // and no block is left open.
                if (!aReader.Options.HasFlag(SwiftOptions.IgnoreMissingEndOfText))
                {
                    throw new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream);
                }
                else if (aContext.Count > 0)
                { // there were opened blocks (without a closing block)
                    throw new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream);
                }
                else
                {
                    break;
                }
            }
            else if (aField.FieldType == SwiftFieldType.EndOfText)
            {
                // End of text closes the message only at top level; inside an open block it counts
                // as an unexpected field.
                if (aContext.Count == 0)
                {
                    break;
                }
                else
                {
                    throw new SwiftException(SwiftExceptionCode.UnexpectedField,aField);
                }                
            }

            SecuritiesGenericBlockContext aCurrentContext = null;
            ISecuritiesSequence aCurrentBlock = null;

            if (aContext.Count > 0)
            {
                aCurrentContext = aContext.Peek();
                aCurrentBlock = aCurrentContext.Block;
            }
            else
            {
                // With no block open, fields go to the message itself. The ProcessField defined in
                // this class throws, so loose top-level fields are rejected unless a derived
                // message overrides it.
                aCurrentBlock = this;
            }

            if (aField.FieldType == SwiftFieldType.StartOfBlock)
            {
                string sBlockName = aField.Content;
                ISecuritiesSequence aBlock = aCurrentBlock.StartBlock(sBlockName);
                SecuritiesGenericBlockContext aNewContext = new SecuritiesGenericBlockContext(sBlockName,aBlock);
                aContext.Push(aNewContext); 
            }
            else if (aField.FieldType == SwiftFieldType.EndOfBlock)
            {
                // An end-of-block needs an open block whose name equals its content. FinishBlock
                // runs before the pop, so a block reconciles its fields while it is still current.
                if (aCurrentContext == null)
                {
                    throw new SwiftException(SwiftExceptionCode.UnexpectedField,aField);
                }
                else if (aField.Content != aCurrentContext.Name)
                {
                    throw new SwiftException(SwiftExceptionCode.UnexpectedField,aField);
                }

                aCurrentBlock.FinishBlock();
                aContext.Pop();
            }
            else
            {
                aCurrentBlock.ProcessField(aField);
            }
        }
    }




    public override string BlockName
    {
        get
        {
            return null;
        }
    }

    public override void WriteSequence(SwiftWriter aWriter)
    {
        base.WriteSequence (aWriter);
        aWriter.WriteEndOfText();
    }

    public override void ProcessField(SwiftField aField)
    {
        throw new SwiftException(SwiftExceptionCode.UnexpectedField);
    }



    /// <summary>
    /// Calls are compiled only in DEBUG builds. The message is written into a string, and any
    /// exception is swallowed.
    /// </summary>
    [Conditional("DEBUG")]
    public void DebugTrace()
    {
        try
        {
            using (StringWriter aStringWriter = new StringWriter())
            {
                SwiftWriter aWriter = new SwiftWriter(aStringWriter);
                this.Write(aWriter);
                aWriter.Flush();
                string sMessage = aStringWriter.ToString();
            }
        }
        catch (Exception)
        {
            // we will not do anything in this case...
        }
    }

    private readonly int m_nMT;
}

} // namespace
