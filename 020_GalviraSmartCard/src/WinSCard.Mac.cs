/*
 * Declares the native PC/SC calls of the macOS PCSC framework, plus the constants they take and
 * return: scope, share mode, card disposition, protocol flags, result codes, a reader control code
 * and one-byte feature tags. A caller obtains a context handle from SCardEstablishContext, passes
 * it to SCardListReaders and SCardConnect, and uses the card handle that SCardConnect returns for
 * SCardTransmit, SCardControl, SCardReconnect and SCardDisconnect. The context is ended with
 * SCardReleaseContext. Both handles are declared as 32-bit int, and every call returns a uint
 * result code to compare against the constants below.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Galvira.SmartCard
{
	// taken from http://www.pcscworkgroup.com/specifications/files/pdf/part6.pdf

	// documentation :
	// http://msdn.microsoft.com/en-us/library/aa374731.aspx
	internal sealed class WinSCard
	{
		//
		// Scope
		//
		internal const uint SCARD_SCOPE_USER = 0x00000000;   // database operations are performed within the domain of the user
		/// <summary>
		/// Scope values go into the dwScope argument of SCardEstablishContext.
		/// </summary>
		internal const uint SCARD_SCOPE_TERMINAL = 0x00000001;   // database operations are performed within the domain of the terminal
		internal const uint SCARD_SCOPE_SYSTEM = 0x00000002;   // database operations are performed within the domain of the system
		//
		// Parameters passed to SCardConnect
		//
		internal const uint SCARD_SHARE_EXCLUSIVE = 0x00000001;  // application not willing to share the card with other applications
		/// <summary>
		/// Share modes are used as dwShareMode for both SCardConnect and SCardReconnect.
		/// </summary>
		internal const uint SCARD_SHARE_SHARED = 0x00000002;  // application willing to share the card with other applications
		internal const uint SCARD_SHARE_DIRECT = 0x00000003;  // application demands direct control of the reader

		//
		// Parameters passed to SCardReconnect 
		//
		internal const uint SCARD_LEAVE_CARD = 0x00000000;   // Do nothing
		/// <summary>
		/// Disposition values serve as dwDisposition in SCardDisconnect and as dwInitialization in
		/// SCardReconnect.
		/// </summary>
		internal const uint SCARD_RESET_CARD = 0x00000001;   // Reset the card (warm reset)
		internal const uint SCARD_UNPOWER_CARD = 0x00000002;   // Power down the card (cold reset)
		internal const uint SCARD_EJECT_CARD = 0x00000003;   // Eject the card

		//
		// Parameters passed to SCardConnect
		//
		internal const uint SCARD_PROTOCOL_UNDEFINED = 0x00000000; // protocol not set
		/// <summary>
		/// Protocol values are bit flags, so they can be OR'd for dwPreferredProtocols: T0 | T1
		/// gives 0x3 and lets the reader pick either. The protocol reported back in
		/// pdwActiveProtocol is what belongs in SCARD_IO_REQUEST.dwProtocol.
		/// </summary>
		internal const uint SCARD_PROTOCOL_T0 = 0x00000001; // T=0 active protocol
		internal const uint SCARD_PROTOCOL_T1 = 0x00000002; // T=1 active protocol

		//
		// Errors
		//
		//
		// Values of the ErrorCode parameter that are returned to applications.
		//
		internal const uint SCARD_S_SUCCESS = 0x00000000; // No error was encountered.
		//
		//
		// Error codes that smart card service might return.
		//
		internal const uint SCARD_F_INTERNAL_ERROR = 0x80100001;
		/// <summary>
		/// Errors share the 0x801000xx range, so any of them is nonzero and differs from
		/// SCARD_S_SUCCESS.
		/// </summary>
		internal const uint SCARD_E_CANCELLED = 0x80100002;
		internal const uint SCARD_E_INVALID_HANDLE = 0x80100003;
		internal const uint SCARD_E_INVALID_PARAMETER = 0x80100004;
		internal const uint SCARD_E_INVALID_TARGET = 0x80100005;
		internal const uint SCARD_E_NO_MEMORY = 0x80100006;
		internal const uint SCARD_F_WAITED_TOO_LONG = 0x80100007;
		internal const uint SCARD_E_INSUFFICIENT_BUFFER = 0x80100008;
		internal const uint SCARD_E_UNKNOWN_READER = 0x80100009;
		internal const uint SCARD_E_TIMEOUT = 0x8010000A;
		internal const uint SCARD_E_SHARING_VIOLATION = 0x8010000B;
		internal const uint SCARD_E_NO_SMARTCARD = 0x8010000C;
		internal const uint SCARD_E_UNKNOWN_CARD = 0x8010000D;
		internal const uint SCARD_E_CANT_DISPOSE = 0x8010000E;
		internal const uint SCARD_E_PROTO_MISMATCH = 0x8010000F;
		internal const uint SCARD_E_NOT_READY = 0x80100010;
		internal const uint SCARD_E_INVALID_VALUE = 0x80100011;
		internal const uint SCARD_E_SYSTEM_CANCELLED = 0x80100012;
		internal const uint SCARD_F_COMM_ERROR = 0x80100013;
		internal const uint SCARD_F_UNKNOWN_ERROR = 0x80100014;
		internal const uint SCARD_E_INVALID_ATR = 0x80100015;
		internal const uint SCARD_E_NOT_TRANSACTED = 0x80100016;
		internal const uint SCARD_E_READER_UNAVAILABLE = 0x80100017;
		internal const uint SCARD_P_SHUTDOWN = 0x80100018;
		internal const uint SCARD_E_PCI_TOO_SMALL = 0x80100019;
		internal const uint SCARD_E_READER_UNSUPPORTED = 0x8010001A;
		internal const uint SCARD_E_DUPLICATE_READER = 0x8010001B;
		internal const uint SCARD_E_CARD_UNSUPPORTED = 0x8010001C;
		internal const uint SCARD_E_NO_SERVICE = 0x8010001D;
		internal const uint SCARD_E_SERVICE_STOPPED = 0x8010001E;
		internal const uint SCARD_E_UNEXPECTED = 0x8010001F;
		internal const uint SCARD_E_ICC_INSTALLATION = 0x80100020;
		internal const uint SCARD_E_ICC_CREATEORDER = 0x80100021;
		internal const uint SCARD_E_UNSUPPORTED_FEATURE = 0x80100022;
		internal const uint SCARD_E_DIR_NOT_FOUND = 0x80100023;
		internal const uint SCARD_E_FILE_NOT_FOUND = 0x80100024;
		internal const uint SCARD_E_NO_DIR = 0x80100025;
		internal const uint SCARD_E_NO_FILE = 0x80100026;
		internal const uint SCARD_E_NO_ACCESS = 0x80100027;
		internal const uint SCARD_E_WRITE_TOO_MANY = 0x80100028;
		internal const uint SCARD_E_BAD_SEEK = 0x80100029;
		internal const uint SCARD_E_INVALID_CHV = 0x8010002A;
		internal const uint SCARD_E_UNKNOWN_RES_MNG = 0x8010002B;
		internal const uint SCARD_E_NO_SUCH_CERTIFICATE = 0x8010002C;
		internal const uint SCARD_E_CERTIFICATE_UNAVAILABLE = 0x8010002D;
		internal const uint SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;
		internal const uint SCARD_E_COMM_DATA_LOST = 0x8010002F;
		internal const uint SCARD_E_NO_KEY_CONTAINER = 0x80100030;
		internal const uint SCARD_E_SERVER_TOO_BUSY = 0x80100031;
		//
		//
		// These are warning codes.
		//
		internal const uint SCARD_W_UNSUPPORTED_CARD = 0x80100065;
		/// <summary>
		/// Warnings sit in the same range from 0x65 upward and are returned like errors. A card
		/// reset by another application, for example, surfaces as SCARD_W_RESET_CARD and can be
		/// handled with SCardReconnect.
		/// </summary>
		internal const uint SCARD_W_UNRESPONSIVE_CARD = 0x80100066;
		internal const uint SCARD_W_UNPOWERED_CARD = 0x80100067;
		internal const uint SCARD_W_RESET_CARD = 0x80100068;
		internal const uint SCARD_W_REMOVED_CARD = 0x80100069;
		internal const uint SCARD_W_SECURITY_VIOLATION = 0x8010006A;
		internal const uint SCARD_W_WRONG_CHV = 0x8010006B;
		internal const uint SCARD_W_CHV_BLOCKED = 0x8010006C;
		internal const uint SCARD_W_EOF = 0x8010006D;
		internal const uint SCARD_W_CANCELLED_BY_USER = 0x8010006E;
		internal const uint SCARD_W_CARD_NOT_AUTHENTICATED = 0x8010006F;

		//
		// Control codes
		//
		// SCARD_CTL_CODE(3400)
		internal const uint CM_IOCTL_GET_FEATURE_REQUEST = 0x42000000 + 3400;

		//
		// Features
		//
		internal const byte FEATURE_VERIFY_PIN_START = 0x01;
		/// <summary>
		/// These one-byte tags identify entries in the reply that SCardControl gives to
		/// CM_IOCTL_GET_FEATURE_REQUEST. That control code works out to 0x42000000 + 3400 =
		/// 0x42000D48.
		/// </summary>
		internal const byte FEATURE_VERIFY_PIN_FINISH = 0x02;
		internal const byte FEATURE_MODIFY_PIN_START = 0x03;
		internal const byte FEATURE_MODIFY_PIN_FINISH = 0x04;
		internal const byte FEATURE_GET_KEY_PRESSED = 0x05;
		internal const byte FEATURE_VERIFY_PIN_DIRECT = 0x06;
		internal const byte FEATURE_MODIFY_PIN_DIRECT = 0x07;
		internal const byte FEATURE_MCT_READERDIRECT = 0x08;
		internal const byte FEATURE_MCT_UNIVERSAL = 0x09;
		internal const byte FEATURE_IFD_PIN_PROP = 0x0A;
		internal const byte FEATURE_ABORT = 0x0B;

		//
		// Defines structures used in all the functions.
		//
		[StructLayoutAttribute(LayoutKind.Sequential)]
		internal class SCARD_IO_REQUEST
		{
			/// <summary>
			/// Because this is a class rather than a struct, the marshaller passes it to
			/// SCardTransmit as a pointer to two sequential uints. dwProtocol holds a
			/// SCARD_PROTOCOL_* value.
			/// </summary>
			internal uint dwProtocol;
			/// <summary>
			/// Holds the byte size of this header, which is 8 for the two uint fields here.
			/// </summary>
			internal uint cbPciLength;
		}


		/// <summary>
		/// Must run before any other call, since every later call depends on the handle written to
		/// phContext. Both reserved pointers are passed as IntPtr.Zero.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC")]
		internal static extern uint SCardEstablishContext(
			uint dwScope,
			IntPtr pvReserved1,
			IntPtr pvReserved2,
			out int phContext
		);

		/// <summary>
		/// Ends a context obtained from SCardEstablishContext.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC")]
		internal static extern uint SCardReleaseContext(
			[In] int hContext
		);

		/// <summary>
		/// Writes reader names as ANSI bytes into a multi-string, with each name ending in a NUL
		/// and the list ending in an extra NUL. pcchReaders goes in as the buffer capacity and
		/// comes back as the length used. Passing a null buffer first yields the size to allocate
		/// before a second call.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC", CharSet = CharSet.Ansi, EntryPoint = "SCardListReaders") ]
		internal static extern uint SCardListReaders(
			[In] int hContext,
			[In] string mszGroups,
			[Out] byte[] pmszReaders,
			ref uint pcchReaders
		);

		/// <summary>
		/// The reader name must match one entry from SCardListReaders. phCard receives the card
		/// handle used by every card-level call below.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC", CharSet = CharSet.Ansi, EntryPoint = "SCardConnect")]
		internal static extern uint SCardConnect(
			[In] int hContext,
			[In] string szReader,
			uint dwShareMode,
			uint dwPreferredProtocols,
			out int phCard,
			out uint pdwActiveProtocol
		);

		/// <summary>
		/// Releases the card handle, leaving the card in the state chosen by dwDisposition.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC", EntryPoint = "SCardDisconnect")]
		internal static extern uint SCardDisconnect(
			[In] int hCard,
			uint dwDisposition
		);

		/// <summary>
		/// Re-establishes the connection on the existing handle, for example after a reset warning,
		/// and may report a different active protocol.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC", EntryPoint = "SCardReconnect")]
		internal static extern uint SCardReconnect(
			[In] int hCard,
			uint dwShareMode,
			uint dwPreferredProtocols,
			uint dwInitialization,
			out uint pdwActiveProtocol
		);

		/// <summary>
		/// Sends cbSendLength bytes of pbSendBuffer as one command. pcbRecvLength goes in as the
		/// capacity of pbRecvBuffer and comes back as the count received. Per ISO 7816, the last
		/// two bytes of the reply are the status word, so a buffer of 256 + 2 bytes fits a full
		/// short response.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC", EntryPoint = "SCardTransmit")]
		internal static extern uint SCardTransmit(
			[In] int hCard,
			[In] SCARD_IO_REQUEST pioSendPci,
			[In] byte[] pbSendBuffer,
			uint cbSendLength,
			SCARD_IO_REQUEST pioRecvPci,
			[Out] byte[] pbRecvBuffer,
			ref uint pcbRecvLength
		);

		/// <summary>
		/// The managed name SCardControl binds to the framework export SCardControl132. It sends
		/// dwControlCode with the input bytes, writes at most nOutBufferSize bytes, and reports the
		/// actual count in lpBytesReturned.
		/// </summary>
		[DllImport("/System/Library/Frameworks/PCSC.framework/PCSC", EntryPoint="SCardControl132")]
		internal static extern uint SCardControl(
			[In] int hCard,
			[In] uint dwControlCode,
			[In] byte[] lpInBuffer,
			[In] uint nInBufferSize,
			[Out] byte[] lpOutBuffer,
			[In] uint nOutBufferSize,
			[Out] out uint lpBytesReturned
		);
	}
}
