using System;
using System.Diagnostics;
using System.Text;
using Galvira.Crypto;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// The rest of SubFileHeader: reading the header, the password (through SubCryptPassword)
	/// that guards the cipher key, and the tokens that open the file without the password.
	/// Header bytes beyond those of SubFileHeader.cs: 144 modify stamp, 148 false password
	/// attempts, 152-240 the token slot (152 usage hash, 160 token check, 176 cipher key wrapped
	/// with the token, 208 the token wrapped with the pass key); 256-512 the cipher key
	/// encrypted with the pass key.
	/// </summary>

	internal partial class SubFileHeader
	{
		private ISubCryptToken m_aCryptToken;
		private byte[] m_vbCipherKey;

		/// Header data.

		public int CreateTimeStamp
		{
			get {return _GetInt(8);}
		}
		public int ModifyTimeStamp
		{
			get {return _GetInt(144);}
			set {SubUtil.ConvertToBytes(m_vbHeader, 144, value);}
		}
		public int FalsePasswordAttempts
		{
			get {return m_nFalsePasswordAttempts;}
			set
			{
				m_nFalsePasswordAttempts = value;
				SubUtil.ConvertToBytes(m_vbHeader, 148, value);
			}
		}
		public byte[] CipherKey
		{
			get {return m_vbCipherKey;}
		}
		public Guid ChangeFileGuid()
		{
			Guid tFileGuid = SubUtil.GenerateGUID();
			SubUtil.InsertGUID(tFileGuid, m_vbHeader, 112);
			return tFileGuid;
		}
		public void GetSalt(byte[] vbBuffer, int nOffset)
		{
			Buffer.BlockCopy(m_vbHeader, 28, vbBuffer, nOffset, 32);
		}
		public void GetSaltCrypt(byte[] vbBuffer, int nOffset)
		{
			Buffer.BlockCopy(m_vbHeader, 60, vbBuffer, nOffset, 32);
		}

		/// Reading.

		/// <summary>
		/// Reads the header block; false where the file holds no SubFS header.
		/// </summary>
		public bool ReadHeader(SubFile aSubFile)
		{
			try
			{
				aSubFile.ReadBlock(0, m_vbHeader, 0, 512);
			}
			catch (SubFileException)
			{
				return false;
			}
			if (_GetInt(0) != SubFileMagicNo)
				return false;

			m_nSecFlags = (SubFileSecurityFlags)_GetInt(16);
			m_nCipher = (SubFileCipher)_GetInt(20);
			m_nPassIterations = _GetInt(24);
			m_nFalsePasswordAttempts = _GetInt(148);
			return true;
		}

		/// Password.

		public SubFileResult InitPassword(string sPassword, int nPassIterations, Guid tDeviceGuid,
			SubFileSecurityFlags nSecFlags, SubFileCipher nCipher, byte[] vbCipherKey)
		{
			var aCryptToken = new SubCryptPassword();
			SubFileResult nResult = aCryptToken.InitPassword(this, sPassword, nPassIterations, nSecFlags);
			if (nResult != SubFileResult.Success)
				return nResult;

			m_aCryptToken = aCryptToken;
			Cipher = nCipher;
			m_vbCipherKey = vbCipherKey;
			_StoreCipherKey();
			return SubFileResult.Success;
		}
		public SubFileResult VerifyPassword(string sPassword, Guid tDeviceGuid)
		{
			var aCryptToken = new SubCryptPassword();
			SubFileResult nResult = aCryptToken.VerifyPassword(this, sPassword);
			if (nResult != SubFileResult.Success)
				return nResult;

			m_aCryptToken = aCryptToken;
			m_vbCipherKey = null;
			if (m_nCipher != SubFileCipher.None)
			{
				byte[] vbCrypt = new byte[256];
				Buffer.BlockCopy(m_vbHeader, 256, vbCrypt, 0, 256);
				m_vbCipherKey = aCryptToken.Decrypt(vbCrypt, SubUtil.GetCipher(m_nCipher).KeySize);
			}
			return SubFileResult.Success;
		}
		/// <summary>
		/// A new password and salt; the cipher key and an issued token stay, wrapped anew.
		/// </summary>
		public SubFileResult ChangePassword(string sPassword, int nPassIterations, Guid tDeviceGuid, SubFileSecurityFlags nSecFlags)
		{
			byte[] vbIssuedToken = _UnwrapIssuedToken();

			var aCryptToken = new SubCryptPassword();
			SubFileResult nResult = aCryptToken.ChangePassword(this, sPassword, nPassIterations, nSecFlags);
			if (nResult != SubFileResult.Success)
				return nResult;

			m_aCryptToken = aCryptToken;
			_StoreCipherKey();
			if (vbIssuedToken != null)
				_WrapIssuedToken(vbIssuedToken);
			return SubFileResult.Success;
		}
		/// <summary>
		/// Seconds needed to derive a pass key with the given iterations.
		/// </summary>
		public static double MeasureIterations(int nPassIterations)
		{
			Stopwatch aWatch = Stopwatch.StartNew();
			new SubCryptPassword().InitPassword(new SubFileHeader(), "Measure", nPassIterations, SubFileSecurityFlags.None);
			return aWatch.Elapsed.TotalSeconds;
		}

		/// Tokens.

		public byte[] IssueToken(string sUsageID, Guid tDeviceGuid)
		{
			byte[] vbToken = CryRandom.GetRandomBytes(32);
			byte[] vbTokenKey = _TokenKey(vbToken, sUsageID, tDeviceGuid);

			Buffer.BlockCopy(_Hash(Encoding.UTF8.GetBytes(sUsageID)), 0, m_vbHeader, 152, 8);
			Buffer.BlockCopy(_Hash(vbTokenKey), 0, m_vbHeader, 160, 16);

			byte[] vbWrappedKey = new byte[32];
			if (m_vbCipherKey != null)
				Buffer.BlockCopy(m_vbCipherKey, 0, vbWrappedKey, 0, m_vbCipherKey.Length);
			_Xor(vbWrappedKey, _Hash(_Concat(new byte[] { 1 }, vbTokenKey)));
			Buffer.BlockCopy(vbWrappedKey, 0, m_vbHeader, 176, 32);

			_WrapIssuedToken(vbToken);
			return vbToken;
		}
		public SubFileResult VerifyToken(byte[] vbToken, string sUsageID, Guid tDeviceGuid)
		{
			if (!HaveTokens() || !_IsTokenUsage(sUsageID))
				return SubFileResult.InvalidToken;

			byte[] vbTokenKey = _TokenKey(vbToken, sUsageID, tDeviceGuid);
			if (!SubUtil.SameBytes(_Hash(vbTokenKey), 0, m_vbHeader, 160, 16))
				return SubFileResult.InvalidToken;

			m_vbCipherKey = null;
			if (m_nCipher != SubFileCipher.None)
			{
				byte[] vbKey = new byte[32];
				Buffer.BlockCopy(m_vbHeader, 176, vbKey, 0, 32);
				_Xor(vbKey, _Hash(_Concat(new byte[] { 1 }, vbTokenKey)));
				m_vbCipherKey = new byte[SubUtil.GetCipher(m_nCipher).KeySize];
				Buffer.BlockCopy(vbKey, 0, m_vbCipherKey, 0, m_vbCipherKey.Length);
			}
			return SubFileResult.Success;
		}
		/// <summary>
		/// The token issued for this usage; null where there is none, or where the file was not
		/// opened with the password.
		/// </summary>
		public byte[] RetrieveToken(string sUsageID, Guid tDeviceGuid)
		{
			if (!HaveTokens() || !_IsTokenUsage(sUsageID))
				return null;
			return _UnwrapIssuedToken();
		}
		public void RevokeTokens()
		{
			Array.Clear(m_vbHeader, 152, 88);
		}
		public bool HaveTokens()
		{
			for (int i = 160; i < 176; i++)
			{
				if (m_vbHeader[i] != 0)
					return true;
			}
			return false;
		}

		/// Copy.

		/// <summary>
		/// A copy with the same password and cipher key; with fNewFileGuid it gets a new file
		/// GUID, without fKeepTokens no token.
		/// </summary>
		public SubFileHeader Clone(bool fNewFileGuid, bool fKeepTokens)
		{
			var aHeader = new SubFileHeader();
			Buffer.BlockCopy(m_vbHeader, 0, aHeader.m_vbHeader, 0, 512);
			aHeader.m_nSecFlags = m_nSecFlags;
			aHeader.m_nCipher = m_nCipher;
			aHeader.m_nPassIterations = m_nPassIterations;
			aHeader.m_nFalsePasswordAttempts = m_nFalsePasswordAttempts;
			aHeader.m_aCryptToken = m_aCryptToken;
			aHeader.m_vbCipherKey = m_vbCipherKey;
			if (fNewFileGuid)
				aHeader.ChangeFileGuid();
			if (!fKeepTokens)
				aHeader.RevokeTokens();
			return aHeader;
		}

		/// Private methods.

		private int _GetInt(int nOffset)
		{
			return m_vbHeader[nOffset] | (m_vbHeader[nOffset + 1] << 8) |
				(m_vbHeader[nOffset + 2] << 16) | (m_vbHeader[nOffset + 3] << 24);
		}
		private void _StoreCipherKey()
		{
			if (m_vbCipherKey != null)
				SetCrypt(m_aCryptToken.Encrypt(m_vbCipherKey), 0);
			else
				Array.Clear(m_vbHeader, 256, 256);
		}
		private void _WrapIssuedToken(byte[] vbToken)
		{
			if (m_aCryptToken == null || !m_aCryptToken.IsVerified)
				return;
			Buffer.BlockCopy(m_aCryptToken.Encrypt(vbToken), 0, m_vbHeader, 208, 32);
		}
		private byte[] _UnwrapIssuedToken()
		{
			if (!HaveTokens() || m_aCryptToken == null || !m_aCryptToken.IsVerified)
				return null;
			byte[] vbCrypt = new byte[256];
			Buffer.BlockCopy(m_vbHeader, 208, vbCrypt, 0, 32);
			return m_aCryptToken.Decrypt(vbCrypt, 32);
		}
		private bool _IsTokenUsage(string sUsageID)
		{
			return SubUtil.SameBytes(_Hash(Encoding.UTF8.GetBytes(sUsageID)), 0, m_vbHeader, 152, 8);
		}
		private byte[] _TokenKey(byte[] vbToken, string sUsageID, Guid tDeviceGuid)
		{
			return _Hash(_Concat(vbToken, Encoding.UTF8.GetBytes(sUsageID), tDeviceGuid.ToByteArray(), FileGuid.ToByteArray()));
		}
		private static byte[] _Hash(byte[] vbData)
		{
			return new CrySHA256().Hash(vbData);
		}
		private static byte[] _Concat(params byte[][] vvbParts)
		{
			int nLength = 0;
			foreach (byte[] vb in vvbParts)
				nLength += vb.Length;
			byte[] vbAll = new byte[nLength];
			int nOffset = 0;
			foreach (byte[] vb in vvbParts)
			{
				Buffer.BlockCopy(vb, 0, vbAll, nOffset, vb.Length);
				nOffset += vb.Length;
			}
			return vbAll;
		}
		private static void _Xor(byte[] vbTarget, byte[] vbMask)
		{
			for (int i = 0; i < vbTarget.Length; i++)
				vbTarget[i] ^= vbMask[i];
		}
	}
}
