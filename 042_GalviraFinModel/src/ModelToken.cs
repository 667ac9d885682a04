using System;
using System.Security.Cryptography;
using Galvira.SubFileSystem;
using Galvira.Crypto;

namespace Galvira.FinModel
  {
  /// <summary>
  /// Logic for management of tokens for security context.
  /// </summary>
  public class ModelToken
    {
    /// <summary>
    /// Decode a token string previously returned by IssueToken().
    /// </summary>
    static public byte[] DecodeToken(string sToken)
      {
      // Null, empty, or non-hex input all produce null, so callers need only one check.
      if (String.IsNullOrEmpty(sToken)) return null;
      byte[] aToken = null;

      try
        { aToken = CryUtil.HexToByteArray(sToken); }
      catch
        { /* Ignore errors; return null */ }

      return aToken;
      }


    //=== Instance members

    /// <summary>
    /// Constructor.
    /// </summary>
    public ModelToken(SubFile aSubFS)
      {
      m_aSubFS = aSubFS;
      }

    /// <summary>
    /// True if this instance has tokens.
    /// </summary>
    public bool HaveToken
      { get { return m_aSubFS.HaveTokens(); } }

    /// <summary>
    /// Get the authentication string for this context.
    /// </summary>
    public string RetrieveToken()
      {
      // Null means no token has been issued for this usage ID, or it was revoked.
      byte[] abToken = m_aSubFS.RetrieveToken(TOKENUSAGEID);
      if (abToken == null) return null;
      return CryUtil.HexFromByteArray(abToken);
      }

    /// <summary>
    /// Issue the token for this instance.
    /// </summary>
    public string IssueToken()
      {
      // Each call goes to the sub file system under the same usage ID, so RetrieveToken later
      // returns this token in hex.
      byte[] abToken = m_aSubFS.IssueToken(TOKENUSAGEID);
      return CryUtil.HexFromByteArray(abToken);
      }

    /// <summary>
    /// Delete all context items and token for this instance.
    /// </summary>
    public void DeleteToken()
      {
      // Revokes every token in the sub file system, not only the one for TOKENUSAGEID.
      m_aSubFS.RevokeTokens();
      }

    /// <summary>
    /// Private: The usage ID for the tokens we issue.
    /// </summary>
    public const string TOKENUSAGEID = "TopBankingCmd";

    private SubFile m_aSubFS;
    }
  }
