/*
 * Manages a container file that holds a cluster-based file system behind a header, which records
 * cluster size, timestamps, security flags, cipher, password iterations and tokens. A SubFile
 * moves from Empty to Selected through Select, which opens the stream, reads the header and builds
 * the FAT and root directory. It moves from Selected to Open through Open or OpenWithToken. Create
 * goes straight from Empty to Open, and Dispose ends in Disposed. SubFat and SubDir call back into
 * ReadBlock, WriteBlock and SetFileSize, and these share one FileStream under lock(this). CopyTo
 * builds a second SubFile and copies the directory tree into it cluster by cluster.
 */
using System;
using System.IO;
using Galvira.Crypto;

namespace Galvira.SubFileSystem
{
//##############################################################
public sealed class SubFile : IDisposable
{
///##############################################################
public const Int32 DEFAULT_CLUSTERSIZE = 4096;
/// <summary>
/// Used for any non-empty password in Create and for every ChangePassword call, and the floor that
/// Open raises older headers to.
/// </summary>
public const Int32 DEFAULT_PASSITERATIONS = 100000;

public SubFile () : this (Guid.Empty)
{
} // constructor

/// <summary>
/// The device guid goes into every password and token call on the header, so those checks are tied
/// to it; CopyTo passes it on to the target file.
/// </summary>
public SubFile (Guid tDeviceGuid)
{
    m_tDeviceGuid = tDeviceGuid;
} // constructor

public SubFileState State
{
    get { return m_nState; }
}
Guid           m_tDeviceGuid = Guid.Empty;
/// <summary>
/// Changes from Empty to Selected (Select) or Open (Create), from Selected to Open, and to Disposed
/// from any state; failed calls leave it unchanged.
/// </summary>
SubFileState   m_nState = SubFileState.Empty;

public Exception LastException
{
    get { return m_aLastException; }
}
/// <summary>
/// Set by the catch blocks of the Select, Create, Verify, Open and token methods; all of them but
/// Create clear it first, and _Clean does not touch it.
/// </summary>
Exception m_aLastException = null;

public String Filename
{ get {
    // The getters below need Selected or Open because m_sFilename and m_aHeader are only set there
    // and _Clean nulls them again.
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.Filename");
    return m_sFilename;
}}
String m_sFilename = null;
/// <summary>
/// In-memory header; changes reach the disk only through _WriteHeader.
/// </summary>
SubFileHeader m_aHeader = null;
FileStream m_aSelectedFile = null;

public Int32 ClusterSize
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.ClusterSize");
    return m_aHeader.ClusterSize;
}}

public Int32 CreateTimeStamp
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.CreateTimeStamp");
    return m_aHeader.CreateTimeStamp;
}}
public Int32 ModifyTimeStamp
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.ModifyTimeStamp");
    Int32 f = m_aHeader.ModifyTimeStamp;
    // A stored ModifyTimeStamp of 0 means none was recorded, so the file system's last write time
    // is converted and returned instead.
    if (f == 0)
        f = SubUtil.ConvertDateTime(File.GetLastWriteTimeUtc(m_sFilename));
    return f;
}}

public SubFileSecurityFlags SecurityFlags
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.SecurityFlags");
    return m_aHeader.SecurityFlags;
}}

public SubFileCipher Cipher
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.Cipher");
    return m_aHeader.Cipher;
}}

public Int32 PassIterations
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.PassIterations");
    return m_aHeader.PassIterations;
}}

public Guid FileGuid
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.FileGuid");
    return m_aHeader.FileGuid;
}}
public Guid ChangeFileGuid ()
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.ChangeFileGuid");

    // The lock makes the header write take turns with block IO from other threads; Monitor locks
    // are re-entrant, so the nested lock(this) in Flush does not deadlock.
    lock (this)
    {
        Guid f = m_aHeader.ChangeFileGuid();
        _WriteHeader();
        return f;
    } // lock
} // ChangeFileGuid

// utility

public static double MeasureSecondsPerPassword (
    int nPassIterations)
{
    return SubFileHeader.MeasureIterations (nPassIterations);
} // MeasureSecondsPerPassword

