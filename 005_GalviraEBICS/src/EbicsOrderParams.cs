/*
 * Abstract base for order parameter elements. Each subclass fixes the XML tag name it stands for;
 * the constructor rejects a null tag with ArgumentNullException and an empty one with
 * ArgumentException.
 */
using System;

namespace Galvira.EBICS
{
    public abstract class EbicsOrderParams : EbicsElement
    {
        protected EbicsOrderParams(string sOrderParamsTag)
        {
            if (sOrderParamsTag == null)
            {
                throw new ArgumentNullException("sOrderParamsTag");
            }
            if (sOrderParamsTag.Length == 0)
            {
                throw new ArgumentException(string.Empty, "sOrderParamsTag");
            }
            m_sOrderParamsTag = sOrderParamsTag;
        }

        public string OrderParamsTag
        {
            get
            {
                return m_sOrderParamsTag;
            }
        }

        private string m_sOrderParamsTag;
    }
}
