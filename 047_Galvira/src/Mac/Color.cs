/*
 * Builds device-RGB NSColor values from hex strings or byte components. FromHex strips an optional
 * leading '#', expands three-digit shorthand or takes the first six digits, and parses each pair
 * as a byte. It hands the bytes to FromRGBA with alpha 255. FromRGBA scales every byte to the 0 to
 * 1 range through _GetComponent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Galvira.Mac
{
    public static class Color
    {
        // ---------------------------------------------------------------
        // FromHex
        // ---------------------------------------------------------------
        public static NSColor FromHex(string sHex)
        {
            // Null, empty or whitespace-only input is rejected before any parsing.
            if (string.IsNullOrWhiteSpace(sHex))
                throw new ArgumentNullException(sHex);

            if (sHex.Length < 2)
                throw new ArgumentException("sHex is not hex color:" + sHex);

            if (sHex[0] == '#')
                sHex = sHex.Remove(0, 1);

            string r = "";
            string g = "";
            string b = "";

            // This check is needed because we're  chopping the string.
            if (sHex.Length < 2)
                throw new ArgumentException("sHex is not hex color:" + sHex);

            // Many colours are given in the shortened 3 character #FFF format
            if (sHex.Length == 3)
            {
                // Each shorthand digit is doubled, so 'F0A' yields the pairs FF, 00 and AA.
                r = sHex.Substring(0, 1) + sHex.Substring(0, 1);
                g = sHex.Substring(1, 1) + sHex.Substring(1, 1);
                b = sHex.Substring(2, 1) + sHex.Substring(2, 1);
            }

            // Digits past the sixth, such as a trailing alpha pair, are ignored. Lengths 2, 4 and
            // 5 leave the components empty, so the byte parses below throw FormatException, as
            // they do for non-hex characters.
            if (sHex.Length >= 6)
            {
                r = sHex.Substring(0, 2);
                g = sHex.Substring(2, 2);
                b = sHex.Substring(4, 2);
            }

            byte rgba_r = byte.Parse(r, NumberStyles.HexNumber);
            byte rgba_g = byte.Parse(g, NumberStyles.HexNumber);
            byte rgba_b = byte.Parse(b, NumberStyles.HexNumber);

            return FromRGBA(rgba_r, rgba_g, rgba_b, 255);
        }

        // ---------------------------------------------------------------
        // FromRGBA
        // ---------------------------------------------------------------
        public static NSColor FromRGBA(byte r, byte g, byte b, byte a=255)
        {
            return NSColor.FromDeviceRgba(
                                    (nfloat)_GetComponent(r),
                                    (nfloat)_GetComponent(g),
                                    (nfloat)_GetComponent(b),
                                    (nfloat)_GetComponent(a));
        }

        // -----------------------------------------------------------------------
        // GetComponent
        // -----------------------------------------------------------------------
        static float _GetComponent( byte nComponent )
        {
            // Divides by 255, so 0 maps to 0.0, 255 to 1.0 and 128 to about 0.502.
            return nComponent/255.0f;
        }
    }
}
