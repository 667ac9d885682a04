using System;
using System.Windows.Forms;

using Galvira.Win32;

namespace Galvira.EBICS
{
  /// <summary>
  /// Provides EBICS extension methods to simplify routine operations.
  /// </summary>
  public static class EbicsExtensionMethods
  {
    /// <summary>
    /// Creates the security medium and authenticates the password.
    /// </summary>
    public static IEbicsSecurityMedium AuthenticateSecurityMedium(
      this EbicsContact aContact, IWin32Window aOwnerWindow)
    {
      // The medium is released on every failure path after selection below; on success ownership
      // passes to the caller, who must release it.
      IEbicsSecurityMedium aSecurityMedium = aContact.CreateSecurityMedium();
      bool bOK = aSecurityMedium.Select(aContact.SecurityMediumID);
      if (!bOK)
      {
        EbicsMessageBox.ShowSecurityError(aOwnerWindow, aContact, aSecurityMedium);
        return null;
      }

      // Class 2 security media authenticate securely on the device itself.
      try
      {
        IEbicsSecurityMediumClass2 aSecurityMedium2 =
          aSecurityMedium as IEbicsSecurityMediumClass2;
        if (aSecurityMedium2 != null && aSecurityMedium2.IsClass2)
        {
          Form aPromptForm = EbicsMessageBox.ShowPrompt(
            aOwnerWindow, Txt.Get("EbicsExtensionMethods_PinPromptClass2"));

          // Blocks until the device finishes PIN entry, so the modeless prompt stays visible
          // during that time.
          bOK = aSecurityMedium2.AuthenticateSecure();

          // Close form again, no error as long as OK or invalid PIN.
          aPromptForm.Hide();
          // The prompt is closed before the result is evaluated, so it also goes away on a wrong
          // PIN; an exception skips this and leaves the form open.
          aPromptForm.Dispose();
        }
	    else
	    {
	      // Authenticate user. Throws if prompt fails.
	      EbicsPasswordForm aPasswordForm = new EbicsPasswordForm();
          EbicsPasswordInfo aPasswordInfo = aSecurityMedium.GetPasswordInfo();
          string sPassword = aPasswordForm.GetPassword(aOwnerWindow, aContact, aPasswordInfo);
          if (sPassword == null)
          {
            // Valid returncode, no 'MessageBox' needed.
            aSecurityMedium.Release();
            // Null here means the user cancelled, which is reported without an error box.
            return null;
          }

          bOK = aSecurityMedium.Authenticate(sPassword);
        }

        // Show success or failure.
        if (bOK)
          return aSecurityMedium;
        else
        {
          EbicsMessageBox.ShowSecurityError(aOwnerWindow, aContact, aSecurityMedium);
          aSecurityMedium.Release();
          return null;
        }
      }
      catch
      {
        // Handle case of Application.ThreadException not handling the error.
        aSecurityMedium.Release();
        // The medium is released before rethrowing so a device lock is not held if the exception
        // goes unhandled.
        throw;
      }
    }

    /// <summary>
    /// Authenticates and signs the specified order.
    /// </summary>
    public static bool Sign(this EbicsContact aContact, IWin32Window aOwnerWindow, EbicsOrder aOrder)
    {
      if (aOrder == null)
        throw new ArgumentNullException();

      if (aOrder.OrderType == null || aOrder.OrderData == null)
        throw new ArgumentException();

      // Null means either cancellation or an error already shown to the user, so no further
      // message is needed.
      IEbicsSecurityMedium aSecurityMedium =
        AuthenticateSecurityMedium(aContact, aOwnerWindow);
      if (aSecurityMedium == null)
        return false;

      try
      {
        EbicsSecurityMediumErrorCode nErrorCode = aContact.Sign(aOrder, aSecurityMedium);
        if (nErrorCode != EbicsSecurityMediumErrorCode.Success)
        {
          EbicsMessageBox.ShowSecurityError(aOwnerWindow, aContact, aSecurityMedium);
          return false;
        }

        return true;
      }
      finally
      {
        // Released after the error box, which reads the medium's last error.
        aSecurityMedium.Release();
      }
    }

    /// <summary>
    /// Sends the the specified order.
    /// </summary>
    public static EbicsErrorClass Send(this EbicsContact aContact,
      IWin32Window aOwnerWindow, EbicsOrder aOrder)
    {
      if (aOrder == null)
        throw new ArgumentNullException();

      if (aOrder.OrderType == null)
        throw new ArgumentException();

      IEbicsSecurityMedium aSecurityMedium =
        AuthenticateSecurityMedium(aContact, aOwnerWindow);
      if (aSecurityMedium == null)
        return EbicsErrorClass.SecurityMediumError;

      try
      {
        IEbicsTransport aTransport = new EbicsTransportWin32();
        return aContact.Send(aOrder, aSecurityMedium, aTransport);
      }
      finally
      {
        aSecurityMedium.Release();
      }
    }

    /// <summary>
    /// Copies private keys, if any, from external security medium to
    /// internal medium. Throws exception if any keys already exist
    /// in the internal medium.
    /// </summary>
    public static void InternalizeKeyFile(
      this EbicsContact aContact, IWin32Window aOwnerWindow)
    {
      // Only callable if contact uses a key file.
      if (aContact.SecurityMediumType != EbicsSecurityMediumType.File)
        throw new System.InvalidOperationException();

      // Create the external security medium.
      IEbicsSecurityMedium aExternalMedium = aContact.CreateSecurityMedium();

      // The medium is released before throwing because the caller never receives it.
      if (!(aExternalMedium is IEbicsSecurityMediumPrivKeys))
      {
        aExternalMedium.Release();
        throw new EbicsException("Failed to obtain private keys.");
      }

      // Verify identity of user.
      EbicsPasswordForm aPasswordForm = new EbicsPasswordForm();
      string sExternalPassword =
        aPasswordForm.Authenticate(aOwnerWindow, aContact, aExternalMedium);
      if (sExternalPassword == null)
      {
        aExternalMedium.Release();
        return;
      }

      // Batch update private keys.
      aContact.BeginUpdate();
      try
      {
        // Replace internal key medium with a new empty one.
        EbicsSecurityMediumVoid aInternalMedium = new EbicsSecurityMediumVoid(aContact);
        // The new internal medium is protected with the same password that unlocked the external
        // one.
        aInternalMedium.Create(null, sExternalPassword);

        // Transfer keys from external to new internal medium.
        EbicsPrivKey.CopyPrivKeys(aContact, aExternalMedium, aInternalMedium);

        // The internal medium is adopted only after all keys copied; a failed copy leaves the
        // contact's previous medium in place, and the batch is still closed.
        aContact.AdoptSecurityMedium(aInternalMedium);
        aInternalMedium.Release();
      }
      finally
      {
        aContact.EndUpdate();
        aExternalMedium.Release();
      }
    }
  }
}
