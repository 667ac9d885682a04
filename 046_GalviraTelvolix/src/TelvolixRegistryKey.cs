/*
 * Wraps a native registry key handle in a disposable object; the public constructor opens a key,
 * and Create opens it or creates it if absent. The typed query helpers build on QueryValue or call
 * the native query directly, and the typed setters build on SetValue. While the handle is zero,
 * queries return null or the caller's default, and writes and deletes do nothing. Close releases
 * the handle and zeroes it, so repeated Close or Dispose calls never release it twice.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Galvira.Telvolix
{
	public sealed class TelvolixRegistryKey : IDisposable
	{
		private IntPtr m_hKey;

		public TelvolixRegistryKey( IntPtr hKey, string sSubKey )
		{
			m_hKey = IntPtr.Zero;
			int nErr = RegOpenKeyEx( hKey, sSubKey, 0, 0, out m_hKey );
		}

		/// <summary>
		/// Takes ownership of a handle already opened by Create; this instance closes it.
		/// </summary>
		private TelvolixRegistryKey( IntPtr hKey )
		{
			m_hKey = hKey;
		}

		public static TelvolixRegistryKey Create( IntPtr hKey, string sSubKey )
		{
			IntPtr hNewKey = IntPtr.Zero; 
			uint nDisposition; 
			// RegCreateKeyEx opens the subkey if it exists and creates it otherwise; any nonzero
			// error code yields null rather than an object with a zero handle.
			int nErr = RegCreateKeyEx( hKey, sSubKey, 0, null, 0, 0, IntPtr.Zero, out hNewKey, out nDisposition ); 
			if ( nErr != 0 )
			{
				return null;
			}

			return new TelvolixRegistryKey( hNewKey ); 
		}

		public void Dispose()
		{
			Close();
		}

		public void Close()
		{
			if ( m_hKey != IntPtr.Zero )
			{
				RegCloseKey( m_hKey );
				m_hKey = IntPtr.Zero;
			}
		}

		public byte[] QueryValue( string sValueName, out Type nValueType )
		{
			if ( m_hKey == IntPtr.Zero )
			{
				nValueType = Type.None;
				return null;
			}

			byte[] pbValue = null;
			uint nValueType32;
			uint nValueSize = 0;
			int nError = 0;

			// Query the value size first...
			nError = RegQueryValueEx( m_hKey, sValueName, IntPtr.Zero, out nValueType32, null, ref nValueSize );
			// The first call passes a null buffer, so it only reports the required byte count in
			// nValueSize.
			if ( nError != 0 )
			{
				nValueType = Type.None;
				return null;
			}

			// Then the actual value
			pbValue = new byte[nValueSize];
			// The buffer is sized from the first call; if the value grew between the two calls,
			// this call fails and null is returned.
			nError = RegQueryValueEx( m_hKey, sValueName, IntPtr.Zero, out nValueType32, pbValue, ref nValueSize );
			if ( nError != 0 )
			{
				nValueType = Type.None;
				return null;
			}

			// The native type code is cast straight to Type, so codes without a named member still
			// come through as their number.
			nValueType = (Type) nValueType32;            
			return pbValue;
		}

		public string QueryStringValue( string sValueName )
		{
			Type nRegType;
			byte[] pbValue = QueryValue( sValueName, out nRegType );
			if ( pbValue == null || nRegType != Type.String )
			{
				return null;
			}

			// String values are decoded as UTF-16, and TrimEnd strips trailing NUL characters such
			// as the terminator.
			string sValue   = System.Text.Encoding.Unicode.GetString( pbValue, 0, pbValue.Length );
			return sValue.TrimEnd( '\0' );
		}

		public int QueryDWordValue( string sValueName, int nDefaultValue )
		{
			int nValue = nDefaultValue;

			if ( m_hKey == IntPtr.Zero )
			{
				return nValue;
			}

			// With this fixed 4-byte buffer, a larger value makes the call fail and the default is
			// returned; a type other than DWord also returns the default.
			byte[] pbValue = new byte[4];
			uint nValueType;
			uint nValueSize = 4;
			int nError = 0;

			nError = RegQueryValueEx( m_hKey, sValueName, IntPtr.Zero, out nValueType, pbValue, ref nValueSize );
			if ( nError != 0 || nValueType != (uint) Type.DWord )
			{
				return nValue;
			}

			nValue = BitConverter.ToInt32( pbValue, 0 );
			return nValue;
		}

		public void SetValue( string sValueName, Type nValueType, byte[] vbValue )
		{
			if ( m_hKey == IntPtr.Zero )
			{
				return;
			}

			int nError = RegSetValueEx( m_hKey, sValueName, 0, (uint) nValueType, vbValue, (uint) vbValue.Length );
		}

		public void SetStringValue( string sValueName, string sValue )
		{
			// GetBytes yields the UTF-16 code units without adding a terminating NUL.
			byte[] vbValue = System.Text.Encoding.Unicode.GetBytes( sValue );
			SetValue( sValueName, Type.String, vbValue );
		}

		public void SetDWordValue( string sValueName, int nValue )
		{
			// BitConverter gives four bytes in machine byte order, the same form QueryDWordValue
			// reads back.
			byte[] vbValue = BitConverter.GetBytes( nValue );
			SetValue( sValueName, Type.DWord, vbValue );
		}

		public void DeleteValue( string sValueName )
		{
			if ( m_hKey == IntPtr.Zero )
			{
				return;
			}

			int nError = RegDeleteValue( m_hKey, sValueName );
		}

		[DllImport( "coredll.dll" )]
		static extern int RegOpenKeyEx( IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult );

		[DllImport( "coredll.dll" )]
		static extern int RegCreateKeyEx( IntPtr hKey, string lpSubKey, uint Reserved, string lpClass, uint dwOptions, uint samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, out uint lpdwDisposition );

		[DllImport( "coredll.dll" )]
		static extern int RegQueryValueEx( IntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, byte[] lpData, ref uint lpcbData );
		
		[DllImport( "coredll.dll" )]
		static extern int RegSetValueEx( IntPtr hKey, string lpValueName, uint nReserved, uint dwType, byte[] lpData, uint cbData ); 

		[DllImport( "coredll.dll" )]
		static extern int RegDeleteValue( IntPtr hKey, string lpValueName );

		[DllImport( "coredll.dll" )]
		static extern int RegCloseKey( IntPtr hKey );

		/// <summary>
		/// Predefined root handles to pass as the parent hKey to the constructor or Create.
		/// </summary>
		public static readonly IntPtr HKEY_CLASSES_ROOT   = new IntPtr( unchecked( (int) 0x80000000 ) );
		public static readonly IntPtr HKEY_CURRENT_USER   = new IntPtr( unchecked( (int) 0x80000001 ) );
		public static readonly IntPtr HKEY_LOCAL_MACHINE  = new IntPtr( unchecked( (int) 0x80000002 ) );
        public static readonly IntPtr HKEY_USERS		  = new IntPtr( unchecked( (int) 0x80000003 ) );

		/// <summary>
		/// Mirrors the native value type codes; DWord and DWordLittleEndian share 4, and QWord and
		/// QWordLittleEndian share 11, so ToString on those values may print either name.
		/// </summary>
		public enum Type : int
		{
			None = 0,
			String = 1,
			ExpandString = 2,
			Binary = 3,
			DWord = 4,
			DWordLittleEndian = 4,
			DWordBigEndian = 5,
			Link = 6,
			MultiString = 7,
			ResourceList = 8,
			FullResourceDescriptor = 9,
			ResourceRequirementsList = 10,
			QWord = 11,
			QWordLittleEndian = 11,
			MuiString = 21,
		}
	}
}