// type

public Guid TypeGuid
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.TypeGuid");
    return m_aHeader.TypeGuid;
}}

////attempts

public Int32 FalsePasswordAttempts
{
    get
    {
        if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
        if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.FalsePasswordAttempts");
        return m_aHeader.FalsePasswordAttempts;
    }//get

    set
    {
        if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
        // Unlike the getter, the setter accepts only Selected, not Open.
        if (m_nState != SubFileState.Selected) throw new InvalidOperationException("SubFile.FalsePasswordAttempts");

        lock (this)
        {
            // The header is rewritten only on a real change, so ModifyTimeStamp is not bumped by
            // setting the same count again.
            if (value != m_aHeader.FalsePasswordAttempts)
            {
                m_aHeader.FalsePasswordAttempts = value;
                _WriteHeader();
            } // if
        } // lock
    }//set
} // FalsePasswordAttempts

// file system

public SubDir RootDir
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    // Select already builds m_aRootDir, but it is handed out only after a password or token check
    // has moved the state to Open.
    if (m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.RootDir");
    return m_aRootDir;
}}
SubFat m_aFat = null;
SubDir m_aRootDir = null;

public Boolean HasEmptyPassword
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.RootDir");
    return m_fEmptyPassword;
}}
Boolean m_fEmptyPassword = false;

//============================================================

public SubFileResult Select (String sFilename, Boolean fReadOnly = false)
{
    if (sFilename == null) throw new ArgumentNullException("SubFile.Select");
    if (sFilename.Length == 0) throw new ArgumentException("SubFile.Select");
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Empty) throw new InvalidOperationException("SubFile.Select");

    m_aLastException = null;
    try
    {
        // A missing file is reported as a result rather than thrown, and the state stays Empty.
        if (!File.Exists(sFilename))
            return SubFileResult.FileNotExists;

        m_sFilename = sFilename;

        // Read-only mode lets other readers share the file; writable mode opens it exclusively
        // (FileShare.None) with random-access hints.
        if (fReadOnly)
            m_aSelectedFile = File.Open (sFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
        else
            m_aSelectedFile = new FileStream (sFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, DEFAULT_CLUSTERSIZE, FileOptions.RandomAccess);

        m_aHeader = new SubFileHeader();

        // A header that does not read back as a sub-file gives NoSubFile, and _Clean closes the
        // stream so Select can be tried again.
        if (!m_aHeader.ReadHeader(this))
        {
            _Clean();
            return SubFileResult.NoSubFile;
        }

        // The FAT is read against the current stream length, taken as an Int32.
        m_aFat = SubFat.ReadFat (this, m_aHeader.ClusterSize, (Int32)m_aSelectedFile.Length);
        m_aRootDir = new SubDir (m_aFat, m_aHeader.DirCluster, false);
    } // try
    catch (SubFileException eException)
    {
        // SubFileException comes from parsing the header or FAT, so it is reported as a damaged
        // file rather than an IO failure.
        m_aLastException = eException;
        _Clean();

        return SubFileResult.BadSubFile;
    } // catch
    catch (Exception eException)
    {
        m_aLastException = eException;
        _Clean();

        // Win32 errors 32 (sharing violation) and 33 (lock violation) wrapped as 0x8007xxxx
        // HResults; IOException carries these when another process holds the file.
        const Int32 ERROR_SHARING_VIOLATION = unchecked((Int32)0x80070020);
        const Int32 ERROR_LOCK_VIOLATION = unchecked((Int32)0x80070021);

        if ((eException.HResult == ERROR_SHARING_VIOLATION) ||
            (eException.HResult == ERROR_LOCK_VIOLATION))
            return SubFileResult.InUse;
        else
            return SubFileResult.FileIoError;
    } // catch

    // The state is set only after every step succeeded; each failure path leaves it Empty.
    m_nState = SubFileState.Selected;
    return SubFileResult.Success;
} // Select

