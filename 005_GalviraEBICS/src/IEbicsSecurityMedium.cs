using System;
using System.Runtime.CompilerServices;
using Galvira.Crypto;

namespace Galvira.EBICS
{
   /// <summary>
   /// Lifecycle of a security medium. The numeric values are stable, so do not renumber them if
   /// they are persisted or compared.
   /// </summary>
   public enum EbicsSecurityMediumState
   {
      /// <summary>
      /// smsNull.
      /// </summary>
      Null = 0,
      /// <summary>
      /// Either created or selected.
      /// </summary>
      Selected = 1,
      /// <summary>
      /// Authenticated.
      /// </summary>
      Authenticated = 2
   }

   /// <summary>
   /// Kind of storage that backs a security medium. Undefined (0) is the default value of an unset
   /// field.
   /// </summary>
   public enum EbicsSecurityMediumType
   {
      /// <summary>
      /// Undefined.
      /// </summary>
      Undefined = 0,
      /// <summary>
      /// File.
      /// </summary>
      File = 1,
      /// <summary>
      /// Smart card.
      /// </summary>
      SmartCard = 2,
      /// <summary>
      /// Void.
      /// </summary>
      Void = 3,
      /// <summary>
      /// Key store.
      /// </summary>
      KeyStore = 4
   }

   /// <summary>
   /// Contract for a store of user keys. Create or Select moves State to Selected, and Authenticate
   /// moves it to Authenticated. Most methods report failure by returning false, and the cause is
   /// then read from LastError.
   /// </summary>
   public interface IEbicsSecurityMedium
   {
      /// <summary>
      /// Gets the type of the security medium.
      /// </summary>
      EbicsSecurityMediumType SecurityMediumType { get; }

      /// <summary>
      /// Gets the supported security codes.
      /// </summary>
      EbicsSecurityCode SupportedSecurityCodes { get; }

      /// <summary>
      /// Gets the security medium.
      /// </summary>
      string SecurityMedium { get; }

      /// <summary>
      /// Gets the security medium status.
      /// </summary>
      EbicsSecurityMediumState State { get; }

      /// <summary>
      /// Gets the security medium ID of the security medium used
      /// during the creation or loading of the medium.
      /// </summary>
      string SecurityMediumID { get; }

      /// <summary>
      /// Gets the password info.
      /// </summary>
      EbicsPasswordInfo GetPasswordInfo();

      /// <summary>
      /// Gets a value indicating whether this instance can change pin.
      /// </summary>
      bool CanChangePIN { get; }

      /// <summary>
      /// Changes the PIN.
      /// </summary>
      /// <param name="sOldPIN">The old PIN.</param>
      /// <param name="sNewPIN">The new PIN.</param>
      bool ChangePIN(string sOldPIN, string sNewPIN);

      /// <summary>
      /// Creates a new security medium and identifies it with the specified ID.
      /// </summary>
      /// <param name="sSecurityMediaID">The security media identifier.</param>
      /// <param name="sPIN">The PIN for the security medium.</param>
      bool Create(string sSecurityMediaID, string sPIN);

      /// <summary>
      /// Selects the security medium.
      /// </summary>
      /// <param name="sSecurityMediaID">The security media identifier.</param>
      bool Select(string sSecurityMediaID);

      /// <summary>
      /// Authenticates the security medium.
      /// </summary>
      /// <param name="sPIN">The PIN for the security medium.</param>
      bool Authenticate(string sPIN);

      /// <summary>
      /// Releases the security medium.
      /// </summary>
      void Release();

      /// <summary>
      /// Gets the last security medium error code.
      /// </summary>
      EbicsSecurityMediumErrorCode LastError { get; }

      /// <summary>
      /// Creates a security operations object.
      /// </summary>
      /// <param name="aContact">The Ebics contact.</param>
      /// <param name="nCode">The security code.</param>
      IEbicsSecurityOperations GetSecurityOperations(EbicsContact aContact, EbicsSecurityCode nCode);
   }

   /// <summary>
   /// Optional contract for media that can take PIN entry through class 2 procedures. The
   /// parameterless methods take no PIN from the caller.
   /// </summary>
   public interface IEbicsSecurityMediumClass2
   {
      /// <summary>
      /// Gets a value indicating whether this instance is class 2 secure.
      /// </summary>
      bool IsClass2 { get; }

