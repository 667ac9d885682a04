/*
 * A model-bound account choice that stands for a fixed group of accounts. The array given to the
 * constructor is kept as is and returned by GetAccts. List texts come from text resources, and the
 * primary text is formatted with the number of accounts.
 */
using Galvira.AppBase;

namespace Galvira.FinModel
{
    public sealed class AcctSet : AcctChoice
    {
        private Acct[] m_vAccts;

        public AcctSet(Model aModel, Acct[] vAccts)
        : base(aModel)
        {
            m_vAccts = vAccts;
        }

        public override AcctChoiceType ChoiceType
        {
            get { return AcctChoiceType.AcctSet; }
        }

        public override Acct[] GetAccts()
        {
            return m_vAccts;
        }

        public override string ListPrimaryText
        {
            get
            {
                int nAccts = m_vAccts.Length;
                return Txt.Format("AcctSet_PrimaryText", nAccts);
            }
        }

        public override string ListSecondaryText
        {
            get
            {
                return Txt.Get("AcctSet_SecondaryText");
            }
        }

        /// <summary>
        /// No icon name is given for a set, unlike a single account choice.
        /// </summary>
        public override string AcctIconName
        {
            get
            {
                return null;
            }
        }

        public override string Caption
        {
            get
            {
                return Txt.Get("AcctSet_Caption");
            }
        }

        /// <summary>
        /// Every set compares equal to any object, so sorting leaves sets in no particular order
        /// among themselves.
        /// </summary>
        public override int CompareTo(object aObject)
        {
            return 0;
        }
    }
}