public SubFileResult Create (
    String sFilename, Int32 nClusterSize, String sPassword,
    Guid tTypeGuid, SubFileSecurityFlags nSecFlags, SubFileCipher nCipher)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Empty) throw new InvalidOperationException("SubFile.Create");
    if (sFilename == null || sPassword == null) throw new ArgumentNullException("SubFile.Create");
    if (sFilename.Length == 0) throw new ArgumentException("SubFile.Create");
    if (nClusterSize < 0) throw new ArgumentOutOfRangeException("SubFile.Create");

    Byte[] vbCipherKey = null;
    // The key is generated before the try, so an unknown cipher throws ArgumentOutOfRangeException
    // instead of being reported as FileIoError.
    if (nCipher != SubFileCipher.None)
    {
        CryBlockCipher aCipher = SubUtil.GetCipher (nCipher);
        if (aCipher == null) throw new ArgumentOutOfRangeException("SubFile.Create");
        vbCipherKey = aCipher.GenerateKey();
    } // if

    try
    {
        m_sFilename = sFilename;

        if (nClusterSize == 0) nClusterSize = DEFAULT_CLUSTERSIZE;

        m_aHeader = new SubFileHeader();
        m_aHeader.InitHeader();
        m_aHeader.TypeGuid = tTypeGuid;

        // An empty password is stored with 0 iterations and any other with DEFAULT_PASSITERATIONS.
        m_aHeader.InitPassword (sPassword,
            (String.IsNullOrEmpty (sPassword) ? 0 : DEFAULT_PASSITERATIONS),
            m_tDeviceGuid, nSecFlags, nCipher, vbCipherKey);

        // _CreateSubFile opens with FileMode.CreateNew, so an existing file throws here and comes
        // back as FileIoError.
        _CreateSubFile (sFilename, nClusterSize);

        // Null was rejected above, so this equals String.IsNullOrEmpty.
        m_fEmptyPassword = sPassword == "";
        m_nState = SubFileState.Open;
    } // try
    catch (Exception eException)
    {
        m_aLastException = eException;
        _Clean();

        return SubFileResult.FileIoError;
    } // catch

    return SubFileResult.Success;
} // Create

/// <summary>
/// Checks a password without changing the state; exceptions from the header come back as
/// FileIoError with LastException set.
/// </summary>
public SubFileResult Verify (String sPassword)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.Verify");
    if (sPassword == null) throw new ArgumentNullException("SubFile.Verify");

    m_aLastException = null;
    try
    {
        return m_aHeader.VerifyPassword (sPassword, m_tDeviceGuid);
    } // try
    catch (Exception eException)
    {
        m_aLastException = eException;
    } // catch

    return SubFileResult.FileIoError;
} // Verify

public SubFileResult Open (String sPassword)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected) throw new InvalidOperationException("SubFile.Open");
    if (sPassword == null) throw new ArgumentNullException("SubFile.Open");

    m_aLastException = null;
    try
    {
        SubFileResult nResult = m_aHeader.VerifyPassword (sPassword, m_tDeviceGuid);
        if (nResult != SubFileResult.Success)
            return nResult;

        // Read-only selections (CanWrite false) and empty passwords skip the upgrade; e.g. a
        // header with 10000 iterations is re-keyed at 100000 and written back.
        m_fEmptyPassword = String.IsNullOrEmpty (sPassword);
        if (!m_fEmptyPassword)
        {
            // upgrade bad/low passiterations
            if (m_aHeader.PassIterations < DEFAULT_PASSITERATIONS && m_aSelectedFile.CanWrite)
            {
                m_aHeader.ChangePassword (sPassword, DEFAULT_PASSITERATIONS, m_tDeviceGuid, m_aHeader.SecurityFlags);
                _WriteHeader();
            } // if
        } // if

        m_nState = SubFileState.Open;
    } // try
    catch (Exception eException)
    {
        m_aLastException = eException;
        // Only the cipher caches and the empty-password flag are reset; the stream, header and FAT
        // stay, and the state stays Selected, so Open can be retried.
        _CleanSelected();

        return SubFileResult.FileIoError;
    } // catch

    return SubFileResult.Success;
} // Open

