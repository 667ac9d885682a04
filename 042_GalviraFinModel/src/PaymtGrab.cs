/*
 * Pulls payment fields out of a text-recognised document photo: payee name, payee IBAN, invoice
 * number, client number and amount. AddGrab walks every line, finds labelled numbers and company
 * names with regular expressions and layout checks, and leaves amounts, IBANs and client
 * references to Ai. Each hit is built by a PaymtGrabPhotoMatch factory, which sets its shown text
 * and confidence. The hit is then stored in the list for its field, which keeps texts unique and
 * puts the most confident candidate first. Lists keep filling across AddGrab calls until ClearGrab
 * empties them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Galvira.VisionML;

namespace Galvira.FinModel {
////////////////////////////////////////////////////////////////////////////////
// PaymtGrabPhotoMatch
////////////////////////////////////////////////////////////////////////////////

public enum PaymtGrabPhotoFieldKind
  {
   /// <summary>
   /// None has no caption, so FieldCaption returns null for it; each of the other five kinds has
   /// its own list in PaymtGrabPhoto.
   /// </summary>
   None = 0,
   PayeeName = 1,
   PayeeIban = 2,
   InvoiceNumber = 3,
   ClientNumber = 4,
   Amount = 5
  };

/// <summary>
/// MatchText is both the text shown and the key PaymtGrabPhotoMatchList uses to drop duplicates,
/// confidence sets the rank within a list, and the context holds the raw value where there is one
/// (the decimal amount, the IBAN as passed).
/// </summary>
public static class PaymtGrabPhotoMatch
  {
   /// <summary>
   /// Higher confidence sorts earlier; CONFIDENCE_NORMAL doubles as the not-given marker in
   /// CreateAmountMatch, and CONFIDENCE_CERTAIN cannot be exceeded, so InsertMatch never displaces
   /// it.
   /// </summary>
   public const int CONFIDENCE_LOW = -1;
   public const int CONFIDENCE_NORMAL = 0;
   public const int CONFIDENCE_HIGH = 10;
   public const int CONFIDENCE_CERTAIN = int.MaxValue;

   public static TextRecogMatch CreatePayeeNameMatch(TextRecogElement aElement, string sPayeeName, int nConfidence = CONFIDENCE_NORMAL)
     {
      string sMatchingText = sPayeeName;
      object aMatchContext = null;
      return new TextRecogMatch(aElement, nConfidence, sMatchingText, aMatchContext);
     }

   public static TextRecogMatch CreateAmountMatch(TextRecogElement aElement, decimal nAmount, int nConfidence = CONFIDENCE_NORMAL)
     {
      // This two-decimal text is the duplicate key, so one amount found on several lines is listed
      // once.
      string sMatchingText = ModelAmount.FormatAmount(nAmount, 2);
      // Any CONFIDENCE_NORMAL, even when passed explicitly, becomes the amount in cents: 12.34
      // gives 1234 and 0.50 gives 50, fractions of a cent are truncated, amounts beyond about
      // 21.47 million clamp to int range, and negative amounts rank below zero.
      if(nConfidence == CONFIDENCE_NORMAL)
         // derive confidence from the amount in cents, so larger amounts rank first
         nConfidence = (int)Math.Max(Math.Min(nAmount * 100, int.MaxValue), int.MinValue);
      object aMatchContext = nAmount;
      return new TextRecogMatch(aElement, nConfidence, sMatchingText, aMatchContext);
     }

   public static TextRecogMatch CreatePayeeIbanMatch(TextRecogElement aElement, string sIban, int nConfidence = CONFIDENCE_NORMAL)
     {
      // format iban
      string sMatchingText = Sepa.SepaIBAN.Format(sIban);
      // The shown text is the formatted IBAN; the context keeps the IBAN exactly as passed in.
      object aMatchContext = sIban;
      return new TextRecogMatch(aElement, nConfidence, sMatchingText, aMatchContext);
     }

   public static TextRecogMatch CreateInvoiceNoMatch(TextRecogElement aElement, string sInvoiceNo = null, int nConfidence = CONFIDENCE_NORMAL)
     {
      // Without an explicit number, the element's own text is used unchanged.
      if(sInvoiceNo == null)
         sInvoiceNo = aElement.Text;
      // The number is wrapped through a Txt format key, and InsertMatch compares this formatted
      // text, not the bare number, for duplicates.
      string sMatchingText = Txt.Format("PaymtGrabPhotoMatch_FormatInvoiceNo", sInvoiceNo);
      object aMatchContext = null;
      return new TextRecogMatch(aElement, nConfidence, sMatchingText, aMatchContext);
     }

   public static TextRecogMatch CreateClientNoMatch(TextRecogElement aElement, string sClientNo = null, int nConfidence = CONFIDENCE_NORMAL)
     {
      if(sClientNo == null)
         sClientNo = aElement.Text;
      string sMatchingText = Txt.Format("PaymtGrabPhotoMatch_FormatClientNo", sClientNo);
      object aMatchContext = null;
      return new TextRecogMatch(aElement, nConfidence, sMatchingText, aMatchContext);
     }

   /// <summary>
   /// Creditor references rank ahead of every other invoice-number candidate, keep their text
   /// unformatted and carry no context.
   /// </summary>
   public static TextRecogMatch CreateCreditorRefMatch(TextRecogElement aElement, string sCustomerRef)
     {
      return new TextRecogMatch(aElement, CONFIDENCE_CERTAIN, sCustomerRef, null);
     }

  }//class PaymtGrabPhotoMatch

////////////////////////////////////////////////////////////////////////////////
// PaymtGrabPhotoMatchList
////////////////////////////////////////////////////////////////////////////////

public class PaymtGrabPhotoMatchList
  {
   /// <summary>
   /// Holds the candidates for one field kind, unique by MatchText and sorted by descending
   /// confidence, so index 0 is the strongest.
   /// </summary>
   public PaymtGrabPhotoMatchList(PaymtGrabPhotoFieldKind nKind)
     {
      m_nKind = nKind;
      m_vMatches = new List<TextRecogMatch>();
     }

   public PaymtGrabPhotoFieldKind FieldKind { get { return m_nKind; } }
   public TextRecogMatch[] FieldMatches { get { return m_vMatches.ToArray(); } }
   public int FieldMatchCount { get { return m_vMatches.Count; } }
   public bool IsEmpty { get { return m_vMatches.Count == 0; } }

   /// <summary>
   /// A match whose text is already listed is dropped unless it is strictly more confident, in
   /// which case the old entry goes. The match is then inserted before the first entry it strictly
   /// beats, so equal confidences keep arrival order. Example: [A:10, B:0] plus B:5 gives [A:10,
   /// B:5]; adding C:10 then gives [A:10, C:10, B:5].
   /// </summary>
   public void InsertMatch(TextRecogMatch aMatch)
     {
      if(m_vMatches.Count == 0)
        {
         m_vMatches.Add(aMatch);
         return;
        }
      for(int i=0; i<m_vMatches.Count; i++)
        {
         if(aMatch.MatchText == m_vMatches[i].MatchText)
           {
            if(aMatch.MatchConfidence > m_vMatches[i].MatchConfidence)
              {
               m_vMatches.RemoveAt(i);
               break;
              }
            else
               return;
           }
        }
      for(int i=0; i<m_vMatches.Count; i++)
        {
         if(aMatch.MatchConfidence > m_vMatches[i].MatchConfidence)
           {
            m_vMatches.Insert(i, aMatch);
            return;
           }
        }
      m_vMatches.Add(aMatch);
     }

   public void ClearMatches()
     {
      m_vMatches.Clear();
     }

   public string FieldCaption
     {
      get
        {
         switch(m_nKind)
           {
            case PaymtGrabPhotoFieldKind.PayeeName: return Txt.Get("PaymtGrabPhotoMatch_PayeeName");
            case PaymtGrabPhotoFieldKind.PayeeIban: return Txt.Get("PaymtGrabPhotoMatch_PayeeIban");
            case PaymtGrabPhotoFieldKind.InvoiceNumber: return Txt.Get("PaymtGrabPhotoMatch_InvoiceNumber");
            case PaymtGrabPhotoFieldKind.ClientNumber: return Txt.Get("PaymtGrabPhotoMatch_CustomerNumber");
            case PaymtGrabPhotoFieldKind.Amount: return Txt.Get("PaymtGrabPhotoMatch_Amount");
           }
         return null;
        }
     }

   private PaymtGrabPhotoFieldKind m_nKind;
   private List<TextRecogMatch> m_vMatches;

  }//class PaymtGrabPhotoMatchList

////////////////////////////////////////////////////////////////////////////////
// PaymtGrabPhoto
////////////////////////////////////////////////////////////////////////////////

public class PaymtGrabPhoto
  {
   /// <summary>
   /// Finds a number word such as 'Nr.', '-NR' or 'Nummer'; it is not anchored, so IsMatch succeeds
   /// wherever the word appears.
   /// </summary>
   private const string REGEX_NUMBER = "(?:[ \\-]?NR\\.?|[ \\-]?NUMMER)";
   /// <summary>
   /// Anchored only at the start: 'Kundennr.:' and 'Kunden-Nummer' match, as does any phrase that
   /// begins with 'Kunde'.
   /// </summary>
   private const string REGEX_CLIENTNO = "^KUNDEN?(?:[ \\-]?NR\\.?|[ \\-]?NUMMER)?\\s*:?";
   /// <summary>
   /// The lookahead forbids a letter right after the label, so 'RE-Nr.:' and 'Rechnung' match while
   /// 'Rechnungsdatum' and 'Rente' do not.
   /// </summary>
   private const string REGEX_INVOICENO = "^(?:RECHNUNGS?|RE|RG)(?:[ \\-]?NR\\.?|[ \\-]?NUMMER)?\\s*:?(?!\\p{L})";
   private const string REGEX_LEGALNAMES = "(?:KG|KGaA|GmbH|AG|oHG|e\\.\\s?K\\.|eK|e\\.\\s?V\\.|eV|e\\.\\s?G\\.|eG|GbR|PartG|SCE|SPE|SE|UG|Inc\\.?|Ltd\\.?)";
   private static readonly Regex g_aInvoiceNoRegex = new Regex(REGEX_INVOICENO, RegexOptions.IgnoreCase);
   private static readonly Regex g_aClientNoRegex = new Regex(REGEX_CLIENTNO, RegexOptions.IgnoreCase);
   private static readonly Regex g_aNumberRegex = new Regex(REGEX_NUMBER, RegexOptions.IgnoreCase);
   /// <summary>
   /// Greedy and case-insensitive, so the match runs from the line start through the last legal
   /// form preceded by a space: 'Muster GmbH Hauptstr. 1' yields 'Muster GmbH'.
   /// </summary>
   private static readonly Regex g_aCompanyNameRegex = new Regex("^.+[ ]" + REGEX_LEGALNAMES + "\\b", RegexOptions.IgnoreCase);

   /// <summary>
   /// Returns null for a null document; otherwise it returns a new instance filled by one AddGrab
   /// pass.
   /// </summary>
   public static PaymtGrabPhoto GrabDocument(TextRecogDocument aDocument)
     {
      if(aDocument == null)
         return null;
      PaymtGrabPhoto aGrabList = new PaymtGrabPhoto();
      aGrabList.AddGrab(aDocument);
      return aGrabList;
     }

   public PaymtGrabPhoto()
     {
      m_aPayeeNameMatchList = new PaymtGrabPhotoMatchList(PaymtGrabPhotoFieldKind.PayeeName);
      m_aPayeeIbanMatchList = new PaymtGrabPhotoMatchList(PaymtGrabPhotoFieldKind.PayeeIban);
      m_aInvoiceNoMatchList = new PaymtGrabPhotoMatchList(PaymtGrabPhotoFieldKind.InvoiceNumber);
      m_aClientNoMatchList = new PaymtGrabPhotoMatchList(PaymtGrabPhotoFieldKind.ClientNumber);
      m_aAmountMatchList = new PaymtGrabPhotoMatchList(PaymtGrabPhotoFieldKind.Amount);
     }

   public PaymtGrabPhotoMatchList PayeeNameMatchList { get { return m_aPayeeNameMatchList; } }
   public PaymtGrabPhotoMatchList PayeeIbanMatchList { get { return m_aPayeeIbanMatchList; } }
   public PaymtGrabPhotoMatchList InvoiceNoMatchList { get { return m_aInvoiceNoMatchList; } }
   public PaymtGrabPhotoMatchList ClientNoMatchList { get { return m_aClientNoMatchList; } }
   public PaymtGrabPhotoMatchList AmountMatchList { get { return m_aAmountMatchList; } }
   public bool IsEmpty { get
                           {
                            return m_aPayeeNameMatchList.IsEmpty   &&
                                   m_aPayeeIbanMatchList.IsEmpty   &&
                                   m_aInvoiceNoMatchList.IsEmpty   &&
                                   m_aClientNoMatchList.IsEmpty    &&
                                   m_aAmountMatchList.IsEmpty;
                           } }

   /// <summary>
   /// Adds candidates without clearing earlier ones, so results for several documents accumulate
   /// until ClearGrab. The document must not be null; GrabDocument checks for that.
   /// </summary>
   public void AddGrab(TextRecogDocument aDocument)
     {
      // grab payee name
      TextRecogMatch aPayeeName = _GrabPayeeNameFromFirstLine(aDocument);
      // The topmost line enters at CONFIDENCE_LOW, the envelope block at CONFIDENCE_HIGH and the
      // company names from the line scan at CONFIDENCE_NORMAL, so for a repeated name text the
      // more confident source keeps the entry.
      if(aPayeeName != null)
         m_aPayeeNameMatchList.InsertMatch(aPayeeName);
      aPayeeName = _GrabPayeeNameFromEnvelopeWindow(aDocument);
      if(aPayeeName != null)
         m_aPayeeNameMatchList.InsertMatch(aPayeeName);

      // grab other stuff...
      foreach(TextRecogLine aLine in aDocument.AllLines)
        {
         string sLine = aLine.Text;
         TextRecogElement aPhrase = aLine.FirstElement;

         TextRecogElement aLine2nd = null;
         // The value usually follows as the second phrase; if that phrase is a number word, the
         // third is used instead, so 'Kunden' 'Nr.' '12345' yields '12345'.
         if(aLine.Elements.Length > 1)
           {
            aLine2nd = aLine.Elements[1];
            // "2nd Number" should be seen as one phrase
            if(g_aNumberRegex.IsMatch(aLine2nd.Text) && aLine.Elements.Length>2)
               aLine2nd = aLine.Elements[2];
           }

         // Lines with no text or no first element are skipped for every field.
         if(!string.IsNullOrEmpty(sLine) && aPhrase != null)
           {
            // payee name?
            TextRecogMatch aName = _ExtractCompanyName(aLine, PaymtGrabPhotoMatch.CONFIDENCE_NORMAL);
            if(aName != null)
               m_aPayeeNameMatchList.InsertMatch(aName);

            // client reference
            string[] aCustomerRefList = Ai.GrabClientReferences(sLine);
            // Each client reference becomes a certain invoice-number candidate, with the whole
            // line as its element.
            if(aCustomerRefList != null)
              {
               foreach(string sCustomerRef in aCustomerRefList)
                 {
                  TextRecogMatch aMatch = PaymtGrabPhotoMatch.CreateCreditorRefMatch(aLine, sCustomerRef);
                  m_aInvoiceNoMatchList.InsertMatch(aMatch);
                 }
              }

            // client no?
            if(g_aClientNoRegex.Match(aPhrase.Text).Success)
              {
               // A number after the label on the same line is tried first; only if none is found
               // are the nearest lines to the right and below tried, and both may add a candidate.
               string sClientNo = _ExtractNumber(aLine2nd?.Text);
               if(sClientNo != null)
                 {
                  TextRecogMatch aMatch = PaymtGrabPhotoMatch.CreateClientNoMatch(aLine2nd, sClientNo);
                  m_aClientNoMatchList.InsertMatch(aMatch);
                 }
               else
                 {
                  TextRecogElement[] aNeighbours = _FindAdjacentNeighbours(aDocument, aLine);
                  TextRecogElement aE = aNeighbours[0];
                  TextRecogElement aS = aNeighbours[1];
                  sClientNo = _ExtractNumber(aE?.Text);
                  if(sClientNo != null)
                     m_aClientNoMatchList.InsertMatch(PaymtGrabPhotoMatch.CreateClientNoMatch(aE, sClientNo));
                  sClientNo = _ExtractNumber(aS?.Text);
                  if(sClientNo != null)
                     m_aClientNoMatchList.InsertMatch(PaymtGrabPhotoMatch.CreateClientNoMatch(aS, sClientNo));
                 }
              }

            // invoice no?
            if(g_aInvoiceNoRegex.Match(aPhrase.Text).Success)
              {
               // The invoice label uses the same label-then-neighbour search as the client label.
               string sInvoiceNo = _ExtractNumber(aLine2nd?.Text);
               if(sInvoiceNo != null)
                 {
                  TextRecogMatch aMatch = PaymtGrabPhotoMatch.CreateInvoiceNoMatch(aLine2nd, sInvoiceNo);
                  m_aInvoiceNoMatchList.InsertMatch(aMatch);
                 }
               else
                 {
                  TextRecogElement[] aNeighbours = _FindAdjacentNeighbours(aDocument, aLine);
                  TextRecogElement aE = aNeighbours[0];
                  TextRecogElement aS = aNeighbours[1];
                  sInvoiceNo = _ExtractNumber(aE?.Text);
                  if(sInvoiceNo != null)
                     m_aInvoiceNoMatchList.InsertMatch(PaymtGrabPhotoMatch.CreateInvoiceNoMatch(aE, sInvoiceNo));
                  sInvoiceNo = _ExtractNumber(aS?.Text);
                  if(sInvoiceNo != null)
                     m_aInvoiceNoMatchList.InsertMatch(PaymtGrabPhotoMatch.CreateInvoiceNoMatch(aS, sInvoiceNo));
                 }
              }

            // amount?
            decimal[] aAmountList = Ai.GetAmountsWith2DP(sLine);
            // Each amount gets its cent-based confidence, so larger amounts lead this list.
            if(aAmountList != null)
              {
               foreach(decimal nAmount in aAmountList)
                  m_aAmountMatchList.InsertMatch(PaymtGrabPhotoMatch.CreateAmountMatch(aLine, nAmount));
              }

            // payee iban?
            string[] aIbanList = Ai.GrabIBANs(sLine);
            // Every IBAN on the line becomes a CONFIDENCE_NORMAL candidate, with the whole line as
            // its element.
            if(aIbanList != null)
              {
               foreach(string sIban in aIbanList)
                  m_aPayeeIbanMatchList.InsertMatch(PaymtGrabPhotoMatch.CreatePayeeIbanMatch(aLine, sIban));
              }
           }//if line
        }//foreach line
     }

   /// <summary>
   /// Empties all five lists so a fresh AddGrab starts from nothing.
   /// </summary>
   public void ClearGrab()
     {
      m_aPayeeNameMatchList.ClearMatches();
      m_aPayeeIbanMatchList.ClearMatches();
      m_aInvoiceNoMatchList.ClearMatches();
      m_aClientNoMatchList.ClearMatches();
      m_aAmountMatchList.ClearMatches();
     }

   /// <summary>
   /// Returns null for a null line or for a line with no space-preceded legal form.
   /// </summary>
   private TextRecogMatch _ExtractCompanyName(TextRecogLine aLine, int nConfidence)
     {
      TextRecogMatch aPayeeName = null;
      if(aLine != null)
        {
         string sLine = aLine.Text;
         Match aMatch = g_aCompanyNameRegex.Match(sLine);
         if(aMatch.Success)
           {
            string sCompanyName = aMatch.Value;
            aPayeeName = PaymtGrabPhotoMatch.CreatePayeeNameMatch(aLine, sCompanyName, nConfidence);
           }
        }
      return aPayeeName;
     }

// search for address near the envelop window in the top left corner
   private TextRecogMatch _GrabPayeeNameFromEnvelopeWindow(TextRecogDocument aDocument)
     {
      // Among blocks whose Top is below the top sixth of the page and whose Left is within the
      // first quarter, the one with the smallest Top is chosen. For a 1200 by 1800 page that means
      // Top greater than 300 and Left less than 300.
      int nMinTopPx = aDocument.Height / 6;
      int nMaxLeftPx = aDocument.Width / 4;
      TextRecogBlock aBestBlock = null;
      TextRecogMatch aMatch = null;
      foreach(TextRecogBlock aBlock in aDocument.Blocks)
        {
         if(aBlock.Top > nMinTopPx && aBlock.Left < nMaxLeftPx)
            if(aBestBlock == null || aBlock.Top < aBestBlock.Top)
               aBestBlock = aBlock;
        }
      if(aBestBlock != null)
        {
         // A candidate comes from this source only when the block's first line holds a legal form.
         aMatch = _ExtractCompanyName(aBestBlock.FirstLine, PaymtGrabPhotoMatch.CONFIDENCE_HIGH);
        }
      return aMatch;
     }

// usually the first line is the company logo
   private TextRecogMatch _GrabPayeeNameFromFirstLine(TextRecogDocument aDocument)
     {
      // Picks the line with the smallest top Y among lines with at least four letters; on a tie
      // the earlier line in AllLines is kept. The legal-form part is used when present, otherwise
      // the whole line.
      string sPayeeName = null;
      int nMinTopPx = Int32.MaxValue;
      TextRecogLine aCompanyLine = null;
      TextRecogMatch aCompanyLineMatch = null;
      foreach(TextRecogLine aLine in aDocument.AllLines)
        {
         string sLine = aLine.Text;
         int nTop = (int)aLine.TopLeft.Y;
         int nPhraseLength = _CountLetters(sLine);
         // The four-letter minimum skips fragments such as '1/2' or 'Nr.'.
         if(nPhraseLength >= 4 && nTop < nMinTopPx)
           {
            aCompanyLine = aLine;
            nMinTopPx = nTop;
            Match aMatch = g_aCompanyNameRegex.Match(sLine);
            if(aMatch.Success)
               sPayeeName = aMatch.Value;
            else
               sPayeeName = sLine;
           }
        }
      if(sPayeeName != null)
         aCompanyLineMatch = PaymtGrabPhotoMatch.CreatePayeeNameMatch(aCompanyLine, sPayeeName, -1);
      return aCompanyLineMatch;
     }

   /// <summary>
   /// char.IsLetter counts any Unicode letter, umlauts included; a null string gives 0.
   /// </summary>
   private static int _CountLetters(string s)
     {
      int nPhraseLength = 0;
      if(s != null)
         foreach(char ch in s)
            if(char.IsLetter(ch))
               nPhraseLength++;
      return nPhraseLength;
     }

   /// <summary>
   /// Each other line is judged by its first element's box. It counts as the right neighbour if it
   /// overlaps vertically and starts right of the origin's left edge, the nearest left edge
   /// winning. It counts as the below neighbour if it overlaps horizontally and its top is lower,
   /// the nearest top winning. The whole line is stored, not the element.
   /// </summary>
   private TextRecogElement[] _FindAdjacentNeighbours(TextRecogDocument aDocument, TextRecogLine aOrigin)
     {
      TextRecogElement aRightNeighbourElement = null;
      TextRecogElement aBelowNeighbourElement = null;
      foreach(TextRecogLine aLine in aDocument.AllLines)
        {
         if(aLine != aOrigin)
           {
            TextRecogElement aElem = aLine.FirstElement;
            if(aElem != null)
              {
               if(aElem.Top <= aOrigin.Bottom && aElem.Bottom >= aOrigin.Top && aElem.Left > aOrigin.Left)
                 {
                  if(aRightNeighbourElement == null || aElem.Left < aRightNeighbourElement.Left)
                     aRightNeighbourElement = aLine;
                 }
               if(aElem.Left <= aOrigin.Right && aElem.Right >= aOrigin.Left && aElem.Top > aOrigin.Top)
                 {
                  if(aBelowNeighbourElement == null || aElem.Top < aBelowNeighbourElement.Top)
                     aBelowNeighbourElement = aLine;
                 }
              }
           }
        }
      // Index 0 is the right neighbour and index 1 the one below; either can be null.
      return new TextRecogElement[] {aRightNeighbourElement, aBelowNeighbourElement};
     }

   /// <summary>
   /// Keeps the leading code of the trimmed text: digits and uppercase ASCII letters, an optional
   /// leading '#', and single '-', '/' or ' ' separators between runs. It stops at the first other
   /// character, which is not kept.
   /// </summary>
   private string _ExtractNumber(string sText)
     {
      string sNumber = null;
      if(string.IsNullOrEmpty(sText))
         return sNumber;
      sText = sText.Trim();
      StringBuilder aPhrase = new StringBuilder(100);
      int nDigits = 0;
      // State 0 is the start, state 1 follows a '#' or separator and needs a digit or letter,
      // state 2 is inside a run, and state 99 ends the loop.
      for(int nFoundPhraseState = 0, i = 0; nFoundPhraseState != 99 && i < sText.Length; i++)
        {
         char ch = sText[i];
         switch(nFoundPhraseState)
           {
            case 0:
               if(ch == '#')
                 {
                  aPhrase.Append(ch);
                  nFoundPhraseState = 1;
                 }
               else if(ch >= '0' && ch <= '9')
                 {
                  aPhrase.Append(ch);
                  nDigits++;
                  nFoundPhraseState = 2;
                 }
               else if(ch >= 'A' && ch <= 'Z')
                 {
                  aPhrase.Append(ch);
                  nFoundPhraseState = 2;
                 }
               else
                  nFoundPhraseState = 99;
               break;

            case 1:
               if(ch >= '0' && ch <= '9')
                 {
                  aPhrase.Append(ch);
                  nDigits++;
                  nFoundPhraseState = 2;
                 }
               else if(ch >= 'A' && ch <= 'Z')
                 {
                  aPhrase.Append(ch);
                  nFoundPhraseState = 2;
                 }
               else
                  nFoundPhraseState = 99;
               break;

            case 2:
               if(ch >= '0' && ch <= '9')
                 {
                  aPhrase.Append(ch);
                  nDigits++;
                 }
               else if(ch >= 'A' && ch <= 'Z')
                  aPhrase.Append(ch);
               else if(ch == '-' || ch == '/' || ch == ' ')
                 {
                  aPhrase.Append(ch);
                  nFoundPhraseState = 1;
                 }
               else
                  nFoundPhraseState = 99;
               break;
           }//switch
        }//for
      // The result needs 3 to 25 characters and at least 3 digits: '#12-345' passes, 'AB-12'
      // fails, '12345.' gives '12345', and '4711 abc' gives '4711 ' with its trailing space.
      if(aPhrase.Length >= 3 && aPhrase.Length <= 25 && nDigits >= 3)
         sNumber = aPhrase.ToString();
      return sNumber;
     }

   private PaymtGrabPhotoMatchList m_aPayeeNameMatchList;
   private PaymtGrabPhotoMatchList m_aPayeeIbanMatchList;
   private PaymtGrabPhotoMatchList m_aInvoiceNoMatchList;
   private PaymtGrabPhotoMatchList m_aClientNoMatchList;
   private PaymtGrabPhotoMatchList m_aAmountMatchList;
  }

}//namespace Galvira.FinModel
