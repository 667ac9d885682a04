/*
 * Tests FinSegment encoding and parsing directly, without a server: escaping with ?, binary @n@
 * fields, amounts, decimals, yes values, dates and times, and the errors raised for bad values or
 * truncated binary data. It also reads bank answer segments (HIUPD, HIKIF) into FinAcctInfo and
 * FinAcctDetails, round-trips a bank directory through FinBanksFileBuilder and FinBanksFile, and
 * checks FinByteBuffer resizing and the XML-to-segment mapping of FinTransmogrifier. Finally it
 * shows that BeginDialog fails and leaves the dialog Idle when the product registration or the
 * licence is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Galvira.FinTS;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>The segment syntax the jobs rest on, and the licence check in front of every dialog.</summary>
	public class FinTSSegmentTests
	{
		[Fact]
		public void SegmentRoundTripKeepsEscapesBinaryAndValues()
		{
			FinSegment aSeg = new FinSegment("HKTST", 3);
			// Each of ? + : ' @ in this string gets a preceding ? in the output.
			aSeg.SetStringElement(2, 1, "a?b+c:d'e@f");
			// Position 2 stays empty and shows up as the extra colon. The four raw bytes follow
			// @4@ unescaped, ' and + included.
			aSeg.SetBinaryElement(2, 3, new byte[] { (byte)'\'', (byte)'+', 0, 255 });
			aSeg.SetAmount(3, 1, new SwiftAmt(1234.5m, "EUR"));
			aSeg.SetDecimalElement(4, 1, 100m);
			aSeg.SetBoolElement(5, 1, true);
			aSeg.SetDateElement(5, 2, new SwiftDate(2026, 12, 13));
			aSeg.SetTimeElement(5, 3, new SwiftTime(9, 5, 0));

			// Code page 28591 is ISO-8859-1, which maps every byte 0-255 to the char of the same
			// value, so the binary bytes survive the trip through a string.
			Encoding aLatin1 = Encoding.GetEncoding(28591);
			string sText = aLatin1.GetString(aSeg.GenerateBytes().ToArray());
			// Worked values: 1234.5 is written as 1234,5 with a comma and no trailing zero, 100m
			// as "100,", true as J, the date as YYYYMMDD and the time as HHMMSS.
			Assert.Equal("HKTST:0:3+a??b?+c?:d?'e?@f::@4@'+\0\u00ff+1234,5:EUR+100,+J:20261213:090500'", sText);

			// A following segment is not read: the length returned ends at the first terminator.
			FinSegment aRead = new FinSegment();
			byte[] vbTwo = aLatin1.GetBytes(sText + "HNHBS:9:1+1'");
			Assert.Equal(sText.Length, aRead.ParseBytes(vbTwo, 0, vbTwo.Length));
			Assert.Equal("a?b+c:d'e@f", aRead.GetStringElement(2, 1));
			Assert.False(aRead.ElementExists(2, 2));
			Assert.Equal(new byte[] { (byte)'\'', (byte)'+', 0, 255 }, aRead.GetBinaryElement(2, 3).ToArray());
			Assert.Equal(new SwiftAmt(1234.5m, "EUR"), aRead.GetAmount(3, 1));
			Assert.Equal(100m, aRead.GetDecimalElement(4, 1));
			Assert.True(aRead.GetBoolElement(5, 1));
			// GetTimestamp joins the date in 5:2 and the time in 5:3 into one DateTime.
			Assert.Equal(new DateTime(2026, 12, 13, 9, 5, 0), aRead.GetTimestamp(5, 2));
		}

		[Fact]
		public void MalformedValuesAreRejected()
		{
			FinSegment aSeg = new FinSegment();
			byte[] vbValues = Encoding.ASCII.GetBytes("HITST:2:1+12.50+X'");
			aSeg.ParseBytes(vbValues, 0, vbValues.Length);
			// 12.50 uses a dot instead of the comma that the encoder writes.
			Assert.Throws<FormatException>(() => aSeg.GetDecimalElement(2, 1));
			// X is not J, the yes value written in the round-trip test.
			Assert.Throws<FormatException>(() => aSeg.GetBoolElement(3, 1));

			// A binary length that runs past the data is an incomplete segment.
			byte[] vb = Encoding.ASCII.GetBytes("HITST:2:1+@10@abc'");
			// Only three bytes follow the announced ten.
			Assert.Throws<FinParseException>(() => new FinSegment().ParseBytes(vb, 0, vb.Length));
		}

		[Fact]
		public void UpdAccountWithOnlyAnIbanIsRead()
		{
			// SEPA-only accounts come without an account number in HIUPD.
			FinSegment aHIUPD = new FinSegment();
			// Element 2 has empty account number and subaccount fields before country code and
			// bank code, and element 3 holds the IBAN.
			byte[] vb = Encoding.ASCII.GetBytes("HIUPD:5:6:4+::280:12030000+DE47120300000001234567+test1++EUR+Erika Mustermann++Tagesgeld'");
			aHIUPD.ParseBytes(vb, 0, vb.Length);
			FinAcctInfo aInfo = new FinAcctInfo(aHIUPD);
			Assert.Null(aInfo.AcctNo);
			Assert.Equal("DE47120300000001234567", aInfo.IBAN);
			Assert.Equal((int)FinAcctType.Giro, aInfo.AcctType);
		}

		[Fact]
		public void AcctDetailsReadEveryOverdraftRateOfVersion5()
		{
			// Version 5 overdraft entries are 4 elements each (rate type, amount, currency, rate).
			FinSegment aHIKIF = new FinSegment();
			// Element 9 holds two overdraft entries (5000 at 9,5 and 10000 at 12,), element 10 the
			// credit rate 1,5, and element 11 one entry that is read as loan interest at 4.
			byte[] vb = Encoding.ASCII.GetBytes("HIKIF:5:5:3+DE47120300000001234567+1+Erika Mustermann++Girokonto+EUR+20200101"
				+ "+1:5000,:EUR:9,5:1:10000,:EUR:12,+1,5+1:0,:EUR:4,'");
			aHIKIF.ParseBytes(vb, 0, vb.Length);
			FinAcctDetailsInterestRate[] vRates = new FinAcctDetails(aHIKIF).InterestRates;
			Assert.Equal(new[] { FinAcctDetailsInterestType.OverdraftInterest, FinAcctDetailsInterestType.OverdraftInterest,
				FinAcctDetailsInterestType.CreditInterest, FinAcctDetailsInterestType.LoanInterest }, vRates.Select(r => r.InterestType).ToArray());
			// Only the first two entries, the overdraft entries, have their amounts compared.
			Assert.Equal(new[] { 5000m, 10000m }, vRates.Take(2).Select(r => r.InterestBearingAmount).ToArray());
			Assert.Equal(new[] { 9.5m, 12m, 1.5m, 4m }, vRates.Select(r => r.InterestRate).ToArray());
		}

		[Fact]
		public void BankDirectoryWrittenByTheBuilderIsRead()
		{
			FinBanksFileBuilder aBuilder = new FinBanksFileBuilder();
			// One bank is written to the stream, and the same bank code finds it again after
			// reading.
			aBuilder.AddBank(new FinBanksInfo { BankCode = "37040044", BankName = "Commerzbank" });
			MemoryStream aStream = new MemoryStream();
			aBuilder.Write(aStream);
			// The stream is rewound so Read starts at the first written byte.
			aStream.Position = 0;

			FinBanksFile aFile = new FinBanksFile();
			aFile.Read(aStream);
			Assert.Equal("Commerzbank", aFile.FindBank("37040044").BankName);
		}

		[Fact]
		public void ByteBufferGrowsWithZerosBehindItsOffset()
		{
			byte[] vb = { 1, 2, 3, 4, 5, 6 };
			// A window of 4 bytes starting at offset 2 over vb, so its contents are 3, 4, 5, 6.
			FinByteBuffer aBuf = new FinByteBuffer(vb, 2, 4);
			aBuf.Length = 1;
			// Shrinking to 1 and growing back to 3 zero-fills the two regained places in the
			// shared array, so 4 and 5 become 0 while 6, beyond the new length, stays.
			aBuf.Length = 3;
			Assert.Equal(new byte[] { 3, 0, 0 }, aBuf.ToArray());
			Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 6 }, vb);
			// An empty buffer converts to an empty string.
			Assert.Equal("", new FinByteBuffer(0).ToString(Encoding.ASCII));
		}

		[Fact]
		public void OrderXmlWithGroupUnderSegmentKeepsPositions()
		{
			// The gdg group (B, C) with m=0 sits between A and D, so the elements take positions 2
			// to 5: A, B, C, D.
			FinTransmogrifier aTrans = new FinTransmogrifier(
				@"<seg t=""Test"" s=""HKTST"" v=""1""><de t=""A"" f=""an""/><gdg t=""G"" m=""0""><de t=""B"" f=""an""/><de t=""C"" f=""an""/></gdg><de t=""D"" f=""an""/></seg>");
			XmlDocument aDoc = new XmlDocument();

			aDoc.LoadXml("<Test><A>a</A><G><B>b</B><C>c</C></G><D>d</D></Test>");
			FinSegment aSeg = aTrans.Transmogrify(aDoc.DocumentElement);
			Assert.Equal("HKTST:0:1+a+b+c+d'", aSeg.ToString());
			// Converting the segment back gives identical XML, so the mapping works in both
			// directions.
			Assert.Equal(aDoc.DocumentElement.OuterXml, aTrans.Transmogrify(aSeg).DocumentElement.OuterXml);

			// An omitted group still takes both its places.
			aDoc.LoadXml("<Test><A>a</A><D>d</D></Test>");
			aSeg = aTrans.Transmogrify(aDoc.DocumentElement);
			Assert.Equal("d", aSeg.GetStringElement(5, 1));
			// On the way back the empty group is dropped again, with no empty G element emitted.
			Assert.Equal(aDoc.DocumentElement.OuterXml, aTrans.Transmogrify(aSeg).DocumentElement.OuterXml);
		}

		[Fact]
		public void DialogNeedsLicenceAndProductRegistration()
		{
			FinContact aContact = new FinContact("http://127.0.0.1:9/", "12030000", "test1");
			FinBanking aDialog = new FinBanking(aContact, new FinCredentialManager("12345"));
			FinDialogResult aResult = aDialog.BeginDialog();
			Assert.False(aResult.IsSuccess);
			// Without ProductRegisterNo the error text names that missing entry.
			Assert.Contains("ProductRegisterNo", aResult.ErrorText);

			aContact["ProductRegisterNo"] = "GALVIRATEST";
			aContact["ProductVersion"] = "1.0";
			// With the registration set, the missing licence still stops the dialog, and the state
			// stays Idle.
			aResult = aDialog.BeginDialog();
			Assert.False(aResult.IsSuccess);
			Assert.Contains("license", aResult.ErrorText);
			Assert.Equal(FinDialogState.Idle, aDialog.State);
		}
	}
}
