using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.Swift
{
/// <summary>
/// <para>Represents a sequence of SwiftBlocks read one after
/// another from a stream.</para>
/// </summary>

public class SwiftBlockSequence : IEnumerable {

    // Public interface

    public void Clear() {
        m_vBlocks.Clear();
    }

    public int Add(SwiftBlock aBlock) {
        if (aBlock == null) { throw new ArgumentNullException(); }
        return ((IList) m_vBlocks).Add(aBlock);
    }

    public SwiftBlock this[string sTag] {
        get {
	        if (sTag == null) { throw new ArgumentNullException(); }
	        foreach (SwiftBlock aBlock in m_vBlocks) {
		        // With duplicate tags the first block wins; null when none matches.
		        if (aBlock.Tag == sTag) { return aBlock; }
	        }
	        return null;
        }
    }

    public IEnumerator GetEnumerator() {
        // Enumerates over all SwiftBlock objects in this block sequence.
        return m_vBlocks.GetEnumerator();
    }

    public int Read(Stream aInputStream, int nMaxBytes) {
        // Reads consecutive SWIFT blocks from input stream and returns number of bytes read.
        if (aInputStream == null) { throw new ArgumentNullException(); }
        if (nMaxBytes < 0) { throw new ArgumentOutOfRangeException(); }

        int n = nMaxBytes;
        while (n > 0) {
	        SwiftBlock aBlock = new SwiftBlock();
	        // The remaining byte budget is shared across all blocks of the sequence.
	        int nBytesRead = aBlock.Read(aInputStream, n);
	        // A read that consumes no bytes means the stream is exhausted.
	        if (nBytesRead == 0) { break; }
	        if (aBlock.Tag.Length > 0 || aBlock.Value.Length > 0) { m_vBlocks.Add(aBlock); }
	        n -= nBytesRead;
        }
        return nMaxBytes - n;
    }

    // Private implementation

    private List<SwiftBlock> m_vBlocks = new List<SwiftBlock>();
}

} // namespace Galvira.Swift