public SubFileResult ChangePassword (String sPassword, SubFileSecurityFlags nSecFlags)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.ChangePassword");
    if (sPassword == null) throw new ArgumentNullException("SubFile.ChangePassword");

    // The header reports a failed change as a result; in that case nothing is written and
    // m_fEmptyPassword keeps its old value.
    SubFileResult nResult = m_aHeader.ChangePassword (sPassword, DEFAULT_PASSITERATIONS, m_tDeviceGuid, nSecFlags);
    if (nResult != SubFileResult.Success)
        return nResult;
    _WriteHeader();

    m_fEmptyPassword = String.IsNullOrEmpty (sPassword);

    return SubFileResult.Success;
} // ChangePassword

// token management

public SubFileResult VerifyToken (Byte[] vbToken, String sUsageID)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.VerifyToken");
    if(vbToken == null || sUsageID == null) throw new ArgumentNullException("SubFile.VerifyToken");

    m_aLastException = null;
    try
    {
        // Same pattern as Verify, but for a token bound to a usage id and the device guid.
        return m_aHeader.VerifyToken (vbToken, sUsageID, m_tDeviceGuid);
    } // try
    catch (Exception eException)
    {
        m_aLastException = eException;
    } // catch

    return SubFileResult.FileIoError;
} // VerifyToken

public SubFileResult OpenWithToken (Byte[] vbToken, String sUsageID)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected) throw new InvalidOperationException("SubFile.OpenWithToken");
    if (vbToken == null || sUsageID == null) throw new ArgumentNullException("SubFile.OpenWithToken");

    m_aLastException = null;
    try
    {
        SubFileResult nResult = m_aHeader.VerifyToken (vbToken, sUsageID, m_tDeviceGuid);
        if (nResult != SubFileResult.Success)
            return nResult;

        // m_fEmptyPassword is not set on this path, so it stays false after a token open.
        m_nState = SubFileState.Open;
    } // try
    catch (Exception eException)
    {
        m_aLastException = eException;
        _CleanSelected();

        return SubFileResult.FileIoError;
    } // catch

    return SubFileResult.Success;
} // OpenWithToken

public Byte[] IssueToken (String sUsageID)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.IssueToken");
    if (sUsageID == null) throw new ArgumentNullException("SubFile.IssueToken");

    // Issuing changes the stored token data, so the header is written back at once; RetrieveToken
    // below only reads and writes nothing.
    Byte[] vbToken = m_aHeader.IssueToken (sUsageID, m_tDeviceGuid);
    _WriteHeader();

    return vbToken;
} // IssueToken

public Byte[] RetrieveToken (String sUsageID)
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.RetrieveToken");
    if (sUsageID == null) throw new ArgumentNullException("SubFile.RetrieveToken");

    return m_aHeader.RetrieveToken (sUsageID, m_tDeviceGuid);
} // RetrieveToken

public void RevokeTokens ()
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    // Also allowed in Selected, so tokens can be revoked without the password.
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.RevokeTokens");

    m_aHeader.RevokeTokens ();
    _WriteHeader();
} // RevokeTokens

public Boolean HaveTokens ()
{
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.HaveTokens");

    return m_aHeader.HaveTokens();
} // HaveTokens

// content

public Boolean WasChanged
{
    // True after any WriteBlock or SetFileSize; only _Clean resets it.
    get { return m_fSubFileChanged; }
} // WasChanged
Boolean m_fSubFileChanged = false;
/// <summary>
/// Set only by writes past offset 0; Dispose rewrites the header, and so refreshes ModifyTimeStamp,
/// only when it is set.
/// </summary>
Boolean m_fContentChanged = false;

// end of content

public void Dispose ()
{
    // Only an Open file is flushed; a Selected or already disposed file is just cleaned, so a
    // second Dispose does not throw.
    if (m_nState == SubFileState.Open)
    {
        if (m_aFat != null) m_aFat.FlushFat ();
        if (m_fContentChanged) _WriteHeader();
        Flush();
    } // if

    _Clean();
    m_nState = SubFileState.Disposed;
} // Dispose

