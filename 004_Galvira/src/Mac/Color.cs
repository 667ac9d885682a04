/*
 * Builds NSColor values in device RGB from hex strings or byte components. FromHex strips an
 * optional leading '#' and turns a 3-digit form into 6 digits by doubling each digit. It then
 * passes the three byte values to FromRGBA with full alpha.
 */
using AppKit;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galvira.Mac
{
	public static class Color
	{
		public static NSColor FromHex(string sHex)
		{
			// these checks are for Xamarin.Mac
			if ( string.IsNullOrWhiteSpace( sHex ) ) 
			{
				throw new ArgumentNullException(sHex);
			}
			if ( sHex.Length < 2 )
			{
				throw new ArgumentException( "sHex is not hex color:" + sHex );
			}
			if ( sHex[0] == '#' )
			{
				sHex = sHex.Remove( 0, 1 );
			}

			// get hex color segments
			string hexA = sHex.Length >= 6 ? sHex.Substring( 0, 2 ) : "";
			string hexB = sHex.Length >= 6 ? sHex.Substring( 2, 2 ) : "";
			string hexC = sHex.Length >= 6 ? sHex.Substring( 4, 2 ) : "";

			if ( sHex.Length < 2 )
			{
				throw new ArgumentException( "sHex is not hex color:" + sHex );
			}
			// E.g. "f0a" becomes ff, 00, aa. Lengths 4 and 5 leave empty segments, so byte.Parse
			// throws FormatException. Longer inputs use only their first six digits.
			if ( sHex.Length == 3 )
			{
				hexA = sHex.Substring( 0, 1 ) + sHex.Substring( 0, 1 );
				hexB = sHex.Substring( 1, 1 ) + sHex.Substring( 1, 1 );
				hexC = sHex.Substring( 2, 1 ) + sHex.Substring( 2, 1 );
			}
			if ( sHex.Length == 6 )
			{
				hexA = sHex.Substring( 0, 2 );
				hexB = sHex.Substring( 2, 2 );
				hexC = sHex.Substring( 4, 2 );
			}

			// get bytes
			byte a = byte.Parse( hexA, NumberStyles.HexNumber );
			byte b = byte.Parse( hexB, NumberStyles.HexNumber );
			byte c = byte.Parse( hexC, NumberStyles.HexNumber );

			// return color
			return FromRGBA(r: a, g: b, b: c);
		}

		public static NSColor FromRGBA(byte r, byte g, byte b, byte a = 0xff)
		{
			return NSColor.FromDeviceRgba(_GetComponent(r), _GetComponent(g), _GetComponent(b), _GetComponent(a));
		}

		static float _GetComponent(byte nComponent)
		{
			return nComponent / 255f;
		}
	}
}
