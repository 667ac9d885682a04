/*
 * Formats IBAN text for AppKit controls. Display strips spaces, puts a space after every fourth
 * character and upper-cases the result. Parsing hands the edited text back unchanged as an
 * NSString.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Galvira.BankingForms
{
    public class IbanFormatter : NSFormatter
    {
        public IbanFormatter()
        {
        }

        public IbanFormatter(NSCoder coder) : base(coder)
        {
        }

        public IbanFormatter(IntPtr handle) : base(handle)
        {
        }

        public override string StringFor(NSObject value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return StringFor(value.ToString());
        }

        public string StringFor(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string sText = value.Replace(" ", "");
            // Length is re-read on each pass, so inserted spaces count: spaces go in at indices 4,
            // 9, 14 and so on, and "abcdefgh" becomes "ABCD EFGH" with no trailing space.
            for (int i = 0; i < sText.Length; i++)
            {
                if ((i % 5) == 4)
                {
                    sText = sText.Insert(i, " ");
                }
            }

            // Upper case
            return sText.ToUpper();
        }

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            error = null;

            if (str == null)
            {
                obj = null;
                return false;
            }

            obj = new NSString(str);
            return true;
        }

        [Export("isPartialStringValid:newEditingString:errorDescription:")]
        public bool IsPartialStringValid(NSString partialString, ref NSString newString, ref NSString error)
        {
            return true;
        }
    }
}