// clone

public Int32 CopyTo (String sFileName, Int32 nClusterSize, Boolean fOverwrite, Boolean fClone)
{
    // No state check here, but the copy reads m_aHeader and m_aRootDir, which exist only after
    // Select or Create.
    if (sFileName == null) throw new ArgumentNullException("sFileName", "SubFile.CopyTo");
    if (sFileName == "") throw new ArgumentException("SubFile.CopyTo", "sFileName");
    if (nClusterSize < 0) throw new ArgumentOutOfRangeException ("SubFile.CopyTo");

    if (nClusterSize == 0) nClusterSize = DEFAULT_CLUSTERSIZE;

    // Without overwrite, an existing target makes CreateNew throw, and the exception reaches the
    // caller because this method has no catch.
    if (fOverwrite)
    {
        try
        {
            File.Delete (sFileName);
        } catch {} // yes, catch any exception
    } // if

    SubFile aToFile = new SubFile (m_tDeviceGuid);

    Int32 nFileSize = 0;
    try
    {
        // The target is forced to Selected so its ClusterSize and FileSize getters work. Its
        // Dispose then skips the Open-only flush, which is why the FAT is flushed explicitly
        // below.
        aToFile.m_nState = SubFileState.Selected;
        aToFile.m_sFilename = sFileName;
        aToFile.m_aHeader = m_aHeader.Clone (!fClone, false);

        aToFile._CreateSubFile (sFileName, nClusterSize);
        _CloneDir (this, m_aRootDir, aToFile, aToFile.m_aRootDir);
        aToFile.Fat.FlushFat ();
        // Read before the finally block disposes the target and closes its stream.
        nFileSize = aToFile.FileSize;
    } // try
    finally
    {
        aToFile.Dispose ();
    } // finally

    return nFileSize;
} // CopyTo

public Int32 FileSize
{ get {
    if (m_nState == SubFileState.Disposed) throw new ObjectDisposedException("SubFile");
    if (m_nState != SubFileState.Selected && m_nState != SubFileState.Open) throw new InvalidOperationException("SubFile.FileSize");
    // The stream length is cut to Int32, as are all offsets in this class.
    return (Int32)m_aSelectedFile.Length;
}}

// internals - used by subsystem objects

internal SubFat Fat
{ get {
    // No state check; null before Select or Create and after _Clean.
    return m_aFat;
}}

/// <summary>
/// Cipher instances are built on first use from the header's cipher and key, shared by all callers,
/// and dropped by _CleanSelected.
/// </summary>
CryBlockCipher m_aEncryptCipher = null;
CryBlockCipher m_aDecryptCipher = null;

internal CryBlockCipher GetEncryptCipher ()
{
    // The lock ensures only one instance is built when two threads ask at the same time.
    lock (this)
    {
        if (m_aEncryptCipher == null)
        {
            m_aEncryptCipher = SubUtil.GetCipher (m_aHeader.Cipher);
            m_aEncryptCipher.Initialize (m_aHeader.CipherKey, true);
        } // if
    } // lock

    return m_aEncryptCipher;
} // GetEncryptCipher

internal CryBlockCipher GetDecryptCipher ()
{
    lock (this)
    {
        if (m_aDecryptCipher == null)
        {
            m_aDecryptCipher = SubUtil.GetCipher (m_aHeader.Cipher);
            m_aDecryptCipher.Initialize (m_aHeader.CipherKey, false);
        } // if
    } // lock

    return m_aDecryptCipher;
} // GetDecryptCipher

internal void Flush ()
{
    if (m_aSelectedFile == null) throw new InvalidOperationException("SubFile.Flush");

    lock (this)
    {
        // Flush(true) also asks the operating system to write its buffers to the device, not just
        // the stream's own buffer.
        m_aSelectedFile.Flush (true);
    } // lock
} // Flush