      /// <summary>
      /// Changes the PIN using class 2 secure procedures.
      /// </summary>
      bool ChangePINSecure();

      /// <summary>
      /// Authenticates the PIN using class 2 secure procedures.
      /// </summary>
      bool AuthenticateSecure();
   }

   /// <summary>
   /// Optional contract for media that keep private keys per contact and per security code.
   /// </summary>
   public interface IEbicsSecurityMediumPrivKeys
   {
      /// <summary>
      /// Stores private authentication and encryption key informations.
      /// </summary>
      /// <param name="aContact">The Ebics contact.</param>
      /// <param name="aPrivKey">The private key.</param>
      void StorePrivKey(EbicsContact aContact, EbicsPrivKey aPrivKey);

      /// <summary>
      /// Gets private authentication and encryption key informations.
      /// </summary>
      /// <param name="aContact">The Ebics contact.</param>
      /// <param name="nCode">The security code.</param>
      EbicsPrivKey GetPrivKey(EbicsContact aContact, EbicsSecurityCode nCode);

      /// <summary>
      /// Deletes private authentication and encryption key informations.
      /// </summary>
      /// <param name="aContact">The Ebics contact.</param>
      /// <param name="nCode">The security code.</param>
      void DeletePrivKey(EbicsContact aContact, EbicsSecurityCode nCode);
   }

   /// <summary>
   /// Optional contract for media whose signature key has a password separate from the medium PIN.
   /// Check NeedAuthenticateSignature before signing.
   /// </summary>
   public interface IEbicsSecurityMediumSignature
   {
      /// <summary>
      /// Gets the signature password info.
      /// </summary>
      EbicsPasswordInfo GetSignaturePasswordInfo();

      /// <summary>
      /// Gets a value indicating whether this instance can change signature password.
      /// </summary>
      bool CanChangeSignaturePassword { get; }

      /// <summary>
      /// Changes the signature password.
      /// </summary>
      /// <param name="sOldPassword">The old password.</param>
      /// <param name="sNewPassword">The new password.</param>
      bool ChangeSignaturePassword(string sOldPassword, string sNewPassword);

      /// <summary>
      /// Authenticates the signature password.
      /// </summary>
      /// <param name="sPassword">The password.</param>
      bool AuthenticateSignature(string sPassword);

      /// <summary>
      /// Gets a value indicating whether the signature needs to be authenticated.
      /// </summary>
      bool NeedAuthenticateSignature { get; }
   }

   /// <summary>
   /// Class 2 counterpart of the signature password methods. The password is not passed as an
   /// argument.
   /// </summary>
   public interface IEbicsSecurityMediumSignatureClass2
   {
      /// <summary>
      /// Changes the signature password using class 2 secure procedures.
      /// </summary>
      bool ChangeSignaturePasswordSecure();

      /// <summary>
      /// Authenticates the signature key password using class 2 secure procedures.
      /// </summary>
      bool AuthenticateSignatureKeySecure();
   }

   /// <summary>
   /// Optional contract for media that carry a bank contact of their own.
   /// </summary>
   public interface IEbicsSecurityMediumStoredContact
   {
      /// <summary>
      /// Gets or sets the selected stored Ebics contact.
      /// </summary>
      EbicsContact StoredContact { get; set; }
   }

   /// <summary>
   /// Key operations for one security code. The private key is used inside the implementation, and
   /// only signatures and plain data are returned.
   /// </summary>
   public interface IEbicsSecurityOperations
   {
      /// <summary>
      /// Gets the security code.
      /// </summary>
      EbicsSecurityCode SecurityCode { get; }

      /// <summary>
      /// Gets the public key.
      /// </summary>
      EbicsPubKeyInfo GetPubKey();

     /// <summary>
      /// Signs the hash.
      /// </summary>
      /// <param name="vbHash">The hash.</param>
      byte[] SignHash(byte[] vbHash);

      /// <summary>
      /// Decrypts the specified crypt.
      /// </summary>
      /// <param name="vbCrypt">The crypt.</param>
      byte[] Decrypt(byte[] vbCrypt);
   }
}
