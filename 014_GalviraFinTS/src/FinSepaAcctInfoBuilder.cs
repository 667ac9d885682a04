/*
 * Builds SEPA account-information orders for giro accounts and reads the bank's parameters for
 * them. The constructor registers three segment versions. The parameter properties depend on
 * SegmentVersion, because each newer version inserts one more flag before the list of SEPA format
 * strings. The static helpers read that list, reduce it to distinct pain identifiers, filter it by
 * message type, or find an entry by pain identifier. The other builders reach them through the
 * internal access.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Galvira.Sepa;

namespace Galvira.FinTS
{
    ////////////////////////////////////////////////////////////////////////////

    public class FinSepaAcctInfoBuilder : FinOrderBuilder
    {
        internal FinSepaAcctInfoBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
        {
            // The three entries differ only in version number, from 3 down to 1.
            FinOrderSegmentInfo[] vSegInfo =
            {
                new FinOrderSegmentInfo("HKSPA", "HISPAS", 3, 300),
                new FinOrderSegmentInfo("HKSPA", "HISPAS", 2, 300),
                new FinOrderSegmentInfo("HKSPA", "HISPAS", 1, 300),
            };
            Init(vSegInfo);
        }

        public bool SingleAcctInfoAllowed
        {
            get { return GetBoolParameter(1); }
        }

        public bool DomesticAcctAllowed
        {
            get { return GetBoolParameter(2); }
        }

        public bool StructRemittInfoAllowed
        {
            get { return GetBoolParameter(3); }
        }

        public bool MaxEntriesAllowed
        {
            get
            {
                // Version 1 parameters have no field at index 4, so the flag reads false there
                // rather than being read.
                return (SegmentVersion >= 2) && GetBoolParameter(4);
            }
        }

        public int NumResrvdPurposeChars
        {
            get
            {
                // Index 5 exists only from version 3 on; older versions report zero reserved
                // characters.
                if (SegmentVersion >= 3) return GetIntegerParameter(5);
                return 0;
            }
        }

        public string[] SupportedSepaFormats
        {
            get
            {
                // The format list starts right after the last version-specific field. For version
                // 2 it starts at index 5, so parameters 5 through 103 are read.
                int nBaseIndex = _GetSepaFormatBaseIndex();
                return GetSepaFormats(this, nBaseIndex, nBaseIndex + 99);
            }
        }

        public string[] SupportedPainFormats
        {
            get
            {
                return GetPainFormats(this.SupportedSepaFormats);
            }
        }

        ////////////////////

        public FinSepaAcctInfo Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
        {
            FinSegment seg = base.BuildOrderSegment(aOrderAcct);
            // Version 1 segments have no elements 3 and 4, so the limit and scroll reference are
            // dropped there. A limit of 50 on a version 1 segment is never sent.
            if (seg.Version > 1)
            {
                // Zero or a negative value leaves the element unset, meaning no limit is
                // requested.
                if (nMaxNoEntries > 0) seg.SetIntegerElement(3, 1, nMaxNoEntries);
                if (sScrollRef != null) seg.SetStringElement(4, 1, sScrollRef);
            }
            return new FinSepaAcctInfo(seg, aOrderAcct);
        }

        ////////////////////

        internal static string[] GetSepaFormats(FinOrderBuilder aBuilder, int nBeginSepaFormatParameter, int nEndSepaFormatParameter)
        {
            List<string> listFormats = new List<string>();
            // The end index is exclusive.
            for (int i = nBeginSepaFormatParameter; i < nEndSepaFormatParameter; i++)
            {
                string sFormat = FinUtil.Trim(aBuilder.GetStringParameter(i));
                // Reading stops at the first parameter that trims to null, so a gap ends the list.
                if (sFormat == null) break;
                listFormats.Add(sFormat);
            }
            return listFormats.ToArray();
        }

        internal static string[] GetPainFormats(string[] vsSepaFormats)
        {
            List<string> listFormats = new List<string>();
            if (vsSepaFormats != null)
            {
                for (int i = 0; i < vsSepaFormats.Length; i++)
                {
                    string sPainIdentifier = _ExtractPainIdentifier(vsSepaFormats[i]);
                    if (sPainIdentifier != null)
                    {
                        // Several format strings can carry the same pain identifier; each
                        // identifier is kept only once.
                        if (!listFormats.Contains(sPainIdentifier))
                        {
                            listFormats.Add(sPainIdentifier);
                        }
                    }
                }
                // The comparer orders the identifiers by their SepaWellKnownMessageInfos values,
                // with the larger value first.
                listFormats.Sort((IComparer<string>)new FinSepaZkaPainComparer());
            }
            return listFormats.ToArray();
        }

        internal static string[] FilterSepaFormats(string[] vsSepaFormats, SepaMessageType nMsgType)
        {
            // Returns null both for a null input and for a message type with no known infos, but
            // an empty array when nothing matches.
            if (vsSepaFormats == null) return null;
            SepaMessageInfo[] vInfos = SepaMessageInfo.GetAllWellKnownMessageInfos(nMsgType);
            if (vInfos == null || vInfos.Length == 0) return null;
            List<string> listFormats = new List<string>();
            string sMsgName = SepaMessageName.GetMessageName(nMsgType) + ".";
            for (int mf = 0; mf < vsSepaFormats.Length; mf++)
            {
                string sFormat = vsSepaFormats[mf];
                // The trailing dot added to the name keeps one message name from matching as a
                // prefix of a longer one.
                if (sFormat.Contains(sMsgName))
                {
                    string sPainIdentifier = _ExtractPainIdentifier(sFormat);
                    for (int mi = 0; mi < vInfos.Length; mi++)
                    {
                        // A format with no pain identifier gives null here and matches no info
                        // with a non-null identifier.
                        if (sPainIdentifier == vInfos[mi].PainIdentifier)
                        {
                            listFormats.Add(sFormat);
                            break;
                        }
                    }
                }
            }
            return listFormats.ToArray();
        }

        internal static string FindSepaFormat(string[] vsSepaFormats, string sSepaFormat)
        {
            if (sSepaFormat == null) throw new ArgumentNullException();
            if (sSepaFormat == "") throw new ArgumentException();
            if (vsSepaFormats == null) return null;
            string sPainIdentifier = _ExtractPainIdentifier(sSepaFormat);
            // The argument must contain a full identifier such as pain.001.003.03, or it is
            // rejected.
            if (sPainIdentifier == null) throw new ArgumentException();
            for (int i = 0; i < vsSepaFormats.Length; i++)
            {
                string sFormat = vsSepaFormats[i];
                // The first list entry containing the identifier is returned, whatever else
                // surrounds it.
                if (sFormat.IndexOf(sPainIdentifier) >= 0)
                {
                    return sFormat;
                }
            }
            return null;
        }

        ////////////////////

        private class FinSepaZkaPainComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                SepaWellKnownMessageInfos n1 = SepaMessageInfo.GetZkaWellKnownMessageInfo(x);
                SepaWellKnownMessageInfos n2 = SepaMessageInfo.GetZkaWellKnownMessageInfo(y);
                // The subtraction reverses the natural order, so higher enum values sort earlier.
                return ((int)n2 - (int)n1);
            }
        }

        private static string _ExtractPainIdentifier(string sSepaFormat)
        {
            string sPainIdentifier = null;
            // Exactly three digits, three digits and two digits. Only the first match is taken.
            const string sPainPatt = @"(pain\.\d{3}\.\d{3}\.\d{2})";
            Regex re = new Regex(sPainPatt);
            Match m = re.Match(sSepaFormat);
            if (m.Success)
            {
                sPainIdentifier = m.Groups[1].Value;
            }
            return sPainIdentifier;
        }

        private int _GetSepaFormatBaseIndex()
        {
            switch (this.SegmentVersion)
            {
                // Each version adds one flag field, so the base index moves up by one per version.
                case 1: return 4;
                case 2: return 5;
                case 3: return 6;
                default: throw new NotSupportedException();
            }
        }
    }
}