internal void ReadBlock (Int32 nFileOffset, Byte[] vbBuffer, Int32 nOffset, Int32 nLength)
{
    Int32 nLen = 0;
    lock (this)
    {
        m_aSelectedFile.Seek (nFileOffset, SeekOrigin.Begin);

        // Stream.Read may return fewer bytes than asked, so it loops; a 0 return means end of
        // file, e.g. asking for 4096 bytes where only 1000 remain reads 1000, then gets 0 and
        // throws Truncated.
        while (nLength > 0)
        {
            nLen = m_aSelectedFile.Read (vbBuffer, nOffset, nLength);
            if (nLen == 0)
                throw new SubFileException (SubFileExceptionCode.Truncated,
                    String.Format ("ReadBlock: Truncated Block at {0}", nFileOffset));
            nOffset += nLen;
            nLength -= nLen;
        }
    } // lock
} // ReadBlock

internal void WriteBlock (Int32 nFileOffset, Byte[] vbBuffer, Int32 nOffset, Int32 nLength)
{
    lock (this)
    {
        m_aSelectedFile.Seek (nFileOffset, SeekOrigin.Begin);
        m_aSelectedFile.Write (vbBuffer, nOffset, nLength);
        // Each block is flushed to the OS right after it is written.
        m_aSelectedFile.Flush();
        m_fSubFileChanged = true;

        // Writes at offset 0 mark the file changed but not its content.
        if (nFileOffset > 0)
            m_fContentChanged = true;
    } // lock
} // WriteBlock

internal void SetFileSize (int nNewFileSize)
{
    lock (this)
    {
        // Only grows the file: it seeks to the end and appends zeros in chunks of at most 4096,
        // e.g. 0 to 10000 writes 4096, 4096 and 1808 bytes; a smaller target writes nothing.
        Int32 nOldFileSize = (Int32)m_aSelectedFile.Seek (0, SeekOrigin.End);
        while (nOldFileSize < nNewFileSize)
        {
            Int32 nRestCount = Math.Min (nNewFileSize - nOldFileSize, DEFAULT_CLUSTERSIZE);
            m_aSelectedFile.Write (NULLCLUSTER, 0, nRestCount);
            nOldFileSize += nRestCount;
        } // while

        m_fSubFileChanged = true;
    } // lock
} // SetFileSize

// private stuff

private void _CreateSubFile (String sFileName, int nClusterSize)
{
    // CreateNew fails if the file already exists.
    m_aSelectedFile = File.Open (sFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);

    m_aFat = SubFat.CreateFat (this, nClusterSize);
    // The header records the cluster size the FAT settled on, which may differ from the one
    // requested.
    m_aHeader.ClusterSize = m_aFat.ClusterSize;

    // The root directory gets the first chain, and its cluster is stored in the header so Select
    // can find it again.
    Int32 nCluster = m_aFat.CreateChain();
    m_aRootDir = new SubDir (m_aFat, nCluster, true);
    m_aHeader.DirCluster = nCluster;

    // The FAT is flushed before the header, so the header only ever points at a written root
    // chain.
    m_aFat.FlushFat();
    _WriteHeader();
} // _CreateSubFile

private void _WriteHeader ()
{
    // Every header write stamps the current time and is then flushed to the device.
    m_aHeader.ModifyTimeStamp = SubUtil.GetTimeStamp();
    m_aHeader.WriteHeader (this);
    Flush();
} // _WriteHeader

private void _CleanSelected ()
{
    // Resets what depends on the unlocked password or key, leaving the stream, header and FAT
    // open.
    m_fEmptyPassword = false;

    m_aEncryptCipher = null;
    m_aDecryptCipher = null;
} // _CleanSelected

private void _Clean ()
{
    _CleanSelected();

    m_sFilename = null;
    m_aHeader = null;
    m_aRootDir = null;
    m_aFat = null;

    m_fSubFileChanged = false;
    m_fContentChanged = false;

    // Closes the stream but leaves m_nState alone; callers set the state themselves.
    if (m_aSelectedFile != null)
    {
        m_aSelectedFile.Close ();
        m_aSelectedFile.Dispose ();
        m_aSelectedFile = null;
    } // if
} // _Clean

