/*
 * Holds the ordered data objects that form a constructed object's content, and implements IList by
 * delegating to an inner List. Parse reads consecutive objects from a byte window by calling
 * CryDataObject.Parse until it returns null. Generate and ComputeTotalSize concatenate and measure
 * the children's encodings, which CryDataObject uses for nested values and length fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Crypto
{
    public class CryDataObjectList : IList<CryDataObject>
    {
        public CryDataObjectList()
        {
            m_aList = new List<CryDataObject>();
        }

        /// <summary>
        /// Appends parsed objects after any already in the list. CryDataObject.Parse returns null
        /// only once the window is used up, so a normal return leaves nOffset at the window's end
        /// and nLength at 0. A malformed object throws, and the objects parsed before it stay in
        /// the list.
        /// </summary>
        public void Parse(byte[] vbData, ref int nOffset, ref int nLength,
            CryDataObjectEncoding nEncoding)
        {
            if (vbData == null) throw new ArgumentNullException();
            if (nOffset < 0 || nLength < 0 ||
                nOffset + nLength > vbData.Length)
                throw new ArgumentOutOfRangeException();
            while (true)
            {
                CryDataObject aDO = CryDataObject.Parse(vbData, ref nOffset,
                    ref nLength, nEncoding);
                if (aDO == null) break;
                m_aList.Add(aDO);
            }
        }

        /// <summary>
        /// Parses the whole array as BER into this list.
        /// </summary>
        public void Parse(byte[] vbData)
        {
            if (vbData == null) throw new ArgumentNullException();
            int nOffset = 0;
            int nLength = vbData.Length;
            Parse(vbData, ref nOffset, ref nLength, CryDataObjectEncoding.BER);
        }

        public void ParseSimple(byte[] vbData)
        {
            if (vbData == null) throw new ArgumentNullException();
            int nOffset = 0;
            int nLength = vbData.Length;
            Parse(vbData, ref nOffset, ref nLength, CryDataObjectEncoding.Simple);
        }

        /// <summary>
        /// Sums each child's full tag-length-value size; an empty list gives 0.
        /// </summary>
        public int ComputeTotalSize(CryDataObjectEncoding nEncoding)
        {
            int nTotalSize = 0;
            foreach (CryDataObject aDO in m_aList)
                nTotalSize += aDO.ComputeTotalSize(nEncoding);
            return nTotalSize;
        }

        /// <summary>
        /// Sizes the buffer first, then copies each child's encoding into it in list order.
        /// </summary>
        public byte[] Generate(CryDataObjectEncoding nEncoding)
        {
            byte[] vbData = new byte[ComputeTotalSize(nEncoding)];
            int nOffset = 0;
            foreach (CryDataObject aDO in m_aList)
            {
                byte[] vb = aDO.Generate(nEncoding);
                Buffer.BlockCopy(vb, 0, vbData, nOffset, vb.Length);
                nOffset += vb.Length;
            }
            return vbData;
        }

        public void Add(CryDataObject aDO)
        {
            if (aDO == null) throw new ArgumentNullException();
            m_aList.Add(aDO);
        }

        public void Add(int nTag, byte[] vbValue)
        {
            m_aList.Add(new CryDataObject(nTag, vbValue));
        }

        /// <summary>
        /// Searches depth-first in list order: each child's tag is checked before its children, and
        /// the first match wins. Returns null if nothing matches.
        /// </summary>
        public CryDataObject Find(int nTag, bool fRecurse)
        {
            foreach (CryDataObject aDO in m_aList)
            {
                if (aDO.Tag == nTag) return aDO;
                else if (aDO.IsConstructed & fRecurse)
                {
                    CryDataObject aSubDO = aDO.Find(nTag, true);
                    if (aSubDO != null) return aSubDO;
                }
            }
            return null;
        }


        #region interface IList<CryDataObject>

        public bool IsReadOnly
        {
            get { return false; }
        }
        public CryDataObject this[int nIndex]
        {
            get { return m_aList[nIndex]; }
            set { m_aList[nIndex] = value; }
        }
        public void RemoveAt(int nIndex)
        {
            m_aList.RemoveAt(nIndex);
        }

        public void Insert(int nIndex, CryDataObject aObject)
        {
            m_aList.Insert(nIndex, aObject);
        }
        public bool Remove(CryDataObject aObject)
        {
            return m_aList.Remove(aObject);
        }
        public bool Contains(CryDataObject aObject)
        {
            return m_aList.Contains(aObject);
        }
        public void Clear()
        {
            m_aList.Clear();
        }
        public int IndexOf(CryDataObject aObject)
        {
            return m_aList.IndexOf(aObject);
        }
        public int Count
        {
            get { return m_aList.Count; }
        }
        public void CopyTo(CryDataObject[] vArray, int nIndex)
        {
            m_aList.CopyTo(vArray, nIndex);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_aList.GetEnumerator();
        }
        public IEnumerator<CryDataObject> GetEnumerator()
        {
            return m_aList.GetEnumerator();
        }

        #endregion
        #region variables

        private List<CryDataObject> m_aList;

        #endregion
    }

}