// static private stuff

private static Byte[] NULLCLUSTER = new Byte [DEFAULT_CLUSTERSIZE];

/// <summary>
/// Walks the source tree depth first, creating each entry under the same name and flags in the
/// target; only entries whose flags equal Directory exactly are recursed into.
/// </summary>
private static void _CloneDir (SubFile aFromFile, SubDir aFromDir, SubFile aToFile, SubDir aToDir)
{
    // iterate all dir entries
    foreach (SubDirEntry aFromEntry in aFromDir.GetEntries())
    {
        SubDirEntry aToEntry = aToDir.AllocEntry (aFromEntry.Name, aFromEntry.Flags);

        if (aFromEntry.Flags == SubDirEntryFlags.Directory)
        {
            SubDir aFromDir2 = aFromEntry.OpenDirectory();
            SubDir aToDir2 = aToEntry.CreateDirectory();

            // recursion
            _CloneDir (aFromFile, aFromDir2, aToFile, aToDir2);
        }
        else
        {
            Int32 nFromFileSize = aFromEntry.Size;
            Int32 nFromCluster = aFromEntry.Cluster;

            // Empty files and entries whose cluster is -1 or 0 get only a directory entry, with no
            // chain.
            if (nFromFileSize > 0 && nFromCluster != -1 && nFromCluster != 0)
            {
                // clone chain to new location
                Int32 nFirstCloneCluster = _CloneClusterChain (aFromFile, nFromCluster, nFromFileSize, aToFile);

                // update directory entry in cloned file
                aToEntry.SetClusterChain (nFirstCloneCluster, nFromFileSize);
            } // if
        } // else
    } // foreach
} // _CloneDir

private static Int32 _CloneClusterChain (SubFile aFromFile, Int32 nFromCluster, Int32 nFromSize, SubFile aToFile)
{
    // The buffer is a multiple of the larger cluster size, so whole-cluster reads and writes fit
    // either way. E.g. 5000 bytes with 4096-byte source and 1024-byte target clusters gives 8192;
    // two source clusters are read, and five target clusters cover bytes 0 to 5120.
    Int32 nMaxClusterSize = Math.Max (aFromFile.ClusterSize, aToFile.ClusterSize);

    // read first into buffer
    Byte[] vbAllClusters = new Byte [((nFromSize + nMaxClusterSize -1) / nMaxClusterSize) * nMaxClusterSize];
    Int32 nTempSize = nFromSize;
    Int32 nTempOffset = 0;
    while (nFromCluster != -1 && nTempSize > 0)
    {
        aFromFile.Fat.ReadCluster (nFromCluster, vbAllClusters, nTempOffset);
        nTempOffset += aFromFile.ClusterSize;
        nTempSize -= aFromFile.ClusterSize;
        nFromCluster = aFromFile.Fat.FollowChain (nFromCluster);
    } // while
    // The chain ended before covering the recorded size.
    if (nTempSize > 0)
        throw new SubFileException (SubFileExceptionCode.ClusterChainCorrupt, null);

    // copy to new loc
    Int32 nFirstCluster = -1;
    Int32 nThisCluster = -1;
    Int32 nReturnCluster = -1;
    nTempSize = nFromSize;
    nTempOffset = 0;
    while (nTempSize > 0)
    {
        if (nFirstCluster == -1)
            nFirstCluster = nThisCluster = aToFile.Fat.CreateChain();
        else
            nThisCluster = aToFile.Fat.AppendChain (nThisCluster);
        aToFile.Fat.WriteCluster (nThisCluster, vbAllClusters, nTempOffset);
        nTempOffset += aToFile.ClusterSize;
        nTempSize -= aToFile.ClusterSize;
        // Reports the head of the new chain; it stays -1 only if nFromSize is not positive, which
        // _CloneDir never passes.
        nReturnCluster = nFirstCluster;
    } // while

    return nReturnCluster;
} // _CloneClusterChain

} // SubFile
} // namespace Galvira.SubFileSystem
